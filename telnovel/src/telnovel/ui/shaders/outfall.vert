#version 150 core
// Outfall, riser and nozzle geometry: attribute 0 position, 1 normal.
in vec3 in_Position;
in vec3 in_Normal;

uniform mat4 projection;
uniform mat4 view;
uniform mat4 model;

out vec3 worldpos;
out vec3 normal;

void main()
{
    vec4 w = model * vec4(in_Position, 1.0);
    worldpos = w.xyz;
    normal = mat3(model) * in_Normal;
    gl_Position = projection * view * w;
}
