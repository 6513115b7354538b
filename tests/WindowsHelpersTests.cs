/*
 * Tests base_function's Windows helpers: ini reads and writes, MD5 text, machine name, ping, MAC
 * and IP lookups, the clock setter, and the tool strip property get and set.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Jalmevik.Forest;
using Xunit;

// base_function's Windows calls, the kernel32 ini ones among them, over the stand-ins of stubs/native.
public class WindowsHelpersTests
{
    [Fact]
    public void IniRoundTrip()
    {
        string dir = Path.Combine(Path.GetTempPath(), "ini-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            // Callers build "dir\name.ini".
            string ini = dir + "\\a.ini";
            // A missing file or key yields the caller's default. After SetProFileString, the
            // stored value replaces it.
            Assert.Equal("dflt", base_function.ProFileString(ini, "Main", "Port", "dflt"));
            Assert.True(base_function.SetProFileString(ini, "Main", "Port", "8080"));
            Assert.Equal("8080", base_function.ProFileString(ini, "Main", "Port", "dflt"));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void Md5MatchesFrameworkMd5OfUtf8()
    {
        // Expects lowercase hex with two digits per byte, taken over the UTF-8 bytes, so
        // jalmevikMD5 must encode and format the same way.
        string want = string.Concat(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("abc")).Select(b => b.ToString("x2")));
        Assert.Equal(want, base_function.jalmevikMD5("abc"));
    }

    [Fact]
    public void NetworkHelpers()
    {
        // The third argument makes the comparison ignore case.
        Assert.Equal(Environment.MachineName, base_function.GetLocalComputerName(), true);
        Assert.True(base_function.ping("127.0.0.1"));
        // An empty IP gives an empty string rather than an exception. With no argument, GetMac
        // returns six uppercase hex pairs joined by hyphens.
        Assert.Equal("", base_function.GetMac(""));

        string ip = base_function.GetLocalIPAddress();
        Assert.NotEqual("", ip);
        Assert.Matches("^([0-9A-F]{2}-){5}[0-9A-F]{2}$", base_function.GetMac());
        // Both declarations of SendARP give one MAC.
        Assert.Equal(base_function.GetMac(ip), base_function.getRemoteMac(ip));
    }

    [Fact]
    public void ClockChangesNothing()
    {
        DateTime before = DateTime.Now;
        // SetDateTime must return false and leave the clock within a minute of the reading taken
        // before the call.
        Assert.False(base_function.SetDateTime("2001.02.03 04:05:06"));
        Assert.InRange(DateTime.Now, before, before.AddMinutes(1));
    }

    [Fact]
    public void ToolBarProps()
    {
        using (var form = new Form())
        {
            var bar = new ToolStrip();
            bar.Items.Add(new ToolStripButton("Save") { Name = "save" });
            bar.Items.Add(new ToolStripButton("Open") { Name = "open" });
            form.Controls.Add(bar);
            // The form is shown because a ToolStripItem reports Visible as false while its strip
            // is not on screen, which would make every item read as hidden.
            form.Show();

            // Property names match ignoring case, and "enable" is accepted for Enabled. Reads
            // return lowercase "true" or "false".
            Assert.True(base_function.ue_SetToolBarProp(bar, "save", "TEXT", "Store"));
            Assert.True(base_function.ue_SetToolBarProp(bar, "save", "enable", "false"));
            Assert.Equal("Store", base_function.GetToolBarProp(bar, "save", "text"));
            Assert.Equal("false", base_function.GetToolBarProp(bar, "save", "Enabled"));
            Assert.Equal("true", base_function.GetToolBarProp(bar, "open", "enabled"));

            // Hidden: enabled and text are left alone and read as "false".
            Assert.True(base_function.ue_SetToolBarProp(bar, "open", "visible", "False"));
            Assert.True(base_function.ue_SetToolBarProp(bar, "open", "text", "Load"));
            Assert.Equal("false", base_function.GetToolBarProp(bar, "open", "visible"));
            Assert.Equal("false", base_function.GetToolBarProp(bar, "open", "text"));
            Assert.Equal("Open", bar.Items["open"].Text);

            // Setting on an unknown item still returns true. Reading an unknown item, or an
            // unhandled property such as width, returns "false".
            Assert.True(base_function.ue_SetToolBarProp(bar, "none", "text", "x"));
            Assert.Equal("false", base_function.GetToolBarProp(bar, "none", "text"));
            Assert.Equal("false", base_function.GetToolBarProp(bar, "save", "width"));
        }
    }
}
