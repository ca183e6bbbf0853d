/*
 * Treats two types as equal when they are identical or either is assignable from the other, so
 * parameter lists can be matched pairwise.
 */
using System;
using System.Collections.Generic;

namespace Simulation.Robotic;

internal class TypeEqualityComparer : IEqualityComparer<Type>
{
    public bool Equals(Type? t1, Type? t2)
    {
        if (t1.Equals(t2))
        { return true; }

        if (t1.IsAssignableFrom(t2))
        { return true; }

        return t2.IsAssignableFrom(t1);
    }

    public int GetHashCode(Type? t)
    {
        return t.GetHashCode();
    }
}
