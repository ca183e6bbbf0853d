/*
 * Stores the demo value as a uniform CornerRadius in place of the raw value the base kept, so 3 or
 * "3" gives CornerRadius(3).
 */
using System;
using System.Windows;

namespace GalvoTro.Icons.Descriptors;

public class CornerRadiusDemoAttribute : DemoExtractAttribute
{
    public CornerRadiusDemoAttribute(string propertyName, object propertyValue)
        : base(propertyName, propertyValue)
    {
        PropertyValue = new CornerRadius(Convert.ToInt32(propertyValue));
    }
}
