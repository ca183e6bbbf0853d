using System.Text.Json;
using System.Text.Json.Serialization;

namespace GalvoTro.CoreComponents.Json
{
    /// <summary>
    /// One place for the JSON settings of the program's own files (simulation.json and the like),
    /// read with System.Text.Json as the rest of Simulation.Base does.
    /// </summary>
    public static class JsonSerializerWrapper
    {
        /// <summary>
        /// Hand-edited files are accepted: property names in any case, comments, trailing commas,
        /// and enums given by name ("ThrowException") or by number.
        /// </summary>
        private static readonly JsonSerializerOptions Options = new()
        {
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
            Converters = { new JsonStringEnumConverter() },
        };

        /// <summary>
        /// The text "null" gives null. Malformed JSON throws JsonException.
        /// </summary>
        public static T? DeserializeFromJson<T>(string json)
        {
            return JsonSerializer.Deserialize<T>(json, Options);
        }
    }
}
