// Stand-in written for this project for the GlmNet library: the static helpers its callers use.
using System;

namespace GlmNet
{
    public static class glm
    {
        /// <summary>m followed by a translation by v.</summary>
        public static mat4 translate(mat4 m, vec3 v)
        {
            return new mat4(m[0], m[1], m[2], m * new vec4(v, 1));
        }

        /// <summary>m followed by a rotation of angle radians about axis (right-handed).</summary>
        public static mat4 rotate(mat4 m, float angle, vec3 axis)
        {
            float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
            vec3 a = normalize(axis);
            vec3 t = a * (1 - c);
            var r0 = new vec4(c + t.x * a.x, t.x * a.y + s * a.z, t.x * a.z - s * a.y, 0);
            var r1 = new vec4(t.y * a.x - s * a.z, c + t.y * a.y, t.y * a.z + s * a.x, 0);
            var r2 = new vec4(t.z * a.x + s * a.y, t.z * a.y - s * a.x, c + t.z * a.z, 0);
            return m * new mat4(r0, r1, r2, new vec4(0, 0, 0, 1));
        }

        public static vec3 normalize(vec3 v)
        {
            return v * (1f / (float)Math.Sqrt(dot(v, v)));
        }

        public static vec3 cross(vec3 a, vec3 b)
        {
            return new vec3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        }

        public static float dot(vec3 a, vec3 b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z;
        }
    }
}
