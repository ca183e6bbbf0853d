using GalvoTro.Tracer.Listener.Traces;

namespace GalvoTro.Tracer
{
    /// <summary>
    /// What a consumer of the buffered traces subscribes to.
    /// </summary>
    public interface IInternalTraceSourceCommunication
    {
        /// <summary>
        /// Raised on a worker thread with one page of traces, oldest first.
        /// </summary>
        event Action<TraceDataCommunication[]> OnTracesSent;
    }
}
