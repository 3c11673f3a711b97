/*
 * Three one-way WPF value converters turn a bool, or a Visibility, into a Visibility, and each one
 * exposes a shared static instance for bindings to use. Null and DependencyProperty.UnsetValue
 * give Collapsed in all three converters, whatever the mapping. ConvertBack throws in all three,
 * so they fit only one-way bindings.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace seldetro
{
    public class BoolToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// This is a public, writable field, and the Instance property returns whatever it holds at
        /// the time.
        /// </summary>
        public static BoolToVisibilityConverter instance = new BoolToVisibilityConverter();
        public static BoolToVisibilityConverter Instance { get { return instance; } }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return Visibility.Collapsed;
            }
            if(value == DependencyProperty.UnsetValue)
            {
                return Visibility.Collapsed;
            }
            // Only a boxed bool is accepted here; a value of any other type, such as the string
            // "True", throws InvalidCastException on the unbox.
            return (bool)value ? Visibility.Visible : Visibility.Collapsed;

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class BoolToInvisibilityConverter : IValueConverter
    {
        public static BoolToInvisibilityConverter instance = new BoolToInvisibilityConverter();
        public static BoolToInvisibilityConverter Instance { get { return instance; } }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return Visibility.Collapsed;
            }
            if (value == DependencyProperty.UnsetValue)
            {
                return Visibility.Collapsed;
            }
            // Inverts the mapping above for true and false, but null still collapses. For example,
            // false shows the element while null hides it.
            return (bool)value ? Visibility.Collapsed : Visibility.Visible;

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class InverseVisibilityConverter : IValueConverter
    {
        public static InverseVisibilityConverter instance = new InverseVisibilityConverter();
        public static InverseVisibilityConverter Instance { get { return instance; } }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return Visibility.Collapsed;
            }
            if (value == DependencyProperty.UnsetValue)
            {
                return Visibility.Collapsed;
            }
            // Hidden does not equal Visible, so it maps to Visible, and only Visible maps to
            // Collapsed. A value of another type, such as a bool, throws on the cast.
            return ((Visibility)value) == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
