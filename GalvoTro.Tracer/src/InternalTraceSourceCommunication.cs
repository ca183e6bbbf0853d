using System.Diagnostics;
using System.Globalization;
using System.Text;
using GalvoTro.Tracer.Configuration;
using GalvoTro.Tracer.Listener.Traces;

namespace GalvoTro.Tracer
{
    /// <summary>
    /// Listener that adds itself to System.Diagnostics.Trace, keeps the traces that pass its level
    /// and hands them out in pages through OnTracesSent: when a page is full, and at the latest
    /// every MaximumTimeForFlush. While nobody subscribes, one page is held back for the first
    /// subscriber and any older trace goes to the rescue log, as does a page whose subscriber
    /// throws. Disposing removes it from Trace and sends or rescues what is left.
    /// </summary>
    public class InternalTraceSourceCommunication : TraceListener, IInternalTraceSourceCommunication
    {
        [ThreadStatic]
        private static bool _sendingOnThisThread;

        private readonly TraceConfigCommunication _config;
        private readonly int _pageSize;
        private readonly TimeSpan _period;
        private readonly List<TraceData> _buffer = new();
        private readonly object _bufferLock = new();
        private readonly object _sendLock = new();
        private readonly StringBuilder _pendingLine = new();
        private readonly Timer _timer;
        private bool _disposed;

        public event Action<TraceDataCommunication[]>? OnTracesSent;

        public InternalTraceSourceCommunication() : this(new TraceConfigCommunication())
        {
        }

        public InternalTraceSourceCommunication(TraceConfigCommunication config) : base(nameof(InternalTraceSourceCommunication))
        {
            _config = config;
            _pageSize = Math.Max(1, config.PageSize);
            _period = config.MaximumTimeForFlush > TimeSpan.Zero ? config.MaximumTimeForFlush : TimeSpan.FromSeconds(2);
            Filter = new EventTypeFilter(config.TraceLevel);

            if (config.TraceBehavior == TraceStaticBehavior.TraceRemoveDefaultListenerOnly)
            {
                foreach (var listener in Trace.Listeners.OfType<DefaultTraceListener>().ToList())
                {
                    Trace.Listeners.Remove(listener);
                }
            }

            _timer = new Timer(_ => Send(final: false), null, _period, _period);
            AppDomain.CurrentDomain.ProcessExit += OnProcessExit;
            Trace.Listeners.Add(this);
        }

        public override bool IsThreadSafe => true;

        public override void TraceEvent(TraceEventCache? eventCache, string source, TraceEventType eventType, int id)
            => Add(eventCache, source, eventType, string.Empty, Array.Empty<string>());

        public override void TraceEvent(TraceEventCache? eventCache, string source, TraceEventType eventType, int id, string? message)
            => Add(eventCache, source, eventType, message ?? string.Empty, Array.Empty<string>());

        /// <summary>
        /// Arguments the format does not use, as in TraceInformation("Step done", "Duration: 5"),
        /// are kept as additional data instead of being lost.
        /// </summary>
        public override void TraceEvent(TraceEventCache? eventCache, string source, TraceEventType eventType, int id, string? format, params object?[]? args)
        {
            format ??= string.Empty;
            if (args is null || args.Length == 0)
            {
                Add(eventCache, source, eventType, format, Array.Empty<string>());
                return;
            }

            string message;
            try
            {
                message = string.Format(CultureInfo.InvariantCulture, format, args);
            }
            catch (FormatException)
            {
                message = format;
            }
            Add(eventCache, source, eventType, message, message == format ? ToStrings(args) : Array.Empty<string>());
        }

        public override void TraceData(TraceEventCache? eventCache, string source, TraceEventType eventType, int id, object? data)
            => Add(eventCache, source, eventType, data?.ToString() ?? string.Empty, Array.Empty<string>());

        public override void TraceData(TraceEventCache? eventCache, string source, TraceEventType eventType, int id, params object?[]? data)
            => Add(eventCache, source, eventType, string.Join(", ", ToStrings(data)), Array.Empty<string>());

        public override void Fail(string? message, string? detailMessage)
            => Add(null, Name, TraceEventType.Critical, message ?? string.Empty, detailMessage is null ? Array.Empty<string>() : new[] { detailMessage });

        /// <summary>
        /// Text without a trace level (Trace.Write/WriteLine) is kept line by line as Verbose.
        /// </summary>
        public override void Write(string? message)
        {
            lock (_pendingLine)
            {
                _pendingLine.Append(message);
            }
        }

        public override void WriteLine(string? message)
        {
            string line;
            lock (_pendingLine)
            {
                line = _pendingLine.Append(message).ToString();
                _pendingLine.Clear();
            }
            Add(null, Name, TraceEventType.Verbose, line, Array.Empty<string>());
        }

        /// <summary>
        /// Sends every full or partial page now; without a subscriber the last page stays buffered.
        /// </summary>
        public override void Flush() => Send(final: false);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (_bufferLock)
                {
                    if (_disposed)
                    {
                        return;
                    }
                    _disposed = true;
                }

                Trace.Listeners.Remove(this);
                AppDomain.CurrentDomain.ProcessExit -= OnProcessExit;
                _timer.Dispose();
                Send(final: true);
            }
            base.Dispose(disposing);
        }

        private void OnProcessExit(object? sender, EventArgs e) => Send(final: true);

        private void Add(TraceEventCache? eventCache, string source, TraceEventType eventType, string message, string[] additionalData)
        {
            if (Filter is not null && !Filter.ShouldTrace(eventCache, source, eventType, 0, message, null, null, null))
            {
                return;
            }

            bool pageFull;
            lock (_bufferLock)
            {
                if (_disposed)
                {
                    return;
                }
                _buffer.Add(new TraceData(eventCache, source, eventType, message, additionalData));
                pageFull = _buffer.Count % _pageSize == 0;
            }

            if (pageFull)
            {
                try
                {
                    // The send runs on the timer's thread, never on the tracing one.
                    _timer.Change(TimeSpan.Zero, _period);
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        /// <summary>
        /// One sender at a time, so pages leave in trace order. A subscriber that traces, or calls
        /// Trace.Flush, from its handler does not start a nested send.
        /// </summary>
        private void Send(bool final)
        {
            if (_sendingOnThisThread)
            {
                return;
            }

            lock (_sendLock)
            {
                _sendingOnThisThread = true;
                try
                {
                    while (true)
                    {
                        var handler = OnTracesSent;
                        TraceDataCommunication[] page;
                        lock (_bufferLock)
                        {
                            var kept = handler is null && !final ? _pageSize : 0;
                            var count = Math.Min(_pageSize, _buffer.Count - kept);
                            if (count <= 0)
                            {
                                return;
                            }
                            page = _buffer.GetRange(0, count).Select(t => t.ToCommunication()).ToArray();
                            _buffer.RemoveRange(0, count);
                        }

                        if (handler is null)
                        {
                            Rescue(page, null);
                            continue;
                        }

                        try
                        {
                            handler(page);
                        }
                        catch (Exception ex)
                        {
                            Rescue(page, ex);
                        }
                    }
                }
                finally
                {
                    _sendingOnThisThread = false;
                }
            }
        }

        /// <summary>
        /// Appends to {RescueLogDirectory}/{RescueLogFileNameIdentifier}_RescueLog_yyyy_MM_dd.log,
        /// one line per trace: local date|type|thread|source|message|data;data. Without a folder the
        /// traces are dropped. A failure here is swallowed: tracing it would only come back here.
        /// </summary>
        private void Rescue(TraceDataCommunication[] traces, Exception? failure)
        {
            if (string.IsNullOrWhiteSpace(_config.RescueLogDirectory))
            {
                return;
            }

            try
            {
                Directory.CreateDirectory(_config.RescueLogDirectory);
                var file = Path.Combine(_config.RescueLogDirectory, $"{_config.RescueLogFileNameIdentifier}_RescueLog_{DateTime.Now:yyyy_MM_dd}.log");
                var lines = traces.Select(t =>
                    $"{t.Date.ToLocalTime():O}|{t.EventType}|{t.ThreadId}|{t.Source}|{t.Message}|{string.Join(";", t.AdditionalData)}");
                if (failure is not null)
                {
                    lines = lines.Prepend($"{DateTime.Now:O}|{TraceEventType.Error}|{Environment.CurrentManagedThreadId}|{Name}|OnTracesSent failed, {traces.Length} traces rescued: {failure.Message}|");
                }
                File.AppendAllLines(file, lines);
            }
            catch (Exception)
            {
            }
        }

        private static string[] ToStrings(object?[]? values)
            => values is null ? Array.Empty<string>() : values.Select(v => v?.ToString() ?? string.Empty).ToArray();
    }
}
