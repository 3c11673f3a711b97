using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Data;
using System.Globalization;

namespace seldetro
{
    /// <summary>
    /// This class returns Visible when both source Visibility values are Visible,
    /// otherwise Hidden.
    /// </summary>
    public class BothVisibleConverter : IMultiValueConverter
    {
        #region Singleton

        /// <summary>
        /// Singleton instance
        /// </summary>
        public static BothVisibleConverter Instance
        {
            get
            {
                return instance;
            }
        }
        /// <summary>
        /// The same object backs Instance for use with x:Static, and since the converter has no
        /// fields it can be shared by every binding.
        /// </summary>
        public static BothVisibleConverter instance = new BothVisibleConverter();

        #endregion //Singleton

        #region IMultiValueConverter Members

        /// <summary>
        /// Converts a collection of source Visibility to Windows.Visibility
        /// </summary>
        /// <param name="values">The source Visibility values.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>
        /// The result of the conversion.
        /// </returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A binding that has not resolved yields UnsetValue. The result then falls back to
            // Hidden, which keeps the layout space, rather than Collapsed.
            if (values[0] == DependencyProperty.UnsetValue)
            { 
                return Visibility.Hidden;
            }

            if (values[1] == DependencyProperty.UnsetValue)
            {
                return Visibility.Hidden;
            }

            // Any other value must be a Visibility, and null or another type throws
            // InvalidCastException. Only the first two entries are read.
            Visibility v1 = (Visibility)values[0];
            Visibility v2 = (Visibility)values[1];

            // Collapsed and Hidden both count as not visible.
            if ((v1 == Visibility.Visible) && (v2 == Visibility.Visible))
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Hidden;
            }
        }

        // No need to implement converting back on a one-way binding
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion //IMultiValueConverter Members
    }

    /// <summary>
    /// This class returns the vertical scroll bar margin when both source Visibility
    /// values are Visible, otherwise an empty Thickness.
    /// </summary>
    public class BothVisibleVerticalScrollBarMarginConverter : IMultiValueConverter
    {
        #region Singleton

        /// <summary>
        /// Singleton instance
        /// </summary>
        public static BothVisibleVerticalScrollBarMarginConverter Instance
        {
            get
            {
                return instance;
            }
        }
        public static BothVisibleVerticalScrollBarMarginConverter instance = new BothVisibleVerticalScrollBarMarginConverter();

        #endregion //Singleton

        #region IMultiValueConverter Members

        /// <summary>
        /// Converts two source Visibility values and a scroll bar width to a Thickness
        /// </summary>
        /// <param name="values">The source Visibility values and the scroll bar width.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>
        /// The result of the conversion.
        /// </returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // If any of the three bindings has not resolved, the result is a zero Thickness, so no
            // margin is reserved until all three have values.
            if (values[0] == DependencyProperty.UnsetValue)
            {
                return new Thickness();
            }

            if (values[1] == DependencyProperty.UnsetValue)
            {
                return new Thickness();
            }

            if (values[2] == DependencyProperty.UnsetValue)
            {
                return new Thickness();
            }

            Visibility v1 = (Visibility)values[0];
            Visibility v2 = (Visibility)values[1];
            // values[2] must be a boxed double; a boxed int throws InvalidCastException here.
            double scrollbarwidth = (double)values[2];

            if ((v1 == Visibility.Visible) && (v2 == Visibility.Visible))
            {
                // Reserves the scroll bar size at the bottom and pulls the top and right out by
                // one pixel. A width of 17 gives (0, -1, -1, 17).
                return new Thickness(0, -1, -1, scrollbarwidth);
            }
            else
            {
                return new Thickness();
            }
        }

        // No need to implement converting back on a one-way binding
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion //IMultiValueConverter Members
    }

    /// <summary>
    /// This class returns the horizontal scroll bar margin when both source Visibility
    /// values are Visible, otherwise an empty Thickness.
    /// </summary>
    public class BothVisibleHorizontalScrollBarMarginConverter : IMultiValueConverter
    {
        #region Singleton

        /// <summary>
        /// Singleton instance
        /// </summary>
        public static BothVisibleHorizontalScrollBarMarginConverter Instance
        {
            get
            {
                return instance;
            }
        }
        public static BothVisibleHorizontalScrollBarMarginConverter instance = new BothVisibleHorizontalScrollBarMarginConverter();

        #endregion //Singleton

        #region IMultiValueConverter Members

        /// <summary>
        /// Converts two source Visibility values and a scroll bar width to a Thickness
        /// </summary>
        /// <param name="values">The source Visibility values and the scroll bar width.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>
        /// The result of the conversion.
        /// </returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // If any of the three bindings has not resolved, the result is a zero Thickness.
            if (values[0] == DependencyProperty.UnsetValue)
            {
                return new Thickness();
            }

            if (values[1] == DependencyProperty.UnsetValue)
            {
                return new Thickness();
            }

            if (values[2] == DependencyProperty.UnsetValue)
            {
                return new Thickness();
            }

            Visibility v1 = (Visibility)values[0];
            Visibility v2 = (Visibility)values[1];
            // The third value must be a boxed double.
            double scrollbarwidth = (double)values[2];

            if ((v1 == Visibility.Visible) && (v2 == Visibility.Visible))
            {
                // Mirrors the vertical case: the bar size goes on the right, while the left and
                // bottom move out by one pixel. A width of 17 gives (-1, 0, 17, -1).
                return new Thickness(-1, 0, scrollbarwidth, -1);
            }
            else
            {
                return new Thickness();
            }
        }

        // No need to implement converting back on a one-way binding
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion //IMultiValueConverter Members
    }
}
