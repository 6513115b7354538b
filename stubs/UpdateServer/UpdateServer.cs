// Stand-in for the update server that base_function.GetUpdatePackage and UnimassService reach
// through ConnectPipe (port 7195), written from that caller: a token of its own on g.ustps, served
// by g.tcpslistener, with the string method GetUpdatePackage (the files of the package folder given
// on the command line are zipped into TEMP in the program folder; an empty package folder means
// nothing new, "") and the direct method DGetFile as far as ConnectPipe uses it.
// Run: out/UpdateServer out/UpdateServer.exe <package folder> [port]; EXIT or end of input stops.
using System;
using System.IO;
using g;
using Ionic.Zip;
using Jalmevik;

namespace UpdateServer
{
    public class UpdateToken : ustps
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

        // DGetFile: the flag byte, the x1 folder and the x1 file name; answers 0x00 + int length + the
        // bytes (a missing file: ustps's 0xFF error answer), then reads the clear byte: 1 deletes the file.
        protected override bool OnDirectMethod()
        {
            xapi.read_string_x1(Reader); // "DGetFile", the only direct method ConnectPipe calls
            Reader.ReadByte();
            var file = NoName.ApplicationPath + "\\" + xapi.read_string_x1(Reader) + "\\" + xapi.read_string_x1(Reader);
            var data = File.ReadAllBytes(file);
            Writer.WriteByte(0x00);
            xapi.write(Writer, data.Length);
            Writer.Write(data, 0, data.Length);
            if (Reader.ReadByte() == 1) File.Delete(file);
            return true;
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
