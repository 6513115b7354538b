// Stand-in for the hospital drug portal: starts the Portal (see Portal.cs).
// Usage: mono out/DrugPortal.exe [port (8089)] [data file (DrugPortal.json beside the program)]
using System;
using System.IO;
using System.Threading;

namespace DrugPortal
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8089;
            string datafile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DrugPortal.json");
            Portal portal = new Portal(datafile, port);
            Console.WriteLine("Drug portal stand-in on 127.0.0.1:{0} ({1}); use it as http_proxy", portal.Port, datafile);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
