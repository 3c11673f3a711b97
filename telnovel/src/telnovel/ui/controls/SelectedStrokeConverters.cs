using System;
using System.Windows.Data;
using System.Windows.Media;

namespace telnovel.ui.controls
{
    /// <summary>
    /// Outline colour of a jet's section: values are (jet, App.SelectedJet). The selected jet is
    /// drawn white, every other jet black. One-way only.
    /// </summary>
    public class SelectedStrokeColorConverter : IMultiValueConverter
    {
        public static SelectedStrokeColorConverter instance = new SelectedStrokeColorConverter();

        public static SelectedStrokeColorConverter Instance
        {
            get
            {
                return instance;
            }
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool selected = values[0] != null && values[0] == values[1];
            return selected ? Brushes.White : Brushes.Black;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Outline thickness of a jet's section: values are (jet, App.SelectedJet, zoom ScaleX). The
    /// selected jet is three screen units wide, others one, whatever the zoom: at zoom 4 the
    /// selected jet gets 3 / 4 = 0.75. One-way only.
    /// </summary>
    public class SelectedStrokeThicknessConverter : IMultiValueConverter
    {
        public static SelectedStrokeThicknessConverter instance = new SelectedStrokeThicknessConverter();

        public static SelectedStrokeThicknessConverter Instance
        {
            get
            {
                return instance;
            }
        }

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool selected = values[0] != null && values[0] == values[1];
            double scale = values[2] is double ? (double)values[2] : 1.0;
            return (selected ? 3.0 : 1.0) / scale;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
