/*
 * Tracks the current daily log database for an instrument and the trace source that feeds it. Load
 * stores the log settings and serial number, then calls LoadFile. LoadFile derives today's file
 * name from the date and serial, builds the connection string, creates the database through
 * LogsHelper and raises OnFileLoaded. The trace source is built only on the first load, and
 * LoadFile can be called again later, for example when the day changes, to switch files.
 */
using CommonData.Managers.EnvironmentHelpers;
using CommonDataEnumTypes;
using DalFacade.Library.Helper;
using DalFacade.Library.Interfaces;
using GalvoTro.Tracer;
using GalvoTro.Tracer.Configuration;
using ILibraries.Parameters;
using System.Data.SQLite;
using System.IO;

namespace DalFacade.Library
{
    /// <summary>
    /// Class DalSqlLiteLoader.
    /// </summary>
    public class DalSqlLiteLoader : IDalSqlLiteLoader
    {
        #region Events

        /// <summary>
        /// Raised after every file load, including the first, once ConnectionStringBuilder points
        /// at the new file.
        /// </summary>
        public event Action? OnFileLoaded;

        #endregion Events

        #region Fields

        private ILibraries.Parameters.LogParameter? _parameters;

        private string? _serialNumberInstrument;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets the connection string builder.
        /// </summary>
        /// <value>The connection string builder.</value>
        public SQLiteConnectionStringBuilder ConnectionStringBuilder { get; private set; }

        /// <summary>
        /// Gets the log source.
        /// </summary>
        /// <value>The log source.</value>
        public InternalTraceSourceCommunication? LogSource { get; private set; }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Loads the specified parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        public void Load(LogParameter parameter, string serialNumberInstrument)
        {
            // Must run before LoadFile, which uses these settings without a null check.
            _parameters = parameter;
            _serialNumberInstrument = serialNumberInstrument;
            LoadFile();
        }

        #endregion Public Methods

        #region Destructor

        public void Dispose()
        {
        }

        #endregion Destructor

        public void LoadFile(string? serialNumberInstrument = null)
        {
            // Null or an unchanged serial keeps the stored one; a different serial changes the
            // file name computed below.
            if (serialNumberInstrument != null && serialNumberInstrument != _serialNumberInstrument)
            {
                _serialNumberInstrument = serialNumberInstrument;
            }

            Load(DateTime.Today, _parameters!.LogPath);

            // LogSource is kept across reloads, so its configuration reflects only the parameters
            // of the first load.
            if (LogSource is null)
            {
                LogSource = new(CreateConfiguration(_parameters));
            }

            OnFileLoaded?.Invoke();
        }

        #region Private Methods

        /// <summary>
        /// Loads the specified today.
        /// </summary>
        /// <param name="today">The today.</param>
        /// <param name="parametersLogPath">The parameters log path.</param>
        private void Load(DateTime today, DirectoryInfo parametersLogPath)
        {
            // The file name comes from the date and serial, so a new day or a new serial gives a
            // different file in the same log folder.
            var file = new FileInfo(Path.Combine(parametersLogPath.FullName, today.GetLogDatabaseFileName(_serialNumberInstrument!)));
            ConnectionStringBuilder = InitialConfiguration.GetLogsDatabaseConfiguration(file);
            LogsHelper.Create(ConnectionStringBuilder);
        }

        /// <summary>
        /// Creates the configuration.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>TraceConfigCommunication.</returns>
        private static TraceConfigCommunication CreateConfiguration(LogParameter parameter)
        {
            // RemoveDefaultTracer selects removing only the default listener; otherwise the
            // default trace behavior applies.
            var config = new TraceConfigCommunication
            {
                TraceBehavior = parameter.RemoveDefaultTracer ? TraceStaticBehavior.TraceRemoveDefaultListenerOnly : TraceStaticBehavior.Default,
                PageSize = InitialConfiguration.PAGE_SIZE,
                MaximumTimeForFlush = InitialConfiguration.MaximumTimeForFlush,
                TraceLevel = parameter.LogLevelMinimum,
                RescueLogDirectory = EnvironmentManager.QX700InstrumentControllerLogsFolder.FullName,
                RescueLogFileNameIdentifier = "QX700InstrumentController",
            };
            return config;
        }

        #endregion Private Methods
    }
}
