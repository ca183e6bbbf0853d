/*
 * Hosts the logger as a parameterized library whose lifecycle runs Register, then LoadSpecific,
 * then Start, then Dispose. Register keeps the container and adds the logger bindings, and loading
 * resolves the SQLite loader and prepares it with the parameters and the instrument serial number.
 * Start resolves the flusher and wires two event feeds into it: logs received from the server and
 * traces from the loader's log source. Dispose detaches both feeds.
 */
using CommonData.Interfaces;
using CommonDataEnumTypes;
using CommunicationInterfaces;
using DalFacade.Library.Interfaces;
using ILibraries.BaseClass;
using ILibraries.Parameters;
using GalvoTro.Injection.Containers;
using GalvoTro.Tracer.Listener.Traces;
using Logger.Library.Interfaces;
using CommunicationPocos;
using System.Diagnostics;

namespace Logger.Library
{
    public class LoggerLibrary : LibraryWithParameters<LogParameter>
    {
        private readonly LoggerBoot _loggerBoot = new();
        private ILoggerFlusher? _logFlusher;
        private ILogHandlerCommunication? _logHandler;
        private IDalSqlLiteLoader? _dalSqlLiteInitialization;
        private IInjectionContainer? _container;

        public override void Register(IInjectionContainer container)
        {
            _container = container;
            _loggerBoot.Register(container);
        }

        protected override void LoadSpecific(LogParameter logParameter)
        {
            // Loading before Register leaves no container, so it fails fast instead of resolving
            // from nothing.
            if (_container is null)
            {
                throw new System.InvalidOperationException("Error loading LoggerLibrary: No registration has been done before loading");
            }

            Trace.TraceInformation("LoggerLibrary: Loading started.");
            // Bootstrapper initialization runs before any Resolve below.
            _loggerBoot.Initialize(_container);

            _dalSqlLiteInitialization = _container.Resolve<IDalSqlLiteLoader>();
            _dalSqlLiteInitialization.Load(logParameter, _container.Resolve<IMetaDataInstrument>().SerialNumber);
            Trace.TraceInformation("LoggerLibrary: Loading done.");
        }

        public override void Start(IInjectionContainer container)
        {
            Trace.TraceInformation("LoggerLibrary: Start.");

            _logFlusher = container.Resolve<ILoggerFlusher>();
            _logHandler = container.Resolve<ILogHandlerCommunication>();
            _logHandler.LogsReceived += OnLogsReceived;

            // If loading did not run, only server-received logs reach the flusher.
            if (_dalSqlLiteInitialization is not null)
            {
                _dalSqlLiteInitialization.LogSource.OnTracesSent += OnTraceSent;
            }
        }

        public override void Dispose()
        {
            if (_logHandler is not null)
            {
                _logHandler.LogsReceived -= OnLogsReceived;
            }

            // The null-conditional covers Dispose being called before loading.
            if (_dalSqlLiteInitialization?.LogSource is not null)
            {
                _dalSqlLiteInitialization.LogSource.OnTracesSent -= OnTraceSent;
            }

            // Clearing the loader makes a second Dispose skip the log source unsubscribe.
            _dalSqlLiteInitialization = null;
        }

        private void OnTraceSent(TraceDataCommunication[] traceDataCommunications)
        {
            _logFlusher?.Flush(traceDataCommunications);
        }

        private void OnLogsReceived(LogHandlerPoco logHandler)
        {
            // Server-received batches take the same locked flusher path as local traces.
            _logFlusher?.Flush(logHandler.TraceDataCommunication);
        }

        public override LibraryName Name => LibraryName.Logger;
    }
}
