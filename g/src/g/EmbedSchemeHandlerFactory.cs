/*
 * Gives CEF a new EmbedResourceHandler for each request, so per-request state such as the read
 * position is never shared.
 */
using Cef3;

namespace g
{
    class EmbedSchemeHandlerFactory : CefSchemeHandlerFactory
    {
        protected override CefResourceHandler Create(CefBrowser browser, CefFrame frame, string schemeName, CefRequest request)
        {
            return new EmbedResourceHandler();
        }
    }
}
