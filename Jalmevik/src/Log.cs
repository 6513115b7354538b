/*
 * Every Write overload funnels into Write(char, LogLevel, string). That method hands the raw text
 * to Forest.xlog at any level, drops anything below WriteLevel, and prefixes a timestamp and a
 * type character. It optionally sends the line as a UDP datagram to a local port, then echoes it
 * to the console unless AppType is Service. Non-service apps stop there for levels below L3. Other
 * messages are appended to a daily per-process file under LogsPath, or to error.log beside the
 * executable when that append fails. AppType is meant to be set at startup, before logging begins.
 */
using System;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Jalmevik
{
    public static class Log
    {
        public enum AppTypeEnum { Unknown = -1, Console, Form, Service }

        #region - Trace -

        private static Socket _udp_tracer_socket = null;
        private static IPEndPoint _udp_tracer_ipep = null;
        /// <summary>
        /// Sequence prefix for UDP datagrams, formatted with at least four digits ("d04"), so 7 is
        /// sent as "0007"; it is guarded by loglock.
        /// </summary>
        private static int _udp_tracer_counter = 0;

        #endregion /- Trace -

        #region - Fileds & Properties -

        private static string __LogsPath = null;
        private static string __TempPath = null;
        /// <summary>
        /// Serialises appends to the log files, while loglock separately guards the UDP socket, its
        /// counter and dbg.log.
        /// </summary>
        private static object __Locker = new object();
        private static object loglock = new object();

        private static AppTypeEnum _appType = AppTypeEnum.Unknown;

        /// <summary>
        /// 获取或设置写日志的最低层级
        /// </summary>
        public static LogLevel WriteLevel { get; set; }

        /// <summary>
        /// 是否使用UdpTracer记录日志
        /// </summary>
        public static bool UseUdpTracer { get; set; }

        /// <summary>
        /// 获取或设置日志的文件路径
        /// </summary>
        public static string LogsPath
        {
            get
            {
                // Resolves lazily to a "logs" folder under Talderex.ModuleDirectoryName, creating
                // the folder on first read and caching the path.
                if (__LogsPath == null)
                {
                    string d = Talderex.ModuleDirectoryName + "\\logs";
                    if (!Directory.Exists(d))
                    {
                        Directory.CreateDirectory(d);
                    }
                    __LogsPath = d;
                }

                return __LogsPath;
            }
            set
            {
                // Null or empty is rejected with DirectoryNotFoundException, and a missing folder
                // is created before the path is accepted.
                if (string.IsNullOrEmpty(value)) throw new DirectoryNotFoundException();
                if (!Directory.Exists(value))
                {
                    Directory.CreateDirectory(value);
                }
                __LogsPath = value;
            }
        }

        /// <summary>
        /// 获取或设置临时文件夹 
        /// </summary>
        public static string TempPath
        {
            get
            {
                if (__TempPath == null)
                {
                    string d = Talderex.ModuleDirectoryName + "\\temp";
                    if (!Directory.Exists(d))
                    {
                        Directory.CreateDirectory(d);
                    }
                    __TempPath = d;
                }

                return __TempPath;
            }
            set
            {
                if (string.IsNullOrEmpty(value)) throw new DirectoryNotFoundException();
                if (!Directory.Exists(value))
                {
                    Directory.CreateDirectory(value);
                }

                __TempPath = value;
            }
        }

        public static AppTypeEnum AppType
        {
            get { return _appType; }
            set { _appType = value; }
        }

        #endregion /- Fileds & Properties -

        public static void Write(string text)
        {
            Write(LogLevel.L0, text);
        }

        public static void Write(string format, params object[] args)
        {
            // string.Format throws FormatException when a placeholder index exceeds the supplied
            // arguments.
            Write(LogLevel.L0, string.Format(format, args));
        }

        public static void Write(LogLevel level, string text)
        {
            Write('-', level, text);
        }

        public static void Write(LogLevel level, string format, params object[] args)
        {
            Write('-', level, string.Format(format, args));
        }

        public static void Write(char type, LogLevel level, string text)
        {
            string tl = text.ToLower();

            if (text.IndexOf("无法连接到远程服务器") >= 0) { Console.WriteLine("aaaa"); }

            // Forwarded before the WriteLevel check, so xlog receives even the messages this log
            // drops.
            Forest.xlog.write(level, text);

            if ((tl.IndexOf("timeout") >= 0) || (tl.IndexOf("无法连接") >= 0)) { Console.WriteLine("aaaaa"); }

            #region 如果不写日志
            if (level < WriteLevel) return;
            #endregion

            DateTime now = DateTime.Now;

            // With type '-', a message "ready" becomes "14:03:07.125 - ready".
            text = now.ToString("HH:mm:ss.fff ") + type + " " + text;

            #region - trace -
            if (UseUdpTracer)
            {
                lock (loglock)
                {
                    // The socket and endpoint are created once, on the first traced message.
                    if (_udp_tracer_socket == null)
                    {
                        _udp_tracer_socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                        _udp_tracer_ipep = new IPEndPoint(IPAddress.Parse("127.0.0.1"), 7777);
                    }
                    try
                    {
                        // A failed UDP send is passed to MsgBox.SaveException and does not stop
                        // the local write.
                        _udp_tracer_socket.SendTo(Encoding.UTF8.GetBytes(_udp_tracer_counter++.ToString("d04") + " " + text + Environment.NewLine), _udp_tracer_ipep);
                    }
                    catch (SocketException ex)
                    {
                        MsgBox.SaveException(ex);
                    }
                }
            }
            #endregion

            // Console, Form and Unknown apps print every admitted message, and only L3 and above
            // also reach the file. A Service writes every admitted message to the file only.
            if (AppType != AppTypeEnum.Service)
            {
                Console.WriteLine(text);
                if (level < LogLevel.L3)
                {
                    return;
                }
            }

            #region 如果没有设定本地日志
            if (LogsPath == null)
            {
                return;
            }
            #endregion

            text = text + Environment.NewLine;

            // One file per day per process: process 4321 writes to LogsPath\sx followed by the
            // six-digit yyMMdd date and ".4321.log".
            string logfile = LogsPath + "\\sx" + now.ToString("yyMMdd") + "." + Process.GetCurrentProcess().Id + ".log";
            try
            {
                lock (__Locker)
                {
                    File.AppendAllText(logfile, text);
                }
            }
            catch (Exception ex)///捕获异常,转存文件夹没权限
            {
                // The fallback error.log sits next to the executable and records a separator line
                // with the time, the failed text, and the exception type and message.
                string ModuleName = Process.GetCurrentProcess().MainModule.FileName;
                string ProcessPath = Path.GetDirectoryName(ModuleName);
                string errtext = "---- " + DateTime.Now.ToString() + " ----\r\n" + text + "\r\n" + ex.GetType().ToString() + ": " + ex.Message;
                lock (__Locker)
                {
                    File.AppendAllText(ProcessPath + "\\error.log", errtext);
                }
            }

        }

        public static void Write(char type, LogLevel level, string format, params object[] args)
        {
            Write(type, level, string.Format(format, args));
        }




        /// <summary>
        /// Appends to dbg.log in the application folder regardless of WriteLevel or AppType,
        /// stamped with the full date and time.
        /// </summary>
        public static void WriteDebugLog(string format, params object[] args)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append('[').Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")).Append("] ");
            sb.AppendFormat(format, args);
            sb.AppendLine();

            lock (loglock)
            {
                File.AppendAllText(NoName.ApplicationPath + @"\dbg.log", sb.ToString());
            }
        }
    }
}
