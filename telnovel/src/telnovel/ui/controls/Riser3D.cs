/*
 * Keeps the OpenGL view of one riser from the data model: a truncated cone mesh plus one child
 * view per nozzle. Four dependency properties are bound one-way to the model's radii, height and
 * distance. A change to a shape property rebuilds the vertex buffers, while a change to distance
 * only redraws, since distance is applied as a translation at render time. Render, JetClip and
 * GetJetMatrix each shift the incoming model matrix along z by Distance and pass that riser frame,
 * with the riser's dimensions, to the nozzle views. The nozzle views follow the model's nozzle
 * collection, and ReassignIDs numbers the riser and its nozzles for colour picking.
 */
using GlmNet;
using SharpGL;
using SharpGL.VertexBuffers;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using telnovel.datamodel;


namespace telnovel.ui.controls
{
    /// <summary>
    /// Derives from DependencyObject so the riser's dimensions can be binding targets whose change
    /// callbacks drive mesh rebuilds.
    /// </summary>
    public class Riser3D : DependencyObject
    {
        private VertexBufferArray _vba;
        private VisualizerControl _vc;
        /// <summary>
        /// One view per model nozzle, keyed by the model object; Dictionary.Add throws if the same
        /// nozzle is added twice.
        /// </summary>
        private Dictionary<Nozzle, Nozzle3D> _nozzledict = new Dictionary<Nozzle, Nozzle3D>();
        public telnovel.datamodel.Riser _riser;
        private OpenGL gl;
        private int _id;
        /// <summary>
        /// Origin of the riser frame in world space, used as the camera focus when this riser is
        /// selected.
        /// </summary>
        public vec3 focuspos;

        /// <summary>
        /// Number of angular segments around the cone; each segment uses 9 vertices, so the mesh
        /// has 288.
        /// </summary>
        private const int slice = 32;
        /// <summary>
        /// Set when a rebuild was asked for while the visualizer suppressed regeneration;
        /// RecurseRebuildVBOs then performs it.
        /// </summary>
        private Boolean _requirevboregen = false;
        /// <summary>
        /// GL buffers created by the last rebuild, kept so the next rebuild can delete them before
        /// making new ones.
        /// </summary>
        private List<VertexBuffer> _buffers = new List<VertexBuffer>();


        public Riser3D(telnovel.datamodel.Riser r, OpenGL gl, VisualizerControl vc)
        {
            _vc = vc;
            _riser = r;
            this.gl = gl;

            foreach (Nozzle n in _riser.Nozzles)
            {
                Nozzle3D nn = new Nozzle3D(n, gl, _vc);
                _nozzledict.Add(n, nn);
            }
            // A weak subscription: the model's collection does not keep a discarded view alive.
            CollectionChangedEventManager.AddHandler(_riser.Nozzles, Nozzles_CollectionChanged);

            // Each binding copies a model property into the matching dependency property, whose
            // change callback then updates the view.
            var bd = new System.Windows.Data.Binding("Radius0");
            bd.Source = r;
            bd.Mode = System.Windows.Data.BindingMode.OneWay;
            BindingOperations.SetBinding(this, Radius0Property, bd);

            bd = new System.Windows.Data.Binding("Radius1");
            bd.Source = r;
            bd.Mode = System.Windows.Data.BindingMode.OneWay;
            BindingOperations.SetBinding(this, Radius1Property, bd);

            bd = new System.Windows.Data.Binding("Height");
            bd.Source = r;
            bd.Mode = System.Windows.Data.BindingMode.OneWay;
            BindingOperations.SetBinding(this, HeightProperty, bd);

            bd = new System.Windows.Data.Binding("Distance");
            bd.Source = r;
            bd.Mode = System.Windows.Data.BindingMode.OneWay;
            BindingOperations.SetBinding(this, DistanceProperty, bd);

            // Without a GL context no mesh is built and Render draws nothing for this riser.
            if (gl != null)
                RegenerateVBO();
        }

        ~Riser3D()
        {
            if (_riser != null)
            {
                _riser.Nozzles.CollectionChanged -= Nozzles_CollectionChanged;
            }
        }

        /// <summary>
        /// A riser item moves the focus only when it is this riser; a nozzle item goes to every
        /// nozzle view, and each view handles the selection or ignores it.
        /// </summary>
        public void SelectOutfallStructure(Object item)
        {
            if (item is telnovel.datamodel.Riser)
            {
                if (_riser == item)
                {
                    _vc.SetFocusPosition(focuspos);
                }
                return;
            }
            else if (item is telnovel.datamodel.Nozzle)
            {
                foreach (Nozzle3D n3d in _nozzledict.Values)
                {
                    n3d.SelectOutfallStructure(item);
                }
            }
        }

        /// <summary>
        /// Numbers depth-first: this riser takes the current id, then each nozzle view continues
        /// from the next one. With id 5 and two plain nozzles the riser gets 5, the nozzles 6 and
        /// 7, and id comes back as 8 for the next caller.
        /// </summary>
        public void ReassignIDs(ref int id, Dictionary<int, Object> idtoobjdict)
        {
            _id = id;
            idtoobjdict[id] = this;
            ++id;
            foreach (Nozzle3D nozzle3D in _nozzledict.Values)
            {
                nozzle3D.ReassignIDs(ref id, idtoobjdict);
            }
        }

        /// <summary>
        /// Bottom radius of the cone, at height 0.
        /// </summary>
        public static readonly DependencyProperty Radius0Property = DependencyProperty.Register("Radius0", typeof(double), typeof(Riser3D), new PropertyMetadata(0d, OnRadius0Changed));
        public double Radius0
        {
            get { return (double)GetValue(Radius0Property); }
            set { SetValue(Radius0Property, value); }
        }
        private static void OnRadius0Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as Riser3D).RegenerateVBO();
        }


        /// <summary>
        /// Top radius of the cone, at height Height.
        /// </summary>
        public static readonly DependencyProperty Radius1Property = DependencyProperty.Register("Radius1", typeof(double), typeof(Riser3D), new PropertyMetadata(0d, OnRadius1Changed));
        public double Radius1
        {
            get { return (double)GetValue(Radius1Property); }
            set { SetValue(Radius1Property, value); }
        }
        private static void OnRadius1Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as Riser3D).RegenerateVBO();
        }

        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(Riser3D), new PropertyMetadata(0d, OnHeightChanged));
        public double Height
        {
            get { return (double)GetValue(HeightProperty); }
            set { SetValue(HeightProperty, value); }
        }
        private static void OnHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as Riser3D).RegenerateVBO();
        }

        public static readonly DependencyProperty DistanceProperty = DependencyProperty.Register("Distance", typeof(double), typeof(Riser3D), new PropertyMetadata(0d, OnDistanceChanged));
        public double Distance
        {
            get { return (double)GetValue(DistanceProperty); }
            set { SetValue(DistanceProperty, value); }
        }

        private static void OnDistanceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as Riser3D).SetDistance();
        }
        /// <summary>
        /// Distance changes no vertices, because Render applies it as a translation, so a redraw is
        /// enough.
        /// </summary>
        public void SetDistance()
        {
            if (_vc != null)
                _vc.Redraw();
        }

        /// <summary>
        /// A Reset event carries no NewItems or OldItems: it empties the dictionary. A move
        /// changes nothing.
        /// </summary>
        private void Nozzles_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                _nozzledict.Clear();
            }
            // A Replace event supplies both lists, so new views are added and the replaced ones
            // removed.
            if (e.NewItems != null && e.Action != NotifyCollectionChangedAction.Move)
            {
                foreach (var n in e.NewItems)
                {
                    Nozzle3D n3d = new Nozzle3D((n as Nozzle), gl, _vc);
                    _nozzledict.Add(n as Nozzle, n3d);
                }
            }
            if (e.OldItems != null && e.Action != NotifyCollectionChangedAction.Move)
            {
                foreach (var n in e.OldItems)
                {
                    _nozzledict.Remove(n as Nozzle);
                }
            }
            if (_vc != null)
                _vc.Redraw();
        }

        /// <summary>
        /// Performs a deferred rebuild if one is pending, then lets every nozzle view do the same.
        /// </summary>
        public void RecurseRebuildVBOs()
        {
            if (_requirevboregen)
                RegenerateVBO();

            foreach (Nozzle3D n3d in _nozzledict.Values)
            {
                n3d.RecurseRebuildVBOs();
            }
        }


        public void Render(mat4 modelmatrix, RenderMode mode, int jetdiskindex)
        {
            // The array is null when there is no GL context or when a rebuild was deferred and has
            // not yet run.
            if (_vba == null)
                return;

            _vba.Bind(gl);

            // The riser frame is the incoming model matrix shifted along its z axis by Distance.
            mat4 riserM = glm.translate(new mat4(modelmatrix[0], modelmatrix[1], modelmatrix[2], modelmatrix[3]), new vec3(0, 0, (float)Distance));
            // focuspos changes only here. SelectOutfallStructure therefore uses the position from
            // the last render.
            focuspos = new vec3(riserM * new vec4(0, 0, 0, 1));

            switch (mode)
            {
                case RenderMode.Normal:
                    {
                        _vc.UseOutfallShader(riserM);
                        break;
                    }
                case RenderMode.Pick:
                    {
                        // encode id into two colour channels for picking
                        _vc.UseOutfallIDShader(riserM).SetUniform3(gl, "id", (float)Math.Floor(_id / 256d) / 255f, (float)Math.Floor((double)_id % 256) / 255f, 0);
                        break;
                    }
            }

            gl.DrawArrays(OpenGL.GL_TRIANGLES, 0, slice * 9);
            _vba.Unbind(gl);

            foreach (var n3d in _nozzledict.Values)
            {
                // Nozzles are drawn in the riser frame and get the riser dimensions so they can
                // place themselves on its surface.
                n3d.Render(riserM, Radius1, Radius0, Height, mode, jetdiskindex);
            }
        }

        public void JetClip(mat4 modelmatrix, vec4 plane, vec3 P, vec3 S, vec3 T, List<Jet3D> jets)
        {
            mat4 riserM = glm.translate(new mat4(modelmatrix[0], modelmatrix[1], modelmatrix[2], modelmatrix[3]), new vec3(0, 0, (float)Distance));

            foreach (var n3d in _nozzledict.Values)
            {
                n3d.JetClip(riserM, Radius1, Radius0, Height, plane, P, S, T, jets);
            }
        }

        /// <summary>
        /// The four bounds are accumulated across all nozzle views, so the caller must seed them
        /// before the call.
        /// </summary>
        public void FindClipplaneRegion(ref float minx, ref float maxx, ref float miny, ref float maxy)
        {
            foreach (var n3d in _nozzledict.Values)
            {
                n3d.FindClipplaneRegion(ref minx, ref maxx, ref miny, ref maxy);
            }            
        }

        /// <summary>
        /// Returns the result of the first nozzle view that claims the jet; when none does, ret is
        /// left unchanged and false is returned.
        /// </summary>
        public Boolean GetJetMatrix(mat4 modelmatrix, telnovel.datamodel.Jet jet, ref mat4 ret)
        {
            mat4 riserM = glm.translate(new mat4(modelmatrix[0], modelmatrix[1], modelmatrix[2], modelmatrix[3]), new vec3(0, 0, (float)Distance));

            mat4 retx = new mat4();
            foreach (var n3d in _nozzledict.Values)
            {
                if(n3d.GetJetMatrix(riserM, jet, ref retx, Radius1, Radius0, Height))
                {
                    ret = retx;
                    return true;
                }
            }
            return false;
        }

        public void RegenerateVBO()
        {
            // Without a GL context no mesh is built.
            if (gl == null) return;
            // While the visualizer suppresses regeneration, only the pending flag is set and the
            // old mesh stays in use.
            if (_vc.SuppressVBORegen) { _requirevboregen = true;  return; }
            _requirevboregen = false;

            if (_vba != null)
            {
                _vba.Delete(gl);
            }
            // Frees the GL buffers of the previous mesh; on the first call the list is empty and
            // the count is 0.
            gl.DeleteBuffers(_buffers.Count, _buffers.Select(b => b.VertexBufferObject).ToArray());
            _buffers.Clear();

            _vba = new VertexBufferArray();
            _vba.Create(gl);
            _vba.Bind(gl);


            // Centre of the top cap. The cone's axis is y, with the base circle at y = 0 and the
            // top circle at y = Height.
            vec3 c = new vec3(0, (float)Height, 0);
            double ang = Math.PI * 2 / slice;
            vec3[] verts = new vec3[slice * 9];
            vec3[] normals = new vec3[slice * 9];

            vec3 prev0 = new vec3((float)Radius1, (float)Height, 0);
            vec3 prev2 = new vec3((float)Radius0, 0, 0);
            // Outward side normal at angle 0, perpendicular to the slant edge (Radius0 - Radius1,
            // -Height). For a cylinder with equal radii it is (1, 0, 0).
            vec3 prevn = glm.normalize(new vec3((float)Height, (float)(Radius0 - Radius1), 0));
            vec3 n0 = new vec3(0, 1, 0);

            // Starts from angle 0 in prev0 and prev2 and runs i from 1 to 32, so the last segment
            // ends at 2π and closes the ring.
            for (int i = 1; i <= slice; ++i)
            {
                double ca = Math.Cos(ang * i);
                double sa = Math.Sin(ang * i);

                vec3 p1 = new vec3((float)Radius1 * (float)ca, (float)Height, (float)Radius1 * (float)sa);
                vec3 p2 = new vec3((float)Radius0 * (float)ca, 0, (float)Radius0 * (float)sa);

                // Vertices 0 to 2 form a top-cap fan triangle. The bottom is left open.
                verts[9 * (i - 1) + 0] = prev0;
                verts[9 * (i - 1) + 1] = c;
                verts[9 * (i - 1) + 2] = p1;

                // Vertices 3 to 8 form the side quad between the previous and current angles as
                // two triangles.
                verts[9 * (i - 1) + 3] = prev0;
                verts[9 * (i - 1) + 4] = p1;
                verts[9 * (i - 1) + 5] = p2;

                verts[9 * (i - 1) + 6] = prev0;
                verts[9 * (i - 1) + 7] = p2;
                verts[9 * (i - 1) + 8] = prev2;

                vec3 T = p2 - p1;
                vec3 B = p1 - c;
                // By the triple-product identity this equals B·|T|² − T·(B·T), which is the radial
                // direction with its component along the slant edge removed. After normalising, it
                // is the outward side normal.
                vec3 n1 = glm.normalize(glm.cross(glm.cross(T, B), T));
                normals[9 * (i - 1) + 0] = n0;
                normals[9 * (i - 1) + 1] = n0;
                normals[9 * (i - 1) + 2] = n0;
                // The previous edge keeps the previous normal, so the shading varies smoothly
                // across each side quad.
                normals[9 * (i - 1) + 3] = prevn;
                normals[9 * (i - 1) + 4] = n1;
                normals[9 * (i - 1) + 5] = n1;
                normals[9 * (i - 1) + 6] = prevn;
                normals[9 * (i - 1) + 7] = n1;
                normals[9 * (i - 1) + 8] = prevn;

                prev0 = p1;
                prev2 = p2;
                prevn = n1;
            }

            VertexBuffer vbo0 = new VertexBuffer();
            vbo0.Create(gl);
            _buffers.Add(vbo0);
            vbo0.Bind(gl);
            // Positions go to vertex attribute 0 and normals to attribute 1, each as 3 floats per
            // vertex, recorded into the bound array so Render only has to bind it.
            vbo0.SetData(gl, 0, verts.SelectMany(v => v.to_array()).ToArray(), false, 3);

            VertexBuffer vbo1 = new VertexBuffer();
            vbo1.Create(gl);
            _buffers.Add(vbo1);
            vbo1.Bind(gl);
            vbo1.SetData(gl, 1, normals.SelectMany(v => v.to_array()).ToArray(), false, 3);
            _vba.Unbind(gl);

            if (_vc != null)
                _vc.Redraw();
        }
    }

}
