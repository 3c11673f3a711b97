/*
 * Draws one ambient's current levels as a polyline of a chosen quantity against depth, with
 * labelled vertical gridlines. In MainUI mode it binds at load time to the application's scenario,
 * selected condition and ambient index. A change of scenario or condition rebuilds a multibinding
 * from the ambient's Refresh and the control's size into the Refresh property, and each change of
 * that property redraws through OnRefresh. The combo box chooses the quantity, and its items are
 * set from the scenario's density mode. The axis ranges are static, so every instance reads and
 * refits the same ranges.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;

using telnovel.datamodel;

namespace telnovel.ui.controls
{
    public partial class ProfileControl : seldetro.SELDETROControlBase
    {
        /// <summary>
        /// Describes one axis: min is the left edge, range is the width in data units, and step is
        /// the spacing between gridlines.
        /// </summary>
        public class Range
        {
            public float min = 0;
            public float range = 0;
            public float step = 0;
        }
        public static readonly DependencyProperty ScenarioProperty = DependencyProperty.Register("Scenario", typeof(Scenario), typeof(ProfileControl), new PropertyMetadata(null, OnScenarioChanged));

        /// <summary>
        /// OnScenarioChanged binds this to the scenario's DensityMode, and each change resets the
        /// list of quantities.
        /// </summary>
        public static readonly DependencyProperty DensityModeProperty = DependencyProperty.Register("_ambientdensitymode", typeof(AmbientDensityMode), typeof(ProfileControl), new PropertyMetadata(AmbientDensityMode.Density, OnDensityModeChanged));

        /// <summary>
        /// A new index rebinds the chart to that ambient of the same condition.
        /// </summary>
        public static readonly DependencyProperty AmbientIndexProperty = DependencyProperty.Register("AmbientIndex", typeof(int), typeof(ProfileControl), new PropertyMetadata(0, (d, e) => (d as ProfileControl).SetAmbientCondition((d as ProfileControl).AmbientCondition)));

        /// <summary>
        /// Set by the app's TwoWay binding or by OnScenarioChanged; each change rebinds the redraw
        /// trigger to the ambient at AmbientIndex.
        /// </summary>
        public static readonly DependencyProperty AmbientConditionProperty = DependencyProperty.Register("AmbientCondition", typeof(AmbientCondition), typeof(ProfileControl), new PropertyMetadata(null, OnAmbientConditionChanged));

        /// <summary>
        /// The value itself is never read; each change only calls OnRefresh.
        /// </summary>
        public static readonly DependencyProperty RefreshProperty = DependencyProperty.Register("Refresh", typeof(int), typeof(ProfileControl), new PropertyMetadata(0, OnRefresh));

        /// <summary>
        /// These start as default axes and are overwritten by UpdateRanges from whichever instance
        /// redraws, so all instances share them.
        /// </summary>
        public static Range DensityRange = new Range { min = 0.99f, range = 0.04f, step = 0.01f };
        public static Range SalinityRange = new Range { min = 32.0f, range = 6.0f, step = 1.0f };
        public static Range TemperatureRange = new Range { min = 0.0f, range = 35.0f, step = 5.0f };
        public static Range SpeedRange = new Range { min = 0.0f, range = 2.0f, step = 0.5f };

        /// <summary>
        /// The app bindings wait for Loaded, so a Mode set before the control loads can prevent
        /// them.
        /// </summary>
        public ProfileControl()
        {
            InitializeComponent();

            Loaded += new RoutedEventHandler(ProfileControl_Loaded);
        }

        void ProfileControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Embedded instances keep values set from outside rather than following the app.
            if (Mode != EmbeddedMode.MainUI)
                return;
            Binding b = new Binding("TheScenario");
            b.Source = App.Current as App;
            b.Mode = BindingMode.OneWay;
            BindingOperations.SetBinding(this, ScenarioProperty, b);

            b = new Binding("SelectedAmbientCondition");
            b.Source = App.Current as App;
            // TwoWay, so a condition set here, such as the first one that OnScenarioChanged picks,
            // is written back to the app.
            b.Mode = BindingMode.TwoWay;
            BindingOperations.SetBinding(this, AmbientConditionProperty, b);

            // Bound after the condition, so the app's index is only applied to the app's condition.
            b = new Binding("AmbientIndex");
            b.Source = App.Current as App;
            b.Mode = BindingMode.OneWay;
            BindingOperations.SetBinding(this, AmbientIndexProperty, b);
        }
        /// <summary>
        /// Field initializers read these localized labels once. OnRefresh and RebuildVerticalLines
        /// compare the combo selection with them by string equality, which matches because
        /// OnDensityModeChanged fills the combo from the same resources.
        /// </summary>
        string den = (System.Windows.Application.Current.Resources["strDensity"] as string);
        string sal = (System.Windows.Application.Current.Resources["strSalinity"] as string);
        string tmp = (System.Windows.Application.Current.Resources["strTemperature"] as string);
        string spd = (System.Windows.Application.Current.Resources["strSpeed"] as string);

        public Scenario Scenario
        {
            get { return (Scenario)GetValue(ScenarioProperty); }
            set { SetValue(ScenarioProperty, value); }
        }

        static void OnScenarioChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ProfileControl).OnScenarioChanged(e.NewValue as Scenario);
        }
        public AmbientDensityMode DensityMode
        {
            get { return (AmbientDensityMode)GetValue(DensityModeProperty); }
            set { SetValue(DensityModeProperty, value); }
        }

        static void OnDensityModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ProfileControl).OnDensityModeChanged((AmbientDensityMode)e.NewValue);
        }
        /// <summary>
        /// Density mode offers density and speed, and any other mode offers salinity, temperature
        /// and speed; speed is always last.
        /// </summary>
        public void OnDensityModeChanged(AmbientDensityMode mode)
        {
            List<string> types = new List<string>();
            if (mode == AmbientDensityMode.Density)
            {
                types.Add(System.Windows.Application.Current.Resources["strDensity"] as string);
            }
            else
            {
                types.Add(System.Windows.Application.Current.Resources["strSalinity"] as string);
                types.Add(System.Windows.Application.Current.Resources["strTemperature"] as string);
            }
            types.Add(System.Windows.Application.Current.Resources["strSpeed"] as string);
            Types = types;

            // When this changes the selection, cboTypes_SelectionChanged rebuilds the axis and
            // redraws.
            cboTypes.SelectedItem = types[0];
        }

        List<string> _types;
        public List<string> Types
        {
            get { return _types; }
            set
            {
                _types = value;
                NotifyPropertyChanged("Types");
            }
        }
        public void OnScenarioChanged(Scenario s)
        {
            // Raised even for null, before any early return.
            NotifyPropertyChanged("Scenario");

            // A null scenario, or one with no conditions, returns before any binding is replaced,
            // so the previous condition and trigger stay in place.
            if (s == null)
            {
                return;
            }
            if (s.AmbientConditions.Count > 0)
            {
                // When this differs from the current condition, its callback already runs
                // SetAmbientCondition, and the trigger below is then built a second time for the
                // same ambient.
                SetValue(AmbientConditionProperty, s.AmbientConditions[0]);
            }
            else
            {
                return;
            }

            MultiBinding bMulti = new MultiBinding();
            Binding b = new Binding("Refresh");
            // The source is the ambient at AmbientIndex; a later index change rebinds it through
            // SetAmbientCondition.
            b.Source = AmbientCondition.Ambients[AmbientIndex];
            b.Mode = BindingMode.OneWay;

            bMulti.Bindings.Add(b);

            Binding bw = new Binding("ActualWidth");
            bw.Source = this;
            bw.Mode = BindingMode.OneWay;

            bMulti.Bindings.Add(bw);

            Binding bh = new Binding("ActualHeight");
            bh.Source = this;
            bh.Mode = BindingMode.OneWay;

            bMulti.Bindings.Add(bh);

            bMulti.Converter = DummyMultiValueConverter.Instance;

            // The combo is filled from the scenario's mode before DensityMode is bound, because
            // the binding fires no callback when the bound mode equals the current one.
            OnDensityModeChanged(s.DensityMode);

            // Exceptions from clearing or setting either binding are caught and ignored, and the
            // method goes on to the redraw.
            try
            {
                BindingOperations.ClearBinding(this, RefreshProperty);

                BindingOperations.SetBinding(this, RefreshProperty, bMulti);
            }
            catch
            {
            }

            try
            {
                b = new Binding("DensityMode");
                b.Source = s;
                b.Mode = BindingMode.OneWay;

                BindingOperations.ClearBinding(this, DensityModeProperty);

                BindingOperations.SetBinding(this, DensityModeProperty, b);
            }
            catch
            {
            }

            // An explicit redraw is needed because rebinding need not change Refresh, and so need
            // not fire its callback.
            OnRefresh();
        }

        public int AmbientIndex
        {
            get { return (int)GetValue(AmbientIndexProperty); }
            set { SetValue(AmbientIndexProperty, value); }
        }

        public AmbientCondition AmbientCondition
        {
            get { return (AmbientCondition)GetValue(AmbientConditionProperty); }
            set { SetValue(AmbientConditionProperty, value); }
        }

        static void OnAmbientConditionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ProfileControl).SetAmbientCondition(e.NewValue as AmbientCondition);
        }
        /// <summary>
        /// Only ac's nullness is checked. Both callers run while the AmbientCondition property
        /// already holds the condition to show.
        /// </summary>
        public void SetAmbientCondition(AmbientCondition ac)
        {
            if (ac == null)
                return;
            MultiBinding bMulti = new MultiBinding();
            Binding b = new Binding("Refresh");
            // The index must be valid for this condition's Ambients, or the indexer fails before
            // any binding is changed.
            b.Source = AmbientCondition.Ambients[AmbientIndex];
            b.Mode = BindingMode.OneWay;

            bMulti.Bindings.Add(b);

            Binding bw = new Binding("ActualWidth");
            bw.Source = this;
            bw.Mode = BindingMode.OneWay;

            bMulti.Bindings.Add(bw);

            Binding bh = new Binding("ActualHeight");
            bh.Source = this;
            bh.Mode = BindingMode.OneWay;

            bMulti.Bindings.Add(bh);

            bMulti.Converter = DummyMultiValueConverter.Instance;

            // Clearing first drops the trigger on the previously shown ambient, so only the new
            // ambient drives redraws.
            BindingOperations.ClearBinding(this, RefreshProperty);

            BindingOperations.SetBinding(this, RefreshProperty, bMulti);

            OnRefresh();
        }

        public int Refresh
        {
            get { return (int)GetValue(RefreshProperty); }
            set { SetValue(RefreshProperty, value); }
        }

        static void OnRefresh(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ProfileControl).OnRefresh();
        }

        /// <summary>
        /// Refits all four static axes to the ambient's currents and returns 1 if any min or range
        /// changed, otherwise 0. Without currents the axes keep their values and 0 is returned.
        /// </summary>
        public int UpdateRanges(Ambient a)
        {
            if (a.Currents.Count == 0)
                return 0;
            // The old values are kept so that the comparison at the end can tell whether the
            // gridlines need rebuilding.
            float _densityRangeMin = DensityRange.min;
            float _densityRangeRange = DensityRange.range;
            float _salinityRangeMin = SalinityRange.min;
            float _salinityRangeRange = SalinityRange.range;
            float _temperatureRangeMin = TemperatureRange.min;
            float _temperatureRangeRange = TemperatureRange.range;
            float _speedRangeMin = SpeedRange.min;
            float _speedRangeRange = SpeedRange.range;

            // The extremes start inverted, so the first current sets both of them.
            double dmax = -float.MaxValue;
            double dmin = float.MaxValue;

            foreach (Current c in a.Currents)
            {
                dmax = Math.Max(dmax, c.DensityEquivalent);
                dmin = Math.Min(dmin, c.DensityEquivalent);
            }

            // The fit widens to whole steps with one extra step on each side. For temperatures 12
            // to 18 with step 5, min is (2 - 1) × 5 = 5 and range is (4 + 1) × 5 - 5 = 20, giving
            // an axis from 5 to 25.
            DensityRange.min = ((float)Math.Floor(dmin / DensityRange.step) - 1) * DensityRange.step;
            DensityRange.range = ((float)Math.Ceiling(dmax / DensityRange.step) + 1) * DensityRange.step - DensityRange.min;


            dmax = -float.MaxValue;
            dmin = float.MaxValue;
            foreach (Current c in a.Currents)
            {
                dmax = Math.Max(dmax, c.Density);
                dmin = Math.Min(dmin, c.Density);
            }

            // The salinity axis is fitted to Current.Density, the same field that OnRefresh plots
            // for salinity.
            SalinityRange.min = ((float)Math.Floor(dmin / SalinityRange.step) - 1) * SalinityRange.step;
            SalinityRange.range = ((float)Math.Ceiling(dmax / SalinityRange.step) + 1) * SalinityRange.step - SalinityRange.min;

            dmax = -float.MaxValue;
            dmin = float.MaxValue;
            foreach (Current c in a.Currents)
            {
                dmax = Math.Max(dmax, c.Temperature);
                dmin = Math.Min(dmin, c.Temperature);
            }

            TemperatureRange.min = ((float)Math.Floor(dmin / TemperatureRange.step) - 1) * TemperatureRange.step;
            TemperatureRange.range = ((float)Math.Ceiling(dmax / TemperatureRange.step) + 1) * TemperatureRange.step - TemperatureRange.min;

            dmax = -float.MaxValue;
            dmin = float.MaxValue;
            foreach (Current c in a.Currents)
            {
                dmax = Math.Max(dmax, c.Speed);
                dmin = Math.Min(dmin, c.Speed);
            }

            SpeedRange.min = ((float)Math.Floor(dmin / SpeedRange.step) - 1) * SpeedRange.step;
            SpeedRange.range = ((float)Math.Ceiling(dmax / SpeedRange.step) + 1) * SpeedRange.step - SpeedRange.min;

            // Exact float comparison: any difference in min or range, however small, counts as a
            // change.
            if (_densityRangeMin != DensityRange.min
                || _densityRangeRange != DensityRange.range
                || _salinityRangeMin != SalinityRange.min
                || _salinityRangeRange != SalinityRange.range
                || _temperatureRangeMin != TemperatureRange.min
                || _temperatureRangeRange != TemperatureRange.range
                || _speedRangeMin != SpeedRange.min
                || _speedRangeRange != SpeedRange.range)
                return 1;
            return 0;
        }

        /// <summary>
        /// Incremented on each range change and announced through NotifyPropertyChanged, so
        /// bindings on it re-evaluate.
        /// </summary>
        int _refreshbars = 0;
        public int RefreshBars
        {
            get { return _refreshbars; }
            set
            {
                _refreshbars = value;
                NotifyPropertyChanged("RefreshBars");
            }
        }
        public void OnRefresh()
        {
            if (AmbientCondition == null)
                return;

            // Points are scaled to the size of the middle element, while the trigger watches the
            // control's own size.
            double width = middle.ActualWidth;
            double height = middle.ActualHeight;
            Ambient amb = AmbientCondition.Ambients[AmbientIndex];
            if (amb == null)
            {
                return;
            }
            // The level list shows the same currents that the line plots.
            levels.ItemsSource = amb.Currents;
            // Gridlines and level templates are rebuilt only when an axis moved, not on every
            // redraw.
            if (UpdateRanges(amb) == 1)
            {
                RebuildVerticalLines();
                RefreshBars++;
            }
            // A lone level at depth 0 gives MaxDepth 0; 1 keeps y a number instead of 0 / 0.
            double depthDiff = amb.MaxDepth > 0 ? amb.MaxDepth : 1;


            // A null or unmatched selection adds no points and leaves an empty line.
            string currentType = cboTypes.SelectedItem as string;

            PointCollection pc = new PointCollection();
            foreach (Current c in amb.Currents)
            {
                if (currentType == den)
                {
                    // x is the fraction of the axis times the width, and y leaves 15 units at the
                    // bottom. With an axis from 5 over 20, width 400 and height 215, a value of 15
                    // at depth 10 of 20 plots at (200, 100).
                    pc.Add(new Point((c.DensityEquivalent - DensityRange.min) / DensityRange.range * width, (height - 15) * c.Depth / depthDiff));
                }
                else if (currentType == sal)
                {
                    pc.Add(new Point((c.Density - SalinityRange.min) / SalinityRange.range * width, (height - 15) * c.Depth / depthDiff));
                }
                else if (currentType == tmp)
                {
                    pc.Add(new Point((c.Temperature - TemperatureRange.min) / TemperatureRange.range * width, (height - 15) * c.Depth / depthDiff));
                }
                else if (currentType == spd)
                {
                    pc.Add(new Point((c.Speed - SpeedRange.min) / SpeedRange.range * width, (height - 15) * c.Depth / depthDiff));
                }
            }

            line.Points = pc;
        }

        EmbeddedMode _mode = EmbeddedMode.MainUI;
        /// <summary>
        /// Any mode other than MainUI clears the three app bindings. Setting MainUI again does not
        /// restore them, since they are made only in the Loaded handler.
        /// </summary>
        public EmbeddedMode Mode
        {
            get
            {
                return _mode;
            }
            set
            {
                _mode = value;
                if (_mode != EmbeddedMode.MainUI)
                {
                    BindingOperations.ClearBinding(this, ScenarioProperty);
                    BindingOperations.ClearBinding(this, AmbientIndexProperty);
                    BindingOperations.ClearBinding(this, AmbientConditionProperty);
                }
            }
        }

        /// <summary>
        /// Adds one star column per step to both grids, drawing interior lines in hlines and
        /// linecount + 1 labels in hlabels. The caller must clear both grids first.
        /// </summary>
        void ResetVerticalLines(float start, float end, float step, string numformat)
        {
            // Rounding keeps a quotient a little under a whole number, such as one just below 4,
            // from losing a column through truncation.
            int linecount = (int)(Math.Round((end - start) / step));
            for (int i = 0; i < linecount; i++)
            {
                hlabels.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                hlines.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                // The last column has no right line, so an axis of 4 columns draws 3 interior
                // lines.
                if (i < linecount - 1)
                {
                    Border border = new Border();
                    border.VerticalAlignment = VerticalAlignment.Stretch;
                    border.HorizontalAlignment = HorizontalAlignment.Right;
                    border.BorderBrush = Brushes.White;
                    border.BorderThickness = new Thickness(0, 0, 1, 0);
                    border.SetValue(Grid.ColumnProperty, i);
                    hlines.Children.Add(border);
                }
            }
            // For an axis from 5 to 25 with step 5, this writes the labels 5, 10, 15, 20 and 25.
            // The first is left-aligned in column 0, and label i is right-aligned in column i - 1.
            for (int i = 0; i < linecount + 1; i++)
            {
                Border border = new Border();
                border.VerticalAlignment = VerticalAlignment.Stretch;
                if (i == 0) border.HorizontalAlignment = HorizontalAlignment.Left;
                else border.HorizontalAlignment = HorizontalAlignment.Right;
                border.BorderBrush = Brushes.White;
                // The two outer labels have no border, so only the inner ones draw a tick line at
                // their right edge.
                if (i == 0 || i == linecount) border.BorderThickness = new Thickness(0);
                else border.BorderThickness = new Thickness(0, 0, 1, 0);
                if (i == 0) border.SetValue(Grid.ColumnProperty, 0);
                else border.SetValue(Grid.ColumnProperty, i - 1);
                hlabels.Children.Add(border);

                TextBlock tb = new TextBlock();
                tb.Text = (start + step * i).ToString(numformat);
                if (i > 0 && i < linecount)
                {
                    // The negative right margin lets inner labels extend over their column's right
                    // edge, where the gridline falls.
                    tb.Margin = new Thickness(0, 0, -10.0, 0);
                }
                border.Child = tb;
            }
        }
        public void RebuildVerticalLines()
        {
            string currentType = cboTypes.SelectedItem as string;
            // Both grids are emptied first, because ResetVerticalLines only adds to them.
            hlabels.ColumnDefinitions.Clear();
            hlabels.Children.Clear();
            hlines.ColumnDefinitions.Clear();
            hlines.Children.Clear();

            // An unmatched selection leaves both grids empty and keeps the current item template.
            if (currentType == den)
            {
                ResetVerticalLines(DensityRange.min, DensityRange.min + DensityRange.range, DensityRange.step, "0.00");
                levels.ItemTemplate = this.Resources["densitytemplate"] as DataTemplate;
            }
            else if (currentType == sal)
            {
                ResetVerticalLines(SalinityRange.min, SalinityRange.min + SalinityRange.range, SalinityRange.step, "0");
                levels.ItemTemplate = this.Resources["salinitytemplate"] as DataTemplate;
            }
            else if (currentType == tmp)
            {
                ResetVerticalLines(TemperatureRange.min, TemperatureRange.min + TemperatureRange.range, TemperatureRange.step, "0");
                levels.ItemTemplate = this.Resources["temperaturetemplate"] as DataTemplate;
            }
            else if (currentType == spd)
            {
                ResetVerticalLines(SpeedRange.min, SpeedRange.min + SpeedRange.range, SpeedRange.step, "0.0");
                levels.ItemTemplate = this.Resources["speedtemplate"] as DataTemplate;
            }
        }
        /// <summary>
        /// The gridlines are rebuilt before the redraw, so that the axis and the line use the new
        /// quantity together.
        /// </summary>
        private void cboTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RebuildVerticalLines();
            OnRefresh();
        }
    }
}
