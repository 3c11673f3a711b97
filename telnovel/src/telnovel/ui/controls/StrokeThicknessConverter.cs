/*
 * One-way value converters that take a scale factor. StrokeThicknessConverter returns its
 * reciprocal, so a stroke drawn under that scale stays about one unit wide on screen. The two
 * ruler converters turn the scale into a rectangle whose long side is 20 times the scale and whose
 * short side is 15.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace telnovel.ui.controls
{
    public class StrokeThicknessConverter: IValueConverter
    {
        /// <summary>
        /// A single shared instance, handed out by Instance for bindings built in code.
        /// </summary>
        public static StrokeThicknessConverter instance = new StrokeThicknessConverter();

        public static StrokeThicknessConverter Instance
        {
            get
            {
                return instance;
            }
        }
        
        /// <summary>
        /// A scale of 4 gives 0.25, which that scale then draws as 1 unit; a scale of 0 gives
        /// positive infinity.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double val = (double)value;
            return 1.0 / val;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings are supported; a two-way binding throws here.
            throw new NotImplementedException();
        }
    }

    public class HoriRulerConverter : IValueConverter
    {
        public static HoriRulerConverter instance = new HoriRulerConverter();

        public static HoriRulerConverter Instance
        {
            get
            {
                return instance;
            }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double val = (double)value;
            // A scale of 2 gives a 40 x 15 rectangle.
            return new Rect(0, 0, 20 * val, 15);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class VertRulerConverter : IValueConverter
    {
        public static VertRulerConverter instance = new VertRulerConverter();

        public static VertRulerConverter Instance
        {
            get
            {
                return instance;
            }
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double val = (double)value;
            // A scale of 2 gives a 15 x 40 rectangle.
            return new Rect(0, 0, 15, 20 * val);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
