// Stand-in for the Ellenor Chromium browser control, which no registry serves and which is not
// rebuilt here. It is a plain WinForms control: OpenUrl on a scheme registered with
// CefRuntime.RegisterSchemeHandlerFactory runs that scheme's handler and shows the status and
// the text it returns; any other URL is shown as text. Nothing is rendered.
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Cef3;

namespace Ellenor
{
    public class CSharpBrowserSettings
    {
        public string CachePath { get; set; }
    }

    public class NewWindowEventArgs : EventArgs
    {
        public string NewUrl { get; set; }
    }

    public class ChromeWebBrowser : Control
    {
        readonly TextBox view = new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill };

        public event EventHandler<NewWindowEventArgs> BrowserNewWindow;

        public ChromeWebBrowser()
        {
            Controls.Add(view);
        }

        public virtual int Initialize(CSharpBrowserSettings settings)
        {
            return 0;
        }

        /// <summary>Nothing is stored: the stand-in keeps no cookies.</summary>
        public void SetCookiePath(string path)
        {
        }

        public void OpenUrl(string url)
        {
            int n = url.IndexOf("://", StringComparison.Ordinal);
            var factory = n > 0 ? CefRuntime.Find(url.Substring(0, n)) : null;
            Text = factory == null ? url : Load(factory, url.Substring(0, n), url);
            view.Text = Text;
        }

        static string Load(CefSchemeHandlerFactory factory, string scheme, string url)
        {
            var request = new CefRequest { Url = url };
            var handler = factory.Create(null, null, scheme, request);
            var callback = new CefCallback();
            if (!handler.ProcessRequest(request, callback)) return "canceled";
            var response = new CefResponse();
            handler.GetResponseHeaders(response, out long length, out string redirect);
            using (var body = new MemoryStream())
            {
                // As the engine reads: into a buffer of fixed size (no more than the bytes still due,
                // when the length is known), again until they are all read or the handler returns false.
                var buffer = new byte[32768];
                for (long left = length; left != 0;)
                {
                    int size = left > 0 && left < buffer.Length ? (int)left : buffer.Length;
                    if (!handler.ReadResponse(new MemoryStream(buffer, 0, size), size, out int read, callback) || read == 0) break;
                    body.Write(buffer, 0, read);
                    left -= read;
                }
                return response.Status + " " + response.MimeType + "\r\n" + Encoding.UTF8.GetString(body.ToArray());
            }
        }
    }
}
