/*
 * Replaces the raw value with a white, extra-bold, wrapping TextBlock that holds the value's text
 * in a Run, so the attribute carries a ready-made element instead of a string.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace GalvoTro.Icons.Descriptors;

public class TextContentAttribute : DemoExtractAttribute
{
    public TextContentAttribute(string propertyName, object propertyValue) : base(propertyName, propertyValue)
    {
        var tb = new TextBlock(new Run(propertyValue.ToString()))
        {
            TextWrapping = TextWrapping.Wrap,
            Foreground = new SolidColorBrush(Colors.White),
            FontWeight = FontWeights.ExtraBold
        };

        PropertyValue = tb;
    }
}
