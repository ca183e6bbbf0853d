/*
 * Writes trace batches row by row into the SQLite data-access facade, one insert per trace, under
 * a single shared lock.
 */
using DalFacade.Library.Interfaces;
using GalvoTro.Tracer.Listener.Traces;
using Logger.Library.Interfaces;

namespace Logger.Library
{
    public class LoggerFlusher : ILoggerFlusher
    {
        /// <summary>
        /// Shared by both overloads, so a local batch and a communicated batch never interleave
        /// their inserts.
        /// </summary>
        private readonly object _key = new();

        private readonly IDalSqlLiteFacade _dalSqlLiteFacade;

        public LoggerFlusher(IDalSqlLiteFacade dalSqlLiteFacade)
        {
            _dalSqlLiteFacade = dalSqlLiteFacade;
        }

        public void Flush(TraceData[] tracesData)
        {
            lock (_key)
            {
                // An empty batch inserts nothing but still takes the lock.
                foreach (var traceData in tracesData)
                {
                    // Additional data is flattened to one pipe-separated string, e.g. ["a","b"]
                    // becomes "a|b".
                    _dalSqlLiteFacade.Insert(traceData.EventCache.DateTime, traceData.Message, traceData.EventType, traceData.ThreadId, traceData.Source, string.Join("|", traceData.AdditionalData));
                }
            }
        }

        public void Flush(TraceDataCommunication[] tracesDataCommunication)
        {
            lock (_key)
            {
                foreach (var traceData in tracesDataCommunication)
                {
                    _dalSqlLiteFacade.Insert(traceData.Date, traceData.Message, traceData.EventType, traceData.ThreadId, traceData.Source, string.Join("|", traceData.AdditionalData));
                }
            }
        }
    }
}
