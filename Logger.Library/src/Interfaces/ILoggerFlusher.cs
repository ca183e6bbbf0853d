/*
 * Contract for persisting batches of local or communicated trace records.
 */
using GalvoTro.Tracer.Listener.Traces;

namespace Logger.Library.Interfaces
{
    public interface ILoggerFlusher
    {
        void Flush(TraceData[] tracesData);
        void Flush(TraceDataCommunication[] tracesDataCommunication);
    }
}
