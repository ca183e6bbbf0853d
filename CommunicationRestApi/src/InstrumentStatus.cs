/*
 * Reports the instrument's overall state together with its shutdown state as one payload.
 */
using CommonData.Data;
using System.Text.Json.Serialization;
using CommonDataEnumTypes;

namespace CommunicationRestApi
{
    public class InstrumentStatus
    {
        public InstrumentState status { get; set; }
        public ShutdownState shutdown_status { get; set; }
    }
}
