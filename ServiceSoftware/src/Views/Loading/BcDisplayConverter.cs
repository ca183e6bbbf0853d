/*
 * WPF value converter that maps a bound string to a font style: italic for exactly "No read", and
 * normal for any other string or null.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows;

namespace ServiceSoftware.Views.Loading
{
    public class BcDisplayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if ((string)value == "No read") return FontStyles.Italic;
            else return FontStyles.Normal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return true;
        }
    }
}
