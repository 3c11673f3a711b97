// Plain stand-in for the SharpGL renderer: it draws nothing. Only the members telnovel calls.
namespace SharpGL.VertexBuffers
{
    public class VertexBufferArray
    {
        public void Create(OpenGL gl) { }

        public void Delete(OpenGL gl) { }

        public void Bind(OpenGL gl) { }

        public void Unbind(OpenGL gl) { }
    }
}
