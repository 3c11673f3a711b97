/*
 * A WPF timeline control for the ambient condition that the app has selected. It shows each of its
 * points on a horizontal time axis with tick marks, and lets the user select, add, delete and drag
 * points and zoom with the mouse wheel. Once loaded, it binds Scenario and AmbientCondition to
 * properties on App; a new AmbientCondition resets the selection and redraws the ticks. Selecting,
 * adding and deleting all update App.AmbientIndex and redraw any running VisualizerControl. A drag
 * uses the fields set in Border_MouseDown, which timeline_MouseMove reads and Border_MouseUp
 * clears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using telnovel.datamodel;

namespace telnovel.ui.controls
{
    /// <summary>
    /// Interaction logic for TimelineControl.xaml
    /// </summary>
    public partial class TimelineControl : seldetro.SELDETROControlBase
    {
        #region Dependency property
        /// <summary>
        /// Its change callback only raises property-change notifications; the tick marks are not
        /// redrawn when the scenario changes.
        /// </summary>
        public static readonly DependencyProperty ScenarioProperty =
            DependencyProperty.Register("Scenario", typeof(Scenario), typeof(TimelineControl), new PropertyMetadata(null, OnScenarioChanged));

        /// <summary>
        /// Setting this resets SelectedAmbient and redraws the ticks, through
        /// OnAmbientConditionChanged.
        /// </summary>
        public static readonly DependencyProperty AmbientConditionProperty =
            DependencyProperty.Register("AmbientCondition", typeof(AmbientCondition), typeof(TimelineControl), new PropertyMetadata(null, OnAmbientConditionChanged));
        #endregion

        public TimelineControl()
        {
            InitializeComponent();
            // The bindings to App are made in the Loaded handler, so until the first Loaded event
            // both properties hold their default of null.
            this.Loaded += TimelineControl_Loaded;
        }

        private void TimelineControl_Loaded(object sender, RoutedEventArgs e)
        {
            Binding b = new Binding("TheScenario");
            b.Source = App.Current as App;
            // OneWay: the control reads App.TheScenario but never writes it back.
            b.Mode = BindingMode.OneWay;
            BindingOperations.SetBinding(this, ScenarioProperty, b);

            b = new Binding("SelectedAmbientCondition");
            b.Source = App.Current as App;
            // TwoWay: setting AmbientCondition on this control also writes
            // App.SelectedAmbientCondition.
            b.Mode = BindingMode.TwoWay;
            BindingOperations.SetBinding(this, AmbientConditionProperty, b);
        }

        public Scenario Scenario
        {
            get { return (Scenario)GetValue(ScenarioProperty); }
            set { SetValue(ScenarioProperty, value); }
        }

        private static void OnScenarioChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimelineControl ctrl = d as TimelineControl;
            ctrl.RegisterScenario((Scenario)e.NewValue);
        }

        /// <summary>
        /// Raises notifications for both Scenario and AmbientCondition so that XAML bound to either
        /// one reads it again.
        /// </summary>
        public void RegisterScenario(Scenario scenario)
        {
            NotifyPropertyChanged("Scenario");
            NotifyPropertyChanged("AmbientCondition");
        }

        #region Scale
        /// <summary>
        /// Pixels per second of timeline time: at 0.1, one pixel is 10 seconds, so 1000 pixels
        /// cover 10000 seconds.
        /// </summary>
        private double _horiScale = 0.1;
        public double HorizontalScale
        {
            get { return _horiScale; }
            set
            {
                // There is no range check: a value of zero makes the visible span in RedrawTicks
                // divide by zero.
                _horiScale = value;
                RedrawTicks();
                NotifyPropertyChanged("HorizontalScale");
            }
        }
        #endregion

        #region Binding
        public AmbientCondition AmbientCondition
        {
            get { return (AmbientCondition)GetValue(AmbientConditionProperty); }
            set { SetValue(AmbientConditionProperty, value); }
        }

        private static void OnAmbientConditionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimelineControl ctrl = d as TimelineControl;
            ctrl.SetAmbientCondition((AmbientCondition)e.NewValue);
        }

        /// <summary>
        /// Reads the AmbientCondition property instead of the argument; by the time the change
        /// callback runs, the property already holds the new value.
        /// </summary>
        public void SetAmbientCondition(AmbientCondition ac)
        {
            NotifyPropertyChanged("AmbientCondition");
            // Every time a new AmbientCondition arrives, the selection resets to its first point,
            // or to none when it has no points.
            if (AmbientCondition != null && AmbientCondition.Ambients.Count > 0)
            {
                SelectedAmbient = AmbientCondition.Ambients[0];
            }
            else
            {
                SelectedAmbient = null;
            }
            RedrawTicks();
        }
        #endregion

        #region Selected ambient condition
        private Ambient _selectedambient;
        public Ambient SelectedAmbient
        {
            get { return _selectedambient; }
            set { _selectedambient = value; NotifyPropertyChanged("SelectedAmbient"); }
        }

        /// <summary>
        /// Drag state: moveAmbient is true from a press on a draggable point until mouse up; downx
        /// and downtime record the pixel X and the point's time at the press; selectedindex is the
        /// dragged point's index, also set by Add_Click and Del_Click.
        /// </summary>
        private bool moveAmbient = false;
        private int downx = 0;
        private double downtime = 0;
        private int selectedindex = 0;
        #endregion

        /// <summary>
        /// Inserts a clone of the selected point just after it. If the selected point is last at
        /// 3600 s, the clone goes at 7200 s. If the next point is at 5400 s, the gap of 1800 s is
        /// at least 600 s, so the clone goes halfway, at 4500 s; a gap under 600 s adds nothing.
        /// </summary>
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            if (AmbientCondition == null) return;
            if (SelectedAmbient == null) return;
            int ind = AmbientCondition.Ambients.IndexOf(SelectedAmbient);
            
            Ambient a = SelectedAmbient.Clone();

            if (ind == AmbientCondition.Ambients.Count - 1)
            {
                // 1 hour after the last ambient condition
                a.TimeInstance = AmbientCondition.Ambients[ind].TimeInstance + 60 * 60;
                AmbientCondition.Ambients.Add(a);
            }
            else
            {
                // if the next ambient condition is less than 10 minutes after the selected gizmo, do nothing
                if (AmbientCondition.Ambients[ind + 1].TimeInstance - AmbientCondition.Ambients[ind].TimeInstance < 10 * 60)
                    return;
                // half-way between the selected and the next ambient conditions
                a.TimeInstance = (AmbientCondition.Ambients[ind].TimeInstance + AmbientCondition.Ambients[ind + 1].TimeInstance) / 2.0;
                AmbientCondition.Ambients.Insert(ind + 1, a);
            }

            SelectedAmbient = a;
            selectedindex = ind +1;
            // Raised so that bindings on the total time, such as TimelineWidthConverter's input,
            // recompute after the list changes.
            AmbientCondition.NotifyPropertyChanged("TotalTimeinSeconds");
            (App.Current as App).AmbientIndex = selectedindex;
            // The visualizer backs up its clip plane, moves it by a zero offset from one empty
            // point to another, and redraws to show the new point.
            VisualizerControl v = GetRunningInstanceOfType(typeof(VisualizerControl)) as VisualizerControl;
            if (v != null)
            {
                v.BackupClipPlane();
                v.MoveClipPlane(new Point(), new Point());
                v.Redraw();
            }
        }

        private void Del_Click(object sender, RoutedEventArgs e)
        {
            if (AmbientCondition == null) return;
            if (SelectedAmbient == null) return;
            int ind = AmbientCondition.Ambients.IndexOf(SelectedAmbient);
            // Keeping the first point ensures the list never empties and that ind - 1 is a valid
            // index when the previous point is selected.
            if (ind == 0) return;  // cannot delete the first gizmo
            AmbientCondition.Ambients.Remove(SelectedAmbient);
            SelectedAmbient = AmbientCondition.Ambients[ind - 1];
            selectedindex = ind - 1;
            AmbientCondition.NotifyPropertyChanged("TotalTimeinSeconds");
            (App.Current as App).AmbientIndex = selectedindex;
            VisualizerControl v = GetRunningInstanceOfType(typeof(VisualizerControl)) as VisualizerControl;
            if (v != null)
            {
                v.BackupClipPlane();
                v.MoveClipPlane(new Point(), new Point());
                v.Redraw();
            }
        }

        /// <summary>
        /// A click on a point's border selects it, unless the press started a drag; moveAmbient is
        /// cleared in every case. Unlike adding and deleting, this also regenerates the
        /// visualizer's surface clip-plane buffer.
        /// </summary>
        private void Border_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Ambient a = null;
            if (sender is Border)
                a = (sender as Border).DataContext as Ambient;
            if (!moveAmbient && a != null)
            {
                SelectedAmbient = a;
                int ind = AmbientCondition.Ambients.IndexOf(SelectedAmbient);
                (App.Current as App).AmbientIndex = ind;
                VisualizerControl v = GetRunningInstanceOfType(typeof(VisualizerControl)) as VisualizerControl;
                if (v != null)
                {
                    v.BackupClipPlane();
                    v.RegenerateSurfaceClipplaneVBO();
                    v.MoveClipPlane(new Point(), new Point());
                    v.Redraw();
                }
            }
            moveAmbient = false;
        }

        private void timeline_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Each wheel notch (delta 120) multiplies the scale by 0.95. A delta of 240 gives
            // 0.95² = 0.9025, showing more time per pixel; negative deltas zoom in.
            HorizontalScale *= Math.Pow(0.95, e.Delta / 120.0);
        }

        /// <summary>
        /// Labels t using the largest unit that divides it exactly: 86400 is 1 day, 7200 is 2
        /// hours, and 5400 is 90 minutes. Leftover seconds are dropped by integer division, so 90
        /// shows as 1 minute.
        /// </summary>
        private string FriendlyTime(int t)
        {
            App app = App.Current as App;
            if (t % (24 * 60 * 60) == 0)
            {
                return (t / (24 * 60 * 60)).ToString() + app.Resources["strDaySymbol"];
            }
            if (t % (60 * 60) == 0)
            {
                return (t / (60 * 60)).ToString() + app.Resources["strHourSymbol"];
            }
            return (t / (60)).ToString() + app.Resources["strMinuteSymbol"];
        }

        private void RedrawTicks()
        {
            // s is the number of seconds visible across the control's width. With a width of 1000
            // and a scale of 0.1, s is 10000; that is above 3600 but not above 10800, so ticks
            // come every 5 minutes with a labelled major tick each hour.
            double s = timeline.ActualWidth / HorizontalScale;
            int skip = 10;
            int every = 1;  // tick every this seconds

            // In every branch skip is a whole multiple of every, so major ticks fall on tick
            // positions.
            if (s > 3600.0 * 24 * 10)
            {
                skip = 3600 * 24;
                every = 24 * 3600;
            }
            else if (s > 3600.0 * 24 * 3)
            {
                skip = 3600 * 24;
                every = 12 * 3600;
            }
            else if (s > 3600.0 * 24)
            {
                skip = 3600 * 24;
                every = 1 * 3600;
            }
            else if (s > 3600.0 * 12)
            {
                skip = 3600 * 1;
                every = 1 * 3600;
            }
            else if (s > 3600.0 * 6)
            {
                skip = 3600 * 1;
                every = 30 * 60;
            }
            else if (s > 3600.0 * 3)
            {
                skip = 3600 * 1;
                every = 15 * 60;
            }
            else if (s > 3600.0)
            {
                skip = 3600 * 1;
                every = 5 * 60;
            }
            else
            {
                skip = 15 * 60;
                every = 5 * 60;
            }

            // clear previous ticks
            ticks.Children.Clear();

            SolidColorBrush grayBrush = new SolidColorBrush(Colors.Gray);
            // add new ticks
            for (int i = 0; i < (int)s; i += every)
            {
                Line l = new Line();
                l.X1 = i * HorizontalScale;
                l.X2 = l.X1;
                l.Y1 = 0;

                l.Stroke = grayBrush;
                // Major ticks are 20 tall and 2 thick, with a label except at time 0; minor ticks
                // are 10 tall and 1 thick.
                if (i % skip == 0)
                {
                    l.Y2 = 20.0;
                    l.StrokeThickness = 2.0;
                    if (i != 0)
                    {
                        TextBlock tb = new TextBlock();
                        tb.Text = FriendlyTime(i);
                        tb.SetValue(Canvas.LeftProperty, l.X1 + 5);
                        ticks.Children.Add(tb);
                    }
                }
                else
                {
                    l.Y2 = 10.0;
                    l.StrokeThickness = 1.0;
                }
                ticks.Children.Add(l);
            }
        }

        /// <summary>
        /// A drag starts only from a press on the point that is already selected, and never on the
        /// first point, whose time stays fixed.
        /// </summary>
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if ((sender as Border).DataContext as Ambient == SelectedAmbient)
            {
                if (AmbientCondition.Ambients.IndexOf(SelectedAmbient) > 0)  // cannot drag the first one.
                {
                    moveAmbient = true;
                    downx = (int)e.GetPosition(timeline).X;
                    downtime = SelectedAmbient.TimeInstance;
                    selectedindex = AmbientCondition.Ambients.IndexOf(SelectedAmbient);
                }
            }
        }

        /// <summary>
        /// The new time is the press time plus the pixel offset divided by the scale, floored to
        /// 300 s. With the press at 3600, scale 0.1 and a 30 px move, the time is 3900; a 25 px
        /// move gives 3850, floored to 3600; a −1 px move gives 3590, floored to 3300.
        /// </summary>
        private void timeline_MouseMove(object sender, MouseEventArgs e)
        {
            if (moveAmbient)
            {
                int nowx = (int)e.GetPosition(timeline).X;
                double newTimeInstance = downtime + (nowx - downx) / HorizontalScale;

                // round down to five minutes
                newTimeInstance = Math.Floor(newTimeInstance / (300.0))* (300.0);

                // do not allow to drag past the other ambient conditions
                if (newTimeInstance <= AmbientCondition.Ambients[selectedindex - 1].TimeInstance)
                    return;
                // The point must stay strictly between its neighbours. A move outside that range
                // is ignored, so the point keeps its last valid time. selectedindex - 1 is valid
                // because the first point cannot be dragged.
                if (selectedindex < AmbientCondition.Ambients.Count - 1 && newTimeInstance >= AmbientCondition.Ambients[selectedindex + 1].TimeInstance)
                    return;
                SelectedAmbient.TimeInstance = newTimeInstance;
                (Application.Current as App).NotifyPropertyChanged("AmbientTimeInstanceString");
            }
        }
    }

    /// <summary>
    /// values are the current width, the horizontal scale and the total time. The result is 1.2 ×
    /// scale × total, but never less than the current width: 0.1 × 7200 × 1.2 = 864 against a
    /// current width of 1000 returns 1000.
    /// </summary>
    public class TimelineWidthConverter : IMultiValueConverter
    {
        public static TimelineWidthConverter instance = new TimelineWidthConverter();
        public static TimelineWidthConverter Instance
        {
            get { return instance; }
        }
        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This first value is cast without a check, unlike the other two.
            double curr = (double)values[0];

            // horizontal scaling factor not available. Return current value.
            if (!(values[1] is double))
                return curr;

            // the scenario is not available. Return current value.
            if (!(values[2] is double))
                return curr;

            double scaling = (double)values[1];
            double totalTime = (double)values[2];

            return Math.Max((scaling*totalTime)*1.2, curr);
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    /// <summary>
    /// Maps a point's time to a left margin of time × scale pixels: 3600 s at 0.1 gives 360. An
    /// empty Thickness is returned when the time is not a double.
    /// </summary>
    public class TimeToPositionConverter : IMultiValueConverter
    {
        public static TimeToPositionConverter instance = new TimeToPositionConverter();
        public static TimeToPositionConverter Instance
        {
            get { return instance; }
        }
        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // data not available.
            if (!(values[0] is double))
                return new Thickness();

            double time = (double)values[0];
            // The scale is cast without the type check made on the time.
            double scaling = (double)values[1];

            return new Thickness(time * scaling, 0, 0, 0);
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    /// <summary>
    /// Returns a light blue brush when the item equals the selected point under ==, and white
    /// otherwise or when the item value is unset. Each call creates a new brush.
    /// </summary>
    public class SelectionToColorBrushConverter : IMultiValueConverter
    {
        public static SelectionToColorBrushConverter instance = new SelectionToColorBrushConverter();
        public static SelectionToColorBrushConverter Instance
        {
            get { return instance; }
        }
        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // data not available.
            if (values[0] == DependencyProperty.UnsetValue)
                return new SolidColorBrush(Colors.White);

            Ambient a = (Ambient)values[0];
            Ambient sel = (Ambient)values[1];

            if (a == sel)
                return new SolidColorBrush(Color.FromRgb(232, 248, 255));

            return new SolidColorBrush(Colors.White);
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
