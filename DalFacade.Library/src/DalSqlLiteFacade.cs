using CommonDataEnumTypes;
using DalFacade.Library.Helper;
using DalFacade.Library.Interfaces;
using System.Data.SQLite;

namespace DalFacade.Library
{
    /// <summary>
    /// Class DalSqlLiteFacade.
    /// Implements the <see cref="IDalSqlLiteFacade" />
    /// </summary>
    /// <seealso cref="IDalSqlLiteFacade" />
    public class DalSqlLiteFacade : IDalSqlLiteFacade
    {
        #region Fields

        /// <summary>
        /// The loader supplies the connection string; the daily rollover swaps it for the new day's
        /// file.
        /// </summary>
        private readonly IDalSqlLiteLoader _dalSqlLiteInitialization;

        private readonly object _lock = new();

        private DateTime _startDate;

        private System.Timers.Timer _timer;

        private SQLiteConnection _connection;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DalSqlLiteFacade" /> class.
        /// </summary>
        /// <param name="dalSqlLiteInitialization">The dal sql lite initialization.</param>
        public DalSqlLiteFacade(IDalSqlLiteLoader dalSqlLiteInitialization)
        {
            _dalSqlLiteInitialization = dalSqlLiteInitialization;
            _connection = new SQLiteConnection(_dalSqlLiteInitialization.ConnectionStringBuilder.ConnectionString);
            _connection.Open();
            _startDate = DateTime.Today;
            // Polls every second for a date change; the interval sets how late the rollover can
            // be.
            _timer = new System.Timers.Timer
            {
                Interval = 1000,
            };
            _timer.Elapsed += Timer_Elapsed;
            _timer.Start();
        }

        /// <summary>
        /// The timer's Elapsed handler keeps a reference to this object, so the finalizer may not
        /// run while the timer is still running.
        /// </summary>
        ~DalSqlLiteFacade()
        {
            _timer.Stop();
            _connection.Dispose();
        }

        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// Inserts the specified parameter.
        /// </summary>
        /// <param name="param">The parameter.</param>
        public bool Insert(params object[] param)
        {
            // The same lock covers the connection swap in Timer_Elapsed, so an insert never writes
            // through a connection that is being replaced.
            lock (_lock)
            {
                return LogsHelper.Insert(_connection, param);
            }
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Handles the Elapsed event of the timer_ control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Timers.ElapsedEventArgs" /> instance containing the event data.</param>
        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Only the day of the month is compared; a change is detected within one second of
            // midnight.
            if (_startDate.Day != DateTime.Today.Day)
            {
                _startDate = DateTime.Today;
                lock (_lock)
                {
                    // LoadFile rebuilds ConnectionStringBuilder for today's file before the old
                    // connection is closed and the new one opened.
                    _dalSqlLiteInitialization.LoadFile();
                    _connection?.Dispose();
                    _connection = new SQLiteConnection(_dalSqlLiteInitialization.ConnectionStringBuilder.ConnectionString);
                    _connection.Open();
                }
            }
        }

        #endregion Private Methods
    }
}
