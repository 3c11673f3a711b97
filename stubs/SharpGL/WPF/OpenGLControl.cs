// Plain stand-in for the SharpGL renderer: it draws nothing. The host control raises its
// initialised, resized and draw events with its OpenGL instance so the caller's code runs.
using System;
using System.Windows.Controls;
using System.Windows.Media;

namespace SharpGL.WPF
{
    public class OpenGLEventArgs : EventArgs
    {
        public OpenGLEventArgs(OpenGL gl) { OpenGL = gl; }

        public OpenGL OpenGL { get; private set; }
    }

    public delegate void OpenGLEventHandler(object sender, OpenGLEventArgs args);

    public class OpenGLControl : Border
    {
        private readonly OpenGL gl = new OpenGL();
        private bool initialized = false;

        public event OpenGLEventHandler OpenGLInitialized;
        public event OpenGLEventHandler Resized;
        public event OpenGLEventHandler OpenGLDraw;

        public OpenGLControl()
        {
            Background = Brushes.Black;
            Loaded += (s, e) =>
            {
                if (!initialized)
                {
                    initialized = true;
                    OpenGLInitialized?.Invoke(this, new OpenGLEventArgs(gl));
                    Resized?.Invoke(this, new OpenGLEventArgs(gl));
                }
                InvalidateVisual();
            };
            SizeChanged += (s, e) => { if (initialized) Resized?.Invoke(this, new OpenGLEventArgs(gl)); };
        }

        // A frame is drawn whenever WPF renders the control (InvalidateVisual asks for one).
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            if (initialized) OpenGLDraw?.Invoke(this, new OpenGLEventArgs(gl));
        }
    }
}
