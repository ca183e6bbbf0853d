/*
 * Describes the simulation configuration as nested dictionaries: type name to class description,
 * then method name to alternative description. Each alternative description holds an enabled flag,
 * the chosen alternative and the list it may be chosen from.
 */
using System.Collections.Generic;
using Simulation.Base.Interfaces;

namespace Simulation.Base;
public sealed class SimulationFile : ISimulationFile
{
    public Dictionary<string, SimulationClassDescription> SimulationConfiguredByTypeName { get; set; }

    public SimulationFile()
    {
        SimulationConfiguredByTypeName = new ();
    }
}

public sealed class SimulationClassDescription
{
    public Dictionary<string, AlternativeMethodDescription> AlternativesByMethodName { get; set; }

    public SimulationClassDescription()
    {
        AlternativesByMethodName = new();
    }
}

public sealed class AlternativeMethodDescription
{
    public bool IsEnabled { get; set; }
    public SimulationReference? CurrentAlternative { get; set; }
    public List<SimulationReference> AvailableAlternatives { get; set; }

    public AlternativeMethodDescription()
    {
        // A new description starts disabled, with no chosen alternative and an empty list.
        IsEnabled = false;
        CurrentAlternative = null;
        AvailableAlternatives = new();
    }

    /// <summary>
    /// Chains to the parameterless constructor so the list exists before the given alternatives are
    /// appended.
    /// </summary>
    public AlternativeMethodDescription(params SimulationReference[] availableAlternatives) : this()
    {
        AvailableAlternatives.AddRange(availableAlternatives);
    }
}
