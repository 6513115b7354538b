// Stand-in for the web server (IIS with ASP.NET) of a .asmx web service. Mono's own ASP.NET
// runtime (System.Web, System.Web.Services) runs the .asmx files of the folder above this
// program's bin/ (out/WebService) behind an HttpListener on 127.0.0.1, so a client gets the real
// WSDL and SOAP answers. Debian's xsp4 would do this, but it no longer starts on Mono 6.8.
// Start: mono out/WebService/bin/WebHost.exe <port>; prints "ready"; serves until its input ends.
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;

public class WebHost : MarshalByRefObject
{
    public static void Main(string[] args)
    {
        var dir = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        var host = (WebHost)ApplicationHost.CreateApplicationHost(typeof(WebHost), "/", dir);
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
        listener.Start();
        listener.BeginGetContext(Serve, new object[] { listener, host });
        Console.WriteLine("ready");
        Console.In.ReadToEnd();
        listener.Close();
    }

    static void Serve(IAsyncResult ar)
    {
        var state = (object[])ar.AsyncState;
        var listener = (HttpListener)state[0];
        HttpListenerContext c;
        try { c = listener.EndGetContext(ar); } catch { return; }
        listener.BeginGetContext(Serve, state);
        var body = new MemoryStream();
        c.Request.InputStream.CopyTo(body);
        int status;
        string type;
        var reply = ((WebHost)state[1]).Process(c.Request.Url.Port, c.Request.HttpMethod, c.Request.Url.AbsolutePath.TrimStart('/'),
            c.Request.Url.Query.TrimStart('?'), c.Request.ContentType, c.Request.Headers["SOAPAction"], body.ToArray(), out status, out type);
        c.Response.StatusCode = status;
        c.Response.ContentType = type;
        c.Response.OutputStream.Write(reply, 0, reply.Length);
        c.Response.Close();
    }

    // Runs in the ASP.NET application's domain.
    public byte[] Process(int port, string verb, string page, string query, string contentType, string soapAction, byte[] body, out int status, out string type)
    {
        var output = new StringWriter();
        var request = new Request(port, verb, page, query, contentType, soapAction, body, output);
        HttpRuntime.ProcessRequest(request);
        request.Done.WaitOne();
        status = request.Status;
        type = request.Type;
        return System.Text.Encoding.UTF8.GetBytes(output.ToString());
    }

    class Request : SimpleWorkerRequest
    {
        readonly int port;
        readonly string verb, contentType, soapAction;
        readonly byte[] body;
        public int Status = 200;
        public string Type = "text/html; charset=utf-8";
        public readonly ManualResetEvent Done = new ManualResetEvent(false);

        public Request(int port, string verb, string page, string query, string contentType, string soapAction, byte[] body, TextWriter output)
            : base(page, query, output)
        {
            this.port = port; this.verb = verb; this.contentType = contentType; this.soapAction = soapAction; this.body = body;
        }
        public override int GetLocalPort() { return port; }
        public override string GetHttpVerbName() { return verb; }
        public override byte[] GetPreloadedEntityBody() { return body; }
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        /// <summary>
        /// Of the known request headers, this stub gives the application only Content-Type and
        /// Content-Length; IIS passes every header the client sent.
        /// </summary>
        public override string GetKnownRequestHeader(int index)
        {
            if (index == HeaderContentType) return contentType;
            if (index == HeaderContentLength) return body.Length.ToString();
            return base.GetKnownRequestHeader(index);
        }
        /// <summary>
        /// Every unknown header other than SOAPAction reaches the application as missing in this
        /// stub.
        /// </summary>
        public override string GetUnknownRequestHeader(string name) { return name == "SOAPAction" ? soapAction : null; }
        public override string[][] GetUnknownRequestHeaders() { return soapAction == null ? null : new[] { new[] { "SOAPAction", soapAction } }; }
        public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; }
        /// <summary>
        /// Response headers other than Content-Type never reach the client, and the status
        /// description is dropped; IIS sends them.
        /// </summary>
        public override void SendKnownResponseHeader(int index, string value) { if (index == HeaderContentType) Type = value; }
        public override void EndOfRequest() { base.EndOfRequest(); Done.Set(); }
    }
}
