using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Simulation.Base.Helper;
using Simulation.Base.Interfaces;

namespace Simulation.Base;

/// <summary>
/// The named forms of SimulateMethod, whose alternatives are given by their role (start:,
/// simulation:, defaultMethod:, debugReference:, factoryDefenseReference:, customSimulation:).
/// They are declared one level below SimulationDecoratorBase on purpose: C# drops a base class's
/// candidates as soon as one of the derived class applies, so a call with positional alternatives
/// always binds to SimulationDecoratorBase's own forms, and only a call naming these parameters
/// comes here.
/// </summary>
public abstract class SimulationDecoratorNamedBase
{
    private readonly ISimulationInvoker _invoker;
    private readonly Type _currentType;

    private protected SimulationDecoratorNamedBase(ISimulationInvoker invoker)
    {
        _invoker = invoker;
        // Same key as SimulationDecoratorBase: the concrete decorator class.
        _currentType = GetType();
    }

    /// <summary>
    /// Without a simulation alternative only start can run.
    /// </summary>
    protected void SimulateMethod(Action start,
        (SimulationReference availableAlternatives, Action action)? simulation = null,
        OverloadDistinction? overload = default(OverloadDistinction?),
        [CallerMemberName] string methodName = "")
    {
        _invoker.InvokeWithSimulation(
            SimulationFileLoaderHelper.ManageOverload(methodName, overload),
            _currentType,
            start,
            Given(simulation));
    }

    /// <summary>
    /// The alternatives left out are not offered; those given may come in any order, since the
    /// configured reference picks among them.
    /// </summary>
    protected T SimulateMethod<T>(Func<T> defaultMethod,
        (SimulationReference availableAlternatives, Func<T> action)? debugReference = null,
        (SimulationReference availableAlternatives, Func<T> action)? factoryDefenseReference = null,
        (SimulationReference availableAlternatives, Func<T> action)? customSimulation = null,
        (SimulationReference availableAlternatives, Func<T> action)? simulation = null,
        OverloadDistinction? overload = default(OverloadDistinction?),
        [CallerMemberName] string methodName = "")
    {
        return _invoker.InvokeWithSimulation(
            SimulationFileLoaderHelper.ManageOverload(methodName, overload),
            _currentType,
            defaultMethod,
            Given(debugReference, factoryDefenseReference, customSimulation, simulation));
    }

    private static (SimulationReference, TDelegate)[] Given<TDelegate>(params (SimulationReference availableAlternatives, TDelegate action)?[] alternatives)
    {
        return alternatives.Where(a => a.HasValue).Select(a => ((SimulationReference, TDelegate))a!.Value).ToArray();
    }
}
