/*
 * Contract for loading, querying, updating and exporting the per-method simulation settings.
 */
namespace Simulation.Base.Interfaces;

using CommunicationPocos;

public interface ISimulationAccessor
{
    void LoadConfiguration(ISimulationFile simulationFile);

    /// <summary>
    /// Returns true only when a usable alternative was found, which it passes out.
    /// </summary>
    bool GetSimulationReference(Type simulationDecoratorType, string methodName, out SimulationReference? simulationReference);

    void UpdateConfiguration(string simulationDecoratorType, string methodName, bool isEnabled, SimulationReference? currentAlternative);

    SimulationCommunicationPoco GetAllLoadedSimulation();
}
