// Stand-in for the report server http://reports.example/feed/report.aspx, to which F uploads the
// program's error logs (err.log, *.errlog, *.xerr) as POST bodies with the query _v, _n (file
// name) and _t. The program reaches it through the http_proxy setting, so requests come in proxy
// form with an absolute URI. A minimal HTTP server on 127.0.0.1 (HttpListener takes such requests
// only on a wildcard prefix, which listens on every address): it stores each body in the folder
// given on the command line under the name in _n and answers 200.
// Usage: ReportServer.exe <folder> [port, default 8080]
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ReportServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            var folder = Directory.CreateDirectory(args[0]).FullName;
            var port = args.Length > 1 ? int.Parse(args[1]) : 8080;
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("report server on 127.0.0.1:{0}, storing into {1}", port, folder);
            while (true)
            {
                using (var client = listener.AcceptTcpClient())
                {
                    try
                    {
                        Serve(client.GetStream(), folder);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("ERROR {0}", e.Message);
                    }
                }
            }
        }

        static void Serve(NetworkStream s, string folder)
        {
            var target = ReadLine(s).Split(' ')[1];
            int length = 0;
            string header;
            while ((header = ReadLine(s)) != "")
            {
                if (header.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                    length = int.Parse(header.Substring(15).Trim());
                else if (header.Equals("Expect: 100-continue", StringComparison.OrdinalIgnoreCase))
                    Reply(s, "100 Continue", false);
            }
            var body = new byte[length];
            for (int n, got = 0; got < length; got += n)
                if ((n = s.Read(body, got, length - got)) == 0) throw new EndOfStreamException();

            string name = null;
            foreach (var pair in new Uri(new Uri("http://reports.example"), target).Query.TrimStart('?').Split('&'))
                if (pair.StartsWith("_n=")) name = Path.GetFileName(Uri.UnescapeDataString(pair.Substring(3)));
            if (string.IsNullOrEmpty(name))
            {
                Reply(s, "400 Bad Request", true);
                return;
            }
            File.WriteAllBytes(Path.Combine(folder, name), body);
            Console.WriteLine("stored {0} ({1} bytes)", name, length);
            Reply(s, "200 OK", true);
        }

        static void Reply(Stream s, string status, bool last)
        {
            var text = "HTTP/1.1 " + status + "\r\n" + (last ? "Content-Length: 0\r\nConnection: close\r\n" : "") + "\r\n";
            var bytes = Encoding.ASCII.GetBytes(text);
            s.Write(bytes, 0, bytes.Length);
        }

        static string ReadLine(Stream s)
        {
            var line = new StringBuilder();
            int b;
            while ((b = s.ReadByte()) != '\n')
            {
                if (b < 0) throw new EndOfStreamException();
                if (b != '\r') line.Append((char)b);
            }
            return line.ToString();
        }
    }
}
