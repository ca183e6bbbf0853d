/*
 * Maps a ModuleStatus binding value to a new brush: gray for Unknown, green for READY, orange for
 * UnknownPosition, red for InFault. The ValueConversion attribute declares the source and target
 * types to WPF.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using CommonDataEnumTypes;

namespace ServiceSoftware.Resources.Converters
{
    [ValueConversion(typeof(ModuleStatus), typeof(SolidColorBrush))]
    public class ModuleStatusColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast throws on null. Any status not listed here falls through to white.
            switch ((ModuleStatus)value)
            {
                case ModuleStatus.Unknown:
                    return new SolidColorBrush(Colors.Gray);
                case ModuleStatus.READY:
                    return new SolidColorBrush(Colors.Green);
                case ModuleStatus.UnknownPosition:
                    return new SolidColorBrush(Colors.Orange);
                case ModuleStatus.InFault:
                    return new SolidColorBrush(Colors.Red);
            }

            return new SolidColorBrush(Colors.White);
        }

        /// <summary>
        /// Only one-way bindings can use this converter, because any write back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
