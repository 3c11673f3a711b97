#version 150 core
// Jet tubes and section lines: attribute 0 position, 1 normal, 2 (concentration in [0,1],
// (disc+1)/65536).
in vec3 in_Position;
in vec3 in_Normal;
in vec2 in_Conc;

uniform mat4 projection;
uniform mat4 view;
uniform mat4 model;

out vec3 worldpos;
out vec3 normal;
out vec2 conc;

void main()
{
    vec4 w = model * vec4(in_Position, 1.0);
    worldpos = w.xyz;
    normal = mat3(model) * in_Normal;
    conc = in_Conc;
    gl_Position = projection * view * w;
}
