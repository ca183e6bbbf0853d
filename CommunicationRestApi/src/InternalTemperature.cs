/*
 * Wraps a single internal temperature reading as a one-property payload.
 */
using System.Text.Json.Serialization;

namespace CommunicationRestApi
{
    public class InternalTemperature
    {
        public float internal_temperature { get; set; }
    }
}
