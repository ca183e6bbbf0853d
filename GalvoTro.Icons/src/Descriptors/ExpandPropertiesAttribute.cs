/*
 * Holds property names passed as one array argument; with no AttributeUsage it can go on any
 * target, once per element.
 */
using System;

namespace GalvoTro.Icons.Descriptors;

public class ExpandPropertiesAttribute:Attribute
{
    public string[] Properties { get; set; }
    public ExpandPropertiesAttribute(string[] properties)
    {
        Properties = properties;
    }
}
