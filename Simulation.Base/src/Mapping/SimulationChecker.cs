/*
 * Validates a parsed simulation file and throws on the first rule it breaks. Within each class
 * description, a method name must appear only once, an enabled method needs a CurrentAlternative,
 * and a set CurrentAlternative must be one of its AvailableAlternatives.
 */
namespace Simulation.Base.Mapping;

static class SimulationChecker
{
    public static void CheckSimulationConfiguration(this SimulationFile simulationFile)
    {
        foreach (var simulationConfig in simulationFile.SimulationConfiguredByTypeName.Values)
        {
            // Duplicates are checked per class description only, so two types can use the same
            // method name.
            var methodAppearance = new List<string>();
            foreach (var method in simulationConfig.AlternativesByMethodName)
            {
                if (methodAppearance.Contains(method.Key))
                {
                    throw new Exception($"{simulationConfig}: {method.Key} already exists.");
                }

                methodAppearance.Add(method.Key);
                if (method.Value.IsEnabled && method.Value.CurrentAlternative == null)
                {
                    throw new Exception($"{simulationConfig}: {method.Key} is active but had no CurrentAlternative.");
                }

                // If AvailableAlternatives is empty, any CurrentAlternative that is set fails this
                // check.
                if (method.Value.CurrentAlternative != null && method.Value.AvailableAlternatives.All(s => s != method.Value.CurrentAlternative))
                {
                    throw new Exception($"{simulationConfig}: {method.Key} had a CurrentAlternative which is not in the list.");
                }
            }
        }
    }
}
