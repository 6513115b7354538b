using System;
using System.IO;
using System.Net.Sockets;
using g;

namespace Jalmevik.Forest
{
    /// <summary>
    /// A client of the service protocol (see g.ustps). An error answer is thrown as
    /// TcpcsClientException.
    /// </summary>
    public class ConnectPipe
    {
        TcpClient client = null;
        Stream stream = null;

        public bool IsBackground { get; set; }

        public bool Connect(string host, int port)
        {
            Close();
            try
            {
                client = new TcpClient(host, port);
            }
            catch (SocketException)
            {
                return false;
            }
            stream = new BufferedStream(client.GetStream());
            return true;
        }

        public void Close()
        {
            if (client != null) client.Close();
            client = null;
            stream = null;
        }

        string CallString(string method, string argument)
        {
            stream.WriteByte(0x01);
            xapi.write_string_x1(stream, method);
            xapi.write_string_x4(stream, argument);
            stream.Flush();
            ReadAnswer();
            return xapi.read_string_x4(stream);
        }

        void ReadAnswer()
        {
            int answer = stream.ReadByte();
            if (answer == 0x00) return;
            if (answer != 0xFF) throw new IOException("connection closed");
            xapi.read_int(stream);
            throw new TcpcsClientException(xapi.read_string_x4(stream));
        }

        /// <summary>
        /// Asks the server for a newer package of this program; a file it names in its TEMP
        /// folder is fetched (and deleted there) and saved as Package.dll in the program folder.
        /// </summary>
        public void GetUpdatePackage()
        {
            var filename = CallString("GetUpdatePackage", NoName.ModuleFileName);
            if (filename == string.Empty) return;

            stream.WriteByte(0x02);
            xapi.write_string_x1(stream, "DGetFile");
            stream.WriteByte(0x00);
            xapi.write_string_x1(stream, "TEMP");
            xapi.write_string_x1(stream, filename);
            stream.Flush();
            ReadAnswer();
            var data = xapi.read_bytes(stream, xapi.read_int(stream));
            stream.WriteByte(0x01);
            stream.Flush();

            File.WriteAllBytes(NoName.ApplicationPath + "\\Package.dll", data);
        }
    }
}
