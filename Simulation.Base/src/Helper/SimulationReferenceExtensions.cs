namespace Simulation.Base.Helper;

using System;

/// <summary>
/// Builds the (reference, delegate) pairs that SimulateMethod takes, e.g.
/// SimulationReference.Reference1.Create(() => ...).
/// </summary>
public static class SimulationReferenceExtensions
{
    public static (SimulationReference availableAlternatives, Action action) Create(this SimulationReference reference, Action action)
    {
        return (reference, action);
    }

    /// <summary>
    /// T is taken from what the function returns; a function that only throws gives no T, so it
    /// must be named (Create&lt;T&gt;).
    /// </summary>
    public static (SimulationReference availableAlternatives, Func<T> action) Create<T>(this SimulationReference reference, Func<T> function)
    {
        return (reference, function);
    }
}
