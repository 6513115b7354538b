using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Jalmevik;
using Jalmevik.Forest;
using Xunit;

public class AppInitTests
{
    // F.Init runs once per process: this is the only test that calls it. Its upload timer fires
    // 5 s later and finds the report server stand-in through the proxy setting.
    [Fact]
    public void InitReadsSettingsSavesErrorsAndUploadsThem()
    {
        var dir = NoName.ApplicationPath;
        var logs = Path.Combine(dir, "logs");
        var cfg = Path.Combine(dir, "x.cfg");
        var store = Path.Combine(Path.GetTempPath(), "reports-" + Guid.NewGuid().ToString("N"));
        var port = ServiceTests.FreePort();
        // The executable of this process is given ReportServer.exe as its first argument, and
        // WorkingDirectory makes that relative name resolve in the program folder.
        var server = Process.Start(new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName,
            "ReportServer.exe \"" + store + "\" " + port) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true });
        var proxy = WebRequest.DefaultWebProxy;
        var type = Log.AppType;
        var level = Log.WriteLevel;
        var m = Guid.NewGuid().ToString("N");
        // True when any file of that extension in the store folder contains the text; the per-run
        // value m keeps files of earlier runs from matching.
        Func<string, string, bool> stored = (ext, text) =>
            Directory.Exists(store) && Directory.GetFiles(store, "*" + ext).Any(f => File.ReadAllText(f).Contains(text));
        try
        {
            server.StandardOutput.ReadLine();
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
            // A comment line plus keys written without and with spaces around the equals sign; the
            // next asserts need both keys read.
            File.WriteAllText(cfg, "# test\ndebug.log.level = L3\ndebug.udptracer.enabled=1\n");
            // Saved before Init, this error must later arrive under a .errlog name, with err.log
            // gone from the program folder.
            MsgBox.SaveException(new Exception("saved " + m));
            F.Init();
            Assert.Equal(LogLevel.L3, Log.WriteLevel);
            Assert.True(Log.UseUdpTracer);
            Assert.Equal("Jalmevik Forest", MsgBox.Caption);

            // F's filters drop expected exceptions; the hooks save the others as logs\*.xerr.
            var xerrs = Directory.CreateDirectory(logs).GetFiles("*.xerr").Length;
            g.xerr.save_exception(new WarningException("expected"));
            g.xerr.save_exception(new SocketException((int)SocketError.ConnectionReset));
            Application.OnThreadException(new Exception("hooked " + m));
            // Two filtered saves and one hooked exception give exactly one file more than the
            // count taken before.
            Assert.Equal(xerrs + 1, Directory.GetFiles(logs, "*.xerr").Length);

            // Polls every 200 ms for up to 20 s and stops as soon as both uploads are stored.
            for (var t = Stopwatch.StartNew(); t.ElapsedMilliseconds < 20000 && !(stored(".errlog", "saved " + m) && stored(".xerr", "hooked " + m)); )
                Thread.Sleep(200);
            Assert.True(stored(".errlog", "saved " + m));
            Assert.True(stored(".xerr", "hooked " + m));
            Assert.False(File.Exists(Path.Combine(dir, "err.log")));
            // Uploaded files are expected to leave logs; this waits up to 10 s, and the next check
            // covers files of any name.
            for (var t = Stopwatch.StartNew(); t.ElapsedMilliseconds < 10000 && Directory.GetFiles(logs).Any(f => f.EndsWith(".xerr") || f.EndsWith(".errlog")); )
                Thread.Sleep(200);
            Assert.DoesNotContain(Directory.GetFiles(logs), f => File.ReadAllText(f).Contains(m));
        }
        finally
        {
            // F offers no stop: once its run is over, the timer is stopped so that no later tick
            // moves the err.log of other tests.
            Thread.Sleep(500);
            ((IDisposable)typeof(F).GetField("_timer", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))?.Dispose();
            WebRequest.DefaultWebProxy = proxy;
            Log.UseUdpTracer = false;
            Log.WriteLevel = level;
            Log.AppType = type;
            File.Delete(cfg);
            // WaitForExit lets the process end before its store folder is deleted.
            server.Kill();
            server.WaitForExit();
            if (Directory.Exists(store)) Directory.Delete(store, true);
        }
    }

    [Fact]
    public void WaitBoxStaysUntilEveryShowIsHidden()
    {
        F.ShowWaitBox("first");
        F.ShowWaitBox("second");
        // Single fails unless exactly one open form has one control reading second.
        var box = Application.OpenForms.Cast<Form>().Single(f => f.Controls.Count == 1 && f.Controls[0].Text == "second");
        Assert.True(box.Visible);
        // One hide after two shows must leave the box up.
        F.HideWaitBox();
        Assert.True(box.Visible);
        F.HideWaitBox();
        Assert.False(box.Visible);
    }
}
