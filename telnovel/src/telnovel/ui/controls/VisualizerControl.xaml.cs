using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using GlmNet;

using SharpGL;
using SharpGL.Shaders;
using SharpGL.VertexBuffers;
using SharpGL.WPF;

using seldetro;
using telnovel.datamodel;

namespace telnovel.ui.controls
{
    /// <summary>
    /// The 3D view: one Outfall3D per outfall of App.TheScenario, an orbiting camera, picking,
    /// jet animation and the cut plane section handed on to the CutPlaneControl.
    /// </summary>
    public partial class VisualizerControl : SELDETROControlBase
    {
        OpenGL gl;
        List<Outfall3D> outfalls = new List<Outfall3D>();
        Scenario scenario;

        ShaderProgram outfallshader;
        ShaderProgram outfallidshader;
        ShaderProgram jetshader;
        ShaderProgram jetidshader;

        // The scene keeps an identity model matrix; the camera lives in view and projection.
        mat4 sceneModel = new mat4(new vec4(1, 0, 0, 0), new vec4(0, 1, 0, 0), new vec4(0, 0, 1, 0), new vec4(0, 0, 0, 1));
        mat4 view;
        mat4 projection;
        vec3 target = new vec3(0, 0, 0);
        float yaw = 0.8f;
        float pitch = 0.5f;
        float distance = 100;

        /// <summary>
        /// -1 means no animation is running. Render gets it as it is, and an animation counts it up
        /// from 0.
        /// </summary>
        int jetdiskindex = -1;
        DispatcherTimer animationtimer;
        object animating;
        int animationcount;

        Point downpt;
        Point lastpt;
        bool dragplane = false;
        bool pickpending = false;
        Point pickpt;
        vec4 backupplane;

        bool sectionpending = false;
        float clipminx, clipmaxx, clipminy, clipmaxy;
        VertexBufferArray surfacevba;
        VertexBufferArray clipvba;
        int clipvertexcount;
        VertexBufferArray hovervba;
        /// <summary>
        /// Buffer names of each vertex array BuildVBA makes, so DeleteVBA can free them together
        /// with the array.
        /// </summary>
        Dictionary<VertexBufferArray, uint[]> vbabuffers = new Dictionary<VertexBufferArray, uint[]>();

        /// <summary>
        /// Corners of the section region on the plane: 0 is (minx, miny), 0-&gt;1 runs along the
        /// plane's x and 0-&gt;3 along its y.
        /// </summary>
        public vec3[] clipcorners;

        bool _suppressvboregen = false;
        public bool SuppressVBORegen
        {
            get { return _suppressvboregen; }
            set { _suppressvboregen = value; }
        }

        public VisualizerControl()
        {
            InitializeComponent();
            (Application.Current as App).PropertyChanged += App_PropertyChanged;
        }

        /// <summary>
        /// Changes that move or switch the cut plane, or the ambient condition, redo the section;
        /// selection changes only need a new frame.
        /// </summary>
        private void App_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "TheScenario":
                    SetScenario((Application.Current as App).TheScenario);
                    break;
                case "Clipplane":
                case "IsClipplaneEnabled":
                case "AmbientIndex":
                    ScheduleSection();
                    break;
                case "SelectedJet":
                case "SelectedDiscNum":
                    Redraw();
                    break;
                case "ClipplaneHoverPos":
                    RegenerateHoverVBO();
                    break;
            }
        }

        #region Scene
        /// <summary>
        /// The handler moves from the old outfall collection to the new one, so edits to an old
        /// scenario no longer reach this view.
        /// </summary>
        private void SetScenario(Scenario s)
        {
            if (scenario != null)
            {
                scenario.Outfalls.CollectionChanged -= Outfalls_CollectionChanged;
            }
            scenario = s;
            if (scenario != null)
            {
                scenario.Outfalls.CollectionChanged += Outfalls_CollectionChanged;
            }
            RebuildScene();
        }

        /// <summary>
        /// Outfall3D needs the GL context, so before OpenGL is initialised this only clears the
        /// list; initialisation calls SetScenario again.
        /// </summary>
        private void RebuildScene()
        {
            outfalls.Clear();
            if (gl != null && scenario != null)
            {
                foreach (var o in scenario.Outfalls)
                {
                    outfalls.Add(new Outfall3D(o, gl, this));
                }
            }
            ScheduleSection();
            Redraw();
        }

        private void Outfalls_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Reset (Clear) carries no items, so the whole scene is rebuilt from the collection.
            if (e.Action == NotifyCollectionChangedAction.Reset || gl == null)
            {
                RebuildScene();
                return;
            }
            // A Replace event carries both lists, so the old Outfall3D objects are dropped before
            // the new ones are built.
            if (e.OldItems != null)
            {
                foreach (Outfall o in e.OldItems)
                {
                    outfalls.RemoveAll(o3d => o3d._outfall == o);
                }
            }
            if (e.NewItems != null)
            {
                foreach (Outfall o in e.NewItems)
                {
                    outfalls.Add(new Outfall3D(o, gl, this));
                }
            }
            ScheduleSection();
            Redraw();
        }

        public void RecurseRebuildVBOs()
        {
            foreach (var o in outfalls)
            {
                o.RecurseRebuildVBOs();
            }
            Redraw();
        }

        /// <summary>
        /// Asks for a frame; the host control draws it when WPF next renders.
        /// </summary>
        public void Redraw()
        {
            openGLControl.InvalidateVisual();
        }

        public void SelectOutfallStructure(object item)
        {
            foreach (var o in outfalls)
            {
                o.SelectOutfallStructure(item);
            }
        }

        public void SetFocusPosition(vec3 pos)
        {
            target = pos;
            Redraw();
        }

        public bool GetJetMatrix(Jet jet, ref mat4 ret)
        {
            foreach (var o in outfalls)
            {
                if (o.GetJetMatrix(sceneModel, jet, ref ret))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region OpenGL
        private void openGLControl_OpenGLInitialized(object sender, OpenGLEventArgs args)
        {
            gl = args.OpenGL;
            // The names bound to locations 0, 1 and 2 must match the slots BuildVBA writes
            // positions, normals and concentrations to.
            var attributes = new Dictionary<uint, string> { { 0, "in_Position" }, { 1, "in_Normal" }, { 2, "in_Conc" } };
            outfallshader = LoadShader(@"shaders\outfall.vert", @"shaders\outfall.frag", attributes);
            outfallidshader = LoadShader(@"shaders\outfall.vert", @"shaders\outfallid.frag", attributes);
            jetshader = LoadShader(@"shaders\jet.vert", @"shaders\jet.frag", attributes);
            jetidshader = LoadShader(@"shaders\jet.vert", @"shaders\jetid.frag", attributes);
            gl.Enable(OpenGL.GL_DEPTH_TEST);
            SetScenario((Application.Current as App).TheScenario);
        }

        private ShaderProgram LoadShader(string vert, string frag, Dictionary<uint, string> attributes)
        {
            var program = new ShaderProgram();
            program.Create(gl, ManifestResourceLoader.LoadTextFile(vert), ManifestResourceLoader.LoadTextFile(frag), attributes);
            return program;
        }

        private void openGLControl_Resized(object sender, OpenGLEventArgs args)
        {
            Redraw();
        }

        private void openGLControl_OpenGLDraw(object sender, OpenGLEventArgs args)
        {
            // Clamping to 1 keeps the viewport valid and the aspect w / h finite while the control
            // has no size.
            int w = Math.Max(1, (int)openGLControl.ActualWidth);
            int h = Math.Max(1, (int)openGLControl.ActualHeight);
            gl.Viewport(0, 0, w, h);
            UpdateCamera(w, h);

            // Pick draws the id image into this frame before the clear below, so it is read back
            // but never shown, and it uses the camera just set.
            if (pickpending)
            {
                pickpending = false;
                Pick(w, h);
            }

            gl.ClearColor(0.05f, 0.15f, 0.3f, 1);
            gl.Clear(OpenGL.GL_COLOR_BUFFER_BIT | OpenGL.GL_DEPTH_BUFFER_BIT);
            foreach (var o in outfalls)
            {
                o.Render(sceneModel, RenderMode.Normal, jetdiskindex);
            }

            if ((Application.Current as App).IsClipplaneEnabled)
            {
                if (surfacevba != null)
                {
                    UseOutfallShader(sceneModel);
                    surfacevba.Bind(gl);
                    gl.DrawArrays(OpenGL.GL_LINES, 0, 8);
                    surfacevba.Unbind(gl);
                }
                if (clipvba != null && clipvertexcount > 0)
                {
                    UseJetShader(sceneModel).SetUniform1(gl, "selectedid", -1f);
                    clipvba.Bind(gl);
                    gl.DrawArrays(OpenGL.GL_LINES, 0, clipvertexcount);
                    clipvba.Unbind(gl);
                }
                if (hovervba != null)
                {
                    UseJetShader(sceneModel).SetUniform1(gl, "selectedid", -1f);
                    hovervba.Bind(gl);
                    gl.DrawArrays(OpenGL.GL_LINES, 0, 6);
                    hovervba.Unbind(gl);
                }
            }
        }

        private ShaderProgram UseShader(ShaderProgram program, mat4 model)
        {
            var app = Application.Current as App;
            program.Bind(gl);
            program.SetUniformMatrix4(gl, "projection", projection.to_array());
            program.SetUniformMatrix4(gl, "view", view.to_array());
            program.SetUniformMatrix4(gl, "model", model.to_array());
            // A zero normal with w = -1 keeps every fragment when the cut plane is off.
            vec4 plane = app.IsClipplaneEnabled ? app.Clipplane : new vec4(0, 0, 0, -1);
            program.SetUniform3(gl, "clipnormal", plane.x, plane.y, plane.z);
            program.SetUniform1(gl, "clipw", plane.w);
            return program;
        }

        public ShaderProgram UseOutfallShader(mat4 model) { return UseShader(outfallshader, model); }

        public ShaderProgram UseOutfallIDShader(mat4 model) { return UseShader(outfallidshader, model); }

        public ShaderProgram UseJetShader(mat4 model) { return UseShader(jetshader, model); }

        public ShaderProgram UseJetIDShader(mat4 model) { return UseShader(jetidshader, model); }
        #endregion

        #region Camera
        /// <summary>
        /// Spherical coordinates around the target: yaw 0 and pitch 0 put the eye on +z at the
        /// given distance, and a positive pitch raises it.
        /// </summary>
        private vec3 Eye()
        {
            return target + new vec3((float)(Math.Cos(pitch) * Math.Sin(yaw)), (float)Math.Sin(pitch), (float)(Math.Cos(pitch) * Math.Cos(yaw))) * distance;
        }

        /// <summary>
        /// The side axis is a cross product with world up, which vanishes when looking straight up
        /// or down; the pitch clamp keeps the view short of that.
        /// </summary>
        private void CameraAxes(out vec3 f, out vec3 s, out vec3 u)
        {
            f = glm.normalize(target - Eye());
            s = glm.normalize(glm.cross(f, new vec3(0, 1, 0)));
            u = glm.cross(s, f);
        }

        private void UpdateCamera(int w, int h)
        {
            vec3 f, s, u;
            CameraAxes(out f, out s, out u);
            vec3 eye = Eye();
            // A look-at matrix written column by column: the rotation's rows are s, u and -f, and
            // the last column moves the eye to the origin.
            view = new mat4(new vec4(s.x, u.x, -f.x, 0), new vec4(s.y, u.y, -f.y, 0), new vec4(s.z, u.z, -f.z, 0),
                new vec4(-glm.dot(s, eye), -glm.dot(u, eye), glm.dot(f, eye), 1));
            // Near and far follow the distance at a fixed ratio of 1 to 10000. At distance 100
            // they are 1 and 10000, so depth precision does not change with zoom.
            float near = distance * 0.01f, far = distance * 100f;
            // tan(pi/8) is the half-height of a 45 degree vertical field of view.
            float t = (float)Math.Tan(Math.PI / 8);
            projection = new mat4(new vec4(1 / (t * w / h), 0, 0, 0), new vec4(0, 1 / t, 0, 0),
                new vec4(0, 0, -(far + near) / (far - near), -1), new vec4(0, 0, -2 * far * near / (far - near), 0));
        }

        private Point ToScreen(vec3 p)
        {
            // Clip space to pixels: x goes from -1..1 to 0..width, and y is flipped because screen
            // y grows downwards.
            vec4 c = projection * (view * new vec4(p, 1));
            return new Point((c.x / c.w + 1) * 0.5 * openGLControl.ActualWidth, (1 - c.y / c.w) * 0.5 * openGLControl.ActualHeight);
        }

        private void openGLControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            downpt = lastpt = e.GetPosition(openGLControl);
            // Only Ctrl with no other modifier starts a plane drag, and only while the cut plane
            // is shown.
            dragplane = e.ChangedButton == MouseButton.Left && Keyboard.Modifiers == ModifierKeys.Control && (Application.Current as App).IsClipplaneEnabled;
            if (dragplane)
            {
                // MoveClipPlane measures the whole drag from downpt against this copy, so the
                // plane follows the mouse without adding up small steps.
                BackupClipPlane();
            }
            openGLControl.CaptureMouse();
        }

        private void openGLControl_MouseMove(object sender, MouseEventArgs e)
        {
            Point pt = e.GetPosition(openGLControl);
            double dx = pt.X - lastpt.X, dy = pt.Y - lastpt.Y;
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (dragplane)
                {
                    MoveClipPlane(downpt, pt);
                }
                else
                {
                    // Orbit about the target; the pitch stays short of the poles.
                    yaw -= (float)(dx * 0.01);
                    pitch = (float)Math.Max(-1.5, Math.Min(1.5, pitch + dy * 0.01));
                    Redraw();
                }
            }
            else if (e.RightButton == MouseButtonState.Pressed)
            {
                vec3 f, s, u;
                CameraAxes(out f, out s, out u);
                // Panning scales with the distance, so at distance 100 one pixel moves the target
                // 0.2 units.
                float k = distance * 0.002f;
                target = target + s * (float)(-dx * k) + u * (float)(dy * k);
                Redraw();
            }
            lastpt = pt;
        }

        private void openGLControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            openGLControl.ReleaseMouseCapture();
            Point pt = e.GetPosition(openGLControl);
            // A left click that did not drag picks what lies under the mouse in the next frame.
            if (e.ChangedButton == MouseButton.Left && !dragplane && Math.Abs(pt.X - downpt.X) < 3 && Math.Abs(pt.Y - downpt.Y) < 3)
            {
                pickpt = pt;
                pickpending = true;
                Redraw();
            }
            dragplane = false;
        }

        private void openGLControl_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Each wheel notch of 120 scales the distance by 0.9. Two notches forward give 0.81,
            // two back 1/0.81, and 0.1 is the nearest the camera gets.
            distance = (float)Math.Max(0.1, distance * Math.Pow(0.9, e.Delta / 120.0));
            Redraw();
        }
        #endregion

        #region Picking
        private void Pick(int w, int h)
        {
            // Ids are handed out afresh on every pick and start at 1, so the cleared background,
            // all zeros, finds no object.
            var idtoobj = new Dictionary<int, object>();
            int id = 1;
            foreach (var o in outfalls)
            {
                o.ReassignIDs(ref id, idtoobj);
            }
            gl.ClearColor(0, 0, 0, 0);
            gl.Clear(OpenGL.GL_COLOR_BUFFER_BIT | OpenGL.GL_DEPTH_BUFFER_BIT);
            foreach (var o in outfalls)
            {
                o.Render(sceneModel, RenderMode.Pick, jetdiskindex);
            }
            byte[] pixel = new byte[4];
            // GL rows count from the bottom, so the mouse y is flipped to read the pixel under the
            // click.
            gl.ReadPixels((int)pickpt.X, h - 1 - (int)pickpt.Y, 1, 1, OpenGL.GL_RGBA, OpenGL.GL_UNSIGNED_BYTE, pixel);
            object hit;
            // Red and green hold the object id as high and low byte, so a pixel starting (1, 2) is
            // id 258. Blue and alpha hold the disc, low byte first.
            idtoobj.TryGetValue(pixel[0] * 256 + pixel[1], out hit);
            int disc = pixel[2] + pixel[3] * 256;
            // The selection is set after the frame, outside WPF's render pass.
            Dispatcher.BeginInvoke(new Action(() => SetSelection(hit, disc)));
        }

        /// <summary>
        /// Selects the picked object and its parents; a jet hit (disc &gt; 0) also selects the jet
        /// and its zero-based disc. The background (no hit) clears the selection.
        /// </summary>
        private void SetSelection(object hit, int disc)
        {
            var app = Application.Current as App;
            Outfall outfall = null;
            Riser riser = null;
            Nozzle nozzle = null;
            Jet jet = null;
            if (hit is Outfall3D)
            {
                outfall = (hit as Outfall3D)._outfall;
            }
            else if (hit is Riser3D)
            {
                riser = (hit as Riser3D)._riser;
            }
            else if (hit is Nozzle3D)
            {
                nozzle = (hit as Nozzle3D)._nozzle;
                // A nozzle that hangs straight off an outfall has no riser; its outfall is then
                // taken from the nozzle below.
                riser = nozzle.Parent as Riser;
                if (disc > 0 && (hit as Nozzle3D).Jet3D != null)
                {
                    jet = (hit as Nozzle3D).Jet3D.Jet;
                }
            }
            if (riser != null)
            {
                outfall = riser.Parent as Outfall;
            }
            else if (nozzle != null)
            {
                outfall = nozzle.Parent as Outfall;
            }
            app.SelectedOutfall = outfall;
            app.SelectedRiser = riser;
            app.SelectedNozzle = nozzle;
            // The disc is set before SelectedJet, so it already matches the jet when SelectedJet
            // changes. Disc 1 in the pick image is disc 0 here, and 0 there means no jet.
            if (jet != null)
            {
                app.SelectedDiscNum = disc - 1;
            }
            app.SelectedJet = jet;
        }
        #endregion

        #region Animation
        /// <summary>
        /// Reveals the jets under an Outfall, Riser or Nozzle disc by disc.
        /// </summary>
        public void BeginJetAnimation(object item)
        {
            // Starting a new animation first stops the old one and clears its animating flags.
            if (animationtimer != null)
            {
                EndJetAnimation();
            }
            int maxcount = 0;
            if (item is Outfall)
            {
                (item as Outfall).RecurseSetAnimating(true);
                (item as Outfall).RecurseGetJetMaxDiskCount(ref maxcount);
            }
            else if (item is Riser)
            {
                (item as Riser).RecurseSetAnimating(true);
                (item as Riser).RecurseGetJetMaxDiskCount(ref maxcount);
            }
            else if (item is Nozzle)
            {
                (item as Nozzle).RecurseSetAnimating(true);
                (item as Nozzle).RecurseGetJetMaxDiskCount(ref maxcount);
            }
            else
            {
                return;
            }
            animating = item;
            animationcount = maxcount;
            jetdiskindex = 0;
            animationtimer = new DispatcherTimer();
            // 40 ms per tick is 25 discs a second, so a jet of 50 discs plays for 2 seconds; with
            // no discs the first tick ends it.
            animationtimer.Interval = TimeSpan.FromMilliseconds(40);
            animationtimer.Tick += (s, e) =>
            {
                jetdiskindex++;
                if (jetdiskindex >= animationcount)
                {
                    // This runs inside the tick. Stopping the timer here ends further ticks, and
                    // the Redraw that follows draws with index -1.
                    EndJetAnimation();
                }
                Redraw();
            };
            animationtimer.Start();
            Redraw();
        }

        private void EndJetAnimation()
        {
            animationtimer.Stop();
            animationtimer = null;
            if (animating is Outfall) { (animating as Outfall).RecurseSetAnimating(false); }
            else if (animating is Riser) { (animating as Riser).RecurseSetAnimating(false); }
            else if (animating is Nozzle) { (animating as Nozzle).RecurseSetAnimating(false); }
            animating = null;
            jetdiskindex = -1;
        }
        #endregion

        #region Cut plane
        /// <summary>
        /// Several changes in a row run the section once, after they are all applied.
        /// </summary>
        private void ScheduleSection()
        {
            if (sectionpending) return;
            sectionpending = true;
            // Background priority runs after pending input and rendering, so all property changes
            // made together are in place before the section runs.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                sectionpending = false;
                RegenerateClipplaneVBO();
            }));
        }

        /// <summary>
        /// P is the plane point nearest the origin; S and T are unit axes in the plane. A
        /// horizontal plane takes S = +x and T = -z, others keep T pointing up.
        /// </summary>
        private static bool PlaneAxes(vec4 plane, out vec3 P, out vec3 S, out vec3 T)
        {
            vec3 n = new vec3(plane);
            P = S = T = new vec3(0, 0, 0);
            // A zero normal gives no plane; callers then cut and draw nothing.
            float nn = glm.dot(n, n);
            if (nn == 0) return false;
            // P = -w n / |n|^2: plane (0, 0, 2, -4) gives P = (0, 0, 2), and 2*2 - 4 = 0.
            P = n * (-plane.w / nn);
            // n.y^2 > 0.81 |n|^2 means the normal lies within about 26 degrees of vertical, where
            // crossing with up gives a short, unstable axis. For n = (0, 1, 0) this gives S = (1,
            // 0, 0) and T = (0, 0, -1).
            vec3 a = Math.Abs(n.y) * Math.Abs(n.y) > 0.81f * nn ? new vec3(0, 0, -1) : new vec3(0, 1, 0);
            S = glm.normalize(glm.cross(a, n));
            T = glm.normalize(glm.cross(n, S));
            return true;
        }

        /// <summary>
        /// Cuts every jet with App.Clipplane, hands the section to the running CutPlaneControl and
        /// rebuilds the section lines and the plane outline.
        /// </summary>
        public void RegenerateClipplaneVBO()
        {
            var app = Application.Current as App;
            var jets = new List<Jet3D>();
            // The region stays infinite when nothing is found on the plane; later code tests for
            // that instead of using the values.
            float minx = float.PositiveInfinity, maxx = float.NegativeInfinity;
            float miny = float.PositiveInfinity, maxy = float.NegativeInfinity;
            vec3 P, S, T;
            if (app.IsClipplaneEnabled && app.SelectedAmbientCondition != null && PlaneAxes(app.Clipplane, out P, out S, out T))
            {
                foreach (var o in outfalls)
                {
                    o.JetClip(sceneModel, app.Clipplane, P, S, T, jets);
                }
                foreach (var o in outfalls)
                {
                    o.FindClipplaneRegion(ref minx, ref maxx, ref miny, ref maxy);
                }
                if (!float.IsInfinity(minx) && !float.IsInfinity(maxx) && !float.IsInfinity(miny) && !float.IsInfinity(maxy))
                {
                    clipcorners = new vec3[] { P + S * minx + T * miny, P + S * maxx + T * miny, P + S * maxx + T * maxy, P + S * minx + T * maxy };
                }
            }
            // The bounds are stored even when infinite, so the outline and FillTriangle use the
            // same region as the section just made.
            clipminx = minx;
            clipmaxx = maxx;
            clipminy = miny;
            clipmaxy = maxy;

            if (gl != null)
            {
                var pos = new List<vec3>();
                var conc = new List<vec2>();
                foreach (var jet in jets)
                {
                    foreach (var line in jet.line3)
                    {
                        foreach (var seg in line)
                        {
                            pos.Add(seg.Item1);
                            pos.Add(seg.Item2);
                            // Both ends of a segment carry its one concentration; the second
                            // component is always 0 here.
                            conc.Add(new vec2(ConcToUnit(seg.Item3), 0));
                            conc.Add(new vec2(ConcToUnit(seg.Item3), 0));
                        }
                    }
                }
                vec3 n = new vec3(app.Clipplane);
                // Every vertex takes the plane normal as its normal.
                clipvba = BuildVBA(clipvba, pos, pos.Select(p => n).ToList(), conc);
                // This counts vertices, two per segment, for GL_LINES.
                clipvertexcount = pos.Count;
            }

            // Only the visualizer the CutPlaneControl itself looks up hands on its section.
            var cutplane = GetRunningInstanceOfType(typeof(CutPlaneControl)) as CutPlaneControl;
            if (cutplane != null && GetRunningInstanceOfType(typeof(VisualizerControl)) == this)
            {
                cutplane.RedrawClipProjection(jets, minx, maxx, miny, maxy, clipcorners);
            }
            RegenerateSurfaceClipplaneVBO();
        }

        /// <summary>
        /// The plane's outline: the section region with a tenth as margin, or, with no section,
        /// a square around the camera target as wide as the camera is far.
        /// </summary>
        public void RegenerateSurfaceClipplaneVBO()
        {
            if (gl == null) return;
            var app = Application.Current as App;
            vec3 P, S, T;
            if (!PlaneAxes(app.Clipplane, out P, out S, out T)) return;
            float x0, x1, y0, y1;
            if (!float.IsInfinity(clipminx) && !float.IsInfinity(clipmaxx) && !float.IsInfinity(clipminy) && !float.IsInfinity(clipmaxy))
            {
                // A tenth of the larger side as margin: a region 10 by 4 gets 1 on every side and
                // becomes 12 by 6.
                float m = Math.Max(clipmaxx - clipminx, clipmaxy - clipminy) * 0.1f;
                x0 = clipminx - m; x1 = clipmaxx + m; y0 = clipminy - m; y1 = clipmaxy + m;
            }
            else
            {
                float cx = glm.dot(target - P, S), cy = glm.dot(target - P, T);
                x0 = cx - distance * 0.5f; x1 = cx + distance * 0.5f; y0 = cy - distance * 0.5f; y1 = cy + distance * 0.5f;
            }
            vec3 c0 = P + S * x0 + T * y0, c1 = P + S * x1 + T * y0, c2 = P + S * x1 + T * y1, c3 = P + S * x0 + T * y1;
            // Four edges as eight line-list vertices, matching the 8 drawn in
            // openGLControl_OpenGLDraw.
            var pos = new List<vec3> { c0, c1, c1, c2, c2, c3, c3, c0 };
            vec3 n = new vec3(app.Clipplane);
            surfacevba = BuildVBA(surfacevba, pos, pos.Select(p => n).ToList(), null);
            Redraw();
        }

        private VertexBufferArray BuildVBA(VertexBufferArray old, List<vec3> pos, List<vec3> normals, List<vec2> conc)
        {
            // The old array and its buffers are deleted before new ones are made, so regenerating
            // does not pile up GL objects.
            DeleteVBA(old);
            var vba = new VertexBufferArray();
            vba.Create(gl);
            vba.Bind(gl);
            var buffers = new List<VertexBuffer>();
            var vb = new VertexBuffer();
            vb.Create(gl);
            buffers.Add(vb);
            vb.Bind(gl);
            // Slots 0, 1 and 2 are position, normal and concentration, as bound to the shader
            // names at initialisation; without conc, slot 2 is left unset.
            vb.SetData(gl, 0, pos.SelectMany(v => v.to_array()).ToArray(), false, 3);
            vb = new VertexBuffer();
            vb.Create(gl);
            buffers.Add(vb);
            vb.Bind(gl);
            vb.SetData(gl, 1, normals.SelectMany(v => v.to_array()).ToArray(), false, 3);
            if (conc != null)
            {
                vb = new VertexBuffer();
                vb.Create(gl);
                buffers.Add(vb);
                vb.Bind(gl);
                vb.SetData(gl, 2, conc.SelectMany(v => v.to_array()).ToArray(), false, 2);
            }
            vba.Unbind(gl);
            vbabuffers[vba] = buffers.Select(b => b.VertexBufferObject).ToArray();
            return vba;
        }

        /// <summary>
        /// Deletes a vertex array made by BuildVBA together with its buffers.
        /// </summary>
        private void DeleteVBA(VertexBufferArray vba)
        {
            // Only arrays made by BuildVBA may be passed; the buffer lookup throws for any other.
            if (vba == null) return;
            vba.Delete(gl);
            gl.DeleteBuffers(vbabuffers[vba].Length, vbabuffers[vba]);
            vbabuffers.Remove(vba);
        }

        /// <summary>
        /// The log scale Jet3D colours its tubes with: log10 of the concentration clamped to
        /// [MinConcOrder, 0] and mapped to [0, 1].
        /// </summary>
        private static float ConcToUnit(double conc)
        {
            // With MinConcOrder -6, 1e-3 gives log -3 and (-3 + 6) / 6 = 0.5. Anything at or above
            // 1 gives 1, and 1e-6 or less, 0 included, gives 0. MinConcOrder must be negative for
            // the division.
            int min_conc_order = (Application.Current as App).TheScenario.MinConcOrder;
            double c = Math.Min(Math.Max(Math.Log10(conc), min_conc_order), 0);
            return (float)((c - min_conc_order) / -min_conc_order);
        }

        /// <summary>
        /// A small red cross at the point the CutPlaneControl hovers; an x above 1e10 means none.
        /// </summary>
        private void RegenerateHoverVBO()
        {
            vec3 p = (Application.Current as App).ClipplaneHoverPos;
            DeleteVBA(hovervba);
            hovervba = null;
            if (gl != null && p.x < 1e10f)
            {
                // The arms scale with the camera distance, so the cross keeps its size on screen.
                float d = distance * 0.02f;
                var pos = new List<vec3> { p - new vec3(d, 0, 0), p + new vec3(d, 0, 0), p - new vec3(0, d, 0), p + new vec3(0, d, 0), p - new vec3(0, 0, d), p + new vec3(0, 0, d) };
                hovervba = BuildVBA(null, pos, pos.Select(v => new vec3(0, 1, 0)).ToList(), pos.Select(v => new vec2(1, 0)).ToList());
            }
            Redraw();
        }

        public void BackupClipPlane()
        {
            backupplane = (Application.Current as App).Clipplane;
        }

        /// <summary>
        /// Shifts the backed-up plane along its normal by the part of the screen drag from-&gt;to
        /// that follows the normal's on-screen direction. An empty drag restores the backup,
        /// which runs the section again.
        /// </summary>
        public void MoveClipPlane(Point from, Point to)
        {
            vec3 n = new vec3(backupplane);
            float nn = glm.dot(n, n);
            if (nn == 0) return;
            // p0 is the target dropped onto the plane along its normal; its screen image anchors
            // the drag.
            vec3 p0 = target - n * ((glm.dot(n, target) + backupplane.w) / nn);
            // s1 is where p0 lands after w changes by 1, so dx, dy is the screen motion per unit
            // of w.
            Point s0 = ToScreen(p0), s1 = ToScreen(p0 + n * (1 / nn));
            double dx = s1.X - s0.X, dy = s1.Y - s0.Y;
            // If one unit of w moves 20 pixels right and the drag goes 40 pixels right, k = 40 *
            // 20 / 400 = 2 and w drops by 2.
            double len2 = dx * dx + dy * dy;
            // Before the first frame the camera matrices are empty and len2 is NaN: no move then.
            double k = len2 > 1e-6 ? ((to.X - from.X) * dx + (to.Y - from.Y) * dy) / len2 : 0;
            // A point p0 + k n/|n|^2 lies on n.p + w' = 0 for w' = w - k.
            (Application.Current as App).Clipplane = new vec4(n.x, n.y, n.z, backupplane.w - (float)k);
        }

        /// <summary>
        /// Fills conc (row-major, w by h, row 0 at the section's miny) with the concentration of
        /// the section cut from the jets' outlines, sets area to the covered area in scene units,
        /// and returns the grid coloured by concentration on the jets' log scale. Each outline is a
        /// run of chords (line2); two neighbouring chords span two triangles whose corners carry
        /// the chords' concentrations. Where jets overlap the higher concentration is kept. The
        /// last flag is part of the called signature; no caller sets it and it changes nothing.
        /// </summary>
        public WriteableBitmap RenderClipplaneProjection(int w, int h, List<Jet3D> jets, float[] conc, ref double area, bool flag)
        {
            Array.Clear(conc, 0, conc.Length);
            area = 0;
            if (w <= 0 || h <= 0) return null;
            // Each cell is cw by ch scene units; a region 10 wide at w = 200 gives cells 0.05
            // wide.
            double cw = (clipmaxx - clipminx) / w, ch = (clipmaxy - clipminy) / h;
            foreach (var jet in jets)
            {
                foreach (var line in jet.line2)
                {
                    for (int i = 0; i + 1 < line.Count; i++)
                    {
                        var a = line[i];
                        var b = line[i + 1];
                        // Chord a runs from Item1 to Item2 with concentration Item3. The triangles
                        // (a1, a2, b1) and (b1, a2, b2) cover the strip between chords a and b.
                        FillTriangle(a.Item1, a.Item2, b.Item1, a.Item3, a.Item3, b.Item3, w, h, cw, ch, conc);
                        FillTriangle(b.Item1, a.Item2, b.Item2, b.Item3, a.Item3, b.Item3, w, h, cw, ch, conc);
                    }
                }
            }

            // Cells with no concentration stay 0, which is fully transparent.
            int[] pixels = new int[w * h];
            int covered = 0;
            for (int i = 0; i < conc.Length; i++)
            {
                if (conc[i] > 0)
                {
                    covered++;
                    float t = ConcToUnit(conc[i]);
                    // A blue-green-red ramp: t = 0 is (0, 0, 127), t = 0.5 is (127, 255, 127), and
                    // t = 1 is (127, 0, 0).
                    int r = (int)(255 * Math.Max(0, Math.Min(1, 1.5 - Math.Abs(4 * t - 3))));
                    int g = (int)(255 * Math.Max(0, Math.Min(1, 1.5 - Math.Abs(4 * t - 2))));
                    int bl = (int)(255 * Math.Max(0, Math.Min(1, 1.5 - Math.Abs(4 * t - 1))));
                    // As a little-endian int, 0xAARRGGBB lays out as the bytes B, G, R, A, which
                    // is what Bgra32 expects.
                    pixels[i] = (255 << 24) | (r << 16) | (g << 8) | bl;
                }
            }
            // The area counts whole cells: 200 covered cells of 0.5 by 0.5 give 50.
            area = covered * cw * ch;
            var bmp = new WriteableBitmap(w, h, 96, 96, PixelFormats.Bgra32, null);
            // The stride is 4 bytes per pixel. WPF puts row 0 at the top, so miny shows uppermost.
            bmp.WritePixels(new Int32Rect(0, 0, w, h), pixels, w * 4, 0);
            return bmp;
        }

        /// <summary>
        /// Writes into every grid cell whose centre lies in triangle p0 p1 p2 the concentration
        /// interpolated from its corners, keeping the higher of that and the cell's value.
        /// </summary>
        private void FillTriangle(vec2 p0, vec2 p1, vec2 p2, float c0, float c1, float c2, int w, int h, double cw, double ch, float[] conc)
        {
            // Corners go into cell units, where cell (ix, iy) spans ix..ix+1 and has its centre at
            // ix + 0.5.
            double x0 = (p0.x - clipminx) / cw, y0 = (p0.y - clipminy) / ch;
            double x1 = (p1.x - clipminx) / cw, y1 = (p1.y - clipminy) / ch;
            double x2 = (p2.x - clipminx) / cw, y2 = (p2.y - clipminy) / ch;
            double det = (x1 - x0) * (y2 - y0) - (x2 - x0) * (y1 - y0);
            // A degenerate triangle covers no cell centre and would divide by zero below.
            if (Math.Abs(det) < 1e-12) return;
            // The box is clipped to the grid, so any part of a triangle outside the region is
            // ignored.
            int ix0 = Math.Max(0, (int)Math.Floor(Math.Min(x0, Math.Min(x1, x2))));
            int ix1 = Math.Min(w - 1, (int)Math.Ceiling(Math.Max(x0, Math.Max(x1, x2))));
            int iy0 = Math.Max(0, (int)Math.Floor(Math.Min(y0, Math.Min(y1, y2))));
            int iy1 = Math.Min(h - 1, (int)Math.Ceiling(Math.Max(y0, Math.Max(y1, y2))));
            for (int iy = iy0; iy <= iy1; iy++)
            {
                for (int ix = ix0; ix <= ix1; ix++)
                {
                    double px = ix + 0.5, py = iy + 0.5;
                    // Barycentric weights of the cell centre; the centre is inside when all three
                    // are non-negative.
                    double l1 = ((px - x0) * (y2 - y0) - (x2 - x0) * (py - y0)) / det;
                    double l2 = ((x1 - x0) * (py - y0) - (px - x0) * (y1 - y0)) / det;
                    double l0 = 1 - l1 - l2;
                    // The small tolerance lets a centre on the shared edge of two triangles be
                    // filled by both, so no seam of empty cells appears.
                    if (l0 < -1e-9 || l1 < -1e-9 || l2 < -1e-9) continue;
                    float c = (float)(l0 * c0 + l1 * c1 + l2 * c2);
                    // Keeping the maximum makes the result independent of the order in which jets
                    // and triangles are drawn.
                    if (c > conc[iy * w + ix]) conc[iy * w + ix] = c;
                }
            }
        }
        #endregion
    }
}
