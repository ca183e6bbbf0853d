/*
 * Halves a bound double and truncates the result toward zero as an int, so 301.0 becomes 150; the
 * incoming value must be a boxed double.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ServiceSoftware.Resources.Converters
{
    public class HalfWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            return (int)((double)value / 2);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
