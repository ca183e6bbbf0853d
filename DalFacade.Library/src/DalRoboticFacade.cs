/*
 * Persists robotic state as name/value text rows in a single SQLite Parameters table, with a typed
 * getter and setter for each RoboticParameterName. Every accessor goes through GetParameterValue
 * or SetParameterValue. These take the instance lock, open the connection lazily on first use from
 * the loader's connection string, and create the table if the probe query fails. Values are
 * written in their string form and parsed back on read, so enums round-trip by name, and a missing
 * or unparsable row yields a default: Unknown, false or null.
 */
using CommonData.Extensions;
using CommonDataEnumTypes;
using CommonException;
using DalFacade.Library.Interfaces;
using System.Data.SQLite;
using System.Diagnostics;

namespace DalFacade.Library
{
    internal class DalRoboticFacade : IDalRoboticFacade
    {
        /// <summary>
        /// Serializes all reads and writes on this instance, since they share one connection.
        /// </summary>
        private readonly object _lock = new();
        private IDalRoboticLoader _dalRoboticLoader;
        /// <summary>
        /// Null until the first read or write, and set back to null if opening fails, so the next
        /// call tries again.
        /// </summary>
        private SQLiteConnection? _connection;

        public DalRoboticFacade(IDalRoboticLoader dalRoboticLoader)
        {
            _dalRoboticLoader = dalRoboticLoader;
        }

        public InstrumentMode GetInstrumentMode()
        {
            var value = GetParameterValue(RoboticParameterName.InstrumentMode);
            if (value != null)
            {
                // The enum is stored by name; a failed parse leaves the out value null, which
                // gives Unknown.
                Enum.TryParse(typeof(InstrumentMode), (string)value, out var instrumentMode);
                return instrumentMode != null ? (InstrumentMode)instrumentMode : InstrumentMode.Unknown;
            }
            return InstrumentMode.Unknown;
        }

        public void SetInstrumentMode(InstrumentMode instrumentMode)
        {
            SetParameterValue(RoboticParameterName.InstrumentMode, instrumentMode);
        }

        public bool GetChipInPinch()
        {
            var value = GetParameterValue(RoboticParameterName.ChipInPinch);
            // The stored text is the bool's string form, "True" or "False", which
            // Convert.ToBoolean reads back; a missing row gives false.
            return value != null ? Convert.ToBoolean(value) : false;
        }

        public void SetChipInPinch(bool chipInPinch)
        {
            SetParameterValue(RoboticParameterName.ChipInPinch, chipInPinch);
        }

        public RoboticLocation? GetChipInPinchReturnLocation()
        {
            var value = GetParameterValue(RoboticParameterName.ChipInPinchReturnLocation);
            if (value != null)
            {
                Enum.TryParse(typeof(RoboticLocation), (string)value, out var roboticLocation);
                // Unlike the mode getter, a missing or unparsable value maps to null rather than
                // to a default location.
                return roboticLocation != null ? (RoboticLocation)roboticLocation : null;
            }
            return null;
        }

        public void SetChipInPinchReturnLocation(RoboticLocation? roboticLocation)
        {
            // Passing null deletes the row, so the getter then returns null.
            SetParameterValue(RoboticParameterName.ChipInPinchReturnLocation, roboticLocation);
        }

        public void SetZOffsetDropHeldChip(float? zOffsetDropHeld)
        {
            SetParameterValue(RoboticParameterName.ZOffsetDropHeldChip, zOffsetDropHeld);
        }

        public float? GetZOffsetDropHeldChip()
        {
            var value = GetParameterValue(RoboticParameterName.ZOffsetDropHeldChip);
            float valuetoReturn = 0;
            // Stored and parsed with the current culture: for example, 1.5 is written as "1.5" and
            // read back as 1.5, while text that does not parse returns null.
            return value != null && float.TryParse((string)value, out valuetoReturn) ? valuetoReturn : null;
        }

        public bool GetFlagLM()
        {
            var value = GetParameterValue(RoboticParameterName.LMNotInFaultAtShutdown);
            return value != null ? Convert.ToBoolean(value) : false;
        }

        public void SetFlagLM(bool value)
        {
            SetParameterValue(RoboticParameterName.LMNotInFaultAtShutdown, value);
        }

        public ThermoID? LastorDefaultThermocyclerLaunched()
        {
            var value = GetParameterValue(RoboticParameterName.LastThermocyclerLaunched);
            if (value != null)
            {
                Enum.TryParse(typeof(ThermoID), (string)value, out var thermoId);
                // Null when no thermocycler has been recorded or when the stored name does not
                // parse.
                return thermoId != null ? (ThermoID)thermoId : null;
            }
            return null;
        }

        public void SetLastThermocyclerLaunched(ThermoID thermoID)
        {
            SetParameterValue(RoboticParameterName.LastThermocyclerLaunched, thermoID);
        }

        public void DisableThermocycler(ThermoID? thermoID)
        {
            // Null removes the disabled entry, so GetDisabledThermocycler returns null afterwards.
            SetParameterValue(RoboticParameterName.DisabledThermocycle, thermoID);
        }

        public ThermoID? GetDisabledThermocycler()
        {
            var value = GetParameterValue(RoboticParameterName.DisabledThermocycle);
            if (value != null)
            {
                Enum.TryParse(typeof(ThermoID), (string)value, out var thermoId);
                return thermoId != null ? (ThermoID)thermoId : null;
            }
            return null;
        }

        public bool GetFlagFBF007()
        {
            var value = GetParameterValue(RoboticParameterName.FBF007);
            return value != null ? Convert.ToBoolean(value) : false;
        }

        public void SetFlagFBF007(bool value)
        {
            SetParameterValue(RoboticParameterName.FBF007, value);
        }

        #region Private

        private void OpenConnection()
        {
            // Once created, the connection stays open for the facade's lifetime and later calls
            // reuse it.
            if (_connection != null)
            {
                return;
            }
            Trace.TraceInformation("DalRoboticFacade.OpenConnection", $"ConnectionString={_dalRoboticLoader.ConnectionStringBuilder.ConnectionString}");
            try
            {
                _connection = new SQLiteConnection(_dalRoboticLoader.ConnectionStringBuilder.ConnectionString);
                _connection.Open();
                using (var cmd = new SQLiteCommand(_connection))
                {
                    cmd.CommandText = @"SELECT 1 FROM Parameters";
                    // Probes the Parameters table; a failure here on an open connection is
                    // taken to mean the table is missing and it is created.
                    cmd.ExecuteScalar();
                }
            }
            catch
            {
                // If Open itself failed, the connection is dropped so a later call opens it again.
                if (_connection?.State != System.Data.ConnectionState.Open)
                {
                    _connection?.Dispose();
                    _connection = null;
                    throw;
                }
                CreateTableParameters();
            }
        }

        public void Dispose()
        {
            // Closes the lazily opened connection, if there is one; the loader is left untouched.
            _connection?.Dispose();
        }

        private void CreateTableParameters()
        {
            // IF NOT EXISTS makes this a no-op when the table already exists. Name has no unique
            // constraint, so one row per name depends on SetParameterValue updating an existing
            // row instead of inserting a second one.
            using (var cmd = new SQLiteCommand(
                @"CREATE TABLE IF NOT EXISTS Parameters (
                            Id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, 
                            Name TEXT NOT NULL, 
                            Value TEXT NOT NULL 
                            )", _connection))
            {
                cmd.ExecuteScalar();
            }
        }

        private object GetParameterValue(RoboticParameterName parameterName)
        {
            lock (_lock)
            {
                // Runs inside the lock, so two threads cannot both create a connection.
                OpenConnection();
                try
                {
                    using (var cmd = new SQLiteCommand(_connection))
                    {
                        cmd.CommandText = "SELECT Value FROM Parameters WHERE Name=@name";
                        cmd.Parameters.AddWithValue("@name", parameterName.ToString());
                        // Null when no row matches the name; each getter turns that into its
                        // default.
                        var value = cmd.ExecuteScalar();
                        Trace.TraceInformation($"{nameof(DalRoboticFacade)}.{nameof(GetParameterValue)} - {parameterName}", $"{value}");
                        return value;
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError($"{nameof(DalRoboticFacade)}.{nameof(GetParameterValue)} error:{ex.Message}");
                    // Errors are traced and rethrown, so callers get an exception, not a default
                    // value, on failure.
                    throw;
                }
            }
        }

        private void SetParameterValue(RoboticParameterName parameterName, object? value)
        {
            lock (_lock)
            {
                OpenConnection();
                Trace.TraceInformation($"{nameof(DalRoboticFacade)}.{nameof(SetParameterValue)} - {parameterName}", $"{value}");
                try
                {
                    using (var cmd = new SQLiteCommand(_connection))
                    {
                        cmd.Parameters.AddWithValue("@name", parameterName.ToString());
                        // For null, the DELETE runs inside the ExecuteScalar call below. DELETE
                        // returns no row, so that call returns null and the method returns early,
                        // before the row-count check.
                        if (value == null)
                        {
                            cmd.CommandText = "DELETE FROM Parameters WHERE Name=@name";
                        }
                        else
                        {
                            // For a value, a lookup decides between INSERT and UPDATE; @value is
                            // bound now so the same command can serve either one.
                            cmd.CommandText = "SELECT Value FROM Parameters WHERE Name=@name";
                            cmd.Parameters.AddWithValue("@value", $"{value}");
                        }

                        if (cmd.ExecuteScalar() == null)
                        {
                            if (value == null)
                            {
                                return;
                            }
                            // No row exists yet, so one is inserted, reusing the @name and @value
                            // already bound.
                            cmd.CommandText = "INSERT INTO Parameters(Name, Value) VALUES(@name, @value)";
                        }
                        else
                        {
                            // An existing row is overwritten in place, which keeps one row per
                            // name.
                            cmd.CommandText = "UPDATE Parameters SET Value=@value WHERE Name=@name";
                        }

                        // Exactly one row must change; if a name were stored twice, UPDATE would
                        // change two rows and this throws.
                        if (cmd.ExecuteNonQuery() != 1)
                        {
                            throw new ManagedException($"{nameof(DalRoboticFacade)}.{nameof(SetParameterValue)} database access error");
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.TraceError($"{nameof(DalRoboticFacade)}.{nameof(SetParameterValue)} error:{ex.Message}");
                    throw;
                }
            }
        }

        #endregion Private
    }
}
