#version 150 core
in vec3 worldpos;
in vec3 normal;
in vec2 conc;

uniform vec3 clipnormal;
uniform float clipw;
// Selected disc number over 65536, or -1 when this jet has no selected disc.
uniform float selectedid;

out vec4 out_Color;

// Blue (low) through cyan, green and yellow to red (high).
vec3 ramp(float t)
{
    return clamp(vec3(1.5 - abs(4.0 * t - 3.0), 1.5 - abs(4.0 * t - 2.0), 1.5 - abs(4.0 * t - 1.0)), 0.0, 1.0);
}

void main()
{
    if (dot(clipnormal, worldpos) + clipw > 0.001) discard;
    float l = abs(dot(normalize(normal), normalize(vec3(0.3, 1.0, 0.5))));
    vec3 c = ramp(conc.x) * (0.45 + 0.55 * l);
    // The packed disc is one-based: disc d carries (d+1)/65536.
    if (selectedid >= 0.0 && abs(conc.y * 65536.0 - 1.0 - selectedid * 65536.0) < 0.5)
        c = mix(c, vec3(1.0), 0.6);
    out_Color = vec4(c, 1.0);
}
