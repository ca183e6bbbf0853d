/*
 * Chooses which delegate a decorator runs. It asks the accessor for the configured reference of
 * the type and method, then runs the paired alternative or falls back to the real behaviour.
 */
namespace Simulation.Base.Mapping;

using System;
using Interfaces;

internal class SimulationInvoker : ISimulationInvoker
{
    private readonly ISimulationAccessor _simulationAccessor;

    public SimulationInvoker(ISimulationAccessor simulationAccessor)
    {
        _simulationAccessor = simulationAccessor;
    }

    public void InvokeWithSimulation(string methodName, Type simulationDecoratorType, Action noSimulationAction, params (SimulationReference, Action)[] alternativeActions)
    {
        // Example: configured ThrowException with pairs (StandardSimulation, a) and
        // (ThrowException, b) runs b. Single throws InvalidOperationException if no pair or more
        // than one pair has that reference.
        if (_simulationAccessor.GetSimulationReference(simulationDecoratorType, methodName, out SimulationReference? simulationReference))
        {
            alternativeActions.Single(a => a.Item1 == simulationReference).Item2.Invoke();
        }
        else
        {
            noSimulationAction.Invoke();
        }
    }

    public T InvokeWithSimulation<T>(string functionName, Type simulationDecoratorType, Func<T> noSimulationFunction, params (SimulationReference, Func<T>)[] alternativeFunctions)
    {
        if (_simulationAccessor.GetSimulationReference(simulationDecoratorType, functionName, out SimulationReference? simulationReference))
        {
           // Same rule as the void overload: exactly one pair must match the configured reference,
           // otherwise Single throws.
           return alternativeFunctions.Single(a => a.Item1 == simulationReference).Item2.Invoke();
        }

        // Reached when the method is not configured, is disabled or has no current alternative.
        return noSimulationFunction.Invoke();
    }
}
