/*
 * Reads the value's text as a colour and stores a SolidColorBrush of it; if ColorConverter returns
 * null, PropertyValue keeps the raw value the base stored.
 */
using System.Windows.Media;

namespace GalvoTro.Icons.Descriptors;

public class SolidBrushDemoAttribute : DemoExtractAttribute
{
    public SolidBrushDemoAttribute(string propertyName, object propertyValue)
        : base(propertyName, propertyValue)
    {
        var res = ColorConverter.ConvertFromString(propertyValue.ToString());

        if (res != null)
        {
            PropertyValue = new SolidColorBrush((Color)res);
        }
    }
}
