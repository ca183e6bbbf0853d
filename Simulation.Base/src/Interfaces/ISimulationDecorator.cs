namespace Simulation.Base.Interfaces;

/// <summary>
/// Marks a class as a simulation decorator of a hardware module; AssemblyLoaderHelper finds the
/// concrete decorators of an assembly through it.
/// </summary>
public interface ISimulationDecorator
{
}
