namespace Simulation.Base.Interfaces;

using System;

/// <summary>
/// Dedicated interface to the simulation decorators in order to found the current simulation and manage the action to be done depending on the current simulation.
/// </summary>
public interface ISimulationInvoker
{
    /// <summary>
    /// Each alternative pairs a reference with the action to run when that reference is current;
    /// the reference must appear exactly once.
    /// </summary>
    void InvokeWithSimulation(
        string methodName,
        Type simulationDecoratorType,
        Action noSimulationAction,
        params (SimulationReference, Action)[] alternativeActions);

    /// <summary>
    /// Same lookup as the void overload, but returns the selected function's value.
    /// </summary>
    T InvokeWithSimulation<T>(
        string functionName,
        Type simulationDecoratorType,
        Func<T> noSimulationFunction,
        params (SimulationReference, Func<T>)[] alternativeFunctions);
}
