// Plain stand-in for the SharpGL renderer: it draws nothing. Only the members telnovel calls.
using System.Collections.Generic;

namespace SharpGL.Shaders
{
    public class ShaderProgram
    {
        public void Create(OpenGL gl, string vertexShaderSource, string fragmentShaderSource, Dictionary<uint, string> attributeLocations) { }

        public void Bind(OpenGL gl) { }

        public void SetUniform1(OpenGL gl, string name, float v1) { }

        public void SetUniform3(OpenGL gl, string name, float v1, float v2, float v3) { }

        public void SetUniformMatrix4(OpenGL gl, string name, float[] m) { }
    }
}
