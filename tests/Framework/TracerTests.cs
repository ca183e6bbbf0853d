/*
 * Tests a trace source that collects events into pages and hands each page to the OnTracesSent
 * subscribers, writing the page to a rescue log file when a subscriber throws. Both tests build
 * the tracer through Create. Create sets a page size of 2 and a one-hour flush time, so the first
 * test gets its page by filling it. The second test gets its page by disposing the tracer with
 * only one event pending.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using GalvoTro.Tracer;
using GalvoTro.Tracer.Configuration;
using GalvoTro.Tracer.Listener.Traces;
using Xunit;

namespace Tests.Framework;

public class TracerTests
{
    // Critical only, so traces from other tests running at the same time stay out.
    private static InternalTraceSourceCommunication Create(string rescueDirectory) => new(new TraceConfigCommunication
    {
        TraceLevel = SourceLevels.Critical,
        PageSize = 2,
        MaximumTimeForFlush = TimeSpan.FromHours(1),
        RescueLogDirectory = rescueDirectory,
        RescueLogFileNameIdentifier = "TracerTest",
    });

    [Fact]
    public void FullPage_IsSentToSubscriber_WithUnusedArgumentsAsAdditionalData()
    {
        using var tracer = Create(string.Empty);
        var pages = new BlockingCollection<TraceDataCommunication[]>();
        tracer.OnTracesSent += pages.Add;

        // Information is below the Critical level, so this event is dropped and does not count
        // towards the page of two.
        tracer.TraceEvent(null, "src", TraceEventType.Information, 0, "filtered out");
        // The format consumes its only argument, giving "step 1" and leaving no additional data.
        tracer.TraceEvent(null, "src", TraceEventType.Critical, 0, "step {0}", 1);
        // "done" has no placeholder, so the unused "Duration: 5" is kept as the event's additional
        // data.
        tracer.TraceEvent(null, "src", TraceEventType.Critical, 0, "done", "Duration: 5");

        // Waits up to 10 s through the blocking collection, so the page need not be delivered on
        // the calling thread.
        Assert.True(pages.TryTake(out var page, TimeSpan.FromSeconds(10)));
        Assert.Equal(new[] { "step 1", "done" }, page!.Select(t => t.Message));
        Assert.Empty(page[0].AdditionalData);
        Assert.Equal(new[] { "Duration: 5" }, page[1].AdditionalData);
        Assert.Equal("src", page[1].Source);
    }

    [Fact]
    public void FailingSubscriber_SendsPageToRescueLog()
    {
        var directory = Path.Combine(Path.GetTempPath(), "TracerTest_" + Guid.NewGuid().ToString("N"));
        // The using block ends before the file is read: disposal pushes out the one-event page,
        // which would otherwise wait for a second event or the one-hour flush.
        using (var tracer = Create(directory))
        {
            tracer.OnTracesSent += _ => throw new InvalidOperationException("database down");
            tracer.TraceEvent(null, "src", TraceEventType.Critical, 0, "kept anyway");
        }

        // Single requires exactly one file matching the "TracerTest" identifier in the fresh
        // directory.
        var text = File.ReadAllText(Directory.GetFiles(directory, "TracerTest_RescueLog_*.log").Single());
        Assert.Contains("database down", text);
        Assert.Contains("|Critical|", text);
        Assert.Contains("kept anyway", text);
        Directory.Delete(directory, true);
    }
}
