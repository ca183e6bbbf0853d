/*
 * Stores the value as a uniform Thickness; Convert.ToInt32 rounds halves to even, so 2.5 gives
 * Thickness(2).
 */
using System;
using System.Windows;

namespace GalvoTro.Icons.Descriptors;

public class ThicknessDemoAttribute : DemoExtractAttribute
{
    public ThicknessDemoAttribute(string propertyName, object propertyValue)
        : base(propertyName, propertyValue)
    {
        PropertyValue = new Thickness(Convert.ToInt32(propertyValue));
    }
}
