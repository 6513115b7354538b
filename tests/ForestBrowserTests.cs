using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Ellenor;
using Jalmevik;
using Xunit;

public class ForestBrowserTests
{
    class Browser : ForestBrowserForm
    {
        /// <summary>
        /// InitSettings keeps the object the hook received, while InitCachePath copies CachePath as
        /// it was at that moment. Together they show whether CachePath was filled in before or
        /// after the hook ran.
        /// </summary>
        public CSharpBrowserSettings InitSettings;
        public string InitCachePath, NewUrl;
        protected override void OnBrowserInit(CSharpBrowserSettings settings) { InitSettings = settings; InitCachePath = settings.CachePath; }
        protected override void OnBrowserNewWindow(string url) { NewUrl = url; }
    }

    // Runs body, then removes the data folder it made beside the executable (the runner here).
    static void WithDataDir(string name, Action<string> body)
    {
        var dir = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), name);
        // Only a folder created during this run is removed, so a data folder that the runner
        // already had survives.
        bool had = Directory.Exists(dir);
        try { body(dir); }
        finally { if (!had && Directory.Exists(dir)) Directory.Delete(dir, true); }
    }

    // Shows msgbox, then answers its modal box as a user would, by clicking a button.
    static string Answer(ForestBrowserForm form, string type, string button)
    {
        // A System.Windows.Forms.Timer ticks on this thread's message loop, which the modal box
        // keeps pumping, so the tick can click a button while MsgBox blocks.
        var timer = new Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
            // The box is taken to be the first visible open form other than the browser form
            // itself.
            var box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != form && f.Visible);
            // Mnemonic '&' markers are removed before comparing, so "&Yes" matches "Yes".
            var b = box?.Controls.OfType<Button>().FirstOrDefault(x => x.Text.Replace("&", "") == button);
            // Until the box and its button exist the tick just returns, and the timer tries again
            // 100 ms later.
            if (b == null) return;
            timer.Stop();
            b.PerformClick();
        };
        timer.Start();
        try { return form.MsgBox("text", type); }
        finally { timer.Dispose(); }
    }

    [Fact]
    public void FormKeepsDataBesideTheProgramAndShowsPages()
    {
        WithDataDir("forest", dir =>
        {
            using (var form = new Browser())
            {
                // A null copy together with a filled settings object shows that CachePath is set
                // after OnBrowserInit, to "caches" under the data folder.
                Assert.Null(form.InitCachePath);
                Assert.Equal(Path.Combine(dir, "caches"), form.InitSettings.CachePath);
                Assert.True(Directory.Exists(Path.Combine(dir, "cookies")));

                // The browser control is attached to the form only when the form is shown, and it
                // then fills the client area.
                Assert.Null(form.Browser.Parent);
                form.Show();
                Assert.Same(form, form.Browser.Parent);
                Assert.Equal(form.ClientRectangle, form.Browser.Bounds);

                // "confirm" returns YES or NO depending on the button clicked, while "warn" and
                // "info" return an empty string.
                Assert.Equal("YES", Answer(form, "confirm", "Yes"));
                Assert.Equal("NO", Answer(form, "confirm", "No"));
                Assert.Equal("", Answer(form, "warn", "OK"));
                Assert.Equal("", Answer(form, "info", "OK"));

                // The engine asks for a new window from its own thread.
                var raise = typeof(ChromeWebBrowser).GetField("BrowserNewWindow", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                // The event's delegate is read through reflection from a non-public field of
                // ChromeWebBrowser, so the test can invoke it directly.
                var handler = (EventHandler<NewWindowEventArgs>)raise.GetValue(form.Browser);
                // The handler runs on a pool thread, as the engine's would. DoEvents pumps this
                // thread's messages every 10 ms until the handler finishes, so it cannot hang
                // waiting on the UI thread.
                var task = Task.Run(() => handler(form.Browser, new NewWindowEventArgs { NewUrl = "res://x/b.html" }));
                while (!task.Wait(10)) Application.DoEvents();
                Assert.Equal("res://x/b.html", form.NewUrl);
            }
        });
    }

    [Fact]
    public void ResSchemeServesResourcesByPathWithTheirMimeType()
    {
        WithDataDir("datac", dir =>
        {
#pragma warning disable CS0618
            var browser = new g.KadoveWebBrowser();
#pragma warning restore CS0618
            browser.Initialize(new CSharpBrowserSettings());
            int loads = 0;
            ForestBrowser.loadres = path =>
            {
                loads++;
                return path.StartsWith("res://test/ok") ? new MemoryStream(Encoding.UTF8.GetBytes("<b>" + path + "</b>")) : null;
            };
            try
            {
                // The query is dropped before lookup: the echoed path has no "?x=1".
                browser.OpenUrl("res://test/ok/a.html?x=1");
                Assert.Equal("200 text/html\r\n<b>res://test/ok/a.html</b>", browser.Text);
                // The same path opened again is served without calling loadres, so loads stays at
                // 1 even though the first request carried a query.
                browser.OpenUrl("res://test/ok/a.html");
                Assert.Equal("200 text/html\r\n<b>res://test/ok/a.html</b>", browser.Text);
                Assert.Equal(1, loads);
                // The MIME type follows the extension without regard to case, so ".CSS" gives
                // text/css, and a name with no extension gives application/octet-stream.
                browser.OpenUrl("res://test/ok/s.CSS");
                Assert.StartsWith("200 text/css\r\n", browser.Text);
                browser.OpenUrl("res://test/ok/s.js");
                Assert.StartsWith("200 text/javascript\r\n", browser.Text);
                browser.OpenUrl("res://test/ok/logo");
                Assert.StartsWith("200 application/octet-stream\r\n", browser.Text);
                // A null stream from loadres becomes a 404 whose body is NOT FOUND.
                browser.OpenUrl("res://test/none.html");
                Assert.Equal("404 text/html\r\nNOT FOUND", browser.Text);
                // Larger than one of the engine's reads.
                ForestBrowser.loadres = path => new MemoryStream(Encoding.UTF8.GetBytes(new string('x', 70000)));
                browser.OpenUrl("res://test/big.js");
                Assert.Equal("200 text/javascript\r\n" + new string('x', 70000), browser.Text);
            }
            finally { ForestBrowser.loadres = null; browser.Dispose(); }
        });
    }
}
