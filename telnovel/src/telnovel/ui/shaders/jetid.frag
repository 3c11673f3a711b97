#version 150 core
in vec3 worldpos;
in vec3 normal;
in vec2 conc;

uniform vec3 clipnormal;
uniform float clipw;
// Pick colour of the nozzle owning the jet: red = id / 256, green = id % 256, each over 255.
uniform vec3 id;

out vec4 out_Color;

void main()
{
    if (dot(clipnormal, worldpos) + clipw > 0.001) discard;
    // The one-based disc number goes to blue (low byte) and alpha (high byte); 0 means no jet.
    float disc = floor(conc.y * 65536.0 + 0.5);
    out_Color = vec4(id.xy, mod(disc, 256.0) / 255.0, floor(disc / 256.0) / 255.0);
}
