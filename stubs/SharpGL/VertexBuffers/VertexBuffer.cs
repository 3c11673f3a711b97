// Plain stand-in for the SharpGL renderer: it draws nothing. Only the members telnovel calls.
namespace SharpGL.VertexBuffers
{
    public class VertexBuffer
    {
        public void Create(OpenGL gl) { }

        public void Bind(OpenGL gl) { }

        public void SetData(OpenGL gl, uint index, float[] data, bool normalised, int size) { }

        public uint VertexBufferObject { get; private set; }
    }
}
