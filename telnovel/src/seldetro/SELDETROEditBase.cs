/*
 * Serves as the base class for editor views that hold one PrimaryData object and an accent color.
 * Changes to the PrimaryData, AccentColor and IsReadOnly dependency properties, including changes
 * made by bindings, reach static callbacks that forward to instance methods. Subclasses react by
 * overriding SetPrimaryData or EditButtonVisibility. Plain INotifyPropertyChanged events are also
 * raised, so that derived values such as AccentColorBrush, which are not dependency properties,
 * refresh too.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.ComponentModel;

namespace seldetro
{
    public class SELDETROEditBase : UserControl, INotifyPropertyChanged
    {
        #region notify owner data changed

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }
        #endregion

        public static readonly DependencyProperty PrimaryDataProperty =
            DependencyProperty.Register("PrimaryData", typeof(object), typeof(SELDETROEditBase), new PropertyMetadata(null, new PropertyChangedCallback(OnPrimaryDataChanged)));

        public static readonly DependencyProperty AccentColorProperty =
            DependencyProperty.Register("AccentColor", typeof(Color), typeof(SELDETROEditBase), new PropertyMetadata(Color.FromRgb(128,128,128), new PropertyChangedCallback(OnAccentColorChanged)));
                    
        public object PrimaryData
        {
            get { return GetValue(PrimaryDataProperty); }
            set
            {
                SetValue(PrimaryDataProperty, value);
                // Raised only when the value is set through this wrapper; a binding writes the
                // dependency property directly and skips this notification.
                NotifyPropertyChanged("PrimaryData");
            }
        }

        /// <summary>
        /// Runs on every actual change, including changes from bindings, but not for the initial
        /// null default.
        /// </summary>
        private static void OnPrimaryDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // call method
            (d as SELDETROEditBase).SetPrimaryData(e.NewValue);
        }

        public virtual void SetPrimaryData(object value)
        {
        }

        public Color AccentColor
        {
            get { return (Color)GetValue(AccentColorProperty); }
            set { SetValue(AccentColorProperty, value); }
        }

        private static void OnAccentColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // call method
            (d as SELDETROEditBase).SetAccentColor((Color)e.NewValue);
        }

        /// <summary>
        /// When called from the callback, the value is already stored, so the assignment changes
        /// nothing and does not recurse. When called directly with a new color, the callback calls
        /// back in once, so both notifications go out twice.
        /// </summary>
        public void SetAccentColor(Color color)
        {
            AccentColor = color;
            NotifyPropertyChanged("AccentColor");
            NotifyPropertyChanged("AccentColorBrush");
        }

        /// <summary>
        /// A new brush is built on every read, so bindings see the new color only after the
        /// AccentColorBrush notification.
        /// </summary>
        public SolidColorBrush AccentColorBrush { get { return new SolidColorBrush(AccentColor); } }

        /// <summary>
        /// Starts as Visible, which is the zero value of Visibility.
        /// </summary>
        private Visibility actionbuttonsvisibity;
        public Visibility ActionButtonsVisibility { get { return actionbuttonsvisibity; } set { actionbuttonsvisibity = value; NotifyPropertyChanged("ActionButtonsVisibility"); } }

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(SELDETROEditBase), new UIPropertyMetadata(false, new PropertyChangedCallback(OnIsReadOnlyChanged)));

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set
            {
                SetValue(IsReadOnlyProperty, value);
                NotifyPropertyChanged("IsReadOnly");
            }
        }

        private static void OnIsReadOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // call method
            (d as SELDETROEditBase).SetIsReadOnly((bool)e.NewValue);
        }

        /// <summary>
        /// Ignores its value and only tells bindings to read EditButtonVisibility again, which a
        /// subclass may compute from IsReadOnly.
        /// </summary>
        public void SetIsReadOnly(bool value)
        {
            NotifyPropertyChanged("EditButtonVisibility");
        }

        /// <summary> Default visibilty is visible. If want to collapse, please override. </summary>
        public virtual Visibility EditButtonVisibility
        {
            get
            {
                return Visibility.Visible;
            }
        }
    }
}
