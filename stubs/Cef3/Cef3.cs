// Stand-in for the Cef3 browser engine, which no registry serves and which is not rebuilt here.
// It keeps only what g.dll calls or overrides: a scheme registry and the resource-handler types
// that ChromeWebBrowser.OpenUrl drives. Nothing is rendered.
using System;
using System.Collections.Generic;
using System.IO;

namespace Cef3
{
    public sealed class CefBrowser { }

    public sealed class CefFrame { }

    public sealed class CefCookie { }

    public sealed class CefRequest
    {
        public string Url { get; set; }
    }

    public sealed class CefResponse
    {
        public int Status { get; set; }
        public string MimeType { get; set; }
    }

    public sealed class CefCallback
    {
        /// <summary>
        /// Does nothing here; in CEF it resumes a request that the handler deferred.
        /// </summary>
        public void Continue() { }
    }

    public abstract class CefResourceHandler
    {
        protected internal abstract bool ProcessRequest(CefRequest request, CefCallback callback);
        protected internal abstract void GetResponseHeaders(CefResponse response, out long responseLength, out string redirectUrl);
        protected internal abstract bool ReadResponse(Stream response, int bytesToRead, out int bytesRead, CefCallback callback);
        protected internal abstract bool CanGetCookie(CefCookie cookie);
        protected internal abstract bool CanSetCookie(CefCookie cookie);
        protected internal abstract void Cancel();
    }

    public abstract class CefSchemeHandlerFactory
    {
        protected internal abstract CefResourceHandler Create(CefBrowser browser, CefFrame frame, string schemeName, CefRequest request);
    }

    public static class CefRuntime
    {
        static readonly Dictionary<string, CefSchemeHandlerFactory> factories = new Dictionary<string, CefSchemeHandlerFactory>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Here the domain name is ignored and the scheme alone selects the factory. In CEF, a
        /// non-empty domain for a standard scheme limits the factory to that domain.
        /// </summary>
        public static void RegisterSchemeHandlerFactory(string schemeName, string domainName, CefSchemeHandlerFactory factory)
        {
            lock (factories) factories[schemeName] = factory;
        }

        public static void Shutdown()
        {
            lock (factories) factories.Clear();
        }

        internal static CefSchemeHandlerFactory Find(string schemeName)
        {
            lock (factories) return factories.TryGetValue(schemeName, out var f) ? f : null;
        }
    }
}
