using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using telnovel.datamodel;

namespace telnovel.ui.controls
{
    /// <summary>
    /// Edits one ambient: its time, current direction and levels, and the scenario's density mode.
    /// Its DataContext is the Ambient at AmbientIndex of AmbientCondition.
    /// </summary>
    public partial class AmbientControl : seldetro.SELDETROControlBase
    {
        /// <summary>
        /// A change of Scenario also moves the density combo to that scenario's mode.
        /// </summary>
        public static readonly DependencyProperty ScenarioProperty = DependencyProperty.Register("Scenario", typeof(Scenario), typeof(AmbientControl), new PropertyMetadata(null, OnScenarioChanged));

        public static readonly DependencyProperty AmbientIndexProperty = DependencyProperty.Register("AmbientIndex", typeof(int), typeof(AmbientControl), new PropertyMetadata(0, OnAmbientChanged));

        /// <summary>
        /// Binds two-way by default so that a host binding gets back the condition set here.
        /// </summary>
        public static readonly DependencyProperty AmbientConditionProperty = DependencyProperty.Register("AmbientCondition", typeof(AmbientCondition), typeof(AmbientControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnAmbientChanged));

        public AmbientControl()
        {
            InitializeComponent();

            Loaded += new RoutedEventHandler(AmbientControl_Loaded);
        }

        void AmbientControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Embedded hosts supply Scenario, AmbientIndex and AmbientCondition themselves.
            if (Mode != EmbeddedMode.MainUI)
                return;
            // In MainUI all three properties follow App. Only the condition binding is TwoWay.
            Binding b = new Binding("TheScenario");
            b.Source = App.Current as App;
            b.Mode = BindingMode.OneWay;
            BindingOperations.SetBinding(this, ScenarioProperty, b);

            b = new Binding("AmbientIndex");
            b.Source = App.Current as App;
            b.Mode = BindingMode.OneWay;
            BindingOperations.SetBinding(this, AmbientIndexProperty, b);

            b = new Binding("SelectedAmbientCondition");
            b.Source = App.Current as App;
            b.Mode = BindingMode.TwoWay;
            BindingOperations.SetBinding(this, AmbientConditionProperty, b);
        }

        EmbeddedMode _mode = EmbeddedMode.MainUI;
        public EmbeddedMode Mode
        {
            get { return _mode; }
            set
            {
                _mode = value;
                // Any other mode clears every binding on the three properties, including one a
                // host already set. A host should therefore set Mode before binding them.
                if (_mode != EmbeddedMode.MainUI)
                {
                    BindingOperations.ClearBinding(this, ScenarioProperty);
                    BindingOperations.ClearBinding(this, AmbientIndexProperty);
                    BindingOperations.ClearBinding(this, AmbientConditionProperty);
                }
            }
        }

        public Scenario Scenario
        {
            get { return (Scenario)GetValue(ScenarioProperty); }
            set { SetValue(ScenarioProperty, value); }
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

        static void OnScenarioChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AmbientControl c = d as AmbientControl;
            Scenario s = e.NewValue as Scenario;
            if (s != null)
            {
                // Setting SelectedIndex raises cboDensityMode_SelectionChanged, which writes the
                // same mode back to the scenario.
                c.cboDensityMode.SelectedIndex = (int)s.DensityMode;
            }
            c.OnAmbientChanged();
        }

        static void OnAmbientChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as AmbientControl).OnAmbientChanged();
        }

        void OnAmbientChanged()
        {
            AmbientCondition ac = AmbientCondition;
            // A missing condition or an out-of-range index leaves DataContext null, and AddLevel
            // and DeleteLevel then do nothing.
            if (ac != null && AmbientIndex >= 0 && AmbientIndex < ac.Ambients.Count)
            {
                DataContext = ac.Ambients[AmbientIndex];
            }
            else
            {
                DataContext = null;
            }
        }

        /// <summary>
        /// Item 0 is Density, item 1 SalinityTemperature, in the order of the enum.
        /// </summary>
        private void cboDensityMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Scenario == null || cboDensityMode.SelectedIndex < 0)
                return;
            Scenario.DensityMode = (AmbientDensityMode)cboDensityMode.SelectedIndex;
        }

        /// <summary>
        /// Clicking into a level's text box selects its row, so DeleteLevel knows which one.
        /// </summary>
        private void level_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            (sender as ListBoxItem).IsSelected = true;
        }

        /// <summary>
        /// The new level copies the deepest one, 10 further down; the first level sits at depth 0.
        /// </summary>
        public void AddLevel()
        {
            Ambient a = DataContext as Ambient;
            if (a == null)
                return;
            Current c;
            if (a.Currents.Count > 0)
            {
                Current last = a.Currents[a.Currents.Count - 1];
                // For example, a deepest level at depth 40 gives a new level at 50 with the same
                // density, speed and temperature.
                c = new Current(last.Depth + 10, last.Density, last.Speed, last.Temperature, a);
            }
            else
            {
                c = new Current();
                c.Parent = a;
            }
            a.Currents.Add(c);
            // Selecting the new level makes it the target of a following DeleteLevel.
            levels.SelectedItem = c;
        }

        /// <summary>
        /// Deletes the selected level, or the last one when none is selected.
        /// </summary>
        public void DeleteLevel()
        {
            Ambient a = DataContext as Ambient;
            if (a == null || a.Currents.Count == 0)
                return;
            // Without a selection, the last level is removed.
            Current c = (levels.SelectedItem as Current) ?? a.Currents[a.Currents.Count - 1];
            a.Currents.Remove(c);
            a.FindMaxDepth();
        }

        /// <summary>
        /// Clones the condition under the first free name "#n"; returns the clone to select.
        /// </summary>
        public AmbientCondition AddAmbientCondition(Scenario s, AmbientCondition ac)
        {
            if (s == null || ac == null)
                return null;
            AmbientCondition n = ac.Clone();
            int i = 1;
            // The first free number is used. With "#1" and "#2" taken the clone becomes "#3", and
            // with only "#2" taken it becomes "#1".
            while (s.DoesAmbientConditionNameExist("#" + i))
                i++;
            n.Name = "#" + i;
            s.AmbientConditions.Add(n);
            return n;
        }

        /// <summary>
        /// Keeps at least one condition. Returns the neighbour to select, or null when nothing
        /// was deleted.
        /// </summary>
        public AmbientCondition DeleteAmbientCondition(Scenario s, AmbientCondition ac)
        {
            // With fewer than two conditions nothing is removed, so the scenario never loses its
            // last one.
            if (s == null || ac == null || s.AmbientConditions.Count < 2)
                return null;
            int i = s.AmbientConditions.IndexOf(ac);
            if (i < 0)
                return null;
            s.AmbientConditions.RemoveAt(i);
            // Returns the item that moved into the removed slot, or the new last item when the
            // last one was removed. Removing index 2 of 3 returns index 1.
            return s.AmbientConditions[Math.Min(i, s.AmbientConditions.Count - 1)];
        }
    }
}
