/*
 * A WPF user control for editing a scenario's outfalls, risers and nozzles in a tree view, and for
 * running the jet simulation over every ambient time instance. The add handlers build each new
 * item from defaults or by cloning the last sibling, place it past the farthest existing item,
 * then select and scroll to its tree node. The delete handlers remove an item only after a yes/no
 * dialog. In MainUI mode, Scenario and AmbientCondition are bound to App when the control loads,
 * and Mode reshapes the layout for embedded hosts. Adding risers or nozzles and simulating all
 * pause the visualizer's VBO regeneration and rebuild once at the end.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using telnovel.datamodel;

namespace telnovel.ui.controls {
    /// <summary>
    /// Interaction logic for OutfallControl.xaml
    /// </summary>
    public partial class OutfallControl : seldetro.SELDETROControlBase {
        /// <summary>
        /// The scenario whose Outfalls collection every add and delete handler edits. While it is
        /// null (the default), both add-outfall handlers return without doing anything.
        /// </summary>
        public static readonly DependencyProperty ScenarioProperty = DependencyProperty.Register("Scenario", typeof(Scenario), typeof(OutfallControl), new PropertyMetadata(null));
        public Scenario Scenario {
            get { return (Scenario)GetValue(ScenarioProperty); }
            set { SetValue(ScenarioProperty, value); }
        }

        /// <summary>
        /// Supplies the ambient MaxDepth used to place new outfalls and the Ambients list that
        /// Sim_Click checks before it runs.
        /// </summary>
        public static readonly DependencyProperty AmbientConditionProperty = DependencyProperty.Register("AmbientCondition", typeof(AmbientCondition), typeof(OutfallControl), new PropertyMetadata(null));
        public AmbientCondition AmbientCondition {
            get { return (AmbientCondition)GetValue(AmbientConditionProperty); }
            set { SetValue(AmbientConditionProperty, value); }
        }

        private EmbeddedMode _mode;
        /// <summary>
        /// Only values other than MainUI change the layout. Setting MainUI afterwards leaves the
        /// current layout as it is.
        /// </summary>
        public EmbeddedMode Mode {
            get { return _mode; }
            set {
                _mode = value;
                if (Mode != EmbeddedMode.MainUI) {
                    buttons.Visibility = Visibility.Collapsed;
                    btnSim.Visibility = Visibility.Collapsed;

                    AnimateButtonVisibility = Visibility.Collapsed;
                    // All rows and columns are dropped, so the control becomes a single row of two
                    // fixed columns: the 275 px tree in column 0 and the 300 px edit area, moved
                    // to column 1.
                    grid.RowDefinitions.Clear();
                    grid.ColumnDefinitions.Clear();

                    // Halves the default width of 120 and raises a change notification so bound
                    // text boxes shrink.
                    TextBoxWidth = 60;
                    ColumnDefinition columnDefinition1 = new ColumnDefinition();
                    columnDefinition1.Width = new GridLength(275, GridUnitType.Pixel);
                    grid.ColumnDefinitions.Add(columnDefinition1);

                    ColumnDefinition columnDefinition2 = new ColumnDefinition();
                    columnDefinition2.Width = new GridLength(300, GridUnitType.Pixel);
                    grid.ColumnDefinitions.Add(columnDefinition2);

                    editarea.SetValue(Grid.ColumnProperty, 1);

                    // The tree's scroll viewer loses its margin and gains a 1 px right border that
                    // separates it from the edit area.
                    sv.Margin = new Thickness(0);
                    sv.BorderThickness = new Thickness(0, 0, 1, 0);
                    
                }
            }
        }

        public OutfallControl() {
            this.InitializeComponent();
            
            //needed for treeview
            Binding bind = new Binding() {
                Source = this.tv,
                Mode = BindingMode.OneWay,
                Path = new PropertyPath("SelectedItem")
            };
            // TreeView.SelectedItem is read-only, so the control mirrors it into its own
            // SelectedItem through a OneWay binding rather than setting it.
            BindingOperations.SetBinding(this, OutfallControl.SelectedItemProperty, bind);
            // The App bindings are made on Loaded, not here, so the host has the chance to set
            // Mode first.
            this.Loaded += OutfallControl_Loaded;
        }

        private void OutfallControl_Loaded(object sender, RoutedEventArgs e) {
            // In modes other than MainUI nothing is bound to App. The host must set Scenario and
            // AmbientCondition itself, and Mode must be set before Loaded fires.
            if (Mode != EmbeddedMode.MainUI) { return; }

            // Scenario follows App.TheScenario one way only; the control never writes a scenario
            // back to App.
            Binding bind = new Binding() {
                Source = (App.Current as App),
                Mode = BindingMode.OneWay,
                Path = new PropertyPath("TheScenario")
            };
            BindingOperations.SetBinding(this, OutfallControl.ScenarioProperty, bind);

            // TwoWay, so assigning AmbientCondition on this control also changes
            // App.SelectedAmbientCondition.
            bind = new Binding() {
                Source = (App.Current as App),
                Mode = BindingMode.TwoWay,
                Path = new PropertyPath("SelectedAmbientCondition")
            };
            BindingOperations.SetBinding(this, OutfallControl.AmbientConditionProperty, bind);
        }
        private double _textboxwidth = 120;
        /// <summary>
        /// A plain CLR property; the NotifyPropertyChanged call is what lets XAML bindings pick up
        /// changes made by the Mode setter.
        /// </summary>
        public double TextBoxWidth {
            get { return _textboxwidth; }
            set { _textboxwidth = value; NotifyPropertyChanged("TextBoxWidth"); }
        }
       

        public object SelectedItem {
            get { return GetValue(SelectedItemProperty); }
            set {
                SetValue(SelectedItemProperty, value);
            }
        }
        /// <summary>
        /// The default is a boxed 0, not null, until the tree binding supplies its first value.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(OutfallControl), new PropertyMetadata(0));

        /// <summary>
        /// Works only when the outfall's container has already been generated. Besides IsSelected,
        /// it invokes TreeViewItem's non-public Select(bool) through reflection. It scrolls to the
        /// end because new outfalls are appended to the list.
        /// </summary>
        private void TreeViewSelectOutfall(Outfall o) {
            DependencyObject dep = tv.ItemContainerGenerator.ContainerFromItem(o);
            (dep as TreeViewItem).IsSelected = true;
            typeof(TreeViewItem).GetMethod("Select", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(dep, new object[] { true });
            sv.ScrollToEnd();
        }

        private void TreeViewSelectRiser(Outfall o, Riser r) {
            // A riser's container belongs to its outfall node's own generator, so the lookup takes
            // two steps and needs both levels generated.
            DependencyObject rDep = ((tv.ItemContainerGenerator.ContainerFromItem(o) as TreeViewItem).ItemContainerGenerator.ContainerFromItem(r));
            (rDep as TreeViewItem).IsSelected = true;
            typeof(TreeViewItem).GetMethod("Select", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(rDep, new object[] { true });
            sv.ScrollToEnd();
        }

        private void TreeViewSelectNozzle(Outfall o, Riser r, Nozzle n) {
            DependencyObject oDep = tv.ItemContainerGenerator.ContainerFromItem(o);
            DependencyObject dep = null;
            // A null riser means the nozzle hangs directly on the outfall, so the lookup is one
            // level deep; otherwise it goes outfall, then riser, then nozzle.
            if (r != null) {
                dep = ((oDep as TreeViewItem).ItemContainerGenerator.ContainerFromItem(r) as TreeViewItem).ItemContainerGenerator.ContainerFromItem(n);
            } else {
                dep = (oDep as TreeViewItem).ItemContainerGenerator.ContainerFromItem(n);
            }
            (dep as TreeViewItem).IsSelected = true;
            typeof(TreeViewItem).GetMethod("Select", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(dep, new object[] { true });
            sv.ScrollToEnd();
        }

        /// <summary>
        /// Adds a Rod outfall with one nozzle attached directly to it, placed 20 to the right of
        /// the rightmost outfall.
        /// </summary>
        private void btnAddOutfall_Click(object sender, RoutedEventArgs e) {
            if (this.Scenario == null) { return; }
            var scenario = this.Scenario;

            if (this.AmbientCondition == null) { return; }
            // App's index belongs to the main scenario; the wizard shows the ambient at index 0.
            int ambientIndex = Mode == EmbeddedMode.MainUI ? (App.Current as App).AmbientIndex : 0;
            double ambientMaxDepth = this.AmbientCondition.Ambients[ambientIndex].MaxDepth;

            var outfall_pos = double.MinValue;
            var outfall_y = 0.0;

            // Finds the largest XOffset and takes that outfall's YOffset. The comparison is
            // strict, so on a tie the first outfall wins. Example: outfalls at X 0 and 20 give a
            // new one at X 40 with the Y of the X 20 outfall.
            foreach (Outfall o in scenario.Outfalls) {
                if (o.XOffset > outfall_pos) {
                    outfall_pos = o.XOffset;
                    outfall_y = o.YOffset;
                }
            }
            // With no outfalls the scan leaves double.MinValue; setting -20 here makes the first
            // outfall land at X 0, Y 0.
            if (outfall_pos == double.MinValue) {
                outfall_pos = -20;
                outfall_y = 0;
            }

            string itemName = scenario.GetNewItemName(OutfallObjectType.Outfall);

            Outfall ao = new datamodel.Outfall();
            ao.XOffset = outfall_pos + 20;
            ao.YOffset = outfall_y;
            ao.Type = OutfallType.Rod;
            ao.Name = itemName;
            ao.Length = 200;
            ao.Diameter = 4;
            ao.Density = 1.0;
            // Puts the pipe's centre half a diameter below the ambient MaxDepth: with Diameter 4,
            // the depth is MaxDepth + 2.
            ao.Depth = ambientMaxDepth + ao.Diameter * 0.5;

            scenario.Outfalls.Add(ao);

            Nozzle na = new Nozzle();
            na.VAngle = 90;
            na.HAngle = 0;
            na.Name = this.Scenario.GetNewItemName(OutfallObjectType.Nozzle);
            // A flow of 13.8/1000 = 0.0138. The port height is half the outfall diameter, 2 here.
            na.Flow = 13.8 / 1000;
            na.Diameter = 0.1;
            na.PortHeight = ao.Diameter * 0.5;

            // Both links are set: Parent lets later handlers climb from nozzle to outfall, and
            // OutFallItems lets them walk down.
            na.Parent = ao;
            ao.OutFallItems.Add(na);

            TreeViewSelectOutfall(ao);
        }

        /// <summary>
        /// Resolves the target outfall from the button's DataContext, which can be the outfall
        /// itself or one of its risers. Any other context returns without changes.
        /// </summary>
        private void btnAddRiser_Click(object sender, RoutedEventArgs e) {
            Button button = (sender as Button);

            if (button.DataContext == null) { return; }

            Riser new_riser = null;
            Outfall o = null;
            if (button.DataContext is Outfall) {
                o = button.DataContext as Outfall;
            } else if (button.DataContext is Riser) {
                o = (button.DataContext as Riser).Parent as Outfall;
            } else { return; }

            VisualizerControl vc = seldetro.SELDETROControlBase.GetRunningInstanceOfType(typeof(VisualizerControl)) as VisualizerControl;

            if (vc != null) { vc.SuppressVBORegen = true; }
            // Read before the new riser is added, so an empty outfall can be told apart from one
            // that already has items.
            double max_pos = o.GetMaxDistance();
            // riser duplication
            Riser prevRiser = null;
            // The template is the last riser in list order, not necessarily the riser farthest
            // along the outfall.
            foreach(OutFallItem item in o.OutFallItems) {
                if(item is Riser) {
                    prevRiser = item as Riser;
                }
            }


            if (prevRiser != null) {
                // The clone is added first and then renamed, and each cloned nozzle gets a fresh
                // name, so no name from the template is reused.
                new_riser = prevRiser.Clone();
                o.OutFallItems.Add(new_riser);
                foreach(Nozzle n in new_riser.Nozzles) {
                    n.Name = this.Scenario.GetNewItemName(OutfallObjectType.Nozzle);
                }
                new_riser.Name = this.Scenario.GetNewItemName(OutfallObjectType.Riser);
            } else {
                new_riser = new datamodel.Riser();
                new_riser.Name = this.Scenario.GetNewItemName(OutfallObjectType.Riser);
                new_riser.Height = 1;
                new_riser.Radius1 = 1;
                new_riser.Radius0 = 1.5;
                new_riser.Distance = 0;
                o.OutFallItems.Add(new_riser);
            }
            new_riser.Parent = o;
        
            // Overrides the cloned or zero distance. If the earlier maximum was negative, the
            // riser goes at 0; otherwise it goes at the maximum recomputed after the add plus
            // DefaultSpacing. Example: maximum 30, spacing 10 gives 40.
            new_riser.Distance = max_pos < 0 ? 0 : o.GetMaxDistance() + o.DefaultSpacing; // new risers are added in a new location
            
            // Re-enables regeneration and rebuilds once for the whole addition, rather than once
            // per property change.
            if (vc != null) { vc.SuppressVBORegen = false; vc.RecurseRebuildVBOs(); }


            TreeViewSelectRiser(o,new_riser);

            // force nozzles to be reset
            o.NotifyPropertyChanged("TotalFlow");
        }


        private Visibility _animatebtnvisibility;
        /// <summary>
        /// The backing field starts as Visibility.Visible, the enum's zero value, and only the Mode
        /// setter collapses it.
        /// </summary>
        public Visibility AnimateButtonVisibility {
            get {
                return _animatebtnvisibility;
            }
            set {
                _animatebtnvisibility = value;
                NotifyPropertyChanged("AnimateButtonVisibility");
            }
        }
        /// <summary>
        /// Removes the button's outfall from the scenario, but only after Yes. The dialog's title
        /// and text come from application resources.
        /// </summary>
        private void btnDelOutfall_Click(object sender, RoutedEventArgs e) {
            Scenario scenario = this.Scenario;
            Button button = (sender as Button);
            if (seldetro.MessageDialog.ShowYesNo(Application.Current.Resources["strDelOutfall"] as string, Application.Current.Resources["strDelOutfallMsg"] as string)) {

                scenario.Outfalls.Remove(button.DataContext as Outfall);
            }
        }

        /// <summary>
        /// Three cases, chosen by the button's DataContext. An outfall gets a nozzle spaced along
        /// it by Distance. A riser gets one spaced around it by HAngle. A nozzle repeats whichever
        /// case applies to its parent. The new nozzle always clones the container's last nozzle
        /// when there is one.
        /// </summary>
        private void btnAddNozzle_Click(object sender, RoutedEventArgs e) {
            var itemName = this.Scenario.GetNewItemName(OutfallObjectType.Nozzle);

            var scenario = this.Scenario;

            Button button = (sender as Button);

            if (button.DataContext == null) { return; }

            VisualizerControl vc = seldetro.SELDETROControlBase.GetRunningInstanceOfType(typeof(VisualizerControl)) as VisualizerControl;

            if (vc != null) { vc.SuppressVBORegen = true; }
            Nozzle new_nozzle = null;
            Nozzle max_nozzle = null;
            // outfall btn selected
            if (button.DataContext is Outfall) {
                Outfall outfall = button.DataContext as Outfall;
                // The last nozzle in OutFallItems order becomes the template; risers in the same
                // list are skipped.
                foreach (OutFallItem o in outfall.OutFallItems) {
                    if (o is Nozzle) {
                        max_nozzle = o as Nozzle;
                    }
                }
                if (max_nozzle != null) {
                    new_nozzle = max_nozzle.Clone();
                    new_nozzle.Name = scenario.GetNewItemName(OutfallObjectType.Nozzle);
                } else {
                    new_nozzle = new datamodel.Nozzle();
                    new_nozzle.VAngle = 90;
                    new_nozzle.HAngle = 0;
                    new_nozzle.Name = this.Scenario.GetNewItemName(OutfallObjectType.Nozzle);
                    new_nozzle.Flow = 13.8 / 1000;
                    new_nozzle.Diameter = 0.1;
                    new_nozzle.PortHeight = outfall.Diameter * 0.5;
                }

                double max_pos = outfall.GetMaxDistance();
                // Same placement rule as risers: 0 when the outfall reports a negative maximum,
                // otherwise the new maximum plus DefaultSpacing.
                new_nozzle.Distance = max_pos < 0 ? 0 : outfall.GetMaxDistance() + outfall.DefaultSpacing; // new nozzles are added in a new location

                outfall.OutFallItems.Add(new_nozzle);
                new_nozzle.Parent = outfall;
                // Tells bindings to refresh the outfall's total flow now that it has another
                // nozzle.
                outfall.NotifyPropertyChanged("TotalFlow");

                TreeViewSelectNozzle(outfall,null,new_nozzle);
            }
            else if (button.DataContext is Riser) {
                Riser riser = button.DataContext as Riser;
                
                // Taken before the new nozzle is added, so the new nozzle's cloned angle does not
                // affect the result.
                double max_angle = riser.GetMaxAngle();
                if (riser.Nozzles.Count > 0) { max_nozzle = riser.Nozzles.Last(); }

                if (max_nozzle != null) {
                    new_nozzle = max_nozzle.Clone();
                    new_nozzle.Name = scenario.GetNewItemName(OutfallObjectType.Nozzle);
                } else {
                    new_nozzle = new datamodel.Nozzle();
                    new_nozzle.Name = this.Scenario.GetNewItemName(OutfallObjectType.Nozzle);
                    new_nozzle.Flow = 13.8 / 1000;
                    new_nozzle.Diameter = 0.1;
                    new_nozzle.PortHeight = 1.0;
                    new_nozzle.VAngle = 0;
                    new_nozzle.HAngle = 0;
                }
                // Replaces any cloned angle. Example: largest angle 90 and DefaultAngularSpacing
                // 45 give 135; a negative maximum gives 0.
                new_nozzle.HAngle = max_angle < 0 ? 0 : max_angle + riser.DefaultAngularSpacing; // new nozzles are added at a new angle
                riser.Nozzles.Add(new_nozzle);
                new_nozzle.Parent = riser;

                // Both the riser and its parent outfall are notified, because the outfall's
                // TotalFlow includes its risers' nozzles.
                riser.NotifyPropertyChanged("TotalFlow");

                (riser.Parent as Outfall).NotifyPropertyChanged("TotalFlow");

                TreeViewSelectNozzle((riser.Parent as Outfall), riser, new_nozzle);
            }
            else  { 
                // nozzle btn selected
                Nozzle n = button.DataContext as Nozzle;
                // A nozzle button adds a sibling to the nozzle's own container, using the same
                // rules as the outfall and riser branches.
                if (n.Parent is Outfall) {
                    Outfall outfall = n.Parent as Outfall;
                    foreach (OutFallItem o in outfall.OutFallItems) {
                        if (o is Nozzle) {
                            max_nozzle = o as Nozzle;
                        }
                    }
                    if (max_nozzle != null) {
                        new_nozzle = max_nozzle.Clone();
                        new_nozzle.Name = scenario.GetNewItemName(OutfallObjectType.Nozzle);
                    } else {
                        new_nozzle = new datamodel.Nozzle();
                        new_nozzle.VAngle = 90;
                        new_nozzle.HAngle = 0;
                        new_nozzle.Name = this.Scenario.GetNewItemName(OutfallObjectType.Nozzle);
                        new_nozzle.Flow = 13.8 / 1000;
                        new_nozzle.Diameter = 0.1;
                        new_nozzle.PortHeight = 1.0;
                        // VAngle is assigned twice, so a fresh nozzle here ends with VAngle 0 and
                        // PortHeight 1.0, unlike the outfall-button branch, which keeps 90 and
                        // half the diameter.
                        new_nozzle.VAngle = 0;
                        new_nozzle.HAngle = 0;
                    }

                    double max_pos = outfall.GetMaxDistance();
                    new_nozzle.Distance = max_pos < 0 ? 0 : outfall.GetMaxDistance() + outfall.DefaultSpacing; // new nozzles are added in a new location

                    outfall.OutFallItems.Add(new_nozzle);
                    new_nozzle.Parent = outfall;
                    outfall.NotifyPropertyChanged("TotalFlow");

                    TreeViewSelectNozzle(outfall, null, new_nozzle);
                } else {
                    // Any parent that is not an Outfall is treated as a Riser.
                    Riser r = (n.Parent as Riser);
                    double max_angle = r.GetMaxAngle();
                    if (r.Nozzles.Count > 0) { max_nozzle = r.Nozzles.Last(); }

                    if (max_nozzle != null) {
                        new_nozzle = max_nozzle.Clone();
                        new_nozzle.Name = scenario.GetNewItemName(OutfallObjectType.Nozzle);
                    } else {
                        new_nozzle = new datamodel.Nozzle();
                        new_nozzle.Name = this.Scenario.GetNewItemName(OutfallObjectType.Nozzle);
                        new_nozzle.Flow = 13.8 / 1000;
                        new_nozzle.Diameter = 0.1;
                        new_nozzle.PortHeight = 1.0;
                        new_nozzle.VAngle = 0;
                        new_nozzle.HAngle = 0;
                    }
                    new_nozzle.HAngle = max_angle < 0 ? 0 : max_angle + r.DefaultAngularSpacing; // new nozzles are added at a new angle
                    r.Nozzles.Add(new_nozzle);
                    new_nozzle.Parent = r;

                    r.NotifyPropertyChanged("TotalFlow");

                    (r.Parent as Outfall).NotifyPropertyChanged("TotalFlow");

                    TreeViewSelectNozzle((r.Parent as Outfall), r, new_nozzle);
                }
                
            }


            // Runs after whichever branch was taken, so the visualizer rebuilds once per added
            // nozzle.
            if (vc != null) { vc.SuppressVBORegen = false; vc.RecurseRebuildVBOs(); }
        }

        /// <summary>
        /// After Yes, removes the riser from its parent outfall. The riser's Parent is read again
        /// after removal to notify that outfall's TotalFlow.
        /// </summary>
        private void btnDelRiser_Click(object sender, RoutedEventArgs e) {
            Button button = (sender as Button);

            if (seldetro.MessageDialog.ShowYesNo(Application.Current.Resources["strDelRiser"] as string, Application.Current.Resources["strDelRiserMsg"] as string)) {
                ((button.DataContext as Riser).Parent as Outfall).OutFallItems.Remove(button.DataContext as Riser);
                ((button.DataContext as Riser).Parent as Outfall).NotifyPropertyChanged("TotalFlow");

            }
        }

        /// <summary>
        /// Riser nozzles notify both the riser and its outfall; nozzles attached directly to an
        /// outfall notify only the outfall.
        /// </summary>
        private void btnDelNozzle_Click(object sender, RoutedEventArgs e) {
            Button button = (sender as Button);
            Nozzle n = button.DataContext as Nozzle;
            if (seldetro.MessageDialog.ShowYesNo(Application.Current.Resources["strDelNozzle"] as string, Application.Current.Resources["strDelNozzleMsg"] as string)) {
                if (n.Parent is Riser) {
                    (n.Parent as Riser).Nozzles.Remove(n);
                    (n.Parent as Riser).NotifyPropertyChanged("TotalFlow");
                    ((n.Parent as Riser).Parent as Outfall).NotifyPropertyChanged("TotalFlow");
                } else {
                    (n.Parent as Outfall).OutFallItems.Remove(n);
                    (n.Parent as Outfall).NotifyPropertyChanged("TotalFlow");
                }
                
            }
        }

        /// <summary>
        /// Adds a Flat outfall of width 4, carrying one riser at distance 0 with one nozzle. Its X
        /// and Y are placed by the same rightmost-outfall rule as btnAddOutfall_Click.
        /// </summary>
        private void btnAddOutfallWithRiserStyle_Click(object sender, RoutedEventArgs e) {
            if (this.Scenario == null) { return; }

            var scenario = this.Scenario;

            if (this.AmbientCondition == null) { return; }
            int ambientIndex = Mode == EmbeddedMode.MainUI ? (App.Current as App).AmbientIndex : 0;
            double ambientMaxDepth = this.AmbientCondition.Ambients[ambientIndex].MaxDepth;

            var outfall_pos = double.MinValue;
            var outfall_y = 0.0;

            foreach (Outfall o in scenario.Outfalls) {
                if (o.XOffset > outfall_pos) {
                    outfall_pos = o.XOffset;
                    outfall_y = o.YOffset;
                }
            }
            if (outfall_pos == double.MinValue) {
                outfall_pos = -20;
                outfall_y = 0;
            }

            string itemName = scenario.GetNewItemName(OutfallObjectType.Outfall);

            Outfall ao = new datamodel.Outfall();
            ao.XOffset = outfall_pos + 20;
            ao.YOffset = outfall_y;
            ao.Type = OutfallType.Flat;
            ao.Name = itemName;
            ao.Width = 4;
            ao.Length = 200;
            ao.Density = 1.0;
            // This style sets no Diameter, and its depth is MaxDepth + 1.0 rather than
            // MaxDepth plus half a diameter.
            ao.Depth = ambientMaxDepth + 1.0;

            scenario.Outfalls.Add(ao);
            
            // The riser's default sizes match those used by btnAddRiser_Click when an outfall has
            // no riser to clone.
            Riser ar = new datamodel.Riser();
            ar.Name = this.Scenario.GetNewItemName(OutfallObjectType.Riser);
            ar.Height = 1;
            ar.Radius1 = 1;
            ar.Radius0 = 1.5;
            ar.Distance = 0;

            ar.Parent = ao;
            ao.OutFallItems.Add(ar);
            

            Nozzle na = new datamodel.Nozzle();
            na.Name = this.Scenario.GetNewItemName(OutfallObjectType.Nozzle);
            na.Flow = 13.8 / 1000;
            na.Diameter = 0.1;
            na.PortHeight = 1.0;
            na.VAngle = 0;
            na.HAngle = 0;

            na.Parent = ar;
            ar.Nozzles.Add(na);

            TreeViewSelectOutfall(ao);
        }


        /// <summary>
        /// Forwards tree selection to App only when this control is showing App's own scenario, so
        /// an embedded copy showing a different scenario does not move the main selection.
        /// </summary>
        private void tv_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e) {
            if (this.Scenario == (App.Current as App).TheScenario) {
                (App.Current as App).SelectOutfallStructure(e.NewValue);
            }
        }
        /// <summary>
        /// Selects the first outfall's node, provided its container exists; an empty tree is left
        /// alone.
        /// </summary>
        public void SelectFirstOutfall() {
            if (tv.Items.Count > 0) {
                (tv.ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem).IsSelected = true;
            }
        }
        /// <summary>
        /// Guards: there must be an ambient at App.AmbientIndex, and it must have at least two
        /// currents. Otherwise nothing runs and no folders are created.
        /// </summary>
        private void Sim_Click(object sender, RoutedEventArgs e) {
            App mainApp = (Application.Current as App);
            if (this.AmbientCondition == null) { return; }
            if (this.AmbientCondition.Ambients.Count == 0) { return; }
            if (this.AmbientCondition.Ambients.Count <= mainApp.AmbientIndex) { return; }
            if (this.AmbientCondition.Ambients[mainApp.AmbientIndex].Currents.Count < 2) { return; }

            VisualizerControl vc = seldetro.SELDETROControlBase.GetRunningInstanceOfType(typeof(VisualizerControl)) as VisualizerControl;

            if (vc != null) { vc.SuppressVBORegen = true; }


            // generate udf file
            string tempFolderName = seldetro.WorkspaceManager.AppDataFolder + "Temp";
            if (!System.IO.Directory.Exists(tempFolderName)) { System.IO.Directory.CreateDirectory(tempFolderName); }

            List<string> tempFolderInstances = new List<string>();

            // One GUID per run gives each simulation its own folder tree under Temp.
            var guid = Guid.NewGuid().ToString();


            // Clears the jets from earlier time instances before the new results are read in.
            mainApp.TheScenario.CleanupTimeInstanceJets();

            int ambientIndex = mainApp.AmbientIndex;
            // This loops over App.SelectedAmbientCondition, while the guards above check
            // this.AmbientCondition. In MainUI mode they are the same object through the TwoWay
            // binding.
            foreach (Ambient ambient in mainApp.SelectedAmbientCondition.Ambients) {

                // Example: with GUID g and TimeInstance 3, the folder is Temp\g\3\. Ambients whose
                // TimeInstance prints the same share one folder.
                string nowFolder = tempFolderName + @"\" + guid + @"\" + ambient.TimeInstance.ToString() + @"\";

                System.IO.Directory.CreateDirectory(nowFolder);

                tempFolderInstances.Add(nowFolder);

                string udfFilePath = nowFolder + StaticSettings.UDFFileName;

                
                // IndexOf returns the first match, so the UDF file is written for the first
                // ambient equal to this one.
                int ambientIndexNow = mainApp.SelectedAmbientCondition.Ambients.IndexOf(ambient);
                // Each time instance is written, run and read back in turn. Results are read with
                // App.AmbientIndex, not ambientIndexNow.
                mainApp.TheScenario.WriteUdfFile(udfFilePath, null, ambientIndexNow, mainApp.SelectedAmbientCondition);

                // run jetlag process
                MainWindow.InvokeJetLag(udfFilePath);

                // read back jetlag results
                mainApp.TheScenario.ReadVISData(nowFolder + StaticSettings.VISDATAFileName, nowFolder + StaticSettings.SUSPENDFileName, mainApp.AmbientIndex, false, mainApp.TheScenario.MaxTimeStep);

            }

            string errorCaption = "";
            string errorList = "";

            // Only the ErrDepth flag from ParameterValidResult(0) produces a message. Each
            // AbnormalDepthNozzles key is a format string whose {0}, {1} and {2} are filled with
            // the localized words for outfall, riser and nozzle.
            if(mainApp.TheScenario.ParameterValidResult(0).HasFlag(Scenario.ValidateError.ErrDepth)) {
                errorCaption = Application.Current.Resources["strInvalidParameters"] as string;
                errorList = (string)Application.Current.Resources["strErrorHeight"] + Environment.NewLine;
                foreach(KeyValuePair<string, double> a in mainApp.TheScenario.AbnormalDepthNozzles) {
                    errorList = errorList + " * " + string.Format(a.Key, Application.Current.Resources["strOutfall"], Application.Current.Resources["strRiser"], Application.Current.Resources["strNozzle"])+ Environment.NewLine;
                }
                MessageBox.Show(errorList, errorCaption, MessageBoxButton.OK, MessageBoxImage.Error);
            }


            // mark as finished simulation
            mainApp.TheScenario.RecursiveSetJetIndex(mainApp.AmbientIndex);

            // Besides the jet VBOs, the surface and ordinary clip-plane VBOs are regenerated,
            // since the new results can change them.
            if (vc != null) { vc.SuppressVBORegen = false; vc.RecurseRebuildVBOs(); vc.RegenerateSurfaceClipplaneVBO(); vc.RegenerateClipplaneVBO(); }
        }


        /// <summary>
        /// Lets other parts of the UI trigger the same actions. The event args are passed as null,
        /// which the handlers never read. For riser and nozzle additions, sender must be a Button
        /// whose DataContext is the target item; AddOutfall only relies on Scenario and
        /// AmbientCondition.
        /// </summary>
        public void AddOutfall(object sender) {
            btnAddOutfall_Click(sender, null);
        }
        public void AddOutfallWithRiser(object sender) {
            btnAddOutfallWithRiserStyle_Click(sender, null);
        }
        public void AddRiser(object sender) {
            btnAddRiser_Click(sender, null);
        }
        public void AddNozzle(object sender) {
            btnAddNozzle_Click(sender, null);
        }
        /// <summary>
        /// Dispatches on the Button's DataContext type to the matching delete handler, each of
        /// which still asks for confirmation. Other types are ignored.
        /// </summary>
        public void DeleteItem(object sender) {
            if (sender == null) { return; }

            var obj = (sender as Button).DataContext;
            if (obj is Outfall) {
                btnDelOutfall_Click(sender, null);
            } else if (obj is Riser) {
                btnDelRiser_Click(sender, null);
            } else if (obj is Nozzle) {
                btnDelNozzle_Click(sender, null);
            }
        }

        /// <summary>
        /// The sender is expected to be a Border whose DataContext is handed to the visualizer for
        /// animation. Nothing happens when no VisualizerControl is running.
        /// </summary>
        private void animate_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            VisualizerControl vc = seldetro.SELDETROControlBase.GetRunningInstanceOfType(typeof(VisualizerControl)) as VisualizerControl;
            if (vc == null) { return; }
            if (sender == null) { return; }
            var dc = (sender as Border).DataContext;
            if (dc == null) { return; }

            vc.BeginJetAnimation(dc);
        }
    }
}
