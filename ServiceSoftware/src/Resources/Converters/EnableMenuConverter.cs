/*
 * Decides whether a menu is enabled: it is enabled when automatic maintenance is off or the user
 * is an admin. The multi-binding form reads both flags from the values array, while the
 * single-value form takes the admin flag from the converter parameter. Neither form converts back.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ServiceSoftware.Resources.Converters
{
    [ValueConversion(typeof(string), typeof(string))]
    public class EnableMenuConverter : IMultiValueConverter, IValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter,
            CultureInfo culture)
        {
            // A null array makes both flags false, giving true; when the array is present, its
            // first two elements must be boxed bools.
            bool isAutomaticMaintenance = values != null && (bool)values[0];
            bool isAdmin = values != null && (bool)values[1];
            return !isAutomaticMaintenance || isAdmin;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            bool isAutomaticMaintenance = (bool)value;
            return isAutomaticMaintenance == false || (bool)parameter == true;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
