using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Jalmevik.Mass;
using Xunit;

public class MassTimerTests
{
    [Fact]
    public void OverlappingTicksAreSkippedErrorsLoggedAndStopTimersStopsAll()
    {
        var traced = new StringWriter();
        var listener = new TextWriterTraceListener(traced);
        Trace.Listeners.Add(listener);
        int runs = 0, stoppedRuns = 0;
        var release = new ManualResetEvent(false);
        var again = new ManualResetEvent(false);
        try
        {
            MassTimer.StartTimer(() =>
            {
                if (Interlocked.Increment(ref runs) > 1) { again.Set(); return; }
                release.WaitOne();
                throw new Exception("outer", new InvalidOperationException("job failed"));
            }, 1);
            MassTimer.StartTimer(() => Interlocked.Increment(ref stoppedRuns), 1, 1).Stop();

            Thread.Sleep(2500); // the ticks at 1 s and 2 s fall while the first run still works
            Assert.Equal(1, runs);
            release.Set();
            Assert.True(again.WaitOne(3000)); // the failed run did not stop the timer
            Assert.Equal(0, stoppedRuns);

            MassTimer.StopTimers();
            Thread.Sleep(300);
            var n = runs;
            Thread.Sleep(1500);
            Assert.Equal(n, runs);
            listener.Flush();
            Assert.Contains("L0: timer started", traced.ToString());
            Assert.Contains("L0: ERROR [Timer]: (System.InvalidOperationException) job failed", traced.ToString());
        }
        finally
        {
            MassTimer.StopTimers();
            Trace.Listeners.Remove(listener);
        }
    }
}
