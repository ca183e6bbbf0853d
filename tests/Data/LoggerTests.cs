/*
 * Checks that process traces and externally supplied log batches both end up in a log database for
 * the current day, whose file name combines the folder, the string passed to Load and today's
 * date. LoggerFlusher, over a DalSqlLiteFacade, receives batches through the log source's
 * OnTracesSent event, and the test also calls Flush directly. The rows are then read back with raw
 * SQLite queries on the loader's connection string.
 */
using System.Data.SQLite;
using System.Diagnostics;
using DalFacade.Library;
using GalvoTro.Tracer.Listener.Traces;
using ILibraries.Parameters;
using Logger.Library;
using Xunit;

namespace Tests.Data;

public sealed class LoggerTests : IDisposable
{
    private readonly DirectoryInfo _dir = Directory.CreateTempSubdirectory("logs");

    public void Dispose() => _dir.Delete(true);

    [Fact]
    public void TraceIsWrittenToTheDaysLogDatabaseAndReadBack()
    {
        var loader = new DalSqlLiteLoader();
        loader.Load(new LogParameter(_dir) { RemoveDefaultTracer = false }, "SN'7");
        var flusher = new LoggerFlusher(new DalSqlLiteFacade(loader));
        // Wired as LoggerLibrary does: traces of the process, then logs sent by the desktop tool.
        loader.LogSource.OnTracesSent += flusher.Flush;
        string message = $"it's logged {Guid.NewGuid()}";
        Trace.TraceWarning(message);
        // The log source is disposed before querying, and the traced warning is expected in the
        // database afterwards.
        loader.LogSource.Dispose();
        // This batch is flushed directly; its AdditionalData array is expected to be stored as one
        // string joined by '|'.
        flusher.Flush(new[] { new TraceDataCommunication { Date = DateTime.UtcNow, Message = "tool's log", EventType = TraceEventType.Error, AdditionalData = new[] { "a", "b" } } });

        // The name keeps the Load string as given, apostrophe included, followed by today's local
        // date as yyyy_MM_dd.
        var file = Path.Combine(_dir.FullName, $"Logs_SN'7_{DateTime.Today:yyyy_MM_dd}.db");
        using var connection = new SQLiteConnection(loader.ConnectionStringBuilder.ConnectionString);
        connection.Open();
        using var command = new SQLiteCommand("SELECT EventType, AdditionalData FROM LOGS WHERE Message=@m", connection);
        command.Parameters.AddWithValue("m", message);
        using (var reader = command.ExecuteReader())
        {
            Assert.True(reader.Read());
            Assert.Equal("Warning", reader["EventType"]);
        }
        // The same command is reused with a new parameter value to read the second row.
        command.Parameters["m"].Value = "tool's log";
        using (var reader = command.ExecuteReader())
        {
            Assert.True(reader.Read());
            Assert.Equal("a|b", reader["AdditionalData"]);
        }
        Assert.True(File.Exists(file));
    }
}
