using System.Diagnostics;

namespace GalvoTro.Tracer.Listener.Traces
{
    /// <summary>
    /// One trace as it was caught by the listener. The date and thread are read from the event
    /// cache at once, on the tracing thread: TraceEventCache only computes them when first read.
    /// </summary>
    public class TraceData
    {
        public TraceData(TraceEventCache? eventCache, string source, TraceEventType eventType, string message, string[] additionalData)
        {
            EventCache = eventCache ?? new TraceEventCache();
            _ = EventCache.DateTime;
            ThreadId = Environment.CurrentManagedThreadId;
            Source = source ?? string.Empty;
            EventType = eventType;
            Message = message ?? string.Empty;
            AdditionalData = additionalData ?? Array.Empty<string>();
        }

        public TraceEventCache EventCache { get; }

        public string Source { get; }

        public TraceEventType EventType { get; }

        public string Message { get; }

        public int ThreadId { get; }

        public string[] AdditionalData { get; }

        /// <summary>
        /// The transportable copy; Date is the cache's UTC time.
        /// </summary>
        internal TraceDataCommunication ToCommunication() => new()
        {
            Date = EventCache.DateTime,
            Source = Source,
            EventType = EventType,
            Message = Message,
            ThreadId = ThreadId,
            AdditionalData = AdditionalData,
        };
    }
}
