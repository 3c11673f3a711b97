/*
 * Builds and draws a jet as a tube of 32-sided rings through its discs, and cuts that tube with a
 * clip plane into polylines. RegenerateVBO turns the discs into one indexed mesh, ring after ring
 * plus an end cap. Render draws the whole mesh, or while animating only the segments up to one
 * disc followed by a cap that RegenerateCapVBO builds for that disc. JetClip and JetClip1 each
 * walk the discs in order and place every disc in world space with the same ambient-direction
 * rotation Render uses. They push chord segments into pending lists, which CollectLoopPoints
 * closes into polylines in line3 (world) and line2 (plane coordinates), and FindClipplaneRegion
 * then reads line2 for its 2D bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SharpGL;
// ReSharper disable InconsistentNaming
using GlmNet;

namespace telnovel.ui.controls
{
    public class Jet3D
    {
        /// <summary>
        /// Tube mesh vertex array, replaced on every RegenerateVBO; Render draws nothing while it
        /// is null.
        /// </summary>
        private SharpGL.VertexBuffers.VertexBufferArray _vba;
        /// <summary>
        /// Vertex array for the single-disc cap drawn while animating; RegenerateCapVBO rebuilds it
        /// on each animated Render call.
        /// </summary>
        private SharpGL.VertexBuffers.VertexBufferArray _vbaCap;
        private readonly VisualizerControl _vc;
        private readonly telnovel.datamodel.Jet _jet;
        private SharpGL.OpenGL gl;

        public telnovel.datamodel.Jet Jet { get { return _jet; } }
        /// <summary>
        /// Last non-zero step between disc centres seen by RMF, reused when two consecutive centres
        /// coincide; it starts pointing up and keeps its value across JetClip calls.
        /// </summary>
        private vec3 v1hint = new vec3(0,1,0);
        /// <summary>
        /// Pick identifier set by ReassignIDs and encoded into the colour the pick shader writes.
        /// </summary>
        private int _id;
        /// <summary>
        /// Index buffer for the tube mesh; it is null when no mesh was built, and Render then
        /// returns early.
        /// </summary>
        private uint[] ibuf;
        /// <summary>
        /// Index buffer for the animated cap: 32 triangles fanned around the disc centre.
        /// </summary>
        private uint[] ibufCap;

        /// <summary>
        /// Clip result in world space, one inner list per polyline. Each entry is a chord
        /// (endpoint, endpoint, average concentration, disc index), and JetClip and JetClip1
        /// rebuild the list from empty.
        /// </summary>
        public List<List<Tuple<vec3, vec3, float, int>>> line3 = new List<List<Tuple<vec3, vec3, float, int>>>();
        /// <summary>
        /// Same polylines as line3, entry for entry, with each endpoint given as (dot with S, dot
        /// with T) measured from the plane origin P passed to the clip methods.
        /// </summary>
        public List<List<Tuple<vec2, vec2, float, int>>> line2 = new List<List<Tuple<vec2, vec2, float, int>>>();

        private const int slice = 32;
        // define a conic cylinder for each segment between each disc of the jet.
        // so N discs requires N-1 cylinders

        private bool _requirevboregen;
        /// <summary>
        /// VBOs bound into _vba, kept so their GL names can be deleted before the next rebuild.
        /// </summary>
        private List<SharpGL.VertexBuffers.VertexBuffer> _buffers = new List<SharpGL.VertexBuffers.VertexBuffer>();
        /// <summary>
        /// VBOs bound into _vbaCap, kept for deletion in the same way.
        /// </summary>
        private List<SharpGL.VertexBuffers.VertexBuffer> _buffersCap = new List<SharpGL.VertexBuffers.VertexBuffer>();

        /// <summary>
        /// The mesh is built only when a GL context is given; without one ibuf stays null and
        /// Render returns at once.
        /// </summary>
        public Jet3D(telnovel.datamodel.Jet j, SharpGL.OpenGL gl, VisualizerControl vc)
        {
            _vc = vc;
            _jet = j;
            this.gl = gl;
            if (gl != null)
                RegenerateVBO();
        }

        ~Jet3D()
        {
            
        }

        /// <summary>
        /// Draws the jet with the current ambient direction applied. Normal mode colours it with
        /// the jet shader and highlights the selected disc; Pick mode fills it with this jet's id
        /// colour. jetdiskindex limits drawing to the first discs while the jet animates.
        /// </summary>
        public void Render(mat4 modelmatrix, vec3 offset, RenderMode mode, int jetdiskindex, double hangle)
        {
            if (ibuf == null) return;

            
            if (_vba == null) return;
            _vba.Bind(gl);
            // Composed as model · translate(offset) · rotate, so disc coordinates are rotated
            // about their own origin before the offset and the model transform apply.
            var jetmatrix = new mat4(modelmatrix[0], modelmatrix[1], modelmatrix[2], modelmatrix[3]);
            jetmatrix = GlmNet.glm.translate(jetmatrix, offset);

            // The rotation about the vertical axis is (90 − direction) degrees in radians:
            // direction 45 gives π/4 and direction 90 gives none. JetClip, JetClip1 and
            // GetJetMatrix build this same transform, so their results line up with the drawn
            // tube.
            double direction = ((App)Application.Current).SelectedAmbientCondition.Ambients[((App)Application.Current).AmbientIndex].Direction;
            // construct a rotation between -90 to +90 degree
            var jetmat = GlmNet.glm.rotate(jetmatrix, (float)((90-direction)/180 * Math.PI), new vec3(0,1,0));

            SharpGL.Shaders.ShaderProgram shader = null;

            switch (mode)
            {  
                case RenderMode.Normal:
                {
                    shader = _vc.UseJetShader(jetmat);
                    // selectedid uses the same scale as the (d + 1)/65536 value RegenerateVBO
                    // stores per vertex. A jet that is not selected sends −1, which no vertex
                    // carries.
                    if (((App) Application.Current).SelectedJet == _jet)
                    { shader.SetUniform1(gl, "selectedid", ((App)Application.Current).SelectedDiscNum / 65536.0f);}
                    else
                    {shader.SetUniform1(gl, "selectedid", -1f);}
                    break;
                }
                    
                case RenderMode.Pick:
                { shader = _vc.UseJetIDShader(jetmat);
                    // The id is split into floor(id/256) and id mod 256, each divided by 255, for
                    // red and green; id 300 gives red 1/255 and green 44/255.
                    shader.SetUniform3(gl, "id", (float)Math.Floor(_id/256.0)/255,
                    (float)Math.Floor((float)(_id % 256)) / 255, 0);
                    break;}
                
            }

            // newly when selecting -1, revert to normal matrix. and in that case, disable others.
            if (jetdiskindex == -1 || jetdiskindex >= _jet.JetDiscs.Count || !this.Jet.Animating )
            {
                
                // Full draw: 192 indices per segment (32 quads of two triangles) plus 96 for the
                // end cap, the size of ibuf; 5 discs give 864 indices.
                gl.DrawElements(OpenGL.GL_TRIANGLES, 192 * (_jet.JetDiscs.Count-1) + 96, ibuf);
                gl.BindTexture(OpenGL.GL_TEXTURE_2D, 0);
                _vba.Unbind(gl);
                return;
            }

            // Animated draw covers only the first jetdiskindex segments, up to ring jetdiskindex;
            // jetdiskindex 3 draws 576 indices. The mesh's own cap sits at the last disc, so a cap
            // for this disc is drawn separately.
            gl.DrawElements(OpenGL.GL_TRIANGLES, 192 * (jetdiskindex), ibuf);
            _vba.Unbind(gl);



            // The cap is rebuilt on every animated frame for the current disc.
            RegenerateCapVBO(jetdiskindex);
            if (ibufCap == null) return;

            // drawing is split into two parts. first is dissipating cylinders a wall
            // the second is 'ONLY' 96 simple traigle sequences that constructs the last 
            // circle in 3d space.

            _vbaCap.Bind(gl);
            gl.DrawElements(OpenGL.GL_TRIANGLES, 96, ibufCap);
            gl.BindTexture(OpenGL.GL_TEXTURE_2D, 0);
            _vbaCap.Unbind(gl);
        }

        /// <summary>
        /// Slides pt along dir until it meets the plane n·x + w = 0, with n the plane's xyz and w
        /// its fourth component: t = (−w − pt·n)/(dir·n).
        /// </summary>
        private vec3 ProjectPointOnPlane(vec4 plane, vec3 pt, vec3 dir)
        {
            var n = new vec3(plane);
            var t = (-plane[3] - glm.dot(pt, n))/glm.dot(dir, n);
            return pt + (dir*t);
        }
        /// <summary>
        /// Cuts the jet's swept surface with the plane and fills line3 and line2 with polylines of
        /// chords across the cut. Each disc's rim is intersected with the plane. Between discs,
        /// intermediate discs with linearly blended centre and axes fill in the cut, and where a
        /// crossing starts or ends inside a segment FindCutTWithDiscsSurface locates that tip. RMF
        /// propagates the disc frames.
        /// </summary>
        public void JetClip( mat4 modelmatrix, vec3 offset, vec4 plane, vec3 P, vec3 S, vec3 T)
        {
            // At least two discs are needed for the neighbour lookup below.
            if (_jet.JetDiscs.Count < 2) return;
            var jetmatrix = new mat4(modelmatrix[0], modelmatrix[1], modelmatrix[2], modelmatrix[3]);
            jetmatrix = GlmNet.glm.translate(jetmatrix, offset);

            double direction = ((App)Application.Current).SelectedAmbientCondition.Ambients[((App)Application.Current).AmbientIndex].Direction;
            // construct a rotation between -90 to +90 degree
            var jetmat = GlmNet.glm.rotate(jetmatrix, (float)((90-direction)/180 * Math.PI), new vec3(0,1,0));

           

            var pp3 = new List<Tuple<vec3, vec3, float, int>>();
            var pp2 = new List<Tuple<vec2, vec2, float, int>>();

            // Earlier results are discarded, so each call rebuilds both lists.
            line3.Clear();
            line2.Clear();

            // saved variables used in each segment 

            bool p_intersected = true;
            // Whether the current disc's rim crosses the plane.
            bool intersected = false;

            // Carried from one disc to the next: prevT is the previous tangent, O and Q are the
            // previous disc's unit r and s axes, and T0 is the upper point of the last crossing
            // chord.
            var prevT = new vec3();
            var O = new vec3();
            var Q = new vec3();
            var T0 = new vec3();

            vec3 upper, lower;
            bool	discOnPlane;

            // Neighbour choice matches RegenerateVBO. The first disc pairs itself with the second
            // and the last pairs the one before with itself, so the tangent is a one-sided
            // difference at the ends and a central difference elsewhere.
            for (int i = 0; i < _jet.JetDiscs.Count; i++)
            {
                telnovel.datamodel.JetDisc prev = null;
                telnovel.datamodel.JetDisc curr = _jet.JetDiscs[i];
                telnovel.datamodel.JetDisc next = null;
                if (i == 0)
                {
                    prev = _jet.JetDiscs[0];
                    next = _jet.JetDiscs[1];
                }
                else
                if (i == _jet.JetDiscs.Count-1)
                {
                    prev = _jet.JetDiscs[_jet.JetDiscs.Count-2];
                    next = _jet.JetDiscs[_jet.JetDiscs.Count-1];
                }
                else
                {
                    prev = _jet.JetDiscs[i-1];
                    next = _jet.JetDiscs[i+1];
                }

                var cprev = new vec3((float)prev.CenterX, (float)prev.CenterY, (float)prev.CenterZ);
                var ccurr = new vec3((float)curr.CenterX, (float)curr.CenterY, (float)curr.CenterZ);
                var cnext = new vec3((float)next.CenterX, (float)next.CenterY, (float)next.CenterZ);

                cprev = new vec3(jetmat*new vec4(cprev, 1)); // to world space
                ccurr = new vec3(jetmat * new vec4(ccurr, 1));
                cnext = new vec3(jetmat * new vec4(cnext, 1));

                // The tangent comes from the neighbours; when their centres coincide the zero
                // vector cannot be normalized, so straight up is used.
                var t = cnext - cprev;

                //Hackish : there's 0, 0, 0
                if (t.Equals(new vec3(0, 0, 0)))
                    t = new vec3(0, 1, 0);
                else
                    t = glm.normalize(t);

                vec3 r, s;

                // The first frame uses a fixed reference K, which is up unless the tangent itself
                // is up, in which case Z. r = t × K and s = r × t then form an orthonormal pair
                // across the disc.
                if (i == 0) //first.
                {
                    vec3 K = new vec3(0, 1, 0);
                    if (Math.Abs(t[0]-K[0]) < 0.00001 &&
                        Math.Abs(t[1] - K[1]) < 0.00001 &&
                        Math.Abs(t[2] - K[2]) < 0.00001)
                        K = new vec3(0, 0, 1);
                    r = glm.cross(t, K);
                    r = glm.normalize(r);
                    s = glm.cross(r, t);
                }
                else
                {
                	// Later discs carry the previous s axis (Q) forward with RMF. RMF's carried
                	// axis lands in s and its t × s lands in r, which agrees with the first disc,
                	// where t × s equals r.
                	RMF(cprev, prevT, Q, ccurr, t, out s, out r);
                } 

                vec3 U, V;

                // The scaled axes span the disc: a rim point is ccurr + U cos θ + V sin θ.
                U = r * (float)curr.Radius;
                V = s * (float)curr.Radius;

                upper = new vec3();
                lower = new vec3();
                // With quickFilter on, a disc whose centre is farther from the plane than its
                // radius is rejected before solving; upper and lower receive the two rim
                // crossings.
                intersected = DiscPlaneIntersection(ccurr, U, V, t, (float)curr.Radius,
                    plane, true, ref upper, ref lower, out discOnPlane);


                // _c1t and _c2t receive interpolation parameters between the previous disc (0) and
                // this one (1); dsi receives the coefficients behind them.
                float _c1t = 0, _c2t = 0;
                DiscsSurfaceInfo dsi = new DiscsSurfaceInfo();
                // When discOnPlane comes back true, the disc lies in the plane. The whole disc is
                // emitted as its own polyline, closed on both sides, and intersected is cleared so
                // that the next disc does not treat it as a crossing.
                if (intersected && discOnPlane == true)
                {   
                    // totally embedded
                    CollectLoopPoints(pp3, pp2);
                    AddSegmentsFromDisc(ccurr, U, V, (float)curr.AverageConc, i, P, S, T, pp3, pp2);
                    CollectLoopPoints(pp3, pp2);
                    intersected = false;
                } else if (p_intersected && intersected)
                {
                    // both intersected
                    if (i != 0)
                    {
                        // The crossing continues from the previous disc. Interpolated discs fill
                        // the gap between the previous chord's upper point T0 and this disc's
                        // upper point, and their number grows with that distance.
                        var preU = O * (float)prev.Radius;
                        var preV = Q * (float)prev.Radius;
                        InsertSegments(T0, upper, cprev, preU, preV,
                            (float)prev.Radius, (float)prev.AverageConc,
                                ccurr, U, V,
                                   (float)curr.Radius, (float)curr.AverageConc,
                                0, 1, i, plane, P, S, T, pp3, pp2);
                    }

                    AddSegmentToList(upper, lower,
                        (float)curr.AverageConc, i, P, S, T, pp3, pp2);
                    // Remembered as the start of the next fill.
                    T0 = upper;
                }
                else if(p_intersected == false && intersected)
                {
                    // The crossing begins inside the segment from the previous disc.
                    var preU = O * (float)prev.Radius;
                    var preV = Q * (float)prev.Radius;

                    // Mode 0 yields the single tip parameter inside (0, 1) where the plane first
                    // touches the interpolated rims.
                    if (FindCutTWithDiscsSurface(cprev, preU, preV,
                            ccurr, U, V, plane, 0,
                            ref _c1t, ref _c2t, ref dsi))
                    {
                        vec3 m0, m1;
                        m0 = new vec3();
                        m1 = new vec3();
                        // The tip is moved 0.0001 toward this disc so that its rim crosses the
                        // plane at two distinct points rather than just touching it.
                        float t2 = _c1t + 0.0001f;
                        float t1 = 1.0f - t2;

                        // Example: _c1t 0.3 gives t2 0.3001 and t1 0.6999, so the centre is
                        // 0.6999·cprev + 0.3001·ccurr; the axes and the concentration blend the
                        // same way.
                        var cp = t1 * cprev + t2 * ccurr;
                        var up = t1 * preU + t2 * U;
                        var vp = t1 * preV + t2 * V;

                        bool t_sign2 = false;
                        if (DiscPlaneIntersection(cp, up, vp, new vec3(),
                            0f, plane, false, ref m0, ref m1, out t_sign2 ))
                        {
                            var avgconc = t1 * prev.AverageConc + t2 * curr.AverageConc;
                            AddSegmentToList(m0, m1, (float)avgconc, i, P, S, T, pp3, pp2);
                        }
                        // Fills from the tip chord's endpoint m0 to this disc's upper point over
                        // the parameter range [_c1t, 1].
                        InsertSegments(m0, upper, cprev, preU, preV,
                            (float)prev.Radius, (float)prev.AverageConc,
                            ccurr, U, V,
                            (float)curr.Radius, (float)curr.AverageConc,
                            _c1t, 1.0f, i, plane, P, S, T, pp3, pp2);
                    }
                    AddSegmentToList(upper, lower, (float)curr.AverageConc, i, P, S, T, pp3, pp2);
                    
                    // This disc's upper point starts the next fill.
                    T0 = upper;
                }  else if( p_intersected == true && intersected == false)
                {
                    if (i != 0)
                    {
                        var preU = O * (float)prev.Radius;
                        var preV = Q * (float)prev.Radius;

                        if (FindCutTWithDiscsSurface(cprev, preU, preV,
                            ccurr, U, V, plane, 0,
                            ref _c1t, ref _c2t, ref dsi))
                        {
                            vec3 m0, m1;
                            m0 = new vec3(0, 0, 0);
                            m1 = new vec3(0, 0, 0);
                            // The tip is moved 0.0001 back toward the previous disc, for the same
                            // reason as an entry tip, and the fill then runs over [0, _c1t].
                            _c1t = _c1t - 0.0001f;
                            var t1 = 1.0f - _c1t;

                            var cp = t1 * cprev + _c1t * ccurr;
                            var up = t1 * preU + _c1t * U;
                            var vp = t1 * preV + _c1t * V;


                            bool t_sign2 = false;
                            if (DiscPlaneIntersection(cp, up, vp, new vec3(),
                                0f, plane, false, ref m0, ref m1, out t_sign2))
                            {
                                InsertSegments(T0, m0, cprev, preU, preV,
                                    (float) prev.Radius, (float) prev.AverageConc,
                                    ccurr, U, V,
                                    (float) curr.Radius, (float) curr.AverageConc,
                                    0, _c1t, i, plane, P, S, T, pp3, pp2);

                                // Concentration of the tip disc, blended with the same weights as
                                // its centre.
                                var avgconc = t1 * prev.AverageConc + _c1t * curr.AverageConc;
                                AddSegmentToList(m0, m1, (float) avgconc, i, P, S, T, pp3, pp2);
                            }
                        }
                    }
                    
                    // The cut stops here, so the pending chords close into one polyline.
                    CollectLoopPoints(pp3, pp2);
                } else if( p_intersected == false && intersected == false)
                {
                    // Neither rim crosses the plane, but when the centres lie on opposite sides
                    // the plane can still cut the tube between them; mode 1 returns both touch
                    // parameters inside (0, 1).
                    if (IsLineIntersectPlane(cprev, ccurr, plane))
                    {
                        var preU = O * (float) prev.Radius;
                        var preV = Q * (float) prev.Radius;
                        if (FindCutTWithDiscsSurface(cprev, preU, preV,
                            ccurr, U, V, plane, 1,
                            ref _c1t, ref _c2t, ref dsi))
                        {
                            
                            // The pending polyline is closed first so that this pocket of the cut
                            // forms a polyline of its own.
                            CollectLoopPoints(pp3, pp2);
                            // Equal parameters mean a single tangent point, and the whole
                            // interpolated disc there is hatched by AddSegmentsFromDisc.
                            if (_c1t == _c2t)
                            {
                                // only one ellipse intersected.
                                float t2 = _c1t;
                                float t1 = 1.0f - t2;

                                var cp = t1 * cprev + t2 * ccurr;
                                var up = t1 * preU + t2 * U;
                                var vp = t1 * preV + t2 * V;
                                float avgconc = t1 * (float)prev.AverageConc + t2 * (float)curr.AverageConc;
                                AddSegmentsFromDisc(cp, up, vp, avgconc, i, P, S, T, pp3, pp2);
                            } else
                            {
                                // Otherwise 100 interpolated discs spaced evenly between the two
                                // nudged tips are cut, each adding one chord. Tips 0.2 and 0.8
                                // become 0.2001 and 0.7999, split into 99 steps of about 0.00606.
                                var NUM = 100;
                                vec3 m0, m1;
                                m0 = new vec3(0, 0, 0);
                                m1 = new vec3(0, 0, 0);
                                _c1t = _c1t + 0.0001f;
                                _c2t = _c2t - 0.0001f;
                                var interval = (_c2t - _c1t) / (NUM-1);
                                var _t = _c1t;
                                for( int j = 0; j < NUM; j ++ )
                                {
                                    var t1 = 1.0f - _t;

                                    var cp = t1 * cprev + _t * ccurr;
                                    var up = t1 * preU + _t * U;
                                    var vp = t1 * preV + _t * V;

                                    bool t_sign2 = false;
                                    if (DiscPlaneIntersection(cp, up, vp, new vec3(),
                                        0f, plane, false, ref m0, ref m1, out t_sign2))
                                    {                                      
                                        var avgconc = t1 * prev.AverageConc + _t * curr.AverageConc;
                                        AddSegmentToList(m0, m1, (float)avgconc, i, P, S, T, pp3, pp2);
                                    }
                                    _t = _t + interval;
                                }
                            }
                            CollectLoopPoints(pp3, pp2);
                            
                        }
                    }
                } 
                // The current disc becomes the previous one for the next pass.
                p_intersected = intersected;
                prevT = t;
                O = r;
                Q = s;
                                
            }
            // Chords still pending after the last disc form the final polyline.
            CollectLoopPoints(pp3, pp2);
        }

        /// <summary>
        /// Adds chords from interpolated discs at n evenly spaced parameters strictly inside (t0,
        /// t1). n is the distance from p to q divided by radius0/30, truncated: radius0 3 and
        /// distance 0.55 give step 0.1, n 5, and samples at t0 + k(t1 − t0)/6 for k = 1..5. A disc
        /// whose rim misses the plane adds nothing.
        /// </summary>
        private void InsertSegments( vec3 p, vec3 q, 
            vec3 C0, vec3 ru0, vec3 rv0, float radius0, float conc0,
            vec3 C1, vec3 ru1, vec3 rv1, float radius1, float conc1,
            float t0, float t1, int num, vec4 plane,
            vec3 P, vec3 S, vec3 T, 
            List<Tuple<vec3, vec3, float, int>> pp3, List<Tuple<vec2, vec2, float, int>> pp2)
        {
            var v = q - p;
            var dist = (float)Math.Sqrt(glm.dot(v, v));
            var SEGMENT = 30;

            var interval = radius0 / SEGMENT;
            var n = (int)(dist / interval);
            // Endpoints closer than one step need no fill.
            if (n < 1) return;

            var t_interval = (t1 - t0) / (n+1);
            var t_ = t0 + t_interval;

            vec3 m0, m1;
            m0 = new vec3();
            m1 = new vec3();


            for( int i = 0; i < n; i ++ )
            {
                var t2 = t_;
                var t1_ = 1.0f - t2;

                var cp = t1_ * C0 + t2 * C1;
                var up = t1_ * ru0 + t2 * ru1;
                var vp = t1_ * rv0 + t2 * rv1;

                bool t_sign2 = false;
                if (DiscPlaneIntersection( cp, up, vp, new vec3(),
                    0f, plane, false, ref m0, ref m1, out t_sign2))
                {
                    // Concentration blended with the same weights as the centre and axes.
                    var d = (t1_ * conc0 + t2 * conc1);
                    AddSegmentToList(m0, m1, d, num, P, S, T, pp3, pp2);
                }
                t_ += t_interval;
            }
        }

        /// <summary>
        /// True only when p and q lie strictly on opposite sides; a point on the plane gives a zero
        /// product and counts as no crossing.
        /// </summary>
        private bool IsLineIntersectPlane( vec3 p, vec3 q, vec4 plane)
        {
            var n = new vec3(plane);
            var s0 = glm.dot(n, p) + plane[3];
            var s1 = glm.dot(n, q) + plane[3];
            if (s0*s1 < 0)
                return true;
            return false;
        }

        /// <summary>
        /// Hatches a whole disc with 30 parallel chords. For θ stepped evenly from min to max, each
        /// chord joins C + cos θ·rv ± sin θ·ru, so the chords run along ru, move from the +rv edge
        /// to the −rv edge and have length 2·sin θ·|ru|.
        /// </summary>
        private void AddSegmentsFromDisc( vec3 C, vec3 ru, vec3 rv, float conc, int num,
            vec3 P, vec3 S, vec3 T,
            List<Tuple<vec3, vec3, float, int>> pp3, List<Tuple<vec2, vec2, float, int>> pp2)
        {
            var SEGMENT = 30;
					   
			// Keeping θ away from 0 and π by the same margin avoids zero-length chords at the two
			// edges.
			float min = (float)0.0174532923847;
			float max =  (float)(Math.PI - 0.0174532923847);

			// 29 steps give 30 samples that include both min and max.
			float interval = (max - min) / (SEGMENT-1);

            float t = min;
            for( int i = 0; i < SEGMENT; i ++ )
            {
            	vec3 P0 = ru*(float)Math.Sin(t);
            	vec3 P1 = rv*(float)Math.Cos(t);
            	vec3 p0 = C + P1 + P0;
            	vec3 p1 = C + P1 - P0;

                AddSegmentToList(p0, p1, conc, num, P, S, T, pp3, pp2);

                t += interval;
            }

        }

        /// <summary>
        /// Appends one chord to both pending lists, with its 2D copy measured along S and T from P.
        /// Only the part at or below y = EPS is kept: a chord wholly above is dropped, and one
        /// running from above EPS to below 0 is cut at y = 0. An endpoint between 0 and EPS is kept
        /// unchanged.
        /// </summary>
        private void AddSegmentToList(vec3 p1, vec3 p2, float conc, int num,
            vec3 P, vec3 S, vec3 T, 
            List<Tuple<vec3, vec3, float, int>> pp3, List<Tuple<vec2, vec2, float, int>> pp2)
        {
            // this is hack. we are limiting the height.
            float EPS = 0.0001f;
            if (p1.y > EPS && p2.y > EPS) return;
            if( p1.y > EPS && p2.y < 0)
            {
                Console.WriteLine(p1.y);
                vec3 m;
                m = new vec3();
                // Example: p1.y 2 and p2.y −2 give t 0.5, so p1 becomes the chord's midpoint.
                LineXZPlaneIntersection(p1, p2, out m);
                p1 = m;
            } else if( p2.y > EPS && p1.y < 0 )
            {
                Console.WriteLine(p2.y);
                vec3 m;
                m = new vec3();
                LineXZPlaneIntersection(p1, p2, out m);
                p2 = m;
            }

            // Plane coordinates: offsets from P projected on S and T.
            float x1 = glm.dot(p1 - P, S), y1 = glm.dot(p1 - P, T);
            float x2 = glm.dot(p2 - P, S), y2 = glm.dot(p2 - P, T);

            pp3.Add(new Tuple<vec3, vec3, float, int>(p1, p2, conc, num));
            pp2.Add(new Tuple<vec2, vec2, float, int>(new vec2(x1, y1), new vec2(x2, y2), conc, num));
        }

        /// <summary>
        /// Point where the segment p1→p2 reaches y = 0: t = −p1.y/(p2.y − p1.y). Callers pass
        /// endpoints on opposite sides of y = 0, so the denominator is non-zero.
        /// </summary>
        private void LineXZPlaneIntersection( vec3 p1, vec3 p2, out vec3 q)
        {
            var t = (-p1.y)/ (p2.y - p1.y);
            q = (1 - t)*p1 + t*p2;
        }

        /// <summary>
        /// Finds where the rim C + cos θ·rv + sin θ·ru crosses the plane. With t = tan(θ/2), cos θ
        /// = (1 − t²)/(1 + t²) and sin θ = 2t/(1 + t²). Multiplying the plane equation by 1 + t²
        /// gives A t² + B t + C_ = 0, and each real root maps back to a rim point in p1 or p2.
        /// Returns false when the rim misses.
        /// </summary>
        private bool DiscPlaneIntersection(vec3 C, vec3 ru, vec3 rv,
            vec3? n, float radius, vec4 plane, bool quickFilter,
            ref vec3 p1, ref vec3 p2, out bool discOnPlane)
        {
            vec3 planeNormal = new vec3(plane);
            var a = glm.dot(planeNormal, C);
            var EPS = 1e-6f;

            discOnPlane = false;
            // Distance of the centre from the plane, provided the plane's xyz has unit length.
            var t_dist = Math.Abs(a + plane[3]);
            if (quickFilter)
            {

                if (t_dist > radius)
                    return false;

                // A centre on the plane whose normal (n, or rv × ru normalized) equals the plane's
                // xyz within EPS marks the disc as lying in the plane. Only the same orientation
                // matches; a reversed normal goes on to the quadratic.
                if( t_dist < 1e-6)
                {
                    vec3 ee;
                    ee = new vec3();
                    if (n != null)
                        ee = n.Value;
                    else
                    {
                        ee = glm.cross(rv, ru);
                        ee = glm.normalize(ee);
                    }

                    if( Math.Abs(ee.x - plane.x)< EPS &&
                        Math.Abs(ee.y-plane.y) < EPS &&
                        Math.Abs(ee.z - plane.z) < EPS)
                    {
                        discOnPlane = true;
                        return true;
                    }
                }

                
            }

            var u_v = glm.dot(planeNormal, rv);
            var u_u = glm.dot(planeNormal, ru);

            // With w the plane's fourth component: A = (n·C + w) − n·rv, B = 2 n·ru, C_ = (n·C +
            // w) + n·rv.
            var A = a - u_v + plane[3];
            var B = 2 * u_u;
            var C_ = a + u_v + plane[3];

            var delta = B * B - 4 * A * C_;

            if (delta < 0) return false;

            // A zero discriminant means the plane only touches the rim, so both outputs get the
            // same point.
            if( delta == 0 )
            {
                float t;

                if (A != 0)
                    t = -B / (2 * A);
                else if (B != 0)
                    t = -C_ / B;
                else return false;

                var t2r = t * t;
                // The root maps back to the rim point through the half-angle formulas above.
                p1 = C + ((1 - t2r) / (1 + t2r)) * rv + (2 * t / (1 + t2r)) * ru;
                p2 = p1;
                return true;
            }
            else
            {
                // two solution
                if (A == 0) return false;

                delta = (float)Math.Sqrt(delta);

                var t1 = -B - delta;
                var t2_ = -B + delta;

                var two_A = 2 * A;
                var _t = t1 / two_A;
                var _t2 = _t * _t;
                                
                // The smaller-numerator root goes to p1 and the other to p2.
                p1 = C + ((1 - _t2) / (1 + _t2)) * rv + (2 * _t / (1 + _t2)) * ru;

                
                _t = t2_ / two_A;
                _t2 = _t * _t;
                
                p2 = C + ((1 - _t2) / (1 + _t2)) * rv + (2 * _t / (1 + _t2)) * ru;

                return true;
            }
        }

        // c0, c1; the centers of ellipsoids
        // u0, v0, u1, v1 ; major & minor axes of ellipsoids
        // plane ; cutting plane
        // mode : 0 for return true if t0 < 1.0 (for clipping)
        //      : 1 for return all true (for hack normal detection)
        // t0, t1 ; intersection parameters.
        private bool FindCutTWithDiscsSurface( vec3 c0, vec3 u0, vec3 v0,
            vec3 c1, vec3 u1, vec3 v1, vec4 plane, int mode,
             ref float t0, ref float t1, ref DiscsSurfaceInfo dsInfo)
        {
            // Treats the discs between c0 and c1 as linearly interpolated by t in [0, 1]. With s =
            // tan(θ/2), a rim point multiplied by 1 + s² is s²·q2 + s·q1 + q0, where q2 = c − v,
            // q1 = 2u, q0 = c + v, each linear in t. The rim touches the plane when f1² − 4 f2 f0
            // = 0, a quadratic in t whose roots are the tips of the cut.
            vec3 n = new vec3(plane);
            vec3 q20 = c0 - v0;
            vec3 q10 = 2.0f * u0;

            vec3 q00 = c0 + v0;
            vec3 q21 = c1 - v1;
            vec3 q11 = 2.0f * u1;
            vec3 q01 = c1 + v1;

            vec3 q2t = q21 - q20;
            vec3 q1t = q11 - q10;
            vec3 q0t = q01 - q00;

            // Each f is the plane applied to a q. The offset w enters only f20 and f00, since it
            // multiplies 1 + s², which feeds only the s² and constant terms.
            float f1t = glm.dot(n, q1t);
            float f2t = glm.dot(n, q2t);
            float f0t = glm.dot(n, q0t);
            float f10 = glm.dot(n, q10);
            float f20 = glm.dot(n, q20) + plane[3];
            float f00 = glm.dot(n, q00) + plane[3];

            dsInfo.f2t = f2t;
            dsInfo.f20 = f20;
            dsInfo.f1t = f1t;
            dsInfo.f10 = f10;
            dsInfo.f0t = f0t;
            dsInfo.f00 = f00;

            dsInfo.q2t = q2t;
            dsInfo.q20 = q20;
            dsInfo.q1t = q1t;
            dsInfo.q10 = q10;
            dsInfo.q0t = q0t;
            dsInfo.q00 = q00;

            // Expanding (f10 + f1t t)² − 4(f20 + f2t t)(f00 + f0t t) collects into a t² + b t + c.
            var a = f1t * f1t - 4 * f2t * f0t;
            var b = 2 * f1t * f10 - 4 * f2t * f00 - 4 * f0t * f20;
            var c = f10 * f10 - 4 * f00 * f20;

            var delta = b * b - 4 * a * c;

            // In mode 1 a double root is a single tangent parameter, written to both t0 and t1
            // when it lies strictly inside (0, 1).
            if (Math.Abs(delta) < 1e-8)
            {

                if (mode == 0) return false;
                // faultly tangential two ellipsoids (single ellipsoid)
                // which means par. eq of parabola. 
                // in this case we solve for b/w f1t and f(t) == 0
                if (Math.Abs(a) < 1e-10) return false;
                float t = -0.5f * b / a;

                if (t > 0 && t < 1)
                {
                    t0 = t1 = t;
                    return true;
                }
                return false;

            }
            else if (delta > 0)
            {

                // two ellipsoids meet at two points
                var two_a_inv = 1.0f / (2.0f * a);
                delta = (float)Math.Sqrt(delta);

                var _t0 = (-b - delta) * two_a_inv;
                var _t1 = (-b + delta) * two_a_inv;

                if (_t0 > _t1)
                {
                    var tz = _t0;
                    _t0 = _t1;
                    _t1 = tz;
                }

                // Mode 0 wants exactly one root inside (0, 1) with the other below 0 or above 1,
                // and writes it to t0 only; roots −0.4 and 0.3 give t0 0.3.
                if (mode == 0)
                {
                    if (_t0 < 0 && _t1 > 0 && _t1 < 1)
                    {
                        t0 = _t1;
                        return true;
                    }
                    else if (_t0 > 0 && _t0 < 1 && _t1 > 1)
                    {
                        t0 = _t0;
                        return true;
                    }
                    return false;
                }
                else {
                    // Mode 1 needs both roots strictly inside (0, 1); roots 0.2 and 0.8 give t0
                    // 0.2 and t1 0.8.
                    if (_t0 > 0 && _t1 < 1)
                    {
                        t0 = _t0;
                        t1 = _t1;
                        return true;
                    }
                    return false;

                }
            }


            // A negative discriminant means the plane never touches the rims in this segment.
            return false;

        }

        /// <summary>
        /// Carries a frame axis from x0 to x1 with two reflections. The first reflects r0 and the
        /// tangent t0 in the plane perpendicular to v1 = x1 − x0, using c1 = 2/|v1|². The second
        /// reflects in the plane perpendicular to v2 = t1 − t0L, which sends the reflected tangent
        /// onto t1. r1 is the carried axis, and s1 = t1 × r1 completes the frame.
        /// </summary>
        private void RMF(vec3 x0, vec3 t0, vec3 r0, vec3 x1, vec3 t1, out vec3 r1, out vec3 s1)
        {
            var v1 = x1 - x0;
            // dist(x1, x0) == 0.0

            if (v1.Equals(new vec3(0, 0, 0)))
                v1 = v1hint;
            else
                v1hint = v1;

            var c1 = 2 / (glm.dot(v1, v1));

            var r0L = r0 - c1 * glm.dot(v1, r0) * (v1);
            var t0L = t0 - c1 * glm.dot(v1, t0) * (v1);

            var v2 = t1 - t0L;
            var c2 = 2 / glm.dot(v2, v2);

            r1 = r0L - c2 * glm.dot(v2, r0L) * (v2);

            s1 = glm.cross(t1, r1);
        }


        // modelmatrix: transforming normal coordinate system of sphere to world coordinate
        // offset: translation of df_jet center
        // plane:  plane equation of clipplane
        public void JetClip1( mat4 modelmatrix, vec3 offset, vec4 plane, vec3 P, vec3 S, vec3 T  )
        {
            // Alternative cut that solves each disc's rim crossing in closed form. Frames come
            // from crossing the tangent with the previous disc's s axis (V1) rather than from RMF.
            // A loop opens at the first crossed disc with a fan of chords projected along the
            // tangent onto the plane, then gains one chord per crossed disc; a disc that misses
            // after chords were added closes the loop.
            var jetmatrix = new mat4(modelmatrix[0], modelmatrix[1], modelmatrix[2], modelmatrix[3]);
            jetmatrix = GlmNet.glm.translate(jetmatrix, offset);

            double direction = ((App)Application.Current).SelectedAmbientCondition.Ambients[((App)Application.Current).AmbientIndex].Direction;
           
            var jetmat = GlmNet.glm.rotate(jetmatrix, (float)((90 - direction) / 180 * Math.PI), new vec3(0, 1, 0));

            var pp3 = new List<Tuple<vec3, vec3, float, int>>();
            var pp2 = new List<Tuple<vec2, vec2, float, int>>();


            var plane_ = new vec3(plane);

            line3.Clear();
            line2.Clear();

            var V1 = new vec3(0, 1, 0);
            // One entry per disc: a flag, the centre, the scaled axes r and s, the upper and lower
            // crossing angles (null when the rim misses), and whether the centre lies on the
            // positive side.
            var hacklist = new List<Tuple<bool, vec3, vec3, vec3, float?, float?, bool>>();

            for (int i = 0; i < _jet.JetDiscs.Count; i++)
            {
                telnovel.datamodel.JetDisc prev = null;
                telnovel.datamodel.JetDisc curr = _jet.JetDiscs[i];
                telnovel.datamodel.JetDisc next = null;
                if (i == 0)
                {
                    prev = _jet.JetDiscs[0];
                    next = _jet.JetDiscs[1];
                }
                else
                    if (i == _jet.JetDiscs.Count - 1)
                    {
                        prev = _jet.JetDiscs[_jet.JetDiscs.Count - 2];
                        next = _jet.JetDiscs[_jet.JetDiscs.Count - 1];
                    }
                    else
                    {
                        prev = _jet.JetDiscs[i - 1];
                        next = _jet.JetDiscs[i + 1];
                    }

                var cprev = new vec3((float)prev.CenterX, (float)prev.CenterY, (float)prev.CenterZ);
                var ccurr = new vec3((float)curr.CenterX, (float)curr.CenterY, (float)curr.CenterZ);
                var cnext = new vec3((float)next.CenterX, (float)next.CenterY, (float)next.CenterZ);

                cprev = new vec3(jetmat * new vec4(cprev, 1)); // to world space
                ccurr = new vec3(jetmat * new vec4(ccurr, 1));
                cnext = new vec3(jetmat * new vec4(cnext, 1));

                var t = cnext - cprev;

                // A zero tangent is replaced by the jet's rotated x axis.
                if (t.x == 0 && t.y == 0 && t.z == 0)
                    t = jetmat.to_mat3() * new vec3(1, 0, 0);
                else
                    t = glm.normalize(t);

                // V1 starts up and afterwards holds the previous disc's s axis; it switches to Z
                // when it equals the tangent, since their cross product would vanish.
                if (Math.Abs(t[0] - V1[0]) < 0.000001f &&
                    Math.Abs(t[1] - V1[1]) < 0.000001f &&
                    Math.Abs(t[2] - V1[2]) < 0.000001f)
                    V1 = new vec3(0, 0, 1);


                var r = glm.cross(t, V1);
                r = glm.normalize(r);

                var s = glm.cross(r, t);

                V1 = s;

                r *= (float)curr.Radius;
                s *= (float)curr.Radius;

                // The side of the plane the centre lies on, compared with the previous disc to
                // detect a passage between two missed rims.
                bool t_sign = glm.dot(ccurr, plane_) + plane[3] > 0.0f;

                // On the rim p(θ) = ccurr + r cos θ + s sin θ, the condition n·p(θ) = n·P becomes
                // div2 cos θ + div1 sin θ = _m1. Writing div1 = divsq cos φ and div2 = divsq sin φ
                // turns this into divsq·sin(θ + φ) = _m1, which has a solution only when
                // |_m1/divsq| ≤ 1.
                var div1 = glm.dot(s, plane_);
                var div2 = glm.dot(r, plane_);
                var _m1 = glm.dot(P, plane_) - glm.dot(ccurr, plane_);

                var divsq = (float)Math.Sqrt((double)div1 * div1 + div2 * div2);

                // Both axes are perpendicular to the plane's normal, so the disc is parallel to
                // the plane and no angle exists.
                if (divsq == 0)
                {
                    hacklist.Add(new Tuple<bool, vec3, vec3, vec3, float?, float?, bool>
                        (false, ccurr, r, s, null, null, t_sign));
                } else if(Math.Abs(_m1/divsq) > 1.0 )
                {
                    // estimate from previous result.
                    if (pp3.Count > 0)
                    {
                        if( i > 0)
                        {
                            CollectLoopPoints(pp3, pp2);
                        }
                    }
                    else if(i > 0 && hacklist[i-1].Item1 == false && hacklist[i-1].Item7 != t_sign)
                    {
                        // in such cases drawing special jet completely fails.
                        // it only draws polyline of cross sections instead.
                        CollectLoopPoints(pp3, pp2);
                        return;
                    }

                    hacklist.Add(new Tuple<bool, vec3, vec3, vec3, float?, float?, bool>
                        (false, ccurr, r, s, null, null, t_sign));
                }
                else
                {
                    // φ is the angle whose cosine is div1/divsq, with its sign set to match div2.
                    float acosine = (float)Math.Acos((double)div1 / divsq);
                    if (Math.Sign(acosine) != Math.Sign(div2 / divsq))
                        acosine = -acosine;
                    float asine = (float)Math.Asin((double)_m1 / divsq);

                    // The two solutions are θ = asin − φ (acurveT2) and θ = π − asin − φ
                    // (acurveT3), and acurveM1 and acurveM2 are the rim points there. Example: φ 0
                    // and _m1/divsq 0.5 give asin π/6, so the angles are π/6 and 5π/6.
                    float acurveT1 = (float)Math.PI - asine;
                    float acurveT2 = asine - acosine;
                    float acurveT3 = acurveT1 - acosine;
                    var acurveM1 = ccurr + r * (float)Math.Cos(acurveT2) + s * (float)Math.Sin(acurveT2); //upper
                    var acurveM2 = ccurr + r * (float)Math.Cos(acurveT3) + s * (float)Math.Sin(acurveT3); //lower

                    hacklist.Add(new Tuple<bool, vec3, vec3, vec3, float?, float?, bool>
                        (false, ccurr, r, s, acurveT2, acurveT3, t_sign));

                    if( pp3.Count == 0)
                    {
                        // No loop is started when the tangent lies nearly along the plane normal.
                        if (glm.dot(plane_, t) > 0.98)
                            return;

                        // acurveT1 − asine equals π − 2·asin, which is small when the two
                        // crossings nearly coincide, so a single chord suffices.
                        if (Math.Abs((double)acurveT1 - asine) < 0.035)
                        {
                            float a1 = glm.dot(acurveM1 - P, S);
                            float a2 = glm.dot(acurveM1 - P, T);

                            float b1 = glm.dot(acurveM2 - P, S);
                            float b2 = glm.dot(acurveM2 - P, T);
                            pp3.Add(new Tuple<vec3, vec3, float, int>(acurveM1, acurveM2, (float)curr.AverageConc, i));
                            pp2.Add(new Tuple<vec2, vec2, float, int>(new vec2(a1, a2), new vec2(b1, b2), (float)curr.AverageConc, i));
                        } else
                        {
                            // Otherwise 9 chords are projected along the tangent onto the plane.
                            // Each joins angles symmetric about the middle of the arc from
                            // acurveT2 to acurveT3, stepping outward by a tenth of the half-span;
                            // a span over π is measured the other way round.
                            int SEGMENT = 10;
                            float _mint = acurveT2;
                            float _maxt = acurveT3;
                            if (_maxt - _mint > Math.PI)
                                _maxt -= (float)(Math.PI * 2);

                            var middle = (_mint + _maxt) * 0.5f;
                            var interval = (_maxt - _mint) * 0.5f / SEGMENT;
                            for (int j = 1; j < SEGMENT; j++)
                            {
                                var t1 = middle - interval * j;
                                var t2 = middle + interval * j;

                                ProjectCircleChordOnPlane(t1, t2, ccurr, r, s, plane,
                                     t, P, S, T, pp3, pp2, curr, i);
                            }
                        } 
                    }
                    else
                    {
                        if (i > 0)
                        {
                            // When either crossing angle has moved by more than 0.1 since the
                            // previous disc, 19 extra chords are projected from the current disc.
                            // Their angles start at the previous disc's values and step by a
                            // fortieth of (previous − current) each.
                            var hack = hacklist[i - 1];
                            if (Math.Abs(acurveT2 - hack.Item5.Value) > 0.1 ||
                                Math.Abs(acurveT3 - hack.Item6.Value) > 0.1 )
                            {
                                var SEGMENT = 20;
                                float intervalT1 = (hack.Item5.Value - acurveT2) * 0.5f / SEGMENT;
                                float intervalT2 = (hack.Item6.Value - acurveT3) * 0.5f / SEGMENT;
                                for (int j = 1; j < SEGMENT; j++)
                                {
                                    var t1 = hack.Item5.Value + intervalT1 * j;
                                    var t2 = hack.Item6.Value + intervalT2 * j;

                                    ProjectCircleChordOnPlane(t1, t2, ccurr, r, s, plane,
                                         t, P, S, T, pp3, pp2, curr, i);
                                }
                            }
                        }

                        // The crossing chord itself already lies on the plane and is stored
                        // without projection.
                        var a1 = glm.dot(acurveM1 - P, S);
                        var a2 = glm.dot(acurveM1 - P, T);

                        var b1 = glm.dot(acurveM2 - P, S);
                        var b2 = glm.dot(acurveM2 - P, T);

                        pp3.Add(new Tuple<vec3, vec3, float, int>(acurveM1, acurveM2, (float)curr.AverageConc, i));
                        pp2.Add(new Tuple<vec2, vec2, float, int>(new vec2(a1, a2), new vec2(b1, b2), (float)curr.AverageConc, i));
                    }
                }
            }

            // Chords still pending after the last disc form the final polyline.
            CollectLoopPoints(pp3, pp2);
        }

        /// <summary>
        /// Moves the pending chords into a new polyline at the end of line3 and line2, then empties
        /// the pending lists. It does nothing when no chords are pending, so extra calls add no
        /// empty polylines; pp2 must be as long as pp3.
        /// </summary>
        private void CollectLoopPoints(List<Tuple<vec3, vec3, float, int>> pp3,
            List<Tuple<vec2, vec2, float, int>> pp2)
        {
            if (pp3.Count > 0)
            {
                var loop3 = new List<Tuple<vec3, vec3, float, int>>();
                var loop2 = new List<Tuple<vec2, vec2, float, int>>();
                for (int i = 0; i < pp3.Count; i++)
                {
                    loop3.Add(pp3[i]);
                    loop2.Add(pp2[i]);
                }
                line3.Add(loop3);
                line2.Add(loop2);
                pp3.Clear();
                pp2.Clear();
            }
        }

        /// <summary>
        /// Takes the rim points at angles tt1 and tt2, slides each along cd onto the plane, and
        /// appends the resulting chord with the disc's average concentration.
        /// </summary>
        private void ProjectCircleChordOnPlane( float tt1, float tt2, vec3 C, vec3 U, vec3 V, vec4 plane,
            vec3 cd, vec3 P, vec3 S, vec3 T,
            List<Tuple<vec3, vec3, float, int>> pp3, List<Tuple<vec2, vec2, float, int>> pp2,
            telnovel.datamodel.JetDisc jcen, int discnum )
        {
            var pt1 = C + U * (float)Math.Cos(tt1) + V * (float)Math.Sin(tt1);
            var pt2 = C + U * (float)Math.Cos(tt2) + V * (float)Math.Sin(tt2);
            var p1 = ProjectPointOnPlane(plane, pt1, cd);
            var p2 = ProjectPointOnPlane(plane, pt2, cd);

            var _m0 = glm.dot(p1 - P, S);
            var _t0 = glm.dot(p1 - P, T);

            var _m1 = glm.dot(p2 - P, S);
            var _t1 = glm.dot(p2 - P, T);

            pp3.Add(new Tuple<vec3, vec3, float, int>(p1, p2, (float)jcen.AverageConc, discnum));
            pp2.Add(new Tuple<vec2, vec2, float, int>(new vec2(_m0, _t0), new vec2(_m1, _t1), (float)jcen.AverageConc, discnum));
        }

        /// <summary>
        /// Writes into ret the same jet transform that Render and the clip methods build; it always
        /// returns true.
        /// </summary>
        public bool GetJetMatrix(mat4 modelmatrix,
            telnovel.datamodel.Jet jet, ref mat4 ret, vec3 offset)
        {
            var jetmatrix = new mat4(modelmatrix[0], modelmatrix[1], modelmatrix[2], modelmatrix[3]);
            jetmatrix = GlmNet.glm.translate(jetmatrix, offset);

            double direction = ((App)Application.Current).SelectedAmbientCondition.Ambients[((App)Application.Current).AmbientIndex].Direction;
            var jetmat = GlmNet.glm.rotate(jetmatrix, (float)((90 - direction) / 180 * Math.PI), new vec3(0, 1, 0));

            ret = jetmat;
            return true;
        }

        /// <summary>
        /// Widens the caller's bounds to take in every endpoint in line2. With no polylines the
        /// bounds are left unchanged, so the caller's starting values decide the result.
        /// </summary>
        public void FindClipplaneRegion( ref float minx, ref float maxx, ref float miny, ref float maxy)
        {
            foreach (var lines in line2)
            {
                foreach (var p in lines)
                {
                    if (p.Item1.x < minx) minx = p.Item1.x;
                    if (p.Item1.x > maxx) maxx = p.Item1.x;

                    if (p.Item1.y < miny) miny = p.Item1.y;
                    if (p.Item1.y > maxy) maxy = p.Item1.y;


                    if (p.Item2.x < minx) minx = p.Item2.x;
                    if (p.Item2.x > maxx) maxx = p.Item2.x;

                    if (p.Item2.y < miny) miny = p.Item2.y;
                    if (p.Item2.y > maxy) maxy = p.Item2.y;
                }
            }
        }
        /// <summary>
        /// The new id takes effect at the next pick render.
        /// </summary>
        public void ReassignIDs(int id)
        {
            _id = id;
        }

        /// <summary>
        /// Rebuilds the tube mesh, subject to the same suppression as RegenerateVBO.
        /// </summary>
        public void RecurseRebuildVBOs()
        {
            RegenerateVBO();
        }


        /// <summary>
        /// Rebuilds the tube mesh. While the control suppresses regeneration, only the need is
        /// flagged. Layout: ring d occupies vertices d*32 .. d*32+31. Ring Count repeats the last
        /// disc with its axis as the normal, for a flat cap, and vertex Count*32+32 is the cap
        /// centre. Index count is 192*(Count-1)+96, which Render depends on. Fewer than two discs
        /// makes the neighbour lookup throw, and the catch then leaves no index buffer to draw.
        /// </summary>
        public void RegenerateVBO()
        {
            if (gl == null) return;
            if (_vc.SuppressVBORegen)
            {
                _requirevboregen = true;
                return;
            }
            _requirevboregen = false;
            // defines vertex buffer object that is composed of following
            // 0 is position buffer, 
            // 1 is normal buffer
            // 2 is concentration buffer [0, 1] with mapping
            if (_vba != null) _vba.Delete(gl);
            // The old GL buffer names are released before new ones are made, so a rebuild does not
            // keep the previous VBOs alive.
            gl.DeleteBuffers(_buffers.Count, _buffers.Select(b => b.VertexBufferObject).ToArray());
            _buffers.Clear();

            _vba = new SharpGL.VertexBuffers.VertexBufferArray();
            _vba.Create(gl);
            _vba.Bind(gl);

            try
            {
                // shared vertices. needs 'jets.count * slice' vertices.
                vec3[] v;
                vec3[] n;
                vec2[] cc;

                // One ring of slice vertices per disc, one more ring for the cap, plus the cap
                // centre: 5 discs give 32·6 + 1 = 193 vertices.
                v = new vec3[(slice * (_jet.JetDiscs.Count + 1)) + 1];
                n = new vec3[(slice * (_jet.JetDiscs.Count + 1)) + 1];
                cc = new vec2[(slice * (_jet.JetDiscs.Count + 1)) + 1];

                ibuf = new uint[192 * (_jet.JetDiscs.Count - 1) + 96];

                // prev is the reference axis carried from ring to ring. Each ring's Nx becomes the
                // next reference, so consecutive rings keep nearly the same orientation and the
                // quads between them do not twist.
                vec3 prev = new vec3(0, 1, 0);
                var interval = 2.0 * Math.PI / slice;
                for (int d = 0; d < _jet.JetDiscs.Count; d++)
                {
                    telnovel.datamodel.JetDisc prevd = null;
                    telnovel.datamodel.JetDisc currentd = _jet.JetDiscs[d];
                    telnovel.datamodel.JetDisc nextd = null;


                    if (d == 0)   // first.
                    {
                        prevd = _jet.JetDiscs[0];
                        nextd = _jet.JetDiscs[1];
                    }
                    else if (d == _jet.JetDiscs.Count - 1) // last
                    {
                        prevd = _jet.JetDiscs[_jet.JetDiscs.Count - 2];
                        nextd = _jet.JetDiscs[_jet.JetDiscs.Count - 1];
                    }
                    else // between first and last
                    {
                        prevd = _jet.JetDiscs[d - 1];
                        nextd = _jet.JetDiscs[d + 1];
                    }

                    var Cprev = new vec3((float)prevd.CenterX, (float)prevd.CenterY, (float)prevd.CenterZ);
                    var C = new vec3((float)currentd.CenterX, (float)currentd.CenterY, (float)currentd.CenterZ);
                    var Cnext = new vec3((float)nextd.CenterX, (float)nextd.CenterY, (float)nextd.CenterZ);

                    // Z = prev, Y = t, X = s 
                    var Ny = Cnext - Cprev;
                    // A zero tangent cannot be normalized, so X is used instead.
                    if (Ny.x == 0 && Ny.y == 0 && Ny.z == 0)
                    {
                        Ny = new vec3(1, 0, 0);
                    }
                    else
                        Ny = glm.normalize(Ny);

                    // A reference equal to the tangent would give a zero cross product, so Z is
                    // used.
                    if (Math.Abs(Ny[0] - prev[0]) < 0.000001f &&
                        Math.Abs(Ny[1] - prev[1]) < 0.000001f &&
                        Math.Abs(Ny[2] - prev[2]) < 0.000001f)
                        prev = new vec3(0, 0, 1);

                    var Nz = glm.cross(Ny, prev);
                    Nz = glm.normalize(Nz);
                    var Nx = glm.cross(Nz, Ny);
                    prev = Nx;

                    // Concentration colour: log10 of the average concentration, clamped to
                    // [MinConcOrder, 0] and mapped linearly onto [0, 1]. With MinConcOrder −6,
                    // 1e−3 gives (−3 + 6)/6 = 0.5, while 1e−8 clamps to 0 and 10 to 1. Zero
                    // concentration has log −∞ and also clamps to 0.
                    int min_conc_order = ((App)Application.Current).TheScenario.MinConcOrder;
                    double concunit = Math.Min(Math.Max(Math.Log10(currentd.AverageConc), min_conc_order), 0);
                    concunit = (concunit - min_conc_order) / -min_conc_order;

                    for (int t = 0; t < slice; t++)
                    {
                        var x = Math.Cos(interval * t);
                        var y = Math.Sin(interval * t);
                        v[d * slice + t] = C + Nx * (float)x * (float)currentd.Radius + Nz * (float)y * (float)currentd.Radius;
                        n[d * slice + t] = Nx * (float)x + Nz * (float)y;
                        // The second component identifies the disc as (d + 1)/65536, the value
                        // Render's selectedid is compared against.
                        cc[d * slice + t] = new vec2((float)concunit, (d + 1) / 65536.0f);


                        // The last disc also writes the cap ring, with the same positions but the
                        // normal along the tangent, so the cap shades flat while the tube keeps
                        // radial normals on its last ring.
                        if (d == _jet.JetDiscs.Count - 1)
                        // all last loops should also be computed
                        // compute one more loop (for normal direction)
                        {
                            v[_jet.JetDiscs.Count * slice + t] = C + Nx * (float)x * (float)_jet.JetDiscs.Last().Radius
                                + Nz * (float)y * (float)_jet.JetDiscs.Last().Radius;
                            n[_jet.JetDiscs.Count * slice + t] = Ny;
                            cc[_jet.JetDiscs.Count * slice + t] = new vec2((float)concunit, (d + 1) / 65536.0f);
                            if (t == 31)
                            {
                                v[_jet.JetDiscs.Count * slice + slice] = C;
                                n[_jet.JetDiscs.Count * slice + slice] = Ny;
                                cc[_jet.JetDiscs.Count * slice + slice] = new vec2((float)concunit, (d + 1) / 65536.0f);
                            }
                        }

                        if (d < _jet.JetDiscs.Count - 1)
                        {
                            // Quad between rings d and d + 1 at slice t, as two triangles; (t + 1)
                            // % slice wraps slice 31 back to 0 to close the ring. Each (d, t) pair
                            // owns six indices starting at (d·32 + t)·6.
                            ibuf[(d * slice + t) * 6 + 0] = (uint)(d * slice + t);
                            ibuf[(d * slice + t) * 6 + 1] = (uint)(d * slice + (t + 1) % slice);
                            ibuf[(d * slice + t) * 6 + 2] = (uint)((d + 1) * slice + t);

                            ibuf[(d * slice + t) * 6 + 3] = (uint)((d + 1) * slice + t);
                            ibuf[(d * slice + t) * 6 + 4] = (uint)(d * slice + (t + 1) % slice);
                            ibuf[(d * slice + t) * 6 + 5] = (uint)((d + 1) * slice + (t + 1) % slice);
                        }
                        else if (d == _jet.JetDiscs.Count - 1)
                        {
                            // Cap triangles start after the 192·(Count − 1) tube indices, three
                            // per slice, each joining two neighbours on the extra ring to the
                            // centre vertex.
                            ibuf[(_jet.JetDiscs.Count - 1) * slice * 6 + t * 3 + 0] = (uint)((_jet.JetDiscs.Count) * slice + t);
                            ibuf[(_jet.JetDiscs.Count - 1) * slice * 6 + t * 3 + 1] = (uint)((_jet.JetDiscs.Count) * slice + (t + 1) % slice);
                            ibuf[(_jet.JetDiscs.Count - 1) * slice * 6 + t * 3 + 2] = (uint)((_jet.JetDiscs.Count) * slice + slice);
                        }
                    }
                }

                // The attribute buffers are created while _vba is bound, and each is recorded in
                // _buffers for later deletion.
                var posbuf = new SharpGL.VertexBuffers.VertexBuffer();
                posbuf.Create(gl);
                _buffers.Add(posbuf);
                posbuf.Bind(gl);
                posbuf.SetData(gl, 0, v.SelectMany(vt => vt.to_array()).ToArray(), false, 3);


                var normalbuf = new SharpGL.VertexBuffers.VertexBuffer();
                normalbuf.Create(gl);
                _buffers.Add(normalbuf);
                normalbuf.Bind(gl);
                normalbuf.SetData(gl, 1, n.SelectMany(vt => vt.to_array()).ToArray(), false, 3);


                var concbuf = new SharpGL.VertexBuffers.VertexBuffer();
                concbuf.Create(gl);
                _buffers.Add(concbuf);
                concbuf.Bind(gl);
                concbuf.SetData(gl, 2, cc.SelectMany(vt => vt.to_array()).ToArray(), false, 2);
            }
            catch (Exception)
            {
                // A mesh that could not be built is not drawn.
                ibuf = null;
            }
            _vba.Unbind(gl);

            if (_vc != null)
            {
                _vc.Redraw();
            }

        }


        /// <summary>
        /// Builds a 33-vertex fan for disc jetdiskindex alone, with normals along the tangent so it
        /// shades as a flat face. The earlier discs are still walked so the carried reference axis,
        /// and with it the ring orientation, matches the tube mesh ring for that disc.
        /// </summary>
        public void RegenerateCapVBO(int jetdiskindex)
        {
            // The previous cap's GL objects are released, since this runs on every animated frame.
            if (_vbaCap != null) _vbaCap.Delete(gl);
            gl.DeleteBuffers(_buffersCap.Count, _buffersCap.Select(b => b.VertexBufferObject).ToArray());
            _buffersCap.Clear();

            _vbaCap = new SharpGL.VertexBuffers.VertexBufferArray();
            _vbaCap.Create(gl);
            _vbaCap.Bind(gl);

            try
            {
                // shared vertices. needs 'jets.count * slice' vertices.
                vec3[] v;
                vec3[] n;
                vec2[] cc;

                v = new vec3[slice+1];
                n = new vec3[slice+1];
                cc = new vec2[slice+1];

                ibufCap = new uint[96];

                vec3 prev = new vec3(0, 1, 0);
                var interval = 2.0 * Math.PI / slice;
                for (int d = 0; d < _jet.JetDiscs.Count; d++)
                {
                    telnovel.datamodel.JetDisc prevd = null;
                    telnovel.datamodel.JetDisc currentd = _jet.JetDiscs[d];
                    telnovel.datamodel.JetDisc nextd = null;


                    if (d == 0)   // first.
                    {
                        prevd = _jet.JetDiscs[0];
                        nextd = _jet.JetDiscs[1];
                    }
                    else if (d == _jet.JetDiscs.Count - 1) // last
                    {
                        prevd = _jet.JetDiscs[_jet.JetDiscs.Count - 2];
                        nextd = _jet.JetDiscs[_jet.JetDiscs.Count - 1];
                    }
                    else // between first and last
                    {
                        prevd = _jet.JetDiscs[d - 1];
                        nextd = _jet.JetDiscs[d + 1];
                    }

                    var Cprev = new vec3((float)prevd.CenterX, (float)prevd.CenterY, (float)prevd.CenterZ);
                    var C = new vec3((float)currentd.CenterX, (float)currentd.CenterY, (float)currentd.CenterZ);
                    var Cnext = new vec3((float)nextd.CenterX, (float)nextd.CenterY, (float)nextd.CenterZ);

                    // Z = prev, Y = t, X = s 
                    var Ny = Cnext - Cprev;
                    // As in the tube mesh, a zero tangent is replaced, since normalizing it would
                    // yield an invalid vector.
                    if (Ny.x == 0 && Ny.y == 0 && Ny.z == 0)
                    {
                        Ny = new vec3(1, 0, 0);
                    }
                    else
                        Ny = glm.normalize(Ny);


                    if (Math.Abs(Ny[0] - prev[0]) < 0.000001f &&
                        Math.Abs(Ny[1] - prev[1]) < 0.000001f &&
                        Math.Abs(Ny[2] - prev[2]) < 0.000001f)
                        prev = new vec3(0, 0, 1);

                    var Nz = glm.cross(Ny, prev);
                    Nz = glm.normalize(Nz);
                    var Nx = glm.cross(Nz, Ny);
                    prev = Nx;

                    int min_conc_order = ((App)Application.Current).TheScenario.MinConcOrder;
                    double concunit = Math.Min(Math.Max(Math.Log10(currentd.AverageConc), min_conc_order), 0);
                    concunit = (concunit - min_conc_order) / -min_conc_order;

                    // Only the requested disc writes data, and the loop stops after it. An index
                    // that no disc matches leaves the arrays at their default zero values.
                    if (d == jetdiskindex)
                    {
                        for (int t = 0; t < slice; t++)
                        {
                            var x = Math.Cos(interval * t);
                            var y = Math.Sin(interval * t);
                            v[t] = C + Nx * (float)x * (float)currentd.Radius + Nz * (float)y * (float)currentd.Radius;
                            n[t] = Ny;
                            cc[t] = new vec2((float)concunit, (d + 1) / 65536.0f);


                            //all last loops should also be computed
                            // compute one more loop (for normal direction)
                            if (t == 31)
                            {
                                v[slice] = C;
                                n[slice] = Ny;
                                cc[slice] = new vec2((float)concunit, (d + 1) / 65536.0f);
                            }

                            ibufCap[t * 3 + 0] = (uint)(t);
                            ibufCap[t * 3 + 1] = (uint)((t + 1) % slice);
                            // Fan indices: rim vertex t, rim vertex t + 1 (wrapping 31 to 0), and
                            // the centre at index slice.
                            ibufCap[t * 3 + 2] = slice;
                        }
                        break;
                    }
                }

                var posbuf = new SharpGL.VertexBuffers.VertexBuffer();
                posbuf.Create(gl);
                _buffersCap.Add(posbuf);
                posbuf.Bind(gl);
                posbuf.SetData(gl, 0, v.SelectMany(vt => vt.to_array()).ToArray(), false, 3);

                var normalbuf = new SharpGL.VertexBuffers.VertexBuffer();
                normalbuf.Create(gl);
                _buffersCap.Add(normalbuf);
                normalbuf.Bind(gl);
                normalbuf.SetData(gl, 1, n.SelectMany(vt => vt.to_array()).ToArray(), false, 3);

                var concbuf = new SharpGL.VertexBuffers.VertexBuffer();
                concbuf.Create(gl);
                _buffersCap.Add(concbuf);
                concbuf.Bind(gl);
                concbuf.SetData(gl, 2, cc.SelectMany(vt => vt.to_array()).ToArray(), false, 2);
            }
            catch (Exception)
            {
                // A cap that could not be built is not drawn.
                ibufCap = null;
            }

            _vbaCap.Unbind(gl);
        }


        /// <summary>
        /// Coefficients recorded by FindCutTWithDiscsSurface. Each q or f pair is the slope (ending
        /// in t) and the value at t = 0 (ending in 0) of a term linear in the interpolation
        /// parameter, for the s², s and constant terms (2, 1, 0).
        /// </summary>
        private struct DiscsSurfaceInfo
        {
            public vec3 q2t;
            public vec3 q20;

            public vec3 q1t;
            public vec3 q10;

            public vec3 q0t;
            public vec3 q00;

            public float f2t;
            public float f20;

            public float f1t;
            public float f10;

            public float f0t;
            public float f00;
        }
    }
}
