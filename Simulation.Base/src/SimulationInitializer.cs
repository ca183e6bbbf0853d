/*
 * Loads simulation.json from the simulation folder into the accessor when the file exists,
 * checking it first, and logs success or failure through Trace.
 */
using CommonData.Managers.EnvironmentHelpers;
using Simulation.Base.Helper;
using Simulation.Base.Interfaces;
using Simulation.Base.Mapping;
using System;
using System.Diagnostics;
using System.IO;
using System.Text.Json;

namespace Simulation.Base;

internal static class SimulationInitializer
{
    public static void InitializeSimulation(ISimulationAccessor simulationAccessor)
    {
        Trace.TraceInformation($"{nameof(SimulationInitializer)}: Initialize START");

        try
        {
            var simulationFile = new FileInfo(Path.Combine(EnvironmentManager.QX700InstrumentControllerSimulationFolder.FullName, "simulation.json"));

            // A missing file is not an error: the method returns without calling
            // LoadConfiguration.
            if (!simulationFile.Exists)
            {
                return;
            }

            var simulationEntityFile = SimulationFileLoaderHelper.ReadAsSimulationJsonFile(simulationFile);

            // The check runs before LoadConfiguration, so if it throws, the accessor is never
            // given the file's content.
            SimulationChecker.CheckSimulationConfiguration(simulationEntityFile);

            simulationAccessor.LoadConfiguration(simulationEntityFile);

            Trace.TraceInformation($"{nameof(SimulationInitializer)}: Initialize SUCCESS");
        }
        catch (Exception ex)
        {
            Trace.TraceError($"{nameof(SimulationInitializer)}: ERROR = {ex.Message}{Environment.NewLine}{ex}");
            // The exception is logged with its full text and rethrown, so the caller sees the
            // failure.
            throw;
        }
    }
}
