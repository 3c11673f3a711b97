/*
 * Shows a 2D view of the current clip plane: a concentration bitmap rendered by the visualizer, a
 * dashed border and each jet's clipped outline, plus controls to choose, offset, flip and explore
 * the plane. The plane itself lives on the App's Clipplane property. The radio buttons, the
 * distance box and the flip button write it there, and the binding set in the constructor brings
 * each change back into SetClipplane, which syncs Distance and resets the pan.
 * RedrawClipProjection must run before hover lookups can work, because it fills the bounds, the
 * concentration grid and the _img that SetHoverPt and Img_MouseMove read. The image, border and
 * outlines share the Scaling and Translation transforms, so zoom and pan move them together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Ink;
using System.Windows.Input;

using telnovel.datamodel;

using seldetro;

using GlmNet;

namespace telnovel.ui.controls
{
    /// <summary>
    /// Interaction logic for CutPlaneControl.xaml
    /// </summary>
    public partial class CutPlaneControl : SELDETROControlBase
    {
        /// <summary>
        /// Defaults to float.MaxValue in every component, the same value Img_MouseLeave writes to
        /// mean that nothing is hovered.
        /// </summary>
        public static readonly DependencyProperty HoverPtProperty =
            DependencyProperty.Register("HoverPt", typeof(vec3), typeof(CutPlaneControl),
            new PropertyMetadata(new vec3(float.MaxValue, float.MaxValue, float.MaxValue), OnHoverCenterChanged));

        /// <summary>
        /// Forwards each new value of the bound app hover position to SetHoverPt.
        /// </summary>
        private static void OnHoverCenterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CutPlaneControl).SetHoverPt((vec3)e.NewValue);
        }

        /// <summary>
        /// Holds the plane as (nx, ny, nz, w), with points p on it meeting dot(n, p) + w = 0, so
        /// the offset shown as Distance is -w.
        /// </summary>
        public static readonly DependencyProperty ClipplaneProperty =
            DependencyProperty.Register("Clipplane", typeof(vec4), typeof(CutPlaneControl),
            new PropertyMetadata(new vec4(0, 0, 0, 0), OnClipplaneChanged));

        /// <summary>
        /// Forwards every bound plane change to SetClipplane.
        /// </summary>
        private static void OnClipplaneChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as CutPlaneControl).SetClipplane((vec4)e.NewValue);
        }

        /// <summary>
        /// Only records the mode; the plane vector itself is written in ClipplaneType_Checked.
        /// </summary>
        public ClipplaneType ClipplaneType
        {
            get { return _clipplanetype; }
            set
            {
                _clipplanetype = value;
                NotifyPropertyChanged("ClipplaneType");
            }
        }

        private void DistanceLostFocus(object sender, RoutedEventArgs e)
        {
            Keyboard.Focus(can);
        }

        /// <summary>
        /// Maps the checked radio button to a plane mode and, except for free adjustment, writes a
        /// starting plane to the app. The selected ambient's Direction, in degrees, is turned into
        /// radians; with no condition or no ambients it stays 0.
        /// </summary>
        private void ClipplaneType_Checked(object sender, RoutedEventArgs e)
        {
            var rb = sender as RadioButton;
            var app = System.Windows.Application.Current as App;
            float dir = 0;
            if (app.SelectedAmbientCondition != null && app.SelectedAmbientCondition.Ambients.Count > 0)
            {
                dir = (float)(app.SelectedAmbientCondition.Ambients[app.AmbientIndex].Direction / 180.0 * Math.PI);
            }

            // Horizontal uses an upward normal through the origin, so Distance becomes 0 once the
            // binding feeds the plane back.
            if (rb == hcp)
            {
                this.ClipplaneType = ClipplaneType.Horizontal;
                app.ClipplaneType = ClipplaneType.Horizontal;
                app.Clipplane = new vec4(0, 1, 0, 0);
            }
            else if (rb == vcp2)
            {
                this.ClipplaneType = ClipplaneType.Vertical;
                app.ClipplaneType = ClipplaneType.Vertical;
                // The normal is (sin dir, 0, -cos dir): dir 0 gives (0, 0, -1), and dir 90 degrees
                // gives (1, 0, about 0).
                float nz = -(float)Math.Cos(dir);
                float nx = (float)Math.Sin(dir);
                app.Clipplane = new vec4(nx, 0, nz, 0);
            }
            else if (rb == vcp)
            {
                this.ClipplaneType = ClipplaneType.VerticalXS;
                app.ClipplaneType = ClipplaneType.VerticalXS;
                // This normal is turned a quarter from the Vertical one: dir 0 gives (-1, 0, 0),
                // and the dot product with the Vertical normal is sin*(-cos) + (-cos)*(-sin) = 0.
                float nz = -(float)Math.Sin(dir);
                float nx = -(float)Math.Cos(dir);
                app.Clipplane = new vec4(nx, 0, nz, 0);
            }
            else if (rb == ncp)
            {
                // Without a selected jet nothing changes, not even the mode.
                if (app.SelectedJet != null)
                {
                    var jet = app.SelectedJet;
                    this.ClipplaneType = ClipplaneType.Normal;
                    app.ClipplaneType = ClipplaneType.Normal;
                    // The jet is open: the first and last discs take themselves as their missing
                    // neighbour.
                    var prevdisc = jet.JetDiscs[Math.Max(app.SelectedDiscNum - 1, 0)];
                    var curdisc = jet.JetDiscs[app.SelectedDiscNum];
                    var nextdisc = jet.JetDiscs[Math.Min(app.SelectedDiscNum + 1, jet.JetDiscs.Count - 1)];
                    var prevpt = new vec3((float)prevdisc.CenterX, (float)prevdisc.CenterY, (float)prevdisc.CenterZ);
                    var curpt = new vec3((float)curdisc.CenterX, (float)curdisc.CenterY, (float)curdisc.CenterZ);
                    var nextpt = new vec3((float)nextdisc.CenterX, (float)nextdisc.CenterY, (float)nextdisc.CenterZ);
                    mat4 jetmatrix = default(mat4);
                    var vis = SELDETROControlBase.GetRunningInstanceOfType(typeof(VisualizerControl)) as VisualizerControl;
                    // The plane is only written when the visualizer supplies the jet's matrix; the
                    // three disc centres are moved by it first.
                    if (vis.GetJetMatrix(jet, ref jetmatrix))
                    {
                        prevpt = new vec3(jetmatrix * new vec4(prevpt, 1));
                        curpt = new vec3(jetmatrix * new vec4(curpt, 1));
                        nextpt = new vec3(jetmatrix * new vec4(nextpt, 1));
                        // This is a central difference: the normal points from the previous to the
                        // next disc centre, so the plane cuts across the jet at the current disc.
                        // At an end disc it becomes a one-sided difference.
                        var normal = nextpt - prevpt;
                        normal = glm.normalize(normal);
                        // w = -dot(n, cur) puts the current centre on the plane; for example, n
                        // (0, 1, 0) and centre (0, 5, 0) give w = -5, shown as Distance 5.
                        float d = -glm.dot(normal, curpt);
                        app.Clipplane = new vec4(normal.x, normal.y, normal.z, d);
                    }
                }
            }
            else
            {
                // Free adjustment keeps the current plane and only changes the mode.
                this.ClipplaneType = ClipplaneType.FreeAdjust;
                app.ClipplaneType = ClipplaneType.FreeAdjust;
            }
        }

        ClipplaneType _clipplanetype;
        float _distance;
        /// <summary>
        /// Setting keeps the normal and moves the plane along it by writing w = -distance. The app
        /// change then comes back through SetClipplane, which finds Distance already equal and
        /// stops there.
        /// </summary>
        public float Distance
        {
            get { return _distance; }
            set
            {
                _distance = value;
                var app = System.Windows.Application.Current as App;
                var plane = app.Clipplane;
                app.Clipplane = new vec4(plane[0], plane[1], plane[2], -_distance);
                NotifyPropertyChanged("Distance");
            }
        }

        float _hangle;
        public float HAngle
        {
            get { return _hangle; }
            set
            {
                _hangle = value;

                // Only the Vertical mode reacts; in other modes the angle is stored and announced
                // but the plane is left alone.
                var cpt = this.ClipplaneType;
                // assuming normal points out
                if (cpt == ClipplaneType.Vertical)
                {
                    // Here the normal is (cos a, 0, sin a) and the current distance is kept; for
                    // example, 90 degrees gives (about 0, 0, 1).
                    var rad = _hangle / 180.0 * Math.PI;
                    (System.Windows.Application.Current as App).Clipplane = new vec4((float)Math.Cos(rad), 0, (float)Math.Sin(rad), -_distance);
                }

                NotifyPropertyChanged("HAngle");
            }
        }
        
        double scale = 1;
        System.Windows.Point offset;
        /// <summary>
        /// The starting pan is 15, 15 canvas units; SetClipplane puts the pan back to these values.
        /// </summary>
        System.Windows.Media.TranslateTransform _translation = new System.Windows.Media.TranslateTransform(15,15);
        /// <summary>
        /// RedrawClipProjection replaces this with a scale fitted to the canvas.
        /// </summary>
        System.Windows.Media.ScaleTransform _scale = new System.Windows.Media.ScaleTransform(2, 2);
        System.Nullable<double> _compositedilution;

        /// <summary>
        /// Extent of the projected region in plane coordinates, taken from the last
        /// RedrawClipProjection with finite bounds; the hover lookups divide by these spans.
        /// </summary>
        float _minx;
        float _maxx;
        float _miny;
        float _maxy;

        List<Jet3D> _jets;

        /// <summary>
        /// Width and height of the concentration grid in _conc, which is stored row-major so that
        /// cell (x, y) sits at y * _concwidth + x.
        /// </summary>
        int _concwidth;
        int _concheight;

        float[] _conc;
        /// <summary>
        /// Plane rectangle corners from the last redraw; the edges 0-&gt;1 and 0-&gt;3 span the
        /// image's x and y directions.
        /// </summary>
        vec3[] _clipcorners;

        /// <summary>
        /// Null until a projection bitmap is placed, and again after any redraw that produces none;
        /// SetHoverPt does nothing while it is null.
        /// </summary>
        Image _img;

        System.Nullable<float> _hoverconc;
        
        /// <summary>
        /// Both bindings take the App as their source. As the properties carry no binding flags,
        /// the bindings default to one-way: app changes drive the control, and the control never
        /// writes back through them.
        /// </summary>
        public CutPlaneControl()
        {
            this.InitializeComponent();
            var clipplanebind = new Binding("Clipplane");
            clipplanebind.Source = System.Windows.Application.Current as App;
            BindingOperations.SetBinding(this, CutPlaneControl.ClipplaneProperty, clipplanebind);

            var hoverptbind = new Binding("ClipplaneHoverPos");
            hoverptbind.Source = System.Windows.Application.Current as App;
            BindingOperations.SetBinding(this, CutPlaneControl.HoverPtProperty, hoverptbind);
        }

        public vec3 HoverPt
        {
            get { return (vec3)GetValue(HoverPtProperty); }
            set { SetValue(HoverPtProperty, value); }
        }

        /// <summary>
        /// Turns a 3D hover point into a marker position on the canvas and a concentration readout.
        /// An x above 1e10 catches the float.MaxValue sentinel and hides both. Otherwise the point
        /// is projected onto the visualizer's clip-rectangle edges to get distances along them.
        /// These act directly as image-local coordinates, because the image is sized to the
        /// region's extent, and PointToScreen and PointFromScreen carry them through the image's
        /// render transform into canvas space. Any exception is swallowed, leaving the marker and
        /// readout as they were.
        /// </summary>
        public void SetHoverPt(vec3 point)
        {
            if (this._img == null) return;
            try
            {
                var visctrl = SELDETROControlBase.GetRunningInstanceOfType(typeof(VisualizerControl)) as VisualizerControl;
                if (visctrl != null)
                {
                    if (point.x > 1e10f)
                    {
                        this.hoverpt.Visibility = Visibility.Collapsed;
                        this.HoverConc = null;
                    }
                    else
                    {
                        var xdir = glm.normalize(visctrl.clipcorners[1] - visctrl.clipcorners[0]);
                        var ydir = glm.normalize(visctrl.clipcorners[3] - visctrl.clipcorners[0]);
                        float xlen = glm.dot(point - visctrl.clipcorners[0], xdir);
                        float ylen = glm.dot(point - visctrl.clipcorners[0], ydir);

                        var pt0 = this._img.PointToScreen(new Point(xlen, ylen));
                        var hoverptpt = can.PointFromScreen(pt0);
                        this.hoverpt.Margin = new Thickness(hoverptpt.X - 3.5, hoverptpt.Y - 3.5, 0, 0);
                        this.hoverpt.Visibility = Visibility.Visible;

                        // These give the fraction of the region covered along each edge, which is
                        // then scaled to grid cells and clamped. With _concwidth 400, fracx 0.5
                        // gives cell 200, fracx 1.0 gives 400 clamped to 399, and a negative
                        // fraction gives 0.
                        float fracx = (xlen) / (_maxx - _minx);
                        float fracy = (ylen) / (_maxy - _miny);

                        int cellx = (int)Math.Max(Math.Min(fracx * _concwidth, _concwidth - 1), 0);
                        int celly = (int)Math.Max(Math.Min(fracy * _concheight, _concheight - 1), 0);

                        float conc = this._conc[celly * _concwidth + cellx];
                        // A zero cell shows no reading at all rather than a zero reading.
                        if (conc == 0)
                        {
                            this.HoverConc = null;
                        }
                        else
                        {
                            this.HoverConc = conc;
                        }
                    }
                    
                }
            }
            catch { }
        }

        public vec4 Clipplane
        {
            get { return (vec4)GetValue(ClipplaneProperty); }
            set { SetValue(ClipplaneProperty, value); }
        }

        /// <summary>
        /// Only the modes whose plane is moved by Distance copy -w into it, and Normal mode leaves
        /// Distance untouched. The equality check ends the round trip that starts when the Distance
        /// setter writes the app plane, which comes straight back here.
        /// </summary>
        public void SetClipplane(vec4 plane)
        {
            var cpt = this.ClipplaneType;
            if (cpt == ClipplaneType.Horizontal || cpt == ClipplaneType.Vertical || cpt == ClipplaneType.VerticalXS || cpt == ClipplaneType.FreeAdjust)
            {
                if (Distance != -plane[3])
                {
                    Distance = -plane[3];
                }
            }
            // Every plane change puts the pan back to the starting 15, 15 offset.
            Translation.SetValue(TranslateTransform.XProperty, 15.0);
            Translation.SetValue(TranslateTransform.YProperty, 15.0);
        }

        public System.Windows.Media.TranslateTransform Translation
        {
            get { return _translation; }
            set
            {
                _translation = value;
                NotifyPropertyChanged("Translation");
            }
        }

        public System.Windows.Media.ScaleTransform Scaling
        {
            get { return _scale; }
            set
            {
                _scale = value;
                NotifyPropertyChanged("Scaling");
            }
        }

        public System.Nullable<double> CompositeDilution
        {
            get { return _compositedilution; }
            set
            {
                _compositedilution = value;
                NotifyPropertyChanged("CompositeDilution");
            }
        }

        /// <summary>
        /// Rebuilds the canvas for a new plane region. It asks the visualizer to render the
        /// concentration bitmap, fits it to the canvas, overlays a dashed border and each jet's
        /// clipped outline, and stores per-jet and overall areas and spans. An infinite bound marks
        /// an empty region: the canvas is cleared and _img stays null. Without a visualizer or a
        /// rendered bitmap the method returns before touching the canvas.
        /// </summary>
        public void RedrawClipProjection(List<Jet3D> jets, float minx, float maxx, float miny, float maxy, vec3[] clipcorners)
        {
            this._clipcorners = clipcorners;
            _img = null;
            
            if (float.IsNegativeInfinity(maxx) || float.IsPositiveInfinity(minx) || float.IsNegativeInfinity(maxy) || float.IsPositiveInfinity(miny))
            {
                can.Children.Clear();
                return;
            }

            _minx = minx;
            _maxx = maxx;
            _miny = miny;
            _maxy = maxy;
            _jets = jets;

            int resx = (int)Math.Ceiling((maxx - minx) * this.Scaling.ScaleX / 4.0);

            var vis = SELDETROControlBase.GetRunningInstanceOfType(typeof(VisualizerControl)) as VisualizerControl;
            WriteableBitmap compositebmp = null;

            if (vis != null)
            {
                int resnx;
                int resny;
                double actualwidth = vis.ActualWidth;
                double actualheight = vis.ActualHeight;
                // Matches the grid's aspect ratio to the region and fits it in the visualizer's
                // size, with the width a multiple of 4. Visualizer 800 x 600 and region 10 x 5:
                // the region is wider, so the width is 800 and the height floor(800 / 10 * 5) =
                // 400. Region 5 x 10: the visualizer is wider, so the height is 600 and the width
                // ceil(600 * 5 / 10 / 4) * 4 = 300.
                if (actualwidth / actualheight > (maxx - minx) / (maxy - miny))
                {
                    resny = (int)Math.Floor(actualheight);
                    resnx = (int)(Math.Ceiling(resny * (maxx - minx) / (maxy - miny) / 4) * 4);
                }
                else
                {
                    resnx = (int)(Math.Floor(actualwidth / 4) * 4);
                    resny = (int)(Math.Floor(resnx / (maxx - minx) * (maxy - miny)));
                }

                // The grid is passed to the render call along with the area value. The hover
                // lookups later read the grid, and TotalArea takes the area.
                _conc = new float[resnx * resny];
                _concwidth = resnx;
                _concheight = resny;
                double area = 0;
                compositebmp = vis.RenderClipplaneProjection(resnx, resny, jets, _conc, ref area, false);
                this.TotalArea = area;
            }

            if (compositebmp == null) return;

            // Fits the region into the canvas with 10 units of margin on each side; a 420 x 320
            // canvas and a 10 x 5 region give min(40, 60) = 40.
            var initscale = Math.Min((can.ActualWidth - 20) / (maxx - minx), (can.ActualHeight - 20) / (maxy - miny));
            // Scaling is replaced before the transform groups are built, so they and the stroke
            // bindings below hold the new instance; the wheel handler then edits this same object.
            this.Scaling = new ScaleTransform(initscale, initscale);

            var transform = new TransformGroup();
            transform.Children.Add(this.Scaling);
            transform.Children.Add(this.Translation);

            this.can.Children.Clear();
            if (compositebmp != null)
            {
                var img = new Image();
                img.Width = maxx - minx;
                img.Height = maxy - miny;
                img.Source = compositebmp;
                var transform2 = new TransformGroup();
                // Flips the bitmap vertically about its own height so its first row ends up at the
                // bottom, matching the maxy - y flip used for the outline points.
                transform2.Children.Add(new ScaleTransform(1, -1));
                transform2.Children.Add(new TranslateTransform(0, img.Height));
                transform2.Children.Add(this.Scaling);
                transform2.Children.Add(this.Translation);
                img.RenderTransform = transform2;
                // Nearest-neighbour scaling keeps grid cells as sharp blocks when zoomed in.
                img.SetValue(RenderOptions.BitmapScalingModeProperty, BitmapScalingMode.NearestNeighbor);
                // The mouse handlers are attached to the image, so the hover readout only runs
                // over the bitmap.
                img.MouseMove += Img_MouseMove;
                img.MouseLeave += Img_MouseLeave;
                can.Children.Add(img);
                _img = img;
            }

            var border = new Rectangle();
            border.Width = maxx - minx;
            border.Height = maxy - miny;
            Binding border_bind_scale = new Binding("ScaleX");
            border_bind_scale.Source = this.Scaling;
            border_bind_scale.Mode = BindingMode.OneWay;
            // The thickness is 1 / ScaleX, so the border stays about one unit wide on screen at
            // any zoom.
            border_bind_scale.Converter = StrokeThicknessConverter.Instance;
            BindingOperations.SetBinding(border, Shape.StrokeThicknessProperty, border_bind_scale);
            border.Stroke = new SolidColorBrush(Colors.Gray);
            border.StrokeDashArray = new DoubleCollection() { 0.5, 2.5 };
            border.RenderTransform = transform;
            can.Children.Add(border);

            float areasum = 0;
            float allminx = float.MaxValue;
            float allmaxx = float.MinValue;
            float allminy = float.MaxValue;
            float allmaxy = float.MinValue;
            foreach (var jet in jets)
            {
                // Each jet gets one pair of multi-bindings, shared by all its contour polygons.
                // The converters receive the jet's Jet value and the app's SelectedJet, and the
                // thickness converter also receives the zoom.
                MultiBinding stroke_mb = new MultiBinding();

                Binding stroke_bind_jet = new Binding("Jet");
                stroke_bind_jet.Source = jet;
                stroke_bind_jet.Mode = BindingMode.OneWay;
                stroke_mb.Bindings.Add(stroke_bind_jet);

                Binding stroke_bind_selectedjet = new Binding("SelectedJet");
                stroke_bind_selectedjet.Source = System.Windows.Application.Current as App;
                stroke_bind_selectedjet.Mode = BindingMode.OneWay;
                stroke_mb.Bindings.Add(stroke_bind_selectedjet);

                stroke_mb.Converter = SelectedStrokeColorConverter.Instance;

                MultiBinding strokethickness_mb = new MultiBinding();

                Binding strokethickness_bind_jet = new Binding("Jet");
                strokethickness_bind_jet.Source = jet;
                strokethickness_bind_jet.Mode = BindingMode.OneWay;
                strokethickness_mb.Bindings.Add(strokethickness_bind_jet);

                Binding strokethickness_bind_selectedjet = new Binding("SelectedJet");
                strokethickness_bind_selectedjet.Source = System.Windows.Application.Current as App;
                strokethickness_bind_selectedjet.Mode = BindingMode.OneWay;
                strokethickness_mb.Bindings.Add(strokethickness_bind_selectedjet);

                Binding strokethickness_bind_scale = new Binding("ScaleX");
                strokethickness_bind_scale.Source = this.Scaling;
                strokethickness_bind_scale.Mode = BindingMode.OneWay;
                strokethickness_mb.Bindings.Add(strokethickness_bind_scale);

                strokethickness_mb.Converter = SelectedStrokeThicknessConverter.Instance;

                float currentarea = 0;
                float jetminx = float.MaxValue;
                float jetmaxx = float.MinValue;
                float jetminy = float.MaxValue;
                float jetmaxy = float.MinValue;
                // Each contour holds pairs (Item1, Item2); the polygon walks Item1 forward and
                // then Item2 backward, giving one closed ring. The shoelace terms x0*y1 - x1*y0
                // add up along that ring, including the links from last Item1 to last Item2 and
                // from first Item2 to first Item1. For example, pairs ((0,0),(0,1)) and
                // ((1,0),(1,1)) trace (0,0), (1,0), (1,1), (0,1), with terms 0 + 1 + 1 + 0 = 2 and
                // area 1.
                foreach (var contour in jet.line2)
                {
                    var poly = new System.Windows.Shapes.Polygon();

                    
                    vec2 p0 = default(vec2), p1 = default(vec2);
                    for (int di = 0; di < contour.Count; di++)
                    {
                        p0 = new vec2(contour[di].Item1.x, contour[di].Item1.y);
                        if (di < contour.Count - 1)
                            p1 = new vec2(contour[di + 1].Item1.x, contour[di + 1].Item1.y);
                        else
                            p1 = new vec2(contour[contour.Count - 1].Item2.x, contour[contour.Count - 1].Item2.y);

                        jetmaxx = Math.Max(jetmaxx, p0.x);
                        jetminx = Math.Min(jetminx, p0.x);
                        jetmaxy = Math.Max(jetmaxy, p0.y);
                        jetminy = Math.Min(jetminy, p0.y);

                        // Canvas points are offset by minx and flipped by maxy, so the region's
                        // top-left corner lands at the origin, in the same frame as the image.
                        poly.Points.Add(new Point(p0.x - minx, maxy - p0.y));

                        currentarea += p0.x * p1.y - p1.x * p0.y;
                    }

                    for (int di = contour.Count - 1; di >= 0; di--)
                    {
                        p0 = new vec2(contour[di].Item2.x, contour[di].Item2.y);
                        if (di > 0)
                            p1 = new vec2(contour[di - 1].Item2.x, contour[di - 1].Item2.y);
                        else
                            p1 = new vec2(contour[0].Item1.x, contour[0].Item1.y);

                        jetmaxx = Math.Max(jetmaxx, p0.x);
                        jetminx = Math.Min(jetminx, p0.x);
                        jetmaxy = Math.Max(jetmaxy, p0.y);
                        jetminy = Math.Min(jetminy, p0.y);

                        poly.Points.Add(new Point(p0.x - minx, maxy - p0.y));

                        currentarea += p0.x * p1.y - p1.x * p0.y;
                    }

                    // Only jets that reach a contour feed the overall box. With no contours at all
                    // it keeps its start values, and the check after the loop sets both spans to
                    // 0.
                    allmaxx = Math.Max(allmaxx, jetmaxx);
                    allminx = Math.Min(allminx, jetminx);
                    allmaxy = Math.Max(allmaxy, jetmaxy);
                    allminy = Math.Min(allminy, jetminy);

                    BindingOperations.SetBinding(poly, Polygon.StrokeProperty, stroke_mb);
                    BindingOperations.SetBinding(poly, Polygon.StrokeThicknessProperty, strokethickness_mb);
                    poly.StrokeLineJoin = PenLineJoin.Round;
                    poly.RenderTransform = transform;

                    // Lets mouse events pass through the outlines to the image underneath.
                    poly.IsHitTestVisible = false;
                    can.Children.Add(poly);
                }
                
                // currentarea sums signed terms over all of the jet's contours before the absolute
                // value is taken and halved.
                jet.Jet.JetClippedArea = Math.Abs(currentarea * 0.5f);
                jet.Jet.JetClippedHoriSpan = jetmaxx - jetminx;
                jet.Jet.JetClippedVertSpan = jetmaxy - jetminy;
                areasum += Math.Abs(currentarea);
            }

            if (allmaxx == float.MinValue)
            {
                (System.Windows.Application.Current as App).JetClippedHoriSpan = 0;
                (System.Windows.Application.Current as App).JetClippedVertSpan = 0;
            }
            else
            {
                (System.Windows.Application.Current as App).JetClippedHoriSpan = allmaxx - allminx;
                (System.Windows.Application.Current as App).JetClippedVertSpan = allmaxy - allminy;
            }
        }

        /// <summary>
        /// Writes the no-hover sentinel back to the app and redraws the visualizer so it picks up
        /// the cleared position.
        /// </summary>
        private void Img_MouseLeave(object sender, MouseEventArgs e)
        {
            this.hoverpt.Visibility = Visibility.Collapsed;
            (System.Windows.Application.Current as App).ClipplaneHoverPos = new vec3(float.MaxValue, float.MaxValue, float.MaxValue);

            var vis = SELDETROControlBase.GetRunningInstanceOfType(typeof(VisualizerControl)) as VisualizerControl;
            if (vis != null)
            {
                vis.Redraw();
            }
        }

        /// <summary>
        /// GetPosition on the image undoes its render transform, so the fractions share the
        /// clipcorners frame. fracx 0.5 with fracy 0 is the midpoint of edge 0-&gt;1. Setting the app
        /// value also reaches SetHoverPt through the binding.
        /// </summary>
        private void Img_MouseMove(object sender, MouseEventArgs e)
        {
            var pos2 = e.GetPosition(sender as Image);
            var fracx = (float)pos2.X / (float)(sender as Image).ActualWidth;
            var fracy = (float)pos2.Y / (float)(sender as Image).ActualHeight;
            var xdir = (_clipcorners[1] - _clipcorners[0]);
            var ydir = (_clipcorners[3] - _clipcorners[0]);
            var hoverpos = _clipcorners[0] + xdir * fracx + ydir * fracy;
            (System.Windows.Application.Current as App).ClipplaneHoverPos = hoverpos;
            var vis = SELDETROControlBase.GetRunningInstanceOfType(typeof(VisualizerControl)) as VisualizerControl;
            if (vis != null)
            {
                vis.Redraw();
            }

            // Uses the same clamped cell lookup as SetHoverPt, here from fractions of the image's
            // own size.
            int cellx = (int)Math.Max(Math.Min(fracx * _concwidth, _concwidth - 1), 0);
            int celly = (int)Math.Max(Math.Min(fracy * _concheight, _concheight - 1), 0);

            float conc = this._conc[celly * _concwidth + cellx];
            if (conc == 0)
            {
                this.HoverConc = null;
            }
            else {
                this.HoverConc = conc;
            }
        }

        public System.Nullable<float> HoverConc
        {
            get { return _hoverconc; }
            set
            {
                _hoverconc = value;
                NotifyPropertyChanged("HoverConc");
            }
        }

        private void can_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Each 120 of wheel delta multiplies the scale by 0.95: +240 gives 0.9025 of the old
            // scale, and -120 gives about 1.053. The same ScaleTransform drives the image, border
            // and outlines, so they all zoom together.
            var val = this.Scaling.ScaleX * Math.Pow(0.95, e.Delta / 120.0);
            this.Scaling.ScaleX = val;
            this.Scaling.ScaleY = val;
        }

        System.Windows.Point dnpt;
        bool pan = false;
        System.Windows.Point backup;

        /// <summary>
        /// Stores the press point and the current pan, so a drag adds the pointer's movement to the
        /// pan it started from.
        /// </summary>
        private void can_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.dnpt = e.GetPosition(this.can);
            pan = true;
            this.backup = new Point(Translation.X, Translation.Y);
        }

        private void can_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.pan = false;
        }

        /// <summary>
        /// Writing Translation's X and Y moves every drawn element at once, since all the transform
        /// groups share it.
        /// </summary>
        private void can_MouseMove(object sender, MouseEventArgs e)
        {
            if (pan)
            {
                var pt = e.GetPosition(this.can);
                Translation.X = backup.X + (pt.X - dnpt.X);
                Translation.Y = backup.Y + (pt.Y - dnpt.Y);
            }
        }

        /// <summary>
        /// Negating all four terms keeps the same plane with the normal reversed; in modes that
        /// track Distance, the binding then flips its sign too.
        /// </summary>
        private void btnFlipClipplane_Click(object sender, RoutedEventArgs e)
        {
            var plane = (System.Windows.Application.Current as App).Clipplane;
            (System.Windows.Application.Current as App).Clipplane = new vec4(-plane[0], -plane[1], -plane[2], -plane[3]);
        }

        /// <summary>
        /// Enter applies the typed distance; text that does not parse as a float in the current
        /// culture is ignored.
        /// </summary>
        private void TextBox_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                float res = 0;
                if (float.TryParse(txtCutPlaneDist.Text, out res))
                {
                    Distance = res;
                }
            }
        }

        System.Nullable<double> _totalarea;
        /// <summary>
        /// Set from the area that the visualizer's render call reports in RedrawClipProjection.
        /// </summary>
        public System.Nullable<double> TotalArea
        {
            get { return _totalarea; }
            set
            {
                _totalarea = value;
                NotifyPropertyChanged("TotalArea");
            }
        }

        System.Nullable<double> _areasum;
        public System.Nullable<double> AreaSum
        {
            get { return _areasum; }
            set
            {
                _areasum = value;
                NotifyPropertyChanged("AreaSum");
            }
        }
    }
}
