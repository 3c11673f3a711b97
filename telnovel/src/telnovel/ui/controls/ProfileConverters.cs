/*
 * Supplies WPF multi-binding converters that turn numeric profile readings into layout sizes. Each
 * class shares one object through a static field and a matching Instance property. The strata
 * converter turns a depth, a range and a pixel height into a top margin. The four bar converters
 * scale a reading against a min and range held on ProfileControl to give a bar length.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace telnovel.ui.controls {
    public class StrataDepthMarginConverter : IMultiValueConverter {
        public static StrataDepthMarginConverter instance = new StrataDepthMarginConverter();
        public static StrataDepthMarginConverter Instance => instance;

        /// <summary>
        /// Expects values in the order max depth, range and available height, each a boxed double;
        /// any other type makes the cast throw.
        /// </summary>
        public object Convert(object[] values, System.Type targetType, object parameter, CultureInfo culture) {
            // Until all three sources are set the band gets no offset.
            if (values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue || values[2] == DependencyProperty.UnsetValue) {
                return default(Thickness);
            }

            var max_depth = (double)values[0];
            var range = (double)values[1];
            var height = (double)values[2];

            // A zero range would divide by zero, so the band stays at the top instead.
            if (range == 0) {
                return default(Thickness);
            }
            
            // Scales the depth less 15 from range units into pixels: a max depth of 65 over a
            // range of 200 in 400 pixels gives a top offset of (65 - 15) * 400 / 200 = 100.
            return new Thickness(0, (max_depth - 15) * height / range, 0, 0);
        }

        /// <summary>
        /// Only one-way bindings work with these converters; writing a value back throws.
        /// </summary>
        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, CultureInfo culture) {
            throw new System.NotImplementedException();
        }
    }

    public class DensityBarLengthConverter : IMultiValueConverter {
        public static DensityBarLengthConverter instance = new DensityBarLengthConverter();
        public static DensityBarLengthConverter Instance => instance;

        /// <summary>
        /// Expects the width and the reading as boxed doubles and the third value as a boxed int; a
        /// null, unset or wrongly typed value fails its cast and the bar gets zero length.
        /// </summary>
        public object Convert(object[] values, System.Type targetType, object parameter, CultureInfo culture) {
            try {
                var max_width = (double)values[0];
                var val = (double)values[1];
                var index = (int)values[2];

                // Maps the reading linearly from the density range onto the width: with a min of
                // 0, a range of 40 and a width of 200, a reading of 10 gives 50. Readings outside
                // the range are not clamped, so the length can be negative or wider than the
                // width.
                return (val - ProfileControl.DensityRange.min) / ProfileControl.DensityRange.range * max_width;
            } catch {
                return 0.0;
            }
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, CultureInfo culture) {
            throw new System.NotImplementedException();
        }
    }

    public class TemperatureBarLengthConverter : IMultiValueConverter {
        public static TemperatureBarLengthConverter instance = new TemperatureBarLengthConverter();
        public static TemperatureBarLengthConverter Instance => instance;

        public object Convert(object[] values, System.Type targetType, object parameter, CultureInfo culture) {
            try {
                var max_width = (double)values[0];
                var val = (double)values[1];
                var index = (int)values[2];

                // Same mapping as the density bar, against the temperature range.
                return (val - ProfileControl.TemperatureRange.min) / ProfileControl.TemperatureRange.range * max_width;
            }
            catch {
                return 0.0;
            }
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, CultureInfo culture) {
            throw new System.NotImplementedException();
        }
    }

    public class SalinityBarLengthConverter : IMultiValueConverter {
        public static SalinityBarLengthConverter instance = new SalinityBarLengthConverter();
        public static SalinityBarLengthConverter Instance => instance;

        public object Convert(object[] values, System.Type targetType, object parameter, CultureInfo culture) {
            try {
                var max_width = (double)values[0];
                var val = (double)values[1];
                var index = (int)values[2];

                // Same mapping, against the salinity range.
                return (val - ProfileControl.SalinityRange.min) / ProfileControl.SalinityRange.range * max_width;
            }
            catch {
                return 0.0;
            }
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, CultureInfo culture) {
            throw new System.NotImplementedException();
        }
    }

    public class SpeedBarLengthConverter : IMultiValueConverter {
        public static SpeedBarLengthConverter instance = new SpeedBarLengthConverter();
        public static SpeedBarLengthConverter Instance => instance;

        public object Convert(object[] values, System.Type targetType, object parameter, CultureInfo culture) {
            try {
                var max_width = (double)values[0];
                var val = (double)values[1];
                var index = (int)values[2];

                // Same mapping, against the speed range.
                return (val - ProfileControl.SpeedRange.min) / ProfileControl.SpeedRange.range * max_width;
            }
            catch {
                return 0.0;
            }
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, CultureInfo culture) {
            throw new System.NotImplementedException();
        }
    }
}
