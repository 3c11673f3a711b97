// Plain stand-in for the SharpGL renderer: it draws nothing. Only the members telnovel calls.
namespace SharpGL
{
    public class OpenGL
    {
        public const uint GL_LINES = 0x0001;
        public const uint GL_TRIANGLES = 0x0004;
        public const uint GL_DEPTH_BUFFER_BIT = 0x0100;
        public const uint GL_COLOR_BUFFER_BIT = 0x4000;
        public const uint GL_DEPTH_TEST = 0x0B71;
        public const uint GL_TEXTURE_2D = 0x0DE1;
        public const uint GL_UNSIGNED_BYTE = 0x1401;
        public const uint GL_RGBA = 0x1908;

        public void Viewport(int x, int y, int width, int height) { }

        public void ClearColor(float red, float green, float blue, float alpha) { }

        public void Clear(uint mask) { }

        public void Enable(uint cap) { }

        public void DrawArrays(uint mode, int first, int count) { }

        public void DrawElements(uint mode, int count, uint[] indices) { }

        public void BindTexture(uint target, uint texture) { }

        public void DeleteBuffers(int n, uint[] buffers) { }

        // Nothing is drawn, so every pixel read back is the cleared background: zeroes.
        public void ReadPixels(int x, int y, int width, int height, uint format, uint type, byte[] pixels)
        {
            System.Array.Clear(pixels, 0, pixels.Length);
        }
    }
}
