/*
 * Keeps an OpenGL model of one outfall in step with its data-model object and draws it together
 * with its risers and nozzles. The constructor builds a Riser3D or Nozzle3D for each model item
 * and keeps them in two dictionaries. Collection changes update those dictionaries, and six
 * one-way bindings route dimension and offset changes into RegenerateVBO, which rebuilds either a
 * flat slab or a 32-slice cylinder. Render, JetClip and GetJetMatrix all translate the caller's
 * matrix by the outfall offsets before passing it to the children. When the visualizer suppresses
 * regeneration, a flag defers the rebuild until RecurseRebuildVBOs runs.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;

using GlmNet;

using SharpGL;
using SharpGL.WPF;
using SharpGL.VertexBuffers;

using telnovel.datamodel;

namespace telnovel.ui.controls
{
    /// <summary>
    /// Derives from DependencyObject so the model's dimensions can reach it through WPF bindings
    /// and change callbacks.
    /// </summary>
    public class Outfall3D : DependencyObject
    {
        /// <summary>
        /// Vertex array that holds this outfall's position and normal buffers; it is null until the
        /// first successful RegenerateVBO, and Render draws nothing while it stays null.
        /// </summary>
        VertexBufferArray _vba = null;
        VisualizerControl _vc = null;
        /// <summary>
        /// Pick identifier set by ReassignIDs; Render encodes it into the colour channels in pick
        /// mode.
        /// </summary>
        int _id = 0;
        /// <summary>
        /// Keyed by the model item, so collection removals can find the matching 3D object; a model
        /// item appears at most once because Dictionary.Add throws on a duplicate key.
        /// </summary>
        Dictionary<telnovel.datamodel.Riser, Riser3D> _riserdict = new Dictionary<Riser, Riser3D>();
        Dictionary<telnovel.datamodel.Nozzle,Nozzle3D> _nozzledict = new Dictionary<Nozzle,Nozzle3D>();
        
        public telnovel.datamodel.Outfall _outfall;
        OpenGL gl = null;
        const int slice = 32;
        /// <summary>
        /// Set when a rebuild was asked for while the visualizer suppressed regeneration;
        /// RecurseRebuildVBOs checks it to catch up.
        /// </summary>
        bool _requirevboregen = false;
        /// <summary>
        /// GL buffer objects created by the last RegenerateVBO; they are deleted at the start of
        /// the next one.
        /// </summary>
        List<SharpGL.VertexBuffers.VertexBuffer> _buffers = new List<SharpGL.VertexBuffers.VertexBuffer>();

        /// <summary>
        /// World-space origin of the outfall as of the last Render, used as the camera focus
        /// target.
        /// </summary>
        public vec3 focuspos;

        /// <summary>
        /// gl may be null, in which case no geometry is built; gl is stored before the bindings are
        /// set so that binding-driven change callbacks can already rebuild.
        /// </summary>
        public Outfall3D(telnovel.datamodel.Outfall o, OpenGL gl, VisualizerControl vc)
        {
            this._vc = vc;
            this._outfall = o;
            this.gl = gl;
           
            // Items that are neither Riser nor Nozzle are skipped and get no 3D counterpart.
            foreach(var i in this._outfall.OutFallItems)
            {
                if (i is telnovel.datamodel.Riser)
                {
                    Riser3D rr = new Riser3D(i as telnovel.datamodel.Riser, gl, _vc);
                    _riserdict.Add(i as telnovel.datamodel.Riser, rr);
                }
                else if (i is telnovel.datamodel.Nozzle)
                {
                    Nozzle3D nz = new Nozzle3D(i as telnovel.datamodel.Nozzle, gl, _vc);
                    _nozzledict.Add(i as telnovel.datamodel.Nozzle, nz);
                }
            }
            // A weak subscription: the model's collection does not keep a discarded view alive.
            System.Collections.Specialized.CollectionChangedEventManager.AddHandler(this._outfall.OutFallItems, OutFallItems_CollectionChanged);
            // Each binding is one-way from the model, so edits to the model push into this object
            // and fire the matching change callback; nothing is written back.
            var b = new System.Windows.Data.Binding("Length");
            b.Source = o;
            b.Mode = System.Windows.Data.BindingMode.OneWay;
            System.Windows.Data.BindingOperations.SetBinding(this, Outfall3D.LengthProperty, b);

            b = new System.Windows.Data.Binding("Width");
            b.Source = o;
            b.Mode = System.Windows.Data.BindingMode.OneWay;
            System.Windows.Data.BindingOperations.SetBinding(this, Outfall3D.WidthProperty, b);

            b = new System.Windows.Data.Binding("Diameter");
            b.Source = o;
            b.Mode = System.Windows.Data.BindingMode.OneWay;
            System.Windows.Data.BindingOperations.SetBinding(this, Outfall3D.DiameterProperty, b);

            b = new System.Windows.Data.Binding("Depth");
            b.Source = o;
            b.Mode = System.Windows.Data.BindingMode.OneWay;
            System.Windows.Data.BindingOperations.SetBinding(this, Outfall3D.DepthProperty, b);

            b = new System.Windows.Data.Binding("XOffset");
            b.Source = o;
            b.Mode = System.Windows.Data.BindingMode.OneWay;
            System.Windows.Data.BindingOperations.SetBinding(this, Outfall3D.XOffsetProperty, b);

            b = new System.Windows.Data.Binding("YOffset");
            b.Source = o;
            b.Mode = System.Windows.Data.BindingMode.OneWay;
            System.Windows.Data.BindingOperations.SetBinding(this, Outfall3D.YOffsetProperty, b);
           
            
            // Needed because a change callback fires only when a value differs from its 0.0
            // default; if every bound value is 0, no callback runs and this is the only build.
            if (gl != null)
            {
                this.RegenerateVBO();
            }
        }
        /// <summary>
        /// The constructor subscribes through CollectionChangedEventManager, so this removal finds
        /// no handler; the manager drops the weak entry once this object is collected.
        /// </summary>
        ~Outfall3D()
        {
            if (_outfall != null)
            {
                _outfall.OutFallItems.CollectionChanged -= OutFallItems_CollectionChanged;
            }
        }
        /// <summary>
        /// A matching Outfall moves the camera focus to it; any other Outfall instance is ignored,
        /// and any other item is offered to every riser and nozzle.
        /// </summary>
        public void SelectOutfallStructure(object item)
        {
            if (item is telnovel.datamodel.Outfall)
            {
                if(_outfall == item)
                {
                    _vc.SetFocusPosition(this.focuspos);
                    return;
                }
            }
            else
            {
                foreach (var r in _riserdict.Values)
                {
                    r.SelectOutfallStructure(item);
                }
                foreach (var n in _nozzledict.Values)
                {
                    n.SelectOutfallStructure(item);
                }
            }
        }

        /// <summary>
        /// id assignment.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="idtoobjdict"></param>
        public void ReassignIDs(ref int id, Dictionary<int, object> idtoobjdict)
        {
            // Depth-first numbering: the outfall takes the current id, then each riser and then
            // each nozzle continues from the shared counter. For example, starting at 5 the
            // outfall gets 5 and the first riser starts at 6; the indexer overwrites any existing
            // entry for an id.
            _id = id;
            idtoobjdict[id] = this;
            ++id;
            foreach (var r in _riserdict.Values)
            {
                r.ReassignIDs(ref id, idtoobjdict);
            }
            foreach (var n in _nozzledict.Values)
            {
                n.ReassignIDs(ref id, idtoobjdict);
            }
        }

        
        /// <summary>
        /// Mirrors item additions and removals into the 3D dictionaries. Dictionary.Add throws if
        /// the same model item is added twice. A removed item that was never tracked is ignored.
        /// A clear (Reset) empties them; a move changes neither.
        /// </summary>
        private void OutFallItems_CollectionChanged(object sender, 
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Reset runs first so that any NewItems in the same event are rebuilt into the emptied
            // dictionaries.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                _riserdict.Clear();
                _nozzledict.Clear();
            }
            // Move is excluded because its NewItems and OldItems hold the same objects, and
            // handling them would add an item that is already present.
            if (e.NewItems != null && e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Move)
            {
                foreach (var i in e.NewItems)
                {
                    if (i is telnovel.datamodel.Riser)
                    {
                        Riser3D rr = new Riser3D(i as telnovel.datamodel.Riser, gl, _vc);
                        _riserdict.Add(i as telnovel.datamodel.Riser, rr);
                    }
                    else if (i is telnovel.datamodel.Nozzle)
                    {
                        Nozzle3D nz = new Nozzle3D(i as telnovel.datamodel.Nozzle, gl, _vc);
                        _nozzledict.Add(i as telnovel.datamodel.Nozzle, nz);
                    }
                }
            }
            if (e.OldItems != null && e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Move)
            {
                foreach (var i in e.OldItems)
                {
                    if (i is telnovel.datamodel.Riser)
                    {
                        _riserdict.Remove(i as telnovel.datamodel.Riser);
                    }
                    else if (i is telnovel.datamodel.Nozzle)
                    {
                        _nozzledict.Remove(i as telnovel.datamodel.Nozzle);
                    }
                }
            }
            // Changing children does not touch this outfall's own buffers, so a redraw is all that
            // is needed.
            if (_vc != null)
            {
                _vc.Redraw();
            }
        }

        /// <summary>
        /// recursively rebuild vbos if needed
        /// </summary>
        public void RecurseRebuildVBOs()
        {
            // Rebuilds only what was deferred, then recurses so children can catch up on their own
            // deferred rebuilds.
            if (_requirevboregen)
            {
                this.RegenerateVBO();
            }
            foreach (var kv in _riserdict)
            {
                kv.Value.RecurseRebuildVBOs();
            }
            foreach(var kv in _nozzledict)
            {
                kv.Value.RecurseRebuildVBOs();
            }
        }

        /// <summary>
        /// All six properties share one pattern: a double defaulting to 0.0 whose change callback
        /// rebuilds the geometry.
        /// </summary>
        public static readonly DependencyProperty LengthProperty =
            DependencyProperty.Register("Length", typeof(double), typeof(Outfall3D), 
                new PropertyMetadata(0.0, new PropertyChangedCallback(OnLengthChanged)));
        public double Length
        {
            get { return (double)this.GetValue(LengthProperty); }
            set { this.SetValue(LengthProperty, value); }
        }
        /// <summary>
        /// Any change to Length, Width, Diameter, Depth or the offsets rebuilds the whole mesh,
        /// even though Depth and the offsets only feed the Render translation.
        /// </summary>
        private static void OnLengthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Outfall3D)d).RegenerateVBO();
        }

        public static readonly DependencyProperty WidthProperty =
           DependencyProperty.Register("Width", typeof(double), typeof(Outfall3D),
               new PropertyMetadata(0.0, new PropertyChangedCallback(OnWidthChanged)));
        public double Width
        {
            get { return (double)this.GetValue(WidthProperty); }
            set { this.SetValue(WidthProperty, value); }
        }
        private static void OnWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Outfall3D)d).RegenerateVBO();
        }

        public static readonly DependencyProperty DiameterProperty =
           DependencyProperty.Register("Diameter", typeof(double), typeof(Outfall3D),
               new PropertyMetadata(0.0, new PropertyChangedCallback(OnDiameterChanged)));
        public double Diameter
        {
            get { return (double)this.GetValue(DiameterProperty); }
            set { this.SetValue(DiameterProperty, value); }
        }
        private static void OnDiameterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Outfall3D)d).RegenerateVBO();
        }


        public static readonly DependencyProperty DepthProperty =
           DependencyProperty.Register("Depth", typeof(double), typeof(Outfall3D),
               new PropertyMetadata(0.0, new PropertyChangedCallback(OnDepthChanged)));
        public double Depth
        {
            get { return (double)this.GetValue(DepthProperty); }
            set { this.SetValue(DepthProperty, value); }
        }
        private static void OnDepthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Outfall3D)d).RegenerateVBO();
        }

        public static readonly DependencyProperty XOffsetProperty =
           DependencyProperty.Register("XOffset", typeof(double), typeof(Outfall3D),
               new PropertyMetadata(0.0, new PropertyChangedCallback(OnXOffsetChanged)));
        public double XOffset
        {
            get { return (double)this.GetValue(XOffsetProperty); }
            set { this.SetValue(XOffsetProperty, value); }
        }
        private static void OnXOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Outfall3D)d).RegenerateVBO();
        }

        public static readonly DependencyProperty YOffsetProperty =
           DependencyProperty.Register("YOffset", typeof(double), typeof(Outfall3D),
               new PropertyMetadata(0.0, new PropertyChangedCallback(OnYOffsetChanged)));
        public double YOffset
        {
            get { return (double)this.GetValue(YOffsetProperty); }
            set { this.SetValue(YOffsetProperty, value); }
        }
        private static void OnYOffsetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Outfall3D)d).RegenerateVBO();
        }


        public void RegenerateVBO()
        {
            // Without a GL context there is nothing to build; the flag stays untouched, so a later
            // RecurseRebuildVBOs will not rebuild either.
            if (gl == null) return;
            // While the visualizer batches changes, this only records that a rebuild is owed.
            if(_vc.SuppressVBORegen)
            {
                _requirevboregen = true;
                return;
            }
            _requirevboregen = false;
            // The previous vertex array and its buffers are deleted before new ones are created,
            // so repeated dimension changes do not pile up GL objects.
            if(_vba != null)
            {
                _vba.Delete(gl);
            }
            // On the first call _buffers is empty, so the count passed is 0.
            gl.DeleteBuffers(_buffers.Count, _buffers.Select(b => b.VertexBufferObject).ToArray());
            _buffers.Clear();
            _vba = new VertexBufferArray();
            _vba.Create(gl);
            // The vertex array is bound before the buffers are created, so the attribute setup in
            // SetData is recorded in it and restored by Bind in Render.
            _vba.Bind(gl);

            // Flat outfalls are a thin box of 36 vertices; every other type is a capped cylinder
            // of slice*12 vertices. Render must draw the same counts.
            if (_outfall.Type == OutfallType.Flat)
            {
                // r is half the width and the box runs from z=-r to z=Length+r. For example, Width
                // 2 and Length 10 give x in [-1, 1], z in [-1, 11] and y in [-0.125, 0].
                float r = (float)Width * 0.5f, l = (float)Length + r;
                // Points 0-3 form the top face at y=0, and points 4-7 lie directly below them at
                // one eighth of the half-width.
                vec3[] p = new vec3[] { new vec3(r, 0, -r), new vec3(-r, 0, -r),new vec3(-r, 0, l), new vec3(r, 0, l),
                        new vec3(r, -r*0.125f, -r), new vec3(-r, -r*0.125f, -r),new vec3(-r, -r*0.125f, l), new vec3(r, -r*0.125f, l), };

                // Six faces of two triangles each, in the order top, z=-r end, x=-r side, z=l end,
                // x=+r side, bottom, which matches the order of the normals below.
                vec3[] v = new vec3[]
                {
                    p[0],p[1],p[3],p[3],p[1],p[2],
                    p[0],p[4],p[1],p[1],p[4],p[5],
                    p[1],p[5],p[2],p[2],p[5],p[6],
                    p[2],p[6],p[3],p[3],p[6],p[7],
                    p[3],p[7],p[0],  p[0],p[7],p[4],
                    p[5],p[4],p[6],  p[6],p[4],p[7]
                };
                vec3[] n = new vec3[] { new vec3(0, 1, 0),new vec3(0, 0, -1),new vec3(-1, 0, 0),
                                             new vec3(0, 0, 1),new vec3(1, 0, 0),new vec3(0, -1, 0),};

                // Each face's normal is repeated for its six vertices so the box shades flat per
                // face.
                vec3[] nn = new vec3[]
                {
                    n[0],n[0],n[0],n[0],n[0],n[0],
                    n[1],n[1],n[1],n[1],n[1],n[1],
                    n[2],n[2],n[2],n[2],n[2],n[2],
                    n[3],n[3],n[3],n[3],n[3],n[3],
                    n[4],n[4],n[4],n[4],n[4],n[4],
                    n[5],n[5],n[5],n[5],n[5],n[5]
                };

                var buffer = new SharpGL.VertexBuffers.VertexBuffer();
                buffer.Create(gl);
                _buffers.Add(buffer);
                buffer.Bind(gl);
                // Attribute 0 receives positions as three floats per vertex.
                buffer.SetData(gl, 0, v.SelectMany(s => s.to_array()).ToArray(), false, 3);

                buffer = new SharpGL.VertexBuffers.VertexBuffer ();
                buffer.Create(gl);
                _buffers.Add(buffer);
                buffer.Bind(gl);
                // Attribute 1 receives normals in the same vertex order as the positions.
                buffer.SetData(gl, 1, nn.SelectMany(s => s.to_array()).ToArray(), false, 3);
            }
            else
            {
                // r sets how far the cylinder extends along z beyond Length: half the Width
                // normally, half the Diameter for Rod.
                float r = (float)Width * 0.5f;
                if(_outfall.Type == OutfallType.Rod)
                {
                    r = (float)Diameter * 0.5f;
                }
                // The axis runs from z=-r to z=l. For example, a Rod with Diameter 1 and Length 10
                // gives r=0.5 and spans z from -0.5 to 10.5.
                float l = (float)Length + r;
                // With slice 32, each step is 2π/32, that is 11.25 degrees.
                double theta = 2 * Math.PI / slice;
                vec3 bottomcenter = new vec3(0, 0, -r);
                vec3 topcenter = new vec3(0, 0, l);
                vec3 g_zaxis = new vec3(0, 0, -1);
                vec3 g_zaxisup = new vec3(0, 0, 1);
                vec3 g_xaxis = new vec3(1, 0, 0);
                vec3 g_yaxis = new vec3(0, 1, 0);
                // Added to a bottom ring point to give the matching top ring point, so both rings
                // share x and y.
                vec3 deltavec = topcenter - bottomcenter;

                // The ring radius always comes from Diameter, while r (Width, or Diameter for Rod)
                // only sets how far the ends extend along z.
                float ringr = (float)Diameter*0.5f;
                // prevcos and prevsin hold the cosine and sine of the previous ring angle. They
                // start at angle 0, which is (1, 0), and are advanced at the end of each iteration.
                float prevcos = 1;
                float prevsin = 0;
                
                // 32 slices of 12 vertices give 384 vertices, the count Render passes to
                // DrawArrays.
                vec3[] pp = new vec3[slice * 12];
                vec3[] nn = new vec3[pp.Length];
                // Each slice emits 12 vertices: 3 for the bottom cap, 3 for the top cap and 6 for
                // two side triangles. The loop runs from 1 to slice, so the last edge ends at
                // angle 2π and closes the ring against the angle-0 start held in prevcos/prevsin.
                for(int i=1; i <= slice; ++i)
                {
                    float x = (float)Math.Cos(theta * i);
                    float y = (float)Math.Sin(theta * i);
                    // p0 and p1 are the start and end of this slice's arc on the bottom ring.
                    var p0 = bottomcenter + g_xaxis * prevcos * ringr + g_yaxis * prevsin * ringr;
                    var p1 = bottomcenter + g_xaxis * x * ringr + g_yaxis * y * ringr;

                    pp[(i - 1) * 12 + 0] = bottomcenter;
                    pp[(i - 1) * 12 + 1] = p0;
                    pp[(i - 1) * 12 + 2] = p1;
                    nn[(i - 1) * 12 + 0] = g_zaxis;
                    nn[(i - 1) * 12 + 1] = g_zaxis;
                    nn[(i - 1) * 12 + 2] = g_zaxis;

                    var toppt0 = p0 + deltavec;
                    var toppt1 = p1 + deltavec;

                    // The top cap lists toppt1 before toppt0, the reverse of the bottom cap's
                    // order, so the two caps wind in opposite directions.
                    pp[(i-1) * 12 + 3] = topcenter;
                    pp[(i - 1) * 12 + 4] = toppt1;
                    pp[(i - 1) * 12 + 5] = toppt0;
                    nn[(i - 1) * 12 + 3] = g_zaxisup;
                    nn[(i - 1) * 12 + 4] = g_zaxisup;
                    nn[(i - 1) * 12 + 5] = g_zaxisup;

                    // Two triangles span the side quad between the bottom edge p0-p1 and the top
                    // edge toppt0-toppt1.
                    pp[(i-1) * 12 + 6] = p0;
                    pp[(i-1) * 12 + 7] = p1;
                    pp[(i - 1) * 12 + 8] = toppt0;
                    pp[(i - 1) * 12 + 9] = toppt0;
                    pp[(i - 1) * 12 + 10] = p1;
                    pp[(i - 1) * 12 + 11] = toppt1;
                    // Side normals point radially out at each vertex's own angle, so lighting
                    // interpolates smoothly around the barrel instead of shading per facet.
                    nn[(i - 1) * 12 + 6] = new vec3(prevcos,prevsin,0);
                    nn[(i - 1) * 12 + 7] = new vec3(x, y, 0);
                    nn[(i - 1) * 12 + 8] = new vec3(prevcos,prevsin,0);
                    nn[(i - 1) * 12 + 9] = new vec3(prevcos, prevsin,0);
                    nn[(i - 1) * 12 + 10] = new vec3(x, y,0);
                    nn[(i - 1) * 12 + 11] = new vec3(x, y,0);

                    prevcos = x;
                    prevsin = y;
                }
                

                var buffer = new SharpGL.VertexBuffers.VertexBuffer();
                buffer.Create(gl);
                _buffers.Add(buffer);
                buffer.Bind(gl);
                buffer.SetData(gl, 0, pp.SelectMany(s => s.to_array()).ToArray(), false, 3);


                buffer = new SharpGL.VertexBuffers.VertexBuffer();
                buffer.Create(gl);
                _buffers.Add(buffer);
                buffer.Bind(gl);
                buffer.SetData(gl, 1, nn.SelectMany(s => s.to_array()).ToArray(), false, 3);
            }
         

            // Unbinding keeps later buffer binds by other objects from changing this vertex array.
            _vba.Unbind(gl);

            if(_vc!=null)
            {
                _vc.Redraw();
            }
        }
        /// <summary>
        /// Render the outfall; the outfall pipe position is not in this transform 
        /// Riser position is transformed here
        /// </summary>
        /// <param name="modelmatrix">the cumulative outfall transform</param>
        /// <param name="mode"></param>
        /// <param name="jetdiskindex">if less than 0 then this is a no jet outfall</param>
        public void Render(mat4 modelmatrix, RenderMode mode,int jetdiskindex)
        {
            // Returns early when no geometry was ever built, for example when gl was null; the
            // children are then not drawn either.
            if(_vba == null)
            {
                return;
            }

            _vba.Bind(gl);
            // The offsets are applied in the outfall's local frame: XOffset along x, Depth
            // downward along -y, and YOffset along -z. The same world matrix is passed to every
            // child.
            mat4 world = glm.translate(new mat4(modelmatrix[0], modelmatrix[1], modelmatrix[2], modelmatrix[3]), new vec3((float)this.XOffset, (float)(-this.Depth), (float)(-this.YOffset)));
            // focuspos is refreshed only here, so SelectOutfallStructure focuses on the position
            // from the last render. Before the first render it is the zero vector.
            this.focuspos = new vec3(world * new vec4(0, 0, 0, 1));
            // Modes other than Normal and Pick select no shader here, so the draw uses whatever
            // program is already bound.
            switch (mode)
            {
                case RenderMode.Normal:
                    
                    _vc.UseOutfallShader(world);
                    break;
                case RenderMode.Pick:
                    // The id is split into a high byte in red and a low byte in green. For
                    // example, id 300 gives red 1/255 and green 44/255, so ids up to 65535 stay
                    // distinct.
                    _vc.UseOutfallIDShader(world).SetUniform3(
                        gl, "id",
                        (float)Math.Floor((float)_id / 256) / 255,
                        (float)Math.Floor((float)(_id % 256)) / 255,
                        0.0f);
                    break;
            }

            // The vertex counts must match what RegenerateVBO wrote for the current type.
            if (_outfall.Type == OutfallType.Flat)
            {
                gl.DrawArrays(OpenGL.GL_TRIANGLES, 0, 36);
            }
            else
            {
                gl.DrawArrays(OpenGL.GL_TRIANGLES, 0, slice*12);
            }
           

            _vba.Unbind(gl);
            // Children are drawn after the outfall's own vertex array is unbound, each with its
            // own vertex arrays.
            foreach (var r in _riserdict.Values)
            {
                r.Render(world, mode, jetdiskindex);
            }
            foreach(var n in _nozzledict.Values)
            {
                // Nozzles receive the outfall's world matrix plus three fixed arguments, 0, 0 and
                // 1.
                n.Render(world, 0,0,1, mode, jetdiskindex);
            }
           
        }
        /// <summary>
        /// jet clipping plane. modelmatrix is the cumulative outfall transform
        /// </summary>
        /// <param name="modelmatrix"></param>
        /// <param name="plane"></param>
        /// <param name="P"></param>
        /// <param name="S"></param>
        /// <param name="T"></param>
        /// <param name="jets"></param>
        public void JetClip(mat4 modelmatrix, vec4 plane, vec3 P, vec3 S, vec3 T, List<Jet3D> jets)
        {
            // Uses the same offset translation as Render, so clipping lines up with what is drawn.
            mat4 localmat = glm.translate(new mat4(modelmatrix[0], modelmatrix[1], modelmatrix[2], modelmatrix[3]), new vec3((float)this.XOffset, (float)(-this.Depth), (float)(-this.YOffset)));

            foreach (var r in _riserdict.Values)
            {
                r.JetClip(localmat, plane, P, S, T, jets);
            }

            foreach (var n in _nozzledict.Values)
            {
                n.JetClip(localmat, 0, 0, 1,plane, P, S, T, jets);
            }

        }
        /// <summary>
        /// Passes the same four bounds by reference through every riser and then every nozzle, so
        /// the result is whatever the children leave in them; the caller supplies the starting
        /// values.
        /// </summary>
        public void FindClipplaneRegion(ref float minx, ref float maxx, ref float miny, ref float maxy)
        {
            foreach (var r in _riserdict.Values)
            {
                r.FindClipplaneRegion( ref minx, ref maxx,ref miny,ref maxy);
            }
            foreach(var n in _nozzledict.Values)
            {
                n.FindClipplaneRegion(ref minx, ref maxx, ref miny, ref maxy);
            }
           
        }



        /// <summary>
        /// outfall model matrix times its related model matrices to derive jet's model matrix
        /// modelmatrix is the outfall transformation
        /// </summary>
        /// <param name="jet"></param>
        /// <returns></returns>
        public bool GetJetMatrix(mat4 modelmatrix, telnovel.datamodel.Jet jet, ref mat4 ret)
        {
            // Builds the same translated frame as Render, so the jet matrix a child returns is in
            // world space.
            mat4 world = glm.translate(new mat4(modelmatrix[0], modelmatrix[1], modelmatrix[2], modelmatrix[3]), new vec3((float)this.XOffset, (float)(-this.Depth), (float)(-this.YOffset)));
            // The first child that claims the jet wins, and risers are searched before nozzles.
            foreach (var r in _riserdict.Values)
            {
                mat4 mm = default(mat4);
                if (r.GetJetMatrix(world, jet, ref mm))
                {
                    ret = mm;
                    return true;
                }
            }
            foreach (var n in _nozzledict.Values)
            {
                mat4 mm = default(mat4);
                if (n.GetJetMatrix(world, jet, ref mm, 0, 0, 1))
                {
                    ret = mm;
                    return true;
                }
            }

            // No child owns the jet, and ret is left as the caller passed it.
            return false;
        }
    }
}
