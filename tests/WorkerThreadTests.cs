/*
 * Tests MaxHelper.StartThread in both its plain and parameterized forms. Each job throws, and the
 * test checks three things: the job ran with its argument, exactly one message box appeared per
 * failure, and both exceptions reached err.log. The log's earlier contents are restored
 * afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Elvatix;
using Xunit;

public class WorkerThreadTests
{
    /// <summary>Closes the message boxes as a user would, until the thread that shows them ends;
    /// returns how many it closed.</summary>
    internal static int CloseBoxes(Thread thread)
    {
        var clock = Stopwatch.StartNew();
        int closed = 0;
        while (thread.IsAlive && clock.Elapsed.TotalSeconds < 30)
        {
            // Boxes are found by their form type being nested in MessageBox. The array copy keeps
            // OpenForms from changing mid-loop, and Invoke closes each box on its own thread. A
            // box that closes between being found and the Invoke call throws, which is ignored.
            foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.GetType().DeclaringType == typeof(MessageBox)).ToArray())
                try { form.Invoke((Action)form.Close); closed++; } catch (Exception) { }
            thread.Join(100);
        }
        // Fails if the thread was still alive after 30 seconds.
        Assert.False(thread.IsAlive);
        return closed;
    }

    [Fact]
    public void BothFormsRunTheJobAndItsErrorIsSavedAndShown()
    {
        var log = Path.Combine(Jalmevik.NoName.ApplicationPath, "err.log");
        var before = File.Exists(log) ? File.ReadAllText(log) : null;
        try
        {
            bool ran = false;
            Assert.Equal(1, CloseBoxes(MaxHelper.StartThread(() => { ran = true; throw new InvalidOperationException("plain job failed"); })));
            object got = null;
            Assert.Equal(1, CloseBoxes(MaxHelper.StartThread(p => { got = p; throw new InvalidOperationException("job " + p + " failed"); }, 7)));

            Assert.True(ran);
            Assert.Equal(7, got);
            var text = File.ReadAllText(log);
            Assert.Contains("InvalidOperationException: plain job failed", text);
            Assert.Contains("InvalidOperationException: job 7 failed", text);
        }
        finally
        {
            if (before == null) File.Delete(log); else File.WriteAllText(log, before);
        }
    }
}
