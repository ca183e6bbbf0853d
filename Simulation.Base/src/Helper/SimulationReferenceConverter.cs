/*
 * Maps text names of SimulationReference to the enum values, using a lookup table that is built
 * once from the enum's members.
 */
namespace Simulation.Base.Helper;

using System.Collections.Generic;
using System.Linq;

public static class SimulationReferenceConverter
{
    private static readonly Dictionary<string, SimulationReference>  _references;

    static SimulationReferenceConverter()
    {
        // Each key is a member name exactly as ToString returns it, so lookups are case-sensitive.
        _references = Enum.GetValues(typeof(SimulationReference)).Cast<SimulationReference>().ToDictionary(o => o.ToString(), o => o);
    }

    /// <summary>
    /// Names that are not known are skipped silently. Output keeps the input order and keeps
    /// duplicates, e.g. ["No", "x", "No"] gives [No, No].
    /// </summary>
    public static SimulationReference[] Convert(List<string> referenceToConvert)
    {
        var simulationReferences = new List<SimulationReference>(referenceToConvert.Count);

        foreach (var target in referenceToConvert)
        {
            if (_references.TryGetValue(target, out var simulationReference))
            {
                simulationReferences.Add(simulationReference);
            }
        }

        return simulationReferences.ToArray();
    }

    public static SimulationReference? Convert(string referenceToConvert)
    {
        // Returns null for a null name as well as for an unknown one.
        return referenceToConvert == null || !_references.TryGetValue(referenceToConvert, out var simulationReference)
            ? null
            : simulationReference;
    }
}
