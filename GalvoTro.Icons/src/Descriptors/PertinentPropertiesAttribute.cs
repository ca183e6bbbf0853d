/*
 * Holds property names passed as a params list, so with no arguments Properties is an empty array,
 * not null.
 */
using System;

namespace GalvoTro.Icons.Descriptors;

public class PertinentPropertiesAttribute:Attribute
{
    public string[] Properties { get; set; }
    public PertinentPropertiesAttribute(params string[] properties)
    {
        Properties = properties;
    }
}
