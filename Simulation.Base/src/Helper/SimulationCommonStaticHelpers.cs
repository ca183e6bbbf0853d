/*
 * Locates a simulation.json file in one of two places: the source tree that contains the running
 * assembly, or the deployed simulation folder. Each method returns null when the file is absent,
 * so a caller can try one location after the other.
 */
namespace Simulation.Base.Helper;

using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using CommonData.Managers.EnvironmentHelpers;

/// <summary>
/// Helper to found simulation files
/// </summary>
public static class SimulationCommonStaticHelpers
{
    public static FileInfo? TryToLoadSimulationFromSolution()
    {
        try
        {
            // The search for the source root starts from the directory of the executing assembly.
            var mainSln = ToolsHelpers.GetRootSourceFolder(new FileInfo(Assembly.GetExecutingAssembly().Location).Directory);

            if (mainSln is not null)
            {
                // The expected path is <root>/Setup/Simulation/simulation.json.
                var simulationFolderPath = Path.Combine(mainSln.FullName, "Setup", "Simulation", "simulation.json");

                if (File.Exists(simulationFolderPath))
                {
                    return new FileInfo(simulationFolderPath);
                }
            }
        }
        catch (Exception e)
        {
            // Any failure during the lookup is only traced as a warning, and the method then
            // returns null.
            Trace.TraceWarning(
                "WARNING : Unable to find default simulation file from solution structure\n" +
                $"This warning could be ignored if the method has been run from outside the .sln [message = {e.Message}]",
                e);
        }

        return null;
    }

    public static FileInfo? TryToLoadSimulationFromDeployment()
    {
        // No exception handling here, so an error while resolving the deployment folder reaches
        // the caller.
        var targetSimulationPath = Path.Combine(EnvironmentManager.QX700InstrumentControllerSimulationFolder.FullName, "simulation.json");

        return File.Exists(targetSimulationPath) == false
            ? null
            : new FileInfo(targetSimulationPath);
    }
}
