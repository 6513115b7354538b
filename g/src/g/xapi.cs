/*
 * Reads and writes the service protocol's framing on any Stream, and also gives the program folder
 * and a JSON string escape. Every read goes through read_bytes. It loops because Stream.Read may
 * return fewer bytes than asked, and it throws EndOfStreamException when the stream ends early.
 * read_int and both string readers build on it. The x4 writer sets no length limit, while the x1
 * writer refuses anything over 255 UTF-8 bytes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace g
{
    /// <summary>
    /// Wire helpers of the service protocol (little-endian): an x1 string is one length byte and
    /// UTF-8 bytes, an x4 string an int32 length and UTF-8 bytes.
    /// </summary>
    public static class xapi
    {
        static string _application_path = null;

        /// <summary>
        /// The program folder, taken from the main module as Jalmevik.NoName takes it.
        /// </summary>
        public static string application_path
        {
            get
            {
                // Computed on first use and cached for the life of the process.
                if (_application_path == null)
                    _application_path = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                return _application_path;
            }
        }

        public static byte[] read_bytes(Stream s, int count)
        {
            var buffer = new byte[count];
            int n, offset = 0;
            while (offset < count && (n = s.Read(buffer, offset, count - offset)) > 0) offset += n;
            if (offset < count) throw new EndOfStreamException();
            return buffer;
        }

        public static int read_int(Stream s)
        {
            return BitConverter.ToInt32(read_bytes(s, 4), 0);
        }

        public static string read_string_x1(Stream s)
        {
            int len = s.ReadByte();
            if (len < 0) throw new EndOfStreamException();
            return Encoding.UTF8.GetString(read_bytes(s, len));
        }

        public static string read_string_x4(Stream s)
        {
            return Encoding.UTF8.GetString(read_bytes(s, read_int(s)));
        }

        public static void write(Stream s, int value)
        {
            s.Write(BitConverter.GetBytes(value), 0, 4);
        }

        /// <summary>
        /// Writes the bytes alone, with no length in front, so the reader must know where they end.
        /// </summary>
        public static void write(Stream s, string text)
        {
            write(s, text, Encoding.UTF8);
        }

        public static void write(Stream s, string text, Encoding encoding)
        {
            var bytes = encoding.GetBytes(text);
            s.Write(bytes, 0, bytes.Length);
        }

        public static void write_string_x1(Stream s, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            // The length must fit in one byte. A string of 200 Chinese characters is 600 UTF-8
            // bytes and is refused.
            if (bytes.Length > 255) throw new ArgumentOutOfRangeException("text");
            s.WriteByte((byte)bytes.Length);
            s.Write(bytes, 0, bytes.Length);
        }

        public static void write_string_x4(Stream s, string text)
        {
            // Null is written as length 0, so the reader gets back an empty string, not null.
            var bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
            write(s, bytes.Length);
            s.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Escapes a string for use inside JSON quotes; the quotes themselves are not added.
        /// </summary>
        public static string json_encode_string(string text)
        {
            var sb = new StringBuilder(text.Length);
            foreach (var c in text)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }
    }
}
