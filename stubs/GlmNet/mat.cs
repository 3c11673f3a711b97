// Stand-in written for this project for the GlmNet library: column-major matrices.
namespace GlmNet
{
    public struct mat3
    {
        vec3 c0, c1, c2;

        public mat3(vec3 c0, vec3 c1, vec3 c2)
        {
            this.c0 = c0;
            this.c1 = c1;
            this.c2 = c2;
        }

        public static vec3 operator *(mat3 m, vec3 v)
        {
            return m.c0 * v.x + m.c1 * v.y + m.c2 * v.z;
        }
    }

    public struct mat4
    {
        vec4 c0, c1, c2, c3;

        /// <summary>Builds the matrix from its four columns.</summary>
        public mat4(vec4 c0, vec4 c1, vec4 c2, vec4 c3)
        {
            this.c0 = c0;
            this.c1 = c1;
            this.c2 = c2;
            this.c3 = c3;
        }

        /// <summary>The column at index.</summary>
        public vec4 this[int column]
        {
            // Only a getter in this stub; GlmNet's mat4 indexer can also set a column.
            get
            {
                switch (column)
                {
                    case 0: return c0;
                    case 1: return c1;
                    case 2: return c2;
                    case 3: return c3;
                    default: throw new System.IndexOutOfRangeException();
                }
            }
        }

        public mat3 to_mat3()
        {
            return new mat3(new vec3(c0), new vec3(c1), new vec3(c2));
        }

        public float[] to_array()
        {
            return new[] { c0.x, c0.y, c0.z, c0.w, c1.x, c1.y, c1.z, c1.w,
                           c2.x, c2.y, c2.z, c2.w, c3.x, c3.y, c3.z, c3.w };
        }

        public static vec4 operator *(mat4 m, vec4 v)
        {
            return m.c0 * v.x + m.c1 * v.y + m.c2 * v.z + m.c3 * v.w;
        }

        public static mat4 operator *(mat4 a, mat4 b)
        {
            return new mat4(a * b.c0, a * b.c1, a * b.c2, a * b.c3);
        }
    }
}
