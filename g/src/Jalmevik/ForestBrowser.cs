/*
 * Extends ChromeWebBrowser initialization by creating "forest\caches" and "forest\cookies" next to
 * the executable and pointing the cache and cookie paths at them. Uninitialize shuts down the CEF
 * runtime. loadres is a static hook that EmbedResourceHandler calls instead of its own resource
 * lookup.
 */
using System;
using System.Windows.Forms;

using System.IO;
using Ellenor;

namespace Jalmevik
{
    public class ForestBrowser : ChromeWebBrowser
    {
        public override int Initialize(CSharpBrowserSettings settings)
        {
            var ret = base.Initialize(settings);

            string exe = Application.ExecutablePath;
            string dir = Path.GetDirectoryName(exe);

            string datac = Path.Combine(dir, "forest");

            var caches = Path.Combine(datac, "caches");
            if (!Directory.Exists(caches)) { Directory.CreateDirectory(caches); }
            settings.CachePath = caches;

            var cookies = Path.Combine(datac, "cookies");
            if (!Directory.Exists(cookies)) { Directory.CreateDirectory(cookies); }
            SetCookiePath(cookies);

            return ret;
        }

        public static void Uninitialize()
        {
            Cef3.CefRuntime.Shutdown();
        }

        public static Func<string, Stream> loadres { get; set; }
    }
}
