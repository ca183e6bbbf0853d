/*
 * Creates the LOGS table and inserts log rows into it through SQLite. Create opens its own
 * connection from the builder, while Insert expects an open connection owned by the caller, on a
 * database where Create has already run.
 */
using static CommonData.Machine.CompilerInfo;
using System;
using System.Data.SQLite;
using System.Diagnostics;

namespace DalFacade.Library.Helper
{
    public static class LogsHelper
    {
        public static void Create(SQLiteConnectionStringBuilder connectionStringBuilder)
        {
            // Any failure is swallowed: it goes to the Windows event log only when Release is true
            // and is otherwise dropped silently.
            try
            {
                using SQLiteConnection connection = new (connectionStringBuilder.ConnectionString);
                connection.Open();
                using (SQLiteCommand command = new (@"CREATE TABLE IF NOT EXISTS LOGS (
                            Id INTEGER PRIMARY KEY,
                            DateTimeLocal TEXT NOT NULL,
                            Message TEXT NOT NULL,
                            EventType TEXT NOT NULL,
                            ThreadId INTEGER,
                            Source TEXT,
                            AdditionalData TEXT)", connection))
                {
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                if (Release)
                    EventLog.WriteEntry("QX700InstrumentController", ex.Message + "\n" + ex.StackTrace + ")", EventLogEntryType.Error);
            }
        }        
        
        /// <summary>
        /// Expects at least six elements in the order date, message, event type, thread id, source,
        /// additional data; fewer return false, extras are ignored, a non-DateTime first element
        /// throws InvalidCastException.
        /// </summary>
        public static bool Insert(SQLiteConnection connection, object[] param)
        {
            if (param.Length < 6) return false;

            var date = (DateTime)param[0];
            // Stored as local time in the round-trip O format, which for a Local value includes
            // its UTC offset.
            date = date.ToLocalTime();
            var dateTimeLocal = date.ToString("O");
            var message = param[1].ToString()!;
            var eventType = param[2].ToString()!;
            var threadId = param[3].ToString()!;
            var source = param[4].ToString()!;
            var additionalData = param[5].ToString()!;

            using SQLiteCommand command = new (
                @"INSERT INTO LOGS (
                            DateTimeLocal, Message, EventType, ThreadId, Source, AdditionalData) VALUES (
                            @dateTimeLocal, @message, @eventType, @threadId, @source, @additionalData)", 
                connection);
            command.Parameters.AddWithValue("@dateTimeLocal", dateTimeLocal);
            command.Parameters.AddWithValue("@message", message);
            command.Parameters.AddWithValue("@eventType", eventType);
            // The thread id is bound as text; the INTEGER column's affinity converts numeric text
            // to an integer when stored.
            command.Parameters.AddWithValue("@threadId", threadId);
            command.Parameters.AddWithValue("@source", source);
            command.Parameters.AddWithValue("@additionalData", additionalData);
            return command.ExecuteNonQuery() > 0;
        }        
    }
}
