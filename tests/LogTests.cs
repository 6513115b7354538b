/*
 * Tests Log.Write against three outputs: the day's log file, named from the date and the process
 * id, a Trace listener, and a UDP listener on loopback port 7777. Log's settings are static, so
 * the test saves and restores AppType and WriteLevel, removes its trace listener and deletes the
 * log file if this test created it. A Guid in each message tells this run's lines apart in the
 * shared file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Jalmevik;
using Xunit;

public class LogTests
{
    [Fact]
    public void WriteFiltersByLevelAndAppTypeAndTracesOverUdp()
    {
        var file = Path.Combine(NoName.ApplicationPath, "logs",
            "sx" + DateTime.Now.ToString("yyMMdd") + "." + Process.GetCurrentProcess().Id + ".log");
        var existed = File.Exists(file);
        var type = Log.AppType;
        var level = Log.WriteLevel;
        var traced = new StringWriter();
        var listener = new TextWriterTraceListener(traced);
        Trace.Listeners.Add(listener);
        var m = Guid.NewGuid().ToString("N");
        try
        {
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 7777)))
            {
                udp.Client.ReceiveTimeout = 5000;
                // At level L2 the L1 line stays out of the file. In Console mode even the L2 line
                // is not written there, while in Service mode it is.
                Log.WriteLevel = LogLevel.L2;
                Log.AppType = Log.AppTypeEnum.Service;
                Log.Write(LogLevel.L1, "below " + m);
                Log.Write(LogLevel.L2, "service {0}", m);
                Log.AppType = Log.AppTypeEnum.Console;
                Log.Write(LogLevel.L2, "console " + m);
                // Only writes made while UseUdpTracer is true go out as datagrams, and those
                // writes still reach the file.
                Log.UseUdpTracer = true;
                Log.Write(LogLevel.L3, "udp " + m);
                Log.UseUdpTracer = false;
                IPEndPoint from = null;
                // The datagram starts with four digits and a time with milliseconds, then " - "
                // and the message, ending in a line break.
                Assert.Matches(@"^\d{4} \d\d:\d\d:\d\d\.\d{3} - udp " + m + "\r?\n$", Encoding.UTF8.GetString(udp.Receive(ref from)));
            }
            var text = File.ReadAllText(file);
            Assert.DoesNotContain("below " + m, text);
            Assert.Contains(" - service " + m + Environment.NewLine, text);
            Assert.DoesNotContain("console " + m, text);
            Assert.Contains(" - udp " + m, text);
            listener.Flush();
            Assert.Contains("L1: below " + m, traced.ToString()); // xlog gets every line, below the level too
        }
        finally
        {
            Log.UseUdpTracer = false;
            Log.AppType = type;
            Log.WriteLevel = level;
            Trace.Listeners.Remove(listener);
            if (!existed) File.Delete(file);
        }
    }
}
