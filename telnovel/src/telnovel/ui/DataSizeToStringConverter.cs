/*
 * Formats a byte count for WPF bindings as a short string in B, KB, MB, GB or TB, using 1024-based
 * units; converting back is not supported.
 */
namespace telnovel.ui
{
    using System;
    using System.Windows.Data;

    public class DataSizeToStringConverter : IValueConverter
    {
        #region Singleton Pattern

        /// <summary>
        /// Shared instance that bindings can reference through the Instance property instead of
        /// creating their own converter.
        /// </summary>
        public static DataSizeToStringConverter instance = new DataSizeToStringConverter();

        public static DataSizeToStringConverter Instance
        {
            get { return instance; }
        }

        #endregion

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }
            else if (value == System.Windows.DependencyProperty.UnsetValue)
            {
                return null;
            }

            // The value must be a boxed long. Units switch only when the count is strictly greater
            // than a boundary, so 1024 stays "1024 B" while 1536 gives 1.5, shown as "1.5 KB".
            long numbytes = (long)value;

            if (numbytes > 1099511627776)
            {
                return ((numbytes / 1099511627776d).ToString("#.0 TB"));
            }
            else if (numbytes > 1073741824)
            {
                return ((numbytes / 1073741824d).ToString("#.0 GB"));
            }
            else if (numbytes > 1024 * 1024)
            {
                return ((numbytes / 1048576d).ToString("#.0 MB"));
            }
            else if (numbytes > 1024)
            {
                return ((numbytes / 1024d).ToString("#.0 KB"));
            }
            else
            {
                // Counts of 1024 or less print as whole bytes with no decimal.
                return (numbytes.ToString() + " B");
            }
        }

        #endregion

        #region IValueConverter Members


        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
