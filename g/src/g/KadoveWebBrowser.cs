using System;
using System.Windows.Forms;

using System.IO;
using Ellenor;

namespace g
{
    [Obsolete("use Jalmevik.ForestBrowser")]
    public class KadoveWebBrowser : ChromeWebBrowser
    {
        public KadoveWebBrowser() : base() { }

        public override int Initialize(CSharpBrowserSettings settings)
        {
            var ret = base.Initialize(settings);
            
            string exe = Application.ExecutablePath;
            string dir = Path.GetDirectoryName(exe);

            // Uses a "datac" folder, separate from ForestBrowser's "forest" folder, so the two
            // classes do not share cache or cookies.
            string datac = Path.Combine(dir, "datac");

            var caches = Path.Combine(datac, "caches");
            if (!Directory.Exists(caches)) { Directory.CreateDirectory(caches); }
            settings.CachePath = caches;

            var cookies = Path.Combine(datac, "cookies");
            if (!Directory.Exists(cookies)) { Directory.CreateDirectory(cookies); }
            SetCookiePath(cookies);

            // Maps the "res" scheme, for any domain (null), to handlers that serve bundled
            // resources. Only this class registers it here.
            Cef3.CefRuntime.RegisterSchemeHandlerFactory("res", null, new g.EmbedSchemeHandlerFactory());

            return ret;
        }

        public static void Uninitialize()
        {
            Cef3.CefRuntime.Shutdown();
        }
    }
}
