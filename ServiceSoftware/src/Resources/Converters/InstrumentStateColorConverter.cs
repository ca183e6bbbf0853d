/*
 * Converts an InstrumentState binding value into a new brush on each call: gray for NotStarted,
 * light steel blue for Initializing or Stopping, green for Ready, and black for every other state.
 * Converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using CommonDataEnumTypes;

namespace ServiceSoftware.Resources.Converters
{
    public class InstrumentStateColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            SolidColorBrush colorBrush;

            // The unboxing cast throws if the bound value is null.
            switch ((InstrumentState)value)
            {                
                case InstrumentState.NotStarted:
                    colorBrush = new SolidColorBrush(Colors.Gray);
                    break;
                case InstrumentState.Initializing:
                case InstrumentState.Stopping:
                    colorBrush = new SolidColorBrush(Colors.LightSteelBlue);
                    break;
                case InstrumentState.Ready:
                    colorBrush = new SolidColorBrush(Colors.Green);
                    break;
                default:
                    colorBrush = new SolidColorBrush(Colors.Black);
                    break;
            }

            return colorBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
