using System.Diagnostics;

namespace GalvoTro.Tracer.Configuration
{
    /// <summary>
    /// Settings of InternalTraceSourceCommunication.
    /// </summary>
    public class TraceConfigCommunication
    {
        /// <summary>
        /// Lowest level kept; Information keeps Information, Warning, Error and Critical.
        /// </summary>
        public SourceLevels TraceLevel { get; init; } = SourceLevels.Information;

        public TraceStaticBehavior TraceBehavior { get; init; } = TraceStaticBehavior.Default;

        /// <summary>
        /// Most traces in one OnTracesSent batch. Reaching it also starts a flush at once.
        /// </summary>
        public int PageSize { get; init; } = 1000;

        /// <summary>
        /// Longest time a trace waits in the buffer before it is sent.
        /// </summary>
        public TimeSpan MaximumTimeForFlush { get; init; } = TimeSpan.FromSeconds(2);

        /// <summary>
        /// Folder of the rescue log, written when traces cannot be handed to a subscriber. Empty
        /// means such traces are dropped.
        /// </summary>
        public string RescueLogDirectory { get; init; } = string.Empty;

        /// <summary>
        /// Start of the rescue log file name, e.g. "QX700InstrumentController".
        /// </summary>
        public string RescueLogFileNameIdentifier { get; init; } = "Trace";
    }
}
