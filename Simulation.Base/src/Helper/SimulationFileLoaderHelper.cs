/*
 * Builds the key names used in simulation configuration and deserializes a simulation file from a
 * FileInfo or from raw JSON text.
 */
namespace Simulation.Base.Helper;

using System.IO;
using System.Text.Json;
using GalvoTro.CoreComponents.Json;
using JsonSerializer = GalvoTro.CoreComponents.Json.JsonSerializerWrapper;

public static class SimulationFileLoaderHelper
{
    public const string SIMULATION_FILE_EXTENSION = "json";

    public const string SET_PREFIX = "set_";

    public const string GET_PREFIX = "get_";

    public const string DEFAULT_TARGET_JSON_SIMULATION_FILE = "simulation.json";

    /// <summary>
    /// Gives the same form as a property accessor method name, e.g. "Speed" becomes "set_Speed".
    /// </summary>
    public static string AsSetName(string methodName) => SET_PREFIX + methodName;

    public static string AsGetName(string methodName) => GET_PREFIX + methodName;

    /// <summary>
    /// Separates overloads in the configuration, e.g. "Move" with Overload2 gives "Move_Overload2",
    /// and a null overload leaves the name unchanged.
    /// </summary>
    public static string ManageOverload(string methodName, OverloadDistinction? overload)
    {
        if (overload is null)
        {
            return methodName;
        }

        return $"{methodName}_{overload}";

    }

    public static SimulationFile ReadAsSimulationJsonFile(this FileInfo file)
    {
        var text = File.ReadAllText(file.FullName);

        return ReadAsSimulationJsonFile(text);
    }

    public static SimulationFile ReadAsSimulationJsonFile(string text)
    {
        // The null-forgiving operator hides a possible null result from deserialization, so it is
        // not checked here.
        return JsonSerializer.DeserializeFromJson<SimulationFile>(text)!;
    }
}
