/*
 * Defines a named parameter with a kind, unit, comments and an untyped Value, which can be
 * ordered, compared for equality and read back as JSON.
 */
using System;
using System.Text.Json;
using CommonData.EnumTypes;

namespace Parameters.Interface;

public interface IParameter : IComparable<IParameter>, IEquatable<IParameter>
{
    int CompareTo(IParameter comparePart);

    bool Equals(IParameter? other);

    string Name { get; set; }

    ParameterKind Kind { get; set; }

    /// <summary>
    /// Write-only, so callers can set the validation flag but cannot read it through this
    /// interface.
    /// </summary>
    bool IsValidated { set; }

    bool IsAdjusted { get; set; }

    Unit Unit { get; set; }

    string Comments { get; set; }

    object Value { get; set; }

    JsonElement GetValue();
}
