using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Jalmevik;
using Jalmevik.Forest;
using Xunit;

// The HTTP client against a local HttpListener, and InvokeWebService against the .asmx
// stand-in (out/WebService, see stubs/WebService).
public class HttpTests
{
    [Fact]
    public void RequestsCarryQueryBodyAndHeaders()
    {
        var proxy = WebRequest.DefaultWebProxy;
        WebRequest.DefaultWebProxy = null;
        var url = "http://127.0.0.1:" + ServiceTests.FreePort() + "/";
        var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        // Answers with what it got; status 500 for /bad.
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    // GetContext throws once the listener is closed, and the empty catch then ends
                    // the thread.
                    var c = listener.GetContext();
                    var text = string.Join("|", c.Request.HttpMethod, c.Request.Url.PathAndQuery,
                        new StreamReader(c.Request.InputStream).ReadToEnd(), c.Request.Headers["x-shop"], c.Request.ContentType, "货");
                    c.Response.StatusCode = c.Request.Url.AbsolutePath == "/bad" ? 500 : 200;
                    var bytes = Encoding.UTF8.GetBytes(text);
                    c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    c.Response.Close();
                }
            }
            catch { } // closed
        }) { IsBackground = true }.Start();
        var file = Path.GetTempFileName();
        try
        {
            // A GET sends no body and no content type, so those fields come back empty.
            Assert.Equal("GET|/q?a=1&b=2||||货", n_httpobject.GetWebMethodResult(url + "q?a=1&b=2", "GET"));
            // With a body argument the call is a form-encoded POST, and the query stays in the
            // URL.
            Assert.Equal("POST|/p?a=1|k=v&n=中||application/x-www-form-urlencoded|货",
                n_httpobject.GetWebMethodResult(url + "p?a=1", "POST", "k=v&n=中"));
            // With five arguments, the third becomes the query, the fourth the body and the fifth
            // a header list in query form, where x-shop=A01 arrives as a header. An entry without
            // '=' does not stop the request.
            Assert.Equal("POST|/p?q=1|k=v|A01|application/x-www-form-urlencoded|货",
                n_httpobject.GetWebMethodResult(url + "p", "POST", "q=1", "k=v", "x-shop=A01&bad&y=1"));
            // The 500 reply still comes back as its body text here, while DownloadFile throws for
            // the same URL.
            Assert.Equal("GET|/bad||||货", n_httpobject.GetWebMethodResult(url + "bad", "GET"));
            // Spaces become '+', and reserved and non-ASCII characters become lowercase percent
            // escapes of their UTF-8 bytes, so "中" becomes %e4%b8%ad.
            Assert.Equal("a+b%26c%3d%e4%b8%ad", n_httpobject.urlencode("a b&c=中"));

            Assert.True(base_function.DownloadFile(url + "file", file));
            Assert.Equal("GET|/file||||货", File.ReadAllText(file));
            // The listener sends no length: the bar is left alone.
            Assert.True(base_function.DownloadFile(url + new string('f', 200), file, new System.Windows.Forms.ProgressBar()));
            Assert.ThrowsAny<Exception>(() => base_function.DownloadFile(url + "bad", file));
            listener.Close();
            // After Close nothing listens on the port, so the request throws.
            Assert.ThrowsAny<Exception>(() => n_httpobject.GetWebMethodResult(url + "q", "GET"));
        }
        finally
        {
            listener.Close();
            File.Delete(file);
            WebRequest.DefaultWebProxy = proxy;
        }
    }

    [Fact]
    public void WebServiceIsCalledThroughItsWsdl()
    {
        var proxy = WebRequest.DefaultWebProxy;
        WebRequest.DefaultWebProxy = null;
        int port = ServiceTests.FreePort();
        var tmp = Path.Combine(Path.GetTempPath(), "asmx-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(tmp);
        // The Mono runtime (the test host) runs the stand-in; ASP.NET keeps its files in tmp.
        var psi = new ProcessStartInfo(NoName.ApplicationFullPath, "\"" + Path.Combine(NoName.ApplicationPath, "WebService", "bin", "WebHost.exe") + "\" " + port)
        {
            UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
        };
        psi.EnvironmentVariables["TMPDIR"] = tmp;
        var host = Process.Start(psi);
        try
        {
            // The test blocks until the host prints "ready", so no call is made before the service
            // listens.
            Assert.Equal("ready", host.StandardOutput.ReadLine());
            var url = "http://127.0.0.1:" + port + "/Stock.asmx";
            // The arguments are passed by position, 2.5m and 3, and the decimal result 7.5m comes
            // back boxed as an object.
            Assert.Equal(7.5m, n_httpobject.InvokeWebService(url, "Total", new object[] { 2.5m, 3 }));
            // Failures reach the caller; they are not a null result.
            Assert.ThrowsAny<Exception>(() => n_httpobject.InvokeWebService(url, "Missing", new object[0]));
            // A port with nothing listening also throws instead of returning null.
            Assert.ThrowsAny<Exception>(() => n_httpobject.InvokeWebService("http://127.0.0.1:" + ServiceTests.FreePort() + "/Stock.asmx", "Total", new object[] { 1m, 1 }));
        }
        finally
        {
            host.StandardInput.Close();
            if (!host.WaitForExit(10000)) host.Kill();
            Directory.Delete(tmp, true);
            WebRequest.DefaultWebProxy = proxy;
        }
    }
}
