/*
 * Writes an informational trace, prefixed with the calling member's name supplied through
 * CallerMemberName, only when CommunicationConfig.EnableDebugTraces is set.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using GalvoTro.Communication.Grpc.Shared;

namespace GalvoTro.Communication.Grpc.Tools
{
    internal static class TraceManager
    {
        public static void DebugTrace(string message, [CallerMemberName] string method = null)
        {
            if (CommunicationConfig.EnableDebugTraces)
            {
                Trace.TraceInformation($"[{method}] - {message}");
            }
        }
    }
}
