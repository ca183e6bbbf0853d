/*
 * Simulation settings keyed by decorator type name.
 */
namespace Simulation.Base.Interfaces;

public interface ISimulationFile
{
    Dictionary<string, SimulationClassDescription> SimulationConfiguredByTypeName { get; set; }
}
