/*
 * Wraps the inner ComboBox named combo in a user control that carries a label, font size, accent
 * color, read-only flag, item source and item template. Most properties are plain fields that
 * raise PropertyChanged by hand. AccentColor, IsReadOnly and ItemTemplate are dependency
 * properties instead. Derived properties (ReadOnlyLabel, AccentColorBrush, LabelIndentation) are
 * raised together with their source property, so bindings to them refresh as well. Selection is
 * read from the inner combo, and its SelectionChanged handler republishes SelectedIndex and
 * SelectedItem.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using SharpGL;
using GlmNet;
using System.Windows.Threading;

namespace telnovel.ui.controls {
    /// <summary>
    /// Interaction logic for LabeledComboBox.xaml
    /// </summary>
    public partial class LabeledComboBox : UserControl, INotifyPropertyChanged {
        private bool islabelindented = false;
        private System.Collections.IEnumerable items = null;

        #region code to comfortably impelement INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// With no subscriber nothing is raised. The name must match a property name exactly for
        /// bindings to update.
        /// </summary>
        protected void NotifyPropertyChanged(String info) {
            if (null != this.PropertyChanged) {
                this.PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        #endregion

        /// <summary>
        /// Values set through a binding or style go straight to SetValue and skip the CLR setter
        /// below. In that case the AccentColor and AccentColorBrush notifications are not raised.
        /// </summary>
        public static readonly DependencyProperty AccentColorProperty = DependencyProperty.Register("AccentColor", typeof(System.Windows.Media.Color), typeof(LabeledComboBox), new PropertyMetadata(System.Windows.Media.Color.FromRgb(192, 192, 192)));
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(LabeledComboBox), new PropertyMetadata(false));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(LabeledComboBox), new PropertyMetadata(null));

        private string label = "Label";
        private double fontsize = 17;

        public LabeledComboBox() {
            InitializeComponent();
        }

        public String Label { get { return label; } 
            set { 
                label = value;
                // ReadOnlyLabel returns the same field, so both names are raised on each change.
                NotifyPropertyChanged("Label");
                NotifyPropertyChanged("ReadOnlyLabel");
            } 
        }
        /// <summary>
        /// Reads the same field as Label, and an assignment leaves it unchanged.
        /// </summary>
        public String ReadOnlyLabel { get { return label; } set { } }

        public double TextFontSize {
            get { return fontsize; }
            set { fontsize = value; NotifyPropertyChanged("TextFontSize"); }
        }

        public Color AccentColor {
            get { return (Color)this.GetValue(AccentColorProperty); }
            set { this.SetValue(AccentColorProperty, value); NotifyPropertyChanged("AccentColor"); NotifyPropertyChanged("AccentColorBrush"); }
        }
        /// <summary>
        /// A new brush is built from the current AccentColor on every read. With the default color
        /// this is a brush of 192,192,192.
        /// </summary>
        public SolidColorBrush AccentColorBrush { get { return new SolidColorBrush(this.AccentColor); } set { } }



        /// <summary>
        /// No PropertyChanged is raised here; only dependency-property change tracking reports it.
        /// </summary>
        public bool IsReadOnly { get { return (bool)this.GetValue(IsReadOnlyProperty); } set { this.SetValue(IsReadOnlyProperty, value); } }


        private void text_GotFocus(object sender, RoutedEventArgs e) {
        }

        /// <summary>
        /// Forwards to the inner combo. Listeners learn of changes through combo_SelectionChanged.
        /// </summary>
        public object SelectedItem {
            get { return combo.SelectedItem; }
        }

        public int SelectedIndex {
            get { return combo.SelectedIndex; }
            // Assigning forwards to the inner combo, whose SelectionChanged then raises the
            // notifications.
            set { combo.SelectedIndex = value; }
        }

        public bool IsLabelIndented {
            get { return islabelindented; }
            set {
                islabelindented = value;
                NotifyPropertyChanged("IsLabelIndented");
                NotifyPropertyChanged("LabelIndentation");
            }
        }

        public Thickness LabelIndentation {
            // When IsLabelIndented is true the result is a 20-unit left margin; otherwise it is a
            // zero Thickness.
            get { if (islabelindented) return new Thickness(20, 0, 0, 0); else return new Thickness(); }
        }

        private void myself_GotFocus(object sender, RoutedEventArgs e) {
        }

        private void expand_Click(object sender, RoutedEventArgs e) {
        }

        public System.Collections.IEnumerable Items {
            get { return items; }
            set { items = value; NotifyPropertyChanged("Items"); }
        }

        public DataTemplate ItemTemplate {
            get { return (DataTemplate)this.GetValue(ItemTemplateProperty); }
            set { this.SetValue(ItemTemplateProperty, value); }
        }

        private void puComboItems_LostFocus(object sender, RoutedEventArgs e) {
        }

        private void myself_LostFocus(object sender, RoutedEventArgs e) {
        }

        private void lbComboItems_SelectionChanged(object sender, SelectionChangedEventArgs e) {
        }

        private void lbComboItems_MouseUp(object sender, MouseButtonEventArgs e) {
        }

        private void combo_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Both are raised because SelectedItem has no setter or field of its own and always
            // mirrors the combo.
            NotifyPropertyChanged("SelectedIndex");
            NotifyPropertyChanged("SelectedItem");
        }
    }
}
