// Stand-in for the update server that base_function.GetUpdatePackage and UnimassService reach
// through ConnectPipe (port 7195). It is the project's own ForestToken served by g.tcpslistener,
// with the string method GetUpdatePackage: the files of the package folder given on the command
// line are zipped into TEMP in the program folder, where the client fetches (and clears) them
// with DGetFile. An empty package folder means nothing new ("").
// Run: out/UpdateServer out/UpdateServer.exe <package folder> [port]; EXIT or end of input stops.
using System;
using System.IO;
using g;
using Ionic.Zip;
using Jalmevik;
using Jalmevik.Forest;

namespace UpdateServer
{
    public class UpdateToken : ForestToken
    {
        public static string PackageFolder;

        public string GetUpdatePackage(string module)
        {
            if (Directory.GetFileSystemEntries(PackageFolder).Length == 0) return string.Empty;
            var temp = NoName.ApplicationPath + "\\TEMP";
            Directory.CreateDirectory(temp);
            var name = module + "." + DateTime.Now.Ticks + ".zip";
            using (var zip = new ZipFile())
            {
                zip.AddDirectory(PackageFolder);
                zip.Save(temp + "\\" + name);
            }
            Log.Write(LogLevel.L1, "GetUpdatePackage {0}: {1}", module, name);
            return name;
        }
    }

    static class Program
    {
        static void Main(string[] args)
        {
            UpdateToken.PackageFolder = Path.GetFullPath(args[0]);
            var port = args.Length > 1 ? int.Parse(args[1]) : 7195;
            var server = new tcpslistener<UpdateToken>();
            server.Start(port);
            Console.WriteLine("update server: {0} on port {1}; type EXIT to stop", UpdateToken.PackageFolder, port);
            string cmd;
            while ((cmd = Console.ReadLine()) != null && cmd.ToLower() != "exit") ;
            server.Stop();
        }
    }
}
