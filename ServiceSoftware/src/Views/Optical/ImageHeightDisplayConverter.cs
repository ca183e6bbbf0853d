/*
 * A WPF value converter that lowers a bound double by 300 for display (800 becomes 500). The value
 * must be a boxed double, or the unboxing cast throws.
 */
using System.Globalization;
using System.Windows.Data;
using System;
namespace ServiceSoftware.Views.Optical
{
    public class ImageHeightDisplayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,CultureInfo culture)
        {
            return (double)value - 300;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return true;
        }

    }
}
