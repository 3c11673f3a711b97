/*
 * Formats a pair of doubles as "x, y" text and parses such text back into two doubles, for a
 * two-way multibinding; Instance exposes one shared converter.
 */
using System.Windows.Data;
using System.Globalization;

namespace telnovel.ui.controls
{
    public class TwoDCoordinateConverter : IMultiValueConverter
    {
        public static TwoDCoordinateConverter instance = new TwoDCoordinateConverter();

        public static TwoDCoordinateConverter Instance
        {
            get { return instance; }
        }

        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both values must be boxed doubles; an int or an unset value makes the cast throw.
            double x = (double)values[0];
            double y = (double)values[1];

            // "0.0##" keeps one to three decimals, so 12 gives "12.0" and 3.14159 gives "3.142". The
            // decimal point is always a dot, since the comma separates the two numbers.
            return x.ToString("0.0##", CultureInfo.InvariantCulture) + ", " + y.ToString("0.0##", CultureInfo.InvariantCulture);
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Splitting on comma and space characters with empty parts removed accepts "1.5, 2",
            // "1.5,2" and "1.5 2" alike.
            string[] array = (value as string).Split(", ".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
            if (array.Length != 2)
            {
                // Any number of parts other than two, such as from "1, 2, 3", returns null, and so
                // does a failed parse below.
                return null;
            }
            try
            {
                double x = double.Parse(array[0], CultureInfo.InvariantCulture);
                double y = double.Parse(array[1], CultureInfo.InvariantCulture);
                return new object[] { x, y };
            }
            catch
            {
                return null;
            }
        }
    }   // TwoDCoordinateConverter
}
