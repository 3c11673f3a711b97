// Stand-in written for this project for the GlmNet library: the vector structs its callers use.
using System;

namespace GlmNet
{
    public struct vec2
    {
        public float x, y;

        public vec2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public float[] to_array()
        {
            return new[] { x, y };
        }
    }

    public struct vec3 : IEquatable<vec3>
    {
        public float x, y, z;

        public vec3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public vec3(vec4 v)
        {
            x = v.x;
            y = v.y;
            z = v.z;
        }

        public float this[int index]
        {
            // Only a getter in this stub; GlmNet's vec3 indexer can also set a component.
            get
            {
                switch (index)
                {
                    case 0: return x;
                    case 1: return y;
                    case 2: return z;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }

        public float[] to_array()
        {
            return new[] { x, y, z };
        }

        public static vec3 operator +(vec3 a, vec3 b)
        {
            return new vec3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static vec3 operator -(vec3 a, vec3 b)
        {
            return new vec3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static vec3 operator *(vec3 a, float s)
        {
            return new vec3(a.x * s, a.y * s, a.z * s);
        }

        public static vec3 operator *(float s, vec3 a)
        {
            return a * s;
        }

        public bool Equals(vec3 other)
        {
            return x == other.x && y == other.y && z == other.z;
        }

        public override bool Equals(object obj)
        {
            return obj is vec3 && Equals((vec3)obj);
        }

        public override int GetHashCode()
        {
            return x.GetHashCode() ^ (y.GetHashCode() * 397) ^ (z.GetHashCode() * 7919);
        }
    }

    public struct vec4
    {
        public float x, y, z, w;

        public vec4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public vec4(vec3 v, float w)
        {
            x = v.x;
            y = v.y;
            z = v.z;
            this.w = w;
        }

        public float this[int index]
        {
            // Only a getter in this stub; GlmNet's vec4 indexer can also set a component.
            get
            {
                switch (index)
                {
                    case 0: return x;
                    case 1: return y;
                    case 2: return z;
                    case 3: return w;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }

        public static vec4 operator +(vec4 a, vec4 b)
        {
            return new vec4(a.x + b.x, a.y + b.y, a.z + b.z, a.w + b.w);
        }

        public static vec4 operator *(vec4 a, float s)
        {
            return new vec4(a.x * s, a.y * s, a.z * s, a.w * s);
        }
    }
}
