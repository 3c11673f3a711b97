#version 150 core
in vec3 worldpos;
in vec3 normal;

// The clip plane keeps dot(clipnormal, p) + clipw <= 0; a zero normal with clipw -1 keeps all.
uniform vec3 clipnormal;
uniform float clipw;

out vec4 out_Color;

void main()
{
    if (dot(clipnormal, worldpos) + clipw > 0.001) discard;
    float l = abs(dot(normalize(normal), normalize(vec3(0.3, 1.0, 0.5))));
    out_Color = vec4((0.35 + 0.55 * l) * vec3(0.8, 0.8, 0.75), 1.0);
}
