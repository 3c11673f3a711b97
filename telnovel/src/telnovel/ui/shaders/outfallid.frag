#version 150 core
in vec3 worldpos;
in vec3 normal;

uniform vec3 clipnormal;
uniform float clipw;
// Pick colour: red = id / 256, green = id % 256, each over 255.
uniform vec3 id;

out vec4 out_Color;

void main()
{
    if (dot(clipnormal, worldpos) + clipw > 0.001) discard;
    out_Color = vec4(id, 0.0);
}
