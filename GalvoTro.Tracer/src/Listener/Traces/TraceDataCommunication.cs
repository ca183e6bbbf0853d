using System.Diagnostics;

namespace GalvoTro.Tracer.Listener.Traces
{
    /// <summary>
    /// A trace in plain settable properties, so that JSON (Newtonsoft) carries it over gRPC and
    /// back unchanged.
    /// </summary>
    public class TraceDataCommunication
    {
        /// <summary>
        /// UTC time of the trace.
        /// </summary>
        public DateTime Date { get; set; }

        public string Source { get; set; } = string.Empty;

        public TraceEventType EventType { get; set; }

        public string Message { get; set; } = string.Empty;

        public int ThreadId { get; set; }

        public string[] AdditionalData { get; set; } = Array.Empty<string>();
    }
}
