/*
 * Maps a boolean binding to a network icon, upload for true and download otherwise; converting
 * back reports whether the icon is the upload one.
 */
using MaterialDesignThemes.Wpf;
using System;
using System.Globalization;
using System.Windows.Data;

namespace ServiceSoftware.Resources.Converters
{
    public class BooleanToPackIconKindConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-bool value counts as false.
            return (value is bool val && val) ? PackIconKind.UploadNetworkOutline : PackIconKind.DownloadNetworkOutline;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (PackIconKind)value == PackIconKind.UploadNetworkOutline;
        }
    }
}
