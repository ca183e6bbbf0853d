using System;
using System.Collections.Generic;
using System.Diagnostics;
using CommonDataEnumTypes;
using GalvoTro.Injection.BootStrappers;
using GalvoTro.Injection.Containers;
using ILibraries;
using Simulation.Base;
using Simulation.Communication;
using Simulation.Robotic;

namespace Simulation.Library;

/// <summary>
/// The program's simulation of the hardware: the shared simulation objects, the decorators of the
/// robotic modules and the server of the simulation client. It is loaded without parameters.
/// </summary>
public class SimulationLibrary : ILibrary
{
    public LibraryName Name => LibraryName.Simulation;

    /// <summary>
    /// Order matters: SimulationBaseBoot initializes first, which loads simulation.json before the
    /// communication server is resolved.
    /// </summary>
    private readonly List<IBootstrapperCore> _bootSimulation = new List<IBootstrapperCore> { new SimulationBaseBoot(), new SimulationRoboticBoot(), new SimulationCommunicationBoot() };

    public void Register(IInjectionContainer container)
    {
        foreach (var boot in _bootSimulation)
        {
            boot.Register(container);
        }
    }

    public void Load(IInjectionContainer container)
    {
        foreach (var boot in _bootSimulation)
        {
            boot.Initialize(container);
        }
    }

    /// <summary>
    /// Explicit implementation, so this overload is reachable only through ILibrary and always
    /// throws.
    /// </summary>
    void ILibrary.Load<T>(IInjectionContainer container, T parameter)
    {
        throw new InvalidOperationException("No load with parameter in the simulation library");
    }

    /// <summary>
    /// Nothing to start: the decorators work as soon as they are resolved.
    /// </summary>
    public void Start(IInjectionContainer container)
    {
        Trace.TraceInformation("SimulationLibrary.Start");
    }

    public void Dispose()
    {
    }
}
