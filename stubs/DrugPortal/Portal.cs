// Stand-in for the hospital drug portal (its SSO sign-in and CodeInfoService), which can't be had here.
// A small HTTP server on 127.0.0.1 that also takes proxy-form requests (absolute URIs), so the code's
// fixed portal addresses reach it through http_proxy. Sign-in is not rebuilt: /login hands out a flow
// key ("key;service"); submitting an issued key (execution=) gives a session cookie for the portal's
// domain. getCodeInfo?code= answers the code's JSON from DrugPortal.json, 404 for an unknown code and
// 401 without a session. A body goes gzip-compressed when the request's Accept-Encoding takes gzip.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;

namespace DrugPortal
{
    public class Portal
    {
        private readonly TcpListener listener;
        private readonly Dictionary<string, object> drugs;
        private readonly HashSet<string> flowkeys = new HashSet<string>();
        private readonly HashSet<string> sessions = new HashSet<string>();

        public Portal(string datafile, int port)
        {
            drugs = (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(File.ReadAllText(datafile));
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Run) { IsBackground = true }.Start();
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public void Stop() { listener.Stop(); }

        private void Run()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); } catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                string[] line = (reader.ReadLine() ?? "").Split(' ');
                string host = "localhost", cookie = "", accept = "";
                for (string h; !string.IsNullOrEmpty(h = reader.ReadLine());)
                {
                    int colon = h.IndexOf(':');
                    if (colon < 0) continue;
                    string name = h.Substring(0, colon).Trim().ToLowerInvariant(), value = h.Substring(colon + 1).Trim();
                    if (name == "host") host = value;
                    if (name == "cookie") cookie = value;
                    if (name == "accept-encoding") accept = value;
                }
                int status = 400;
                string body = "", setcookie = null;
                if (line.Length == 3)
                {
                    Uri uri = line[1].StartsWith("/") ? new Uri("http://" + host + line[1]) : new Uri(line[1]);
                    status = Answer(uri, cookie, out body, out setcookie);
                }
                Console.WriteLine("{0} {1} -> {2}", line[0], line.Length > 1 ? line[1] : "", status);
                byte[] content = Encoding.UTF8.GetBytes(body);
                bool gzip = accept.Contains("gzip");
                if (gzip)
                {
                    MemoryStream packed = new MemoryStream();
                    using (GZipStream zip = new GZipStream(packed, CompressionMode.Compress)) zip.Write(content, 0, content.Length);
                    content = packed.ToArray();
                }
                string head = "HTTP/1.1 " + status + " " + (status == 200 ? "OK" : status == 401 ? "Unauthorized" : status == 404 ? "Not Found" : "Bad Request") + "\r\n"
                    + "Content-Type: " + (status == 200 && body.StartsWith("{") ? "application/json;charset=UTF-8" : "text/plain;charset=UTF-8") + "\r\n"
                    + "Content-Length: " + content.Length + "\r\nConnection: close\r\n"
                    + (gzip ? "Content-Encoding: gzip\r\n" : "")
                    + (setcookie != null ? "Set-Cookie: " + setcookie + "\r\n" : "") + "\r\n";
                byte[] header = Encoding.ASCII.GetBytes(head);
                stream.Write(header, 0, header.Length);
                stream.Write(content, 0, content.Length);
            }
        }

        private int Answer(Uri uri, string cookie, out string body, out string setcookie)
        {
            var query = HttpUtility.ParseQueryString(uri.Query);
            body = "";
            setcookie = null;
            lock (sessions)
            {
                if (uri.AbsolutePath == "/login" && query["execution"] == null)
                {
                    string key = "LT-" + Guid.NewGuid().ToString("N");
                    flowkeys.Add(key);
                    body = key + ";" + query["service"];
                    return 200;
                }
                if (uri.AbsolutePath == "/login")
                {
                    if (!flowkeys.Remove(query["execution"])) return 401;
                    string session = Guid.NewGuid().ToString("N");
                    sessions.Add(session);
                    // The session holds for every host of the portal (sso.x and hosp.x share x).
                    string[] labels = uri.Host.Split('.');
                    bool named = uri.HostNameType == UriHostNameType.Dns && labels.Length > 2;
                    setcookie = "JSESSIONID=" + session + "; Path=/" + (named ? "; Domain=" + string.Join(".", labels, 1, labels.Length - 1) : "");
                    body = "OK";
                    return 200;
                }
                if (uri.AbsolutePath == "/services/CodeInfoService/getCodeInfo")
                {
                    bool signedin = false;
                    foreach (string part in cookie.Split(';'))
                        if (part.Trim().StartsWith("JSESSIONID=") && sessions.Contains(part.Trim().Substring(11))) signedin = true;
                    if (!signedin) return 401;
                    string code = query["code"] ?? "";
                    if (!drugs.ContainsKey(code)) return 404;
                    body = new JavaScriptSerializer().Serialize(drugs[code]);
                    return 200;
                }
            }
            return 404;
        }
    }
}
