/*
 * Pairs a property name with a value on a class, and AllowMultiple lets one class carry several
 * pairs; subclasses overwrite PropertyValue after this constructor runs.
 */
using System;

namespace GalvoTro.Icons.Descriptors;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class DemoExtractAttribute : Attribute
{
    public string PropertyName { get; set; }
    public object PropertyValue { get; set; }

    public DemoExtractAttribute(string propertyName, object propertyValue)
    {
        PropertyName = propertyName;

        PropertyValue = propertyValue;
    }
}
