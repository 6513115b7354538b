using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Cef3;
using System.IO;
using System.Reflection;

namespace g
{
    class EmbedResourceHandler : CefResourceHandler
    {
        EmbedResource __res = null;
        /// <summary>
        /// Read offset for this request only, so two requests on the same cached resource do not
        /// disturb each other.
        /// </summary>
        int __pos = 0;
        /// <summary>
        /// Shared by all handlers. Entries are only ever added, so a path is loaded at most once
        /// unless two requests add it at the same time.
        /// </summary>
        static List<EmbedResource> __res_list = new List<EmbedResource>();
        static readonly byte[] notfound = Encoding.UTF8.GetBytes("NOT FOUND");
        static readonly string defresns = "Jalmevik";

        protected override void Cancel()
        {
        }

        protected override bool CanGetCookie(CefCookie cookie)
        {
            return false;
        }

        protected override bool CanSetCookie(CefCookie cookie)
        {
            return false;
        }

        // res://exampleinst.exe/abc/a.html     ==> Jalmevik.exampleinst.exe.abc.a.html
        Stream loadres(string path)
        {
            var rnspath = path.Replace("res://", defresns + ".").Replace('/', '.');
            // GetManifestResourceStream returns null when no resource has that name, which leads
            // to the 404 path.
            return Assembly.GetEntryAssembly().GetManifestResourceStream(rnspath);
        }

        protected override bool ProcessRequest(CefRequest request, CefCallback callback)
        {
            string url = request.Url;
            int n = url.IndexOf('?');
            string path = n == -1 ? url : url.Substring(0, n);

            __res = __res_list.FirstOrDefault(r => r.path == path);

            if (__res == null)
            {
                var stream = (Jalmevik.ForestBrowser.loadres ?? loadres)(path);
                if (stream != null)
                {
                    __res = new EmbedResource { path = path, data = stream };
                    __res_list.Add(__res);
                }
            }

            // The request continues even when nothing was found; the missing resource is reported
            // as a 404 in the headers.
            callback.Continue();
            return true;
        }

        protected override void GetResponseHeaders(CefResponse response, out long responseLength, out string redirectUrl)
        {
            if (__res == null)
            {
                response.Status = 404;
                response.MimeType = "text/html";
                // The reported length has to match the 9 bytes ReadResponse writes.
                responseLength = notfound.Length;
            }
            else
            {
                response.Status = 200;
                response.MimeType = __res.mimetype;
                responseLength = __res.length;
            }

            redirectUrl = null;
        }

        protected override bool ReadResponse(Stream response, int bytesToRead, out int bytesRead, CefCallback callback)
        {
            if (__res == null)
            {
                response.Write(notfound, 0, notfound.Length);
                bytesRead = notfound.Length;
            }
            else
            {
                // The cached stream is reused by other requests, so each read seeks to this
                // request's own position, and writes no more than bytesToRead.
                __res.data.Seek(__pos, SeekOrigin.Begin);
                // For a resource of 100 bytes with __pos 96 and bytesToRead 64, the buffer is 4
                // bytes.
                var buf = new byte[Math.Min(bytesToRead, __res.length - __pos)];
                bytesRead = __res.data.Read(buf, 0, buf.Length);
                response.Write(buf, 0, bytesRead);
                __pos += bytesRead;
            }
            
            return true;
        }
    }
}
