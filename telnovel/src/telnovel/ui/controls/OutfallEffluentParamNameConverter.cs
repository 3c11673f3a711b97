/*
 * Two one-way converters turn an AmbientDensityMode into a label and into an enabled flag.
 * SalinityTemperature gives the salinity label and true, and Density gives the density label and
 * false. Any other value gives empty text and false. ConvertBack throws in both, so they suit only
 * OneWay bindings.
 */
using System;
using System.Windows.Data;

namespace telnovel.ui.controls
{

    public class OutfallEffuluentParamDensityTextConverter : IValueConverter
    {

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Stays empty for null or for a value of any other type.
            string text = "";

            // The exact GetType comparison accepts only a boxed AmbientDensityMode, so an int or a
            // string falls through to empty text.
            if (value != null && value.GetType() == typeof(datamodel.AmbientDensityMode))  // 0 = AmbientDensityMode.Density, 1 = AmbientDensityMode.SalinityTemperature
            {
                if ((datamodel.AmbientDensityMode)value == datamodel.AmbientDensityMode.SalinityTemperature)
                {
                    // The "as string" cast gives null if the resource is missing or is not a
                    // string.
                    text = System.Windows.Application.Current.Resources["strSalinity"] as string;
                }
                else
                {
                    text = System.Windows.Application.Current.Resources["strDensity"] as string;
                }
            }

            return text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Throws, so a binding that uses this converter must not write back.
            throw new NotImplementedException();
        }

        #endregion IValueConverter Members
    }   // class OutfallEffuluentParamDensityTextConverter

    public class OutfallEffuluentParamEnableConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // False for null, for other types and for Density mode.
            bool enabled = false;

            if (value != null && value.GetType() == typeof(datamodel.AmbientDensityMode))  // 0 = AmbientDensityMode.Density, 1 = AmbientDensityMode.SalinityTemperature
            {
                if ((datamodel.AmbientDensityMode)value == datamodel.AmbientDensityMode.SalinityTemperature)
                {
                    enabled = true;
                }
            }

            return enabled;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion IValueConverter Members
    }   // class OutfallEffuluentParamEnableConverter
}
