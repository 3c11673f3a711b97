/*
 * A WPF multi-binding converter that ignores every input and returns a new random integer on each
 * conversion, so any change to a bound source gives a different value; converting back throws
 * NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace telnovel.ui.controls
{
    public class DummyMultiValueConverter : IMultiValueConverter
    {
        public static DummyMultiValueConverter instance = new DummyMultiValueConverter();
        public static DummyMultiValueConverter Instance { get { return instance; } }
        public static Random rand = new Random();


        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return rand.Next();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
