namespace GalvoTro.Tracer.Configuration
{
    /// <summary>
    /// What the trace source does with the listeners already in System.Diagnostics.Trace when it
    /// adds itself.
    /// </summary>
    public enum TraceStaticBehavior
    {
        /// <summary>
        /// Every listener already there stays, the DefaultTraceListener included.
        /// </summary>
        Default,

        /// <summary>
        /// The DefaultTraceListener (debugger output) is removed; any other listener stays.
        /// </summary>
        TraceRemoveDefaultListenerOnly,
    }
}
