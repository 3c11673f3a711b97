/*
 * Builds and draws a ring-shaped nozzle mesh for one datamodel Nozzle with SharpGL, and owns a
 * Jet3D for that nozzle's jet. The constructor binds six nozzle properties one way onto dependency
 * properties. Angle, port height and diameter changes rebuild the vertex buffers, a distance
 * change only redraws, and a jet change replaces the Jet3D. Render, JetClip and GetJetMatrix place
 * the nozzle the same way, then pass the rotated nozzle position to the Jet3D. While the
 * VisualizerControl suppresses regeneration, a flag defers the rebuild until RecurseRebuildVBOs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SharpGL;
using SharpGL.Shaders;
using GlmNet;

namespace telnovel.ui.controls {
    public class Nozzle3D : DependencyObject {
        /// <summary>
        /// Null until RegenerateVBO runs with a GL context; until then Render draws nothing.
        /// </summary>
        SharpGL.VertexBuffers.VertexBufferArray _vba;
        VisualizerControl _vc;
        public telnovel.datamodel.Nozzle _nozzle;
        SharpGL.OpenGL gl;
        /// <summary>
        /// Picking number set by ReassignIDs and encoded into the pick shader color.
        /// </summary>
        int _id;
        Jet3D _jet3d;
        vec3 _focuspos;

        /// <summary>
        /// Segments around the ring. Each segment contributes 18 vertices (three quads of two
        /// triangles), so the buffers hold 18 * 16 = 288 vertices.
        /// </summary>
        const int slice = 16;

        /// <summary>
        /// Set when a rebuild was skipped during suppression, so RecurseRebuildVBOs can redo it
        /// later.
        /// </summary>
        bool _requirevboregen;
        /// <summary>
        /// Buffers created by RegenerateVBO, kept so the next rebuild can delete them.
        /// </summary>
        List<SharpGL.VertexBuffers.VertexBuffer> _buffers = new List<SharpGL.VertexBuffers.VertexBuffer>();


        public Nozzle3D(telnovel.datamodel.Nozzle n, SharpGL.OpenGL gl, VisualizerControl vc) {
            _vc = vc;
            _nozzle = n;
            // gl and _vc are assigned before the bindings because setting a binding can fire the
            // change callbacks at once, and those callbacks use both.
            this.gl = gl;
            System.Windows.Data.Binding b;
            b = new System.Windows.Data.Binding("Jet");
            b.Source = n;
            b.Mode = System.Windows.Data.BindingMode.OneWay;
            System.Windows.Data.BindingOperations.SetBinding(this, Nozzle3D.JetProperty, b);
            b = new System.Windows.Data.Binding("VAngle");
            b.Source = n;
            b.Mode = System.Windows.Data.BindingMode.OneWay;
            System.Windows.Data.BindingOperations.SetBinding(this, Nozzle3D.VAngleProperty, b);
            b = new System.Windows.Data.Binding("HAngle");
            b.Source = n;
            b.Mode = System.Windows.Data.BindingMode.OneWay;
            System.Windows.Data.BindingOperations.SetBinding(this, Nozzle3D.HAngleProperty, b);
            b = new System.Windows.Data.Binding("PortHeight");
            b.Source = n;
            b.Mode = System.Windows.Data.BindingMode.OneWay;
            System.Windows.Data.BindingOperations.SetBinding(this, Nozzle3D.PortHeightProperty, b);
            b = new System.Windows.Data.Binding("Diameter");
            b.Source = n;
            b.Mode = System.Windows.Data.BindingMode.OneWay;
            System.Windows.Data.BindingOperations.SetBinding(this, Nozzle3D.DiameterProperty, b);
            b = new System.Windows.Data.Binding("Distance");
            b.Source = n;
            b.Mode = System.Windows.Data.BindingMode.OneWay;
            System.Windows.Data.BindingOperations.SetBinding(this, Nozzle3D.DistanceProperty, b);

            // Change callbacks fire only when a bound value differs from its default, so this
            // build makes sure a mesh exists even if none did.
            if (gl != null)
                RegenerateVBO();
        }

        ~Nozzle3D() {
        }

        public Jet3D Jet3D { get { return _jet3d; } set {
                _jet3d = value;
            } }
        #region Jet
        public static readonly DependencyProperty JetProperty = DependencyProperty.Register("Jet", typeof(telnovel.datamodel.Jet), typeof(Nozzle3D), new PropertyMetadata(null, OnJetChanged));
        public telnovel.datamodel.Jet Jet { get { return (telnovel.datamodel.Jet)GetValue(JetProperty); } set { SetValue(JetProperty, value); } }
        private static void OnJetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            (d as Nozzle3D).SetJet(e.NewValue as telnovel.datamodel.Jet);
        }
        /// <summary>
        /// A null jet clears Jet3D, and Render, JetClip and GetJetMatrix then skip the jet. A
        /// non-null jet gets a fresh Jet3D each time.
        /// </summary>
        public void SetJet(telnovel.datamodel.Jet jet) {
            if (jet != null) {
                this.Jet3D = new Jet3D(jet, this.gl, _vc);
            } else {
                this.Jet3D = null;
            }
        }
        #endregion

        #region HAngle
        public static readonly DependencyProperty HAngleProperty = DependencyProperty.Register("HAngle", typeof(double), typeof(Nozzle3D), new PropertyMetadata(0.0, OnHAngleChanged));
        public double HAngle { get { return (double)GetValue(HAngleProperty); } set { SetValue(HAngleProperty, value); } }
        private static void OnHAngleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            (d as Nozzle3D).RegenerateVBO();
        }
        #endregion

        #region VAngle
        public static readonly DependencyProperty VAngleProperty = DependencyProperty.Register("VAngle", typeof(double), typeof(Nozzle3D), new PropertyMetadata(0.0, OnVAngleChanged));
        public double VAngle { get { return (double)GetValue(VAngleProperty); } set { SetValue(VAngleProperty, value); } }
        private static void OnVAngleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            (d as Nozzle3D).RegenerateVBO();
        }
        #endregion

        #region PortHeight
        public static readonly DependencyProperty PortHeightProperty = DependencyProperty.Register("PortHeight", typeof(double), typeof(Nozzle3D), new PropertyMetadata(0.0, OnPortHeightChanged));
        public double PortHeight { get { return (double)GetValue(PortHeightProperty); } set { SetValue(PortHeightProperty, value); } }
        private static void OnPortHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            (d as Nozzle3D).RegenerateVBO();
        }
        #endregion

        #region Diameter
        public static readonly DependencyProperty DiameterProperty = DependencyProperty.Register("Diameter", typeof(double), typeof(Nozzle3D), new PropertyMetadata(0.0, OnDiameterChanged));
        public double Diameter { get { return (double)GetValue(DiameterProperty); } set { SetValue(DiameterProperty, value); } }
        private static void OnDiameterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            (d as Nozzle3D).RegenerateVBO();
        }
        #endregion

        #region Distance
        public static readonly DependencyProperty DistanceProperty = DependencyProperty.Register("Distance", typeof(double), typeof(Nozzle3D), new PropertyMetadata(0.0, OnDistanceChanged));
        public double Distance { get { return (double)GetValue(DistanceProperty); } set { SetValue(DistanceProperty, value); } }
        private static void OnDistanceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            (d as Nozzle3D).SetDistance();
        }

        /// <summary>
        /// Distance only enters the transform built in Render, so the mesh needs no rebuild, only a
        /// redraw.
        /// </summary>
        public void SetDistance() {
            if (_vc != null) {
                _vc.Redraw();
            }
        }
        #endregion

        /// <summary>
        /// The jet receives the same number as the nozzle. Example: with id 5 the nozzle and its
        /// jet use 5, dictionary entry 5 points to this nozzle, and the caller's counter ends at 6.
        /// </summary>
        public void ReassignIDs(ref int id, Dictionary<int, object> idtoobjdict) {
            _id = id;
            idtoobjdict[id] = this;
            if (this.Jet3D != null) {
                this.Jet3D.ReassignIDs(id);
            }
            id++;
        }

        public void SelectOutfallStructure(object item) {
            // Matches only this exact nozzle instance. The focus uses the position cached by the
            // last Render.
            if (item is telnovel.datamodel.Nozzle && _nozzle == item) {
                _vc.SetFocusPosition(_focuspos);
            }
        }

        public void Render(mat4 modelmatrix, double topr, double botr, double height, RenderMode mode, int jetdiskindex) {
            if (_vba == null) return;

            _vba.Bind(gl);

            // Radius at the port is interpolated linearly between bottom and top, and height must
            // be non-zero. Example: height 10, PortHeight 2.5, topr 1, botr 3 gives a = 0.25 and r
            // = 0.25 + 2.25 = 2.5.
            double a = PortHeight / height;
            double r = a * topr + (1 - a) * botr;

            mat4 pos = new mat4(modelmatrix[0], modelmatrix[1], modelmatrix[2], modelmatrix[3]);
            // As in JetClip, only a nozzle on an outfall is moved along it by Distance.
            if (_nozzle.Parent is telnovel.datamodel.Outfall) {
                pos = glm.translate(pos, new vec3(0, 0, (float)Distance));
            }
            // Degrees are converted to radians, so an HAngle of 90 turns by π/2.
            mat4 rotatemat = glm.rotate(pos, (float)(HAngle / 180 * Math.PI), new vec3(0, 1, 0));

            // The nozzle is rotated by HAngle about Y, moved out to radius r at PortHeight, then
            // tilted by VAngle about Z in its own frame.
            mat4 trans = glm.rotate(glm.translate(rotatemat, new vec3((float)r, (float)PortHeight, 0)), (float)(VAngle / 180 * Math.PI), new vec3(0, 0, 1));
            // The world-space nozzle origin is cached here so that SelectOutfallStructure can
            // focus the camera on it. It stays stale until the nozzle is drawn once.
            _focuspos = new vec3(trans * new vec4(0, 0, 0, 1));

            switch (mode) {
                case RenderMode.Normal:
                    _vc.UseOutfallShader(trans);
                    break;
                case RenderMode.Pick:
                    // The high byte of the id goes into red and the low byte into green, each
                    // scaled by 1/255, so ids 0 to 65535 get distinct colors. Example: id 300
                    // gives red 1/255 and green 44/255.
                    _vc.UseOutfallIDShader(trans).SetUniform3(gl, "id", (float)Math.Floor(_id / 256.0) / 255.0f, (float)Math.Floor((double)(_id % 256)) / 255.0f, 0.0f);
                    break;
            }
            // The count must match the 18 * slice vertices written by RegenerateVBO.
            gl.DrawArrays(OpenGL.GL_TRIANGLES, 0, 18 * slice);
            _vba.Unbind(gl);

            // The jet base is the nozzle point turned only by the 3x3 part of rotatemat, without
            // its translation. Jet3D therefore gets it as an offset next to pos. VAngle is not
            // applied here, and the jet receives HAngle instead.
            vec3 nozzpos = new vec3((float)r, (float)PortHeight, 0);
            vec3 jpos = rotatemat.to_mat3() * nozzpos;

            if (this.Jet3D != null) {
                this.Jet3D.Render(pos, jpos, mode, jetdiskindex, HAngle);
            }
        }

        /// <summary>
        /// Places the nozzle as Render does but draws nothing. The clip data is passed unchanged to
        /// the Jet3D, which is appended to jets only when present.
        /// </summary>
        public void JetClip(mat4 modelmatrix, double topr, double botr, double height, vec4 plane, vec3 P, vec3 S, vec3 T, List<Jet3D> jets) {
            double a = PortHeight / height;
            double r = a * topr + (1 - a) * botr;

            mat4 pos = new mat4(modelmatrix[0], modelmatrix[1], modelmatrix[2], modelmatrix[3]);

            if (_nozzle.Parent is telnovel.datamodel.Outfall) {
                pos = glm.translate(pos, new vec3(0, 0, (float)Distance));
            }

            mat4 rotatemat = glm.rotate(pos, (float)(HAngle / 180 * Math.PI), new vec3(0, 1, 0));

            vec3 nozzpos = new vec3((float)r, (float)PortHeight, 0);
            vec3 jpos = rotatemat.to_mat3() * nozzpos;

            if (this.Jet3D != null) {
                this.Jet3D.JetClip(pos, jpos, plane, P, S, T);
                jets.Add(this.Jet3D);
            }
        }

        public void FindClipplaneRegion(ref float minx, ref float maxx, ref float miny, ref float maxy) {
            // Without a jet the bounds stay as passed in.
            if (this.Jet3D != null)
                this.Jet3D.FindClipplaneRegion(ref minx, ref maxx, ref miny, ref maxy);
        }

        /// <summary>
        /// Returns true and sets ret only when this nozzle's Jet3D holds the given jet instance;
        /// otherwise ret is left untouched.
        /// </summary>
        public bool GetJetMatrix(mat4 modelmatrix, telnovel.datamodel.Jet jet, ref mat4 ret, double topr, double botr, double height) {
            double a = PortHeight / height;
            double r = a * topr + (1 - a) * botr;

            mat4 pos = new mat4(modelmatrix[0], modelmatrix[1], modelmatrix[2], modelmatrix[3]);
            // As in JetClip, only a nozzle on an outfall is moved along it by Distance.
            if (_nozzle.Parent is telnovel.datamodel.Outfall) {
                pos = glm.translate(pos, new vec3(0, 0, (float)Distance));
            }
            mat4 rotatemat = glm.rotate(pos, (float)(HAngle / 180 * Math.PI), new vec3(0, 1, 0));
            vec3 nozzpos = new vec3((float)r, (float)PortHeight, 0);
            vec3 jpos = rotatemat.to_mat3() * nozzpos;
            mat4 retfound = default(mat4);
            if (this.Jet3D != null && this.Jet3D.Jet == jet) {
                this.Jet3D.GetJetMatrix(pos, jet, ref retfound, jpos);
                ret = retfound;
                return true;
            }
            return false;
        }

        public void RecurseRebuildVBOs() {
            // Rebuilds only when an earlier RegenerateVBO was deferred, then lets the jet do the
            // same.
            if (_requirevboregen) {
                RegenerateVBO();
            }
            if (this.Jet3D != null) {
                this.Jet3D.RecurseRebuildVBOs();
            }
        }

        public void RegenerateVBO() {
            // Without a GL context no geometry is built.
            if (gl == null) return;
            // While suppression is on, the rebuild is only recorded for RecurseRebuildVBOs.
            if (_vc.SuppressVBORegen) {
                _requirevboregen = true;
                return;
            }
            _requirevboregen = false;

            // The old GPU array and its buffers are released before new ones are created, so
            // repeated angle or diameter changes do not pile up buffers.
            if (_vba != null) _vba.Delete(gl);
            gl.DeleteBuffers(_buffers.Count, _buffers.Select(b => b.VertexBufferObject).ToArray());
            _buffers.Clear();
            _vba = new SharpGL.VertexBuffers.VertexBufferArray();
            _vba.Create(gl);
            _vba.Bind(gl);

            // The ring spans x from -w to w, with inner radius D/2 and outer radius D/2 + D/10.
            // Example: Diameter 0.2 gives x from -0.1 to 0.1, inner radius 0.1 and outer radius
            // 0.12.
            float w = (float)Diameter * 0.5f;
            float h = (float)Diameter * 0.1f;

            // Angle step per segment: 2π/16, that is 22.5 degrees.
            double dh = Math.PI * 2 / slice;
            float rstart1 = (float)Diameter * 0.5f;
            float rstart2 = (float)Diameter * 0.5f + h;

            vec3[] vertices = new vec3[18 * slice];
            vec3[] normals = new vec3[18 * slice];

            // The starting edge lies at angle 0 in the YZ plane, with its corners at y equal to
            // the radius and z = 0. ntl points outward and ntr points inward.
            vec3 tl = new vec3(-w, rstart2, 0);
            vec3 tr = new vec3(w, rstart2, 0);
            vec3 br = new vec3(w, rstart1, 0);
            vec3 bl = new vec3(-w, rstart1, 0);
            vec3 ntl = new vec3(0, 1, 0);
            vec3 ntr = new vec3(0, -1, 0);
            vec3 nstart = new vec3(1, 0, 0);

            // Each pass spans from the previous angle to dh*i. At i = slice the angle reaches 2π,
            // which closes the ring on the starting edge.
            for (int i = 1; i <= slice; i++) {
                double c = Math.Cos(dh * i);
                double s = Math.Sin(dh * i);
                var tlnew = new vec3(-w, rstart2 * (float)c, rstart2 * (float)s);
                var trnew = new vec3(w, rstart2 * (float)c, rstart2 * (float)s);
                var brnew = new vec3(w, rstart1 * (float)c, rstart1 * (float)s);
                var blnew = new vec3(-w, rstart1 * (float)c, rstart1 * (float)s);
                var ntlnew = new vec3(0, (float)c, (float)s);
                var ntrnew = new vec3(0, (float)-c, (float)-s);

                // First six vertices: the outer surface quad at the larger radius, between the
                // previous and the new edge.
                vertices[(i - 1) * 18 + 0] = tl;
                vertices[(i - 1) * 18 + 1] = tlnew;
                vertices[(i - 1) * 18 + 2] = tr;
                vertices[(i - 1) * 18 + 3] = tr;
                vertices[(i - 1) * 18 + 4] = tlnew;
                vertices[(i - 1) * 18 + 5] = trnew;

                // Next six: the annular face at x = +w between the two radii. Only this +X face is
                // generated.
                vertices[(i - 1) * 18 + 6] = trnew;
                vertices[(i - 1) * 18 + 7] = brnew;
                vertices[(i - 1) * 18 + 8] = tr;
                vertices[(i - 1) * 18 + 9] = tr;
                vertices[(i - 1) * 18 + 10] = brnew;
                vertices[(i - 1) * 18 + 11] = br;

                // Last six: the inner surface quad at the smaller radius.
                vertices[(i - 1) * 18 + 12] = blnew;
                vertices[(i - 1) * 18 + 13] = bl;
                vertices[(i - 1) * 18 + 14] = brnew;
                vertices[(i - 1) * 18 + 15] = brnew;
                vertices[(i - 1) * 18 + 16] = bl;
                vertices[(i - 1) * 18 + 17] = br;

                // Outer-surface normals point radially outward, following each vertex's angle.
                normals[(i - 1) * 18 + 0] = ntl;
                normals[(i - 1) * 18 + 1] = ntlnew;
                normals[(i - 1) * 18 + 2] = ntl;
                normals[(i - 1) * 18 + 3] = ntl;
                normals[(i - 1) * 18 + 4] = ntlnew;
                normals[(i - 1) * 18 + 5] = ntlnew;

                // The whole +X face shares the constant normal (1, 0, 0).
                normals[(i - 1) * 18 + 6] = nstart;
                normals[(i - 1) * 18 + 7] = nstart;
                normals[(i - 1) * 18 + 8] = nstart;
                normals[(i - 1) * 18 + 9] = nstart;
                normals[(i - 1) * 18 + 10] = nstart;
                normals[(i - 1) * 18 + 11] = nstart;

                // Inner-surface normals point radially inward.
                normals[(i - 1) * 18 + 12] = ntrnew;
                normals[(i - 1) * 18 + 13] = ntr;
                normals[(i - 1) * 18 + 14] = ntrnew;
                normals[(i - 1) * 18 + 15] = ntrnew;
                normals[(i - 1) * 18 + 16] = ntr;
                normals[(i - 1) * 18 + 17] = ntr;

                // The new edge becomes the previous edge for the next segment.
                tl = tlnew;
                tr = trnew;
                br = brnew;
                bl = blnew;
                ntl = ntlnew;
                ntr = ntrnew;
            }

            // Positions go to attribute 0 and normals to attribute 1, three floats each. The
            // vertex array is bound while they are set, so both attach to it.
            SharpGL.VertexBuffers.VertexBuffer vb = new SharpGL.VertexBuffers.VertexBuffer();
            vb.Create(gl);
            _buffers.Add(vb);
            vb.Bind(gl);
            vb.SetData(gl, 0, vertices.SelectMany(v => v.to_array()).ToArray(), false, 3);

            SharpGL.VertexBuffers.VertexBuffer nb = new SharpGL.VertexBuffers.VertexBuffer();
            nb.Create(gl);
            _buffers.Add(nb);
            nb.Bind(gl);
            nb.SetData(gl, 1, normals.SelectMany(v => v.to_array()).ToArray(), false, 3);


            this._vba.Unbind(gl);

            // Triggers a redraw so the new mesh appears.
            if (_vc != null) {
                _vc.Redraw();
            }
        }
    }
}
