/*
 * Runs one shared check against two DrugInfo classes, each passed in as the same four delegates.
 * WithPortal starts a local DrugPortal.Portal and points the process-wide default web proxy at its
 * port, so the classes' requests reach it. It restores the proxy and the console writer
 * afterwards. Check loads a known code and reads its fields. It then captures console output to
 * see that an unknown code fails with a 404 message.
 */
using System;
using System.IO;
using System.Net;
using Xunit;

// Both DrugInfo classes sign in to the portal and fetch a code's JSON, here from the portal
// stand-in (stubs/DrugPortal) hosted in the test and reached as the proxy, like http_proxy does.
public class DrugInfoTests
{
    static void WithPortal(Action test)
    {
        var portal = new DrugPortal.Portal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DrugPortal.json"), 0);
        IWebProxy proxy = WebRequest.DefaultWebProxy;
        TextWriter console = Console.Out;
        try
        {
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", portal.Port);
            test();
        }
        finally
        {
            // This runs in finally so that a failing assertion cannot leave later tests sending
            // through a stopped portal or writing to a dropped StringWriter.
            WebRequest.DefaultWebProxy = proxy;
            Console.SetOut(console);
            portal.Stop();
        }
    }

    static void Check(Func<string, bool> load, Func<string, object> index, Func<string, string> getString, Func<string, int> getInt32)
    {
        Assert.True(load("86900002000028"));
        Assert.Equal("布洛芬缓释胶囊", getString("GENERICNAME"));
        Assert.Equal(20, getInt32("quantity"));
        Assert.Equal("样例药业股份有限公司", index("companyName"));

        var output = new StringWriter();
        Console.SetOut(output);
        Assert.False(load("00000000000000"));
        // The earlier successful load had data, so a null here shows that a failed load clears
        // what was loaded before.
        Assert.Null(index("GenericName"));
        Assert.Contains("获取信息失败", output.ToString());
        Assert.Contains("(404)", output.ToString());
    }

    [Fact]
    public void DruglibsLooksUpCodeAfterSignIn()
    {
        var info = new druglibs.DrugInfo();
        WithPortal(() => Check(info.Load, k => info[k], info.GetString, info.GetInt32));
    }

    [Fact]
    public void JalmevikLooksUpCodeAfterSignIn()
    {
        var info = new Jalmevik.DrugInfo();
        WithPortal(() => Check(info.Load, k => info[k], info.GetString, info.GetInt32));
    }
}
