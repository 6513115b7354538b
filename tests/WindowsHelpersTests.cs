using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Jalmevik.Forest;
using Xunit;

// J14 (kernel32 ini part) and J22: base_function's Windows calls over the stand-ins of stubs/native.
public class WindowsHelpersTests
{
    [Fact]
    public void IniRoundTripKeepsOtherLines()
    {
        string dir = Path.Combine(Path.GetTempPath(), "ini-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            // Callers build "dir\name.ini".
            string ini = dir + "\\a.ini", file = Path.Combine(dir, "a.ini");
            Assert.Equal("dflt", base_function.ProFileString(ini, "Main", "Port", "dflt"));
            Assert.Equal("", base_function.ProFileString(ini, "Main", "Port"));

            Assert.True(base_function.SetProFileString(ini, "Main", "Port", "8080"));
            Assert.Equal("8080", base_function.ProFileString(ini, "main", "PORT", "dflt"));

            File.WriteAllText(file, "; note\r\n[Main]\r\nHost = \"db 1\"\r\nPort=8080\r\n\r\n[Other]\r\nPort=1\r\n");
            Assert.Equal("db 1", base_function.ProFileString(ini, "Main", "Host"));
            Assert.True(base_function.SetProFileString(ini, "Main", "Port", "9090"));
            Assert.True(base_function.SetProFileString(ini, "Main", "User", "sa"));
            Assert.True(base_function.SetProFileString(ini, "New", "K", "v"));
            Assert.Equal("; note\r\n[Main]\r\nHost = \"db 1\"\r\nPort=9090\r\nUser=sa\r\n\r\n[Other]\r\nPort=1\r\n[New]\r\nK=v\r\n",
                File.ReadAllText(file));
            Assert.Equal("1", base_function.ProFileString(ini, "Other", "Port"));
            Assert.Equal("dflt", base_function.ProFileString(ini, "Other", "User", "dflt"));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    [Fact]
    public void Md5MatchesFrameworkMd5OfUtf8()
    {
        foreach (string s in new[] { "abc", "会员 vip-0001" })
        {
            string want = string.Concat(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(s)).Select(b => b.ToString("x2")));
            Assert.Equal(want, base_function.jalmevikMD5(s));
        }
    }

    [Fact]
    public void NetworkHelpers()
    {
        Assert.Equal(Environment.MachineName, base_function.GetLocalComputerName(), true);
        Assert.True(base_function.ping("127.0.0.1"));

        // No ARP entry: all zeros, from both declarations of SendARP.
        Assert.Equal("00-00-00-00-00-00", base_function.GetMac("127.0.0.2"));
        Assert.Equal("00-00-00-00-00-00", base_function.getRemoteMac("127.0.0.2"));
        Assert.Equal("", base_function.GetMac(""));

        string ip = base_function.GetLocalIPAddress();
        Assert.NotEqual("", ip);
        Assert.Matches("^([0-9A-F]{2}-){5}[0-9A-F]{2}$", base_function.GetMac());
        Assert.Equal(base_function.GetMac(ip), base_function.GetMac());
        Assert.Equal(base_function.GetMac(ip), base_function.getRemoteMac(ip));

        // One of this host's own IPv4 addresses gives its interface's MAC.
        var nic = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n =>
            n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.GetPhysicalAddress().GetAddressBytes().Length == 6
            && n.GetIPProperties().UnicastAddresses.Any(a => a.Address.AddressFamily == AddressFamily.InterNetwork));
        if (nic != null)
        {
            string own = nic.GetIPProperties().UnicastAddresses.First(a => a.Address.AddressFamily == AddressFamily.InterNetwork).Address.ToString();
            string mac = BitConverter.ToString(nic.GetPhysicalAddress().GetAddressBytes());
            Assert.Equal(mac, base_function.GetMac(own));
            Assert.Equal(mac, base_function.getRemoteMac(own));
        }
    }

    [Fact]
    public void ClockKeyboardPrinterAndFrameworkChecksChangeNothing()
    {
        DateTime before = DateTime.Now;
        Assert.False(base_function.SetDateTime(before.AddYears(-3)));
        Assert.False(base_function.SetDateTime("2001.02.03 04:05:06"));
        Assert.False(base_function.SetDate("2001.02.03"));
        Assert.False(base_function.SetTime("04:05:06"));
        Assert.False(base_function.SetTime("not a time"));
        Assert.InRange(DateTime.Now, before, before.AddMinutes(1));

        foreach (string k in new[] { "Shift+Tab", "down", "tab", "x" })
            base_function.KeyPress(k);

        Assert.False(base_function.PrinterExists());
        Assert.False(base_function.PrinterExists("Office"));
        Assert.False(base_function.dotNet40Installed());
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
            form.Show();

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

            Assert.True(base_function.ue_SetToolBarProp(bar, "none", "text", "x"));
            Assert.Equal("false", base_function.GetToolBarProp(bar, "none", "text"));
            Assert.Equal("false", base_function.GetToolBarProp(bar, "save", "width"));
        }
    }
}
