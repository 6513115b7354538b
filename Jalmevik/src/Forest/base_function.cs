/*
 * Static helpers for a Windows Forms desktop program: INI access through kernel32, system clock
 * and keystroke calls, input checks, code numbering, connection-string building, SQL text
 * rewriting, file and directory utilities, barcode check digits and a self-update launcher. The
 * parameterless GenarateConnectionString overloads read ApplicationPath\ModuleFileName.ini through
 * OptionCarry and hand the values to the OLE DB or ODBC builder; ":"-prefixed credentials are
 * decoded first with SetCryption mode 2. gf_add_where and gf_add_where_union call each other for
 * UNION queries, and they and the table extractors use gf_posdegree's parenthesis counts to find
 * outer-level keywords. The class keeps no fields; its only side effects are on files, the
 * registry-free INI store, the system clock and the running process.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;
using System.Text;
using System.Threading;
using System.Text.RegularExpressions;
using System.Data;
using System.Net;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using p = Jalmevik.NoName;

using System.Net.NetworkInformation;
using System.Configuration.Install;
using MySql.Data.MySqlClient;


namespace Jalmevik.Forest
{
    /// <summary>
    /// Every member is static, so callers use the class name directly and share nothing but the
    /// files, clock and process they act on.
    /// </summary>
    public class base_function
    {

        /// <summary>
        /// Fills a caller-supplied six-byte array with the hardware address for dest; GetMac uses
        /// it with a zero source address.
        /// </summary>
        [DllImport("Iphlpapi.dll")]
        public static extern int SendARP(Int32 dest, Int32 host, byte[] mac, ref Int32 length);
        /// <summary>
        /// Same native entry point, but the hardware address lands in the low six bytes of a 64-bit
        /// integer, which getRemoteMac turns into hex text.
        /// </summary>
        [DllImport("Iphlpapi.dll", EntryPoint = "SendARP")]
        private static extern int SendARPRemote(Int32 dest, Int32 host, ref Int64 mac, ref Int32 length);
        /// <summary>
        /// Turns dotted IPv4 text into the 32-bit form that SendARP expects.
        /// </summary>
        [DllImport("Ws2_32.dll")]
        public static extern Int32 inet_addr(string ip);

        /// <summary>
        /// KeyPress calls this once with flag 0 to press a virtual key and once with flag 2 to
        /// release it.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern void keybd_event(
        uint bVk, //   虚拟键值
        uint bScan, // 0
        long dwFlags, //   0为按下，2为释放
        long dwExtraInfo // 0
        );

        /// <summary>
        /// Writes the digest of source into output; jalmevikMD5 sizes output for 32 characters plus
        /// a terminator.
        /// </summary>
        [DllImport("zgcrypt.dll", CharSet = CharSet.Ansi)]
        public static extern int md5(System.Text.StringBuilder source, System.Text.StringBuilder output);

        /// <summary>
        /// Returns how many characters were copied into lpReturnedString; when the key is missing
        /// the API copies lpDefault instead.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern int GetPrivateProfileString(
                                                          string lpAppName,
                                                          string lpKeyName,
                                                          string lpDefault,
                                                          StringBuilder lpReturnedString,
                                                          int nSize,
                                                          string lpFileName);
        //写INI    
        [DllImport("kernel32")]
        private static extern bool WritePrivateProfileString(
                                                             string lpAppName,
                                                             string lpKeyName,
                                                             string lpString,
                                                             string lpFileName);

        /// <summary>
        /// The struct is passed by reference to the native call, so its fields must already hold
        /// the wanted time before the call.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "SetLocalTime")]
        private static extern bool SetLocalTime(out SYSTEMTIME lpSystemTime);
        /// <summary>
        /// Eight 16-bit fields in this exact order mirror the native SYSTEMTIME layout; reordering
        /// or widening any of them would hand the clock call misplaced values.
        /// </summary>
        private struct SYSTEMTIME
        {
            public ushort wYear;
            public ushort wMonth;
            public ushort wDayOfWeek;
            public ushort wDay;
            public ushort wHour;
            public ushort wMinute;
            public ushort wSecond;
            public ushort wMilliseconds;
        }

        public static string ProFileString(string filename, string section, string key)
        {
            // Missing keys yield string.Empty because the default passed down is empty.
            return ProFileString(filename, section, key, string.Empty);
        }

        public static string ProFileString(string filename, string section, string key, string sDefault)
        {
            // Values longer than the buffer come back cut to 255 characters, since the native call
            // truncates to fit nSize.
            int bufferSize = 256;
            StringBuilder strTempValue = new StringBuilder(bufferSize);
            string strReturn = string.Empty;
            // A zero count covers both an empty stored value and a missing key with an empty
            // default, and both give string.Empty; a non-empty default is copied by the API and
            // returned here.
            if (GetPrivateProfileString(section, key, sDefault, strTempValue, bufferSize, filename) != 0)
            {
                strReturn = strTempValue.ToString();
            }
            return strReturn;
        }
        public static bool SetProFileString(string filename, string section, string key, string sValue)
        {
            // Returns the native success flag; the file is created by the API when it does not
            // exist yet.
            return WritePrivateProfileString(section, key, sValue, filename);
        }

        // 模拟键盘回予key键  

        public static void KeyPress(string key)
        {
            try
            {

                // Matching is case-insensitive; a name other than these three does nothing, and
                // any exception is swallowed so the caller never sees a failure.
                switch (key.ToLower())
                {
                    case "tab":
                        SendKeys.Send("{Tab}");
                        break;
                    case "shift+tab":
                        // Shift (0x10) is pressed first and released last so it stays held while
                        // Tab (0x9) is pressed and released, giving Shift+Tab.
                        keybd_event(0x10, 0, 0, 0);
                        keybd_event(0x9, 0, 0, 0);
                        keybd_event(0x9, 0, 2, 0);
                        keybd_event(0x10, 0, 2, 0);
                        break;
                    case "down":
                        // 0x28 is the virtual key for the down arrow, pressed and released in one
                        // call pair.
                        keybd_event(0x28, 0, 0, 0);
                        keybd_event(0x28, 0, 2, 0);
                        break;
                }
            }
            catch
            {
            }
        }

        public static string jalmevikMD5(string as_source)
        {
            StringBuilder input = new StringBuilder();
            input.Append(as_source);
            // Capacity 33 leaves room for a 32-character digest and its terminator; Substring
            // below throws if the native call wrote fewer than 32 characters.
            StringBuilder outputStr = new StringBuilder(33);
            md5(input, outputStr);
            return outputStr.ToString().Substring(0, 32);
        }


        public static bool SetDateTime(DateTime dt)
        {
            SYSTEMTIME st;
            st = new SYSTEMTIME();
            st.wYear = Convert.ToUInt16(dt.Year);
            st.wMonth = Convert.ToUInt16(dt.Month);
            st.wDay = Convert.ToUInt16(dt.Day);
            // DayOfWeek is an enum counting from Sunday as 0, so the cast gives 0..6 without
            // further mapping.
            st.wDayOfWeek = Convert.ToUInt16(dt.DayOfWeek);
            st.wHour = Convert.ToUInt16(dt.Hour);
            st.wMinute = Convert.ToUInt16(dt.Minute);
            st.wSecond = Convert.ToUInt16(dt.Second);
            st.wMilliseconds = Convert.ToUInt16(dt.Millisecond);

            try
            {
                // Returns the native result, so a refused clock change shows up as false rather
                // than an exception.
                return SetLocalTime(out st);
            }
            catch
            {
                return false;
            }
        }
        public static bool SetDateTime(string as_date)
        {
            // Dots are turned into dashes so yyyy.MM.dd input parses like yyyy-MM-dd; a parse
            // failure throws here, since only SetDate and SetTime catch it.
            DateTime dt = DateTime.Parse(as_date.Replace('.', '-'));
            return SetDateTime(dt);
        }

        //设置系统日期
        public static bool SetDate(string ad_date)
        {
            string ls_dt = string.Empty;
            try
            {
                // Keeps the date from the input and the current time of day, then goes through the
                // string overload so the clock changes in one call.
                ls_dt = DateTime.Parse(ad_date.Replace('.', '-')).ToString("yyyy-MM-dd") + " " + DateTime.Now.ToString("HH:mm:ss");
                return SetDateTime(ls_dt);
            }
            catch
            {
                return false;
            }
        }

        //设置系统时间
        public static bool SetTime(string as_time)
        {
            string ls_dt = string.Empty;
            try
            {
                // Joins today's date with the given time text, e.g. "08:30" becomes today at
                // 08:30:00.
                ls_dt = DateTime.Now.ToString("yyyy-MM-dd") + " " + as_time;

                // Parsing here first means a bad time string lands in the catch and returns false
                // before the clock is touched.
                DateTime dt = DateTime.Parse(ls_dt);
                return SetDateTime(ls_dt);
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Accepts unsigned decimal text: digits with at most one dot, where either side may be
        /// empty ("12", "12.5", ".5", "12."). Signs, exponents, a second dot and inner spaces all
        /// fail.
        /// </summary>
        public static bool IsNumber(string str)
        {
            int pos1 = 0;
            string zheng = string.Empty;
            string xiao = string.Empty;
            string patter = "^\\d*$";
            
            // Blank or all-space input is rejected; leading or trailing spaces on other input are
            // not trimmed, so " 1" fails the digit pattern.
            if (str.Trim() == string.Empty)
                return false;

            if (str.Trim() == ".")
                return false;
            
            pos1 = str.IndexOf(".");
            if (pos1 == 0)
            {
                // A leading dot gets a zero prefix so ".5" splits into "0" and "5" like "0.5".
                str = "0" + str;
                pos1 = 1;
            }
            
            if (pos1 >= 1)
            {
                zheng = str.Substring(0, pos1);
                xiao = str.Substring(pos1 + 1);
            }
            else
            {
                // With no dot the whole text is checked as the fraction side, and "0" stands in
                // for the integer side so it always matches.
                zheng = "0";
                xiao = str;
            }
            return Regex.IsMatch(zheng, patter) && Regex.IsMatch(xiao, patter);
        }


        public static bool IsDateTime(string str)
        {
            // Dots become dashes first, so dotted dates count as valid; parsing follows the
            // current culture.
            str = str.Replace(".", "-");
            try
            {
                DateTime dt = DateTime.Parse(str);
            }
            catch 
            {
                return false;
            }
            return true;
        }

        public static bool IsEmailAddress(string ls_email)
        {
            // Local part is word characters, dashes and dots; the domain is either a bracketed
            // three-octet prefix or dot-ended labels, then 2 to 4 letters or 1 to 3 digits, with
            // an optional closing bracket.
            string patter = @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$";
            Regex reg = new Regex(patter);
            return reg.IsMatch(ls_email);
        }

        public static bool IsMobilePhone(string input)
        {
            // Exactly eleven digits starting with 1.
            Regex regex = new Regex("^1\\d{10}$");
            return regex.IsMatch(input);
        }

        public static bool IsIpAddress(string ls_ip)
        {
            string[] ss = ls_ip.Split('.');
            // Needs exactly four dot-separated parts, so "1.2.3" and "1.2.3.4.5" fail.
            if (ss.Length != 4) return false;

            foreach (string s in ss)
            {
                try
                {
                    // int.Parse takes a sign and surrounding spaces, so parts like " 7" or "+7"
                    // pass; an empty part throws and gives false.
                    int x = int.Parse(s);
                    if (x > 255 || x < 0) return false;
                }
                catch
                {
                    return false;
                }
            }

            return true;
        }

        // 取下一个编码
        public static string GetNextBillid(string billid)
        {
            int pos = 0;
            int a = 0;
            string ls_next = string.Empty;

            // pos ends up one past the last non-digit character, so billid[pos..] is the trailing
            // digit run; a dot counts as non-digit because IsNumber(".") is false.
            for (int j = 0; j < billid.Length; j++)
            {
                if (!IsNumber(billid.Substring(j, 1)))
                {
                    pos = j + 1;
                }

            }

            // The trailing digits must exist and fit in an int; with none, int.Parse of an empty
            // string throws.
            a = int.Parse(billid.Substring(pos)) + 1;
            ls_next = "0000000000" + a.ToString();
            // Keeps the old digit width by taking the rightmost digits of a zero-padded number:
            // "AB0099" gives pos 2, a = 100, "0100", so "AB0100". A width overflow wraps, e.g.
            // "A99" becomes "A00".
            ls_next = ls_next.Substring(ls_next.Length - (billid.Length - pos));
            if (pos > 0)
            {
                billid = billid.Substring(0, pos) + ls_next;
            }
            else
            {
                billid = ls_next;
            }

            return billid;
        }

        public static bool ping(string ip)
        {
            Ping pingSender = new Ping();

            PingOptions options = new PingOptions();
            // DontFragment keeps the ten-byte payload in one unfragmented packet; the reply must
            // arrive within 1000 ms.
            options.DontFragment = true;
            string data = "Test Data!";
            byte[] buffer = Encoding.ASCII.GetBytes(data);
            int timeout = 1000;
            PingReply reply = null;
            try
            {
                // Exceptions from Send, such as a name that cannot be resolved, count as
                // unreachable.
                reply = pingSender.Send(ip, timeout, buffer, options);
            }
            catch
            {
                return false;
            }
            if (reply.Status == IPStatus.Success) return true; else return false;
        }

        //生成数据库连接字符串
        public static string GenarateOdbcConnectionString()
        {
            string lls_ini = NoName.ApplicationPath + "\\" + NoName.ModuleFileName + ".ini";
            // Forces the ODBC-style builder whatever ConnectionType the INI holds.
            return GenarateConnectionString(lls_ini, "Main","ODBC");
        }

        public static string GenarateConnectionString()
        {
            string lls_ini = NoName.ApplicationPath + "\\" + NoName.ModuleFileName + ".ini";
            return GenarateConnectionString(lls_ini);
        }
        public static string GenarateConnectionString(string iniFile)
        {
            return GenarateConnectionString(iniFile, "Main");
        }
        public static string GenarateConnectionString(string iniFile, string setion)
        {
            return GenarateConnectionString(iniFile, setion, "");
        }

        public static string GenarateConnectionString(string iniFile, string setion, string as_ConnectionType)
        {
            OptionCarry o = new OptionCarry(iniFile);
            string DBMS = o.GetString(setion, "DBMS");
            // The Server key wins; ServerName is read only as its fallback value.
            string ServerName = o.GetString(setion, "Server", o.GetString(setion, "ServerName"));
            string DataBase = o.GetString(setion, "Database", "wumis");
            string LogId = o.GetString(setion, "LogID", "sa");
            string LogPass = o.GetString(setion, "LogPass", "<default-password>");
            string DBPram = o.GetString(setion, "DBParm");
            string ServerIP = o.GetString(setion, "ServerIP");
            string ServerPort = o.GetString(setion, "ServerPort");
            string ls_ConnectionType = o.GetString(setion, "ConnectionType", "OLEDB");
            string ls_driver = o.GetString(setion, "Driver", "");

            // A non-empty argument overrides the ConnectionType key, which itself defaults to
            // OLEDB.
            if (as_ConnectionType != string.Empty) ls_ConnectionType = as_ConnectionType;

            // Only "OLEDB" (any case) picks the OLE DB builder; every other value, including
            // "ODBC", goes to the driver-based builder.
            switch (ls_ConnectionType.ToUpper())
            {
                case "OLEDB":
                    return GenarateOleDbConnectionString(ls_driver, DBMS, ServerName, DataBase, LogId, LogPass, DBPram, ServerIP, ServerPort);
                default:
                    return GenarateConnectionString(ls_driver, DBMS, ServerName, DataBase, LogId, LogPass, DBPram, ServerIP, ServerPort);
            }
        }
        public static string GenarateConnectionString(string DBMS, string ServerName, string Database, string Logid, string LogPass, string DBParm)
        {
            return GenarateConnectionString(DBMS, ServerName, Database, Logid, LogPass, DBParm, "", "");
        }

        public static string GenarateConnectionString(string DBMS, string ServerName, string Database, string Logid, string LogPass, string DBParm, string ServerIP, string ServerPort)
        {
            // An empty driver lets each DBMS branch fall back to its built-in driver name.
            return GenarateConnectionString("", DBMS, ServerName, Database, Logid, LogPass, DBParm, ServerIP, ServerPort);
        }

        /// <summary>
        /// 构造连接字符串
        /// </summary>
        /// <returns></returns>
        public static string GenarateConnectionString(string Driver, string DBMS, string ServerName, string Database, string Logid, string LogPass, string DBParm, string ServerIP, string ServerPort)
        {
            // An empty DBMS means nothing is configured, so callers get an empty string instead of
            // a partial string.
            if (DBMS == string.Empty)
                return string.Empty;
            string cs = string.Empty;
            // A ":" prefix on LogID marks both LogID and LogPass as encoded; the first character
            // of each is dropped and the rest decoded with SetCryption mode 2.
            if (Logid.StartsWith(":"))
            {
                Logid = SetCryption("", Logid.Substring(1), 2);
                LogPass = SetCryption("", LogPass.Substring(1), 2);
            }
            // The branch is chosen by the first three characters, upper-cased, so "mssql" and
            // "MSSQL2008" both hit "MSS"; a DBMS shorter than three characters throws, and an
            // unknown prefix returns an empty string.
            switch (DBMS.Substring(0, 3).ToUpper())
            {
                case "SYC":
                    cs = "Driver={Sybase System 11};Srvr=" + ServerName + ";database=" + Database + ";uid=" + Logid + ";pwd=" + LogPass;
                    break;
                case "ASE":
                    // ServerIP is used when set, otherwise ServerName; the port defaults to 5000.
                    cs = "Driver={" + (Driver == string.Empty ? "SYBASE ASE ODBC Driver" : Driver) + "};NetworkAddress=" + (ServerIP == string.Empty ? ServerName : ServerIP) + "," + (ServerPort == string.Empty ? "5000" : ServerPort) + ";Db=" + Database + ";Uid=" + Logid + ";Pwd=" + LogPass;
                    break;
                case "MSS":
                    cs = "Driver={SQL Server};Server=" + ServerName + ";Database=" + Database + ";Uid=" + Logid + ";Pwd=" + LogPass;
                    break;
                case "ASA":
                    // Host and port go into the LINKS tcpip clause as given, even when empty.
                    cs = "Driver={" + (Driver == string.Empty ? "SQL Anywhere 11" : Driver) + "};ENG=" + ServerName + ";DBN=" + Database + ";LINKS=tcpip(host=" + ServerIP + ";port=" + ServerPort + ";DOBROADCAST=NONE);Uid=" + Logid + ";Pwd=" + LogPass + ";log=";
                    break;
                case "ODBC":
                case "ODB":
                    // ServerName is used as the data source name; Database is not part of this
                    // form.
                    cs = "DSN=" + ServerName + ";Uid=" + Logid + ";Pwd=" + LogPass;
                    break;
                case "MYSQL":
                case "MYS":
                case "MAR":
                case "MARIADB":
                     // ServerPort is written even when empty, and the driver name comes only from
                     // the Driver key.
                     cs = "DRIVER={" + Driver + "}; SERVER=" +ServerName +";DATABASE=" +Database +";UID=" +Logid +";PWD=" +LogPass +";PORT=" + ServerPort + ";OPTION=67108864; ";
                     break;
            }
            return cs;
        }

        public static string GenarateOleDbConnectionString(string Driver, string DBMS, string ServerName, string Database, string Logid, string LogPass, string DBParm, string ServerIP, string ServerPort)
        {
            if (DBMS == string.Empty)
                return string.Empty;
            string cs = string.Empty;

            // Unlike the ODBC builder, the whole DBMS string is matched, upper-cased, so "MSSQL",
            // "SQLSERVER" and "MSS" all pick the same provider; unmatched values return an empty
            // string.
            switch (DBMS.ToUpper())
            {
                case "MYSQL":
                case "MARIADB":
                case "MariaDB":
                    // Pooling is turned off, so each connection opens a fresh session.
                    cs = "Data Source=" + ServerName + ";Port=" + ServerPort + ";User ID=" + Logid + ";pooling=no;" + "Password=" + LogPass + ";"+"Database=" + Database;
                    break;
                case "MSSQL":
                case "SQLSERVER":
                case "MSS":
                    cs = "Provider=SQLOLEDB;Server=" + ServerName + ";uid=" + Logid + ";pwd=" + LogPass + ";database=" + Database;
                    break;
                case "ASE":
                    // Falls back to ServerName, port 5000 and user "sa" when the matching setting
                    // is empty.
                    cs = "Data Source=" + (ServerIP==string.Empty? ServerName:ServerIP) + ";database="+ Database+ ";charset=cp850;Port="+ (ServerPort==string.Empty? "5000":ServerPort)   +";UID="+(Logid==string.Empty? "sa":Logid)+";PWD=" + LogPass;
                    break;
                case "SYBASE":
                case "SYC":
                    cs = "Provider=" + (Driver == string.Empty ? "Sybase.ASEOLEDBProvider" : Driver) + ";Data Source=" + ServerName + ";Initial Catalog=" + Database + ";User ID=" + Logid + ";Password=" + LogPass;
                    break;
                case "SQLite":
                case "SQLITE":
                    // DBParm holds the SQLite file path; without it the result stays empty.
                    if (DBParm != string.Empty)
                        cs = string.Format("data source={0}", DBParm);
                    break;
                case "ASE1":
                case "SYBASE1":
                case "SYC1":
                    // The "1"-suffixed names give a second provider string form with a fixed
                    // provider name and no Driver override.
                    cs = "Provider=Sybase ASE OLE DB Provider;" + "DataSource=" + ServerName + ";" + "User ID=" + Logid + ";" + "Password=" + LogPass + ";" + "database=" + Database;
                    break;
            }
            return cs;
        }

         //删除一个目录
        public static bool DeleteDirectory(string ls_path)
        {
            // A missing directory counts as already deleted.
            if (!Directory.Exists(ls_path)) return true;
            string[] ls_paths = Directory.GetDirectories(ls_path);
            foreach (string s in ls_paths)
            {
                // Children are emptied first because Directory.Delete without recursion fails on a
                // non-empty folder.
                DeleteDirectory(s);
            }
            string[] ls_filess = Directory.GetFiles(ls_path);
            foreach (string ls_file in ls_filess)
            {
                // Clearing attributes lets read-only files be deleted; any other I/O error
                // propagates to the caller.
                File.SetAttributes(ls_file, FileAttributes.Normal);
                File.Delete(ls_file);
            }

            Directory.Delete(ls_path);
            return true;
        }
        // 取文件长度
        public static long GetFileLength(string FileName)
        {
            FileInfo fi = new FileInfo(FileName);
            // FileInfo.Length throws when the file does not exist.
            return fi.Length;
        }
        //取文件信息
        public static zgFile GetFileInfo(string FileName)
        {
            zgFile zf = new zgFile();
            zf.Fullname = FileName;
            // File paths get a trailing backslash after their folder, while a directory path keeps
            // its parent folder with no trailing separator.
            zf.path = (Path.GetDirectoryName(zf.Fullname) + (Directory.Exists(FileName) ? string.Empty : "\\")).Replace(Path.DirectorySeparatorChar, '\\');
            zf.FileName = Path.GetFileName(FileName);
            zf.extension = Path.GetExtension(FileName);
            zf.WithoutExtension = Path.GetFileNameWithoutExtension(FileName);
            zf.Name = zf.WithoutExtension;
            if (File.Exists(FileName))
            {
                FileInfo fi = new FileInfo(FileName);
                zf.CreateTime = fi.CreationTime;
                zf.moditime = fi.LastWriteTime;
                zf.FileSize = fi.Length;
            }
            else
            {
                // Missing files get a fixed placeholder time and keep the default size of zero.
                zf.CreateTime = DateTime.Parse("1990-01-01");
                zf.moditime = DateTime.Parse("1990-01-01");
            }
            // The extension check is case-sensitive, so "APP.EXE" reports "0.0" like any
            // non-binary file.
            if ((zf.extension == ".exe" || zf.extension == ".dll" || zf.extension == ".com") && File.Exists(FileName))
            {
                FileVersionInfo vi = FileVersionInfo.GetVersionInfo(FileName);
                zf.Version = vi.FileVersion;
            }
            else
            {
                zf.Version = "0.0";
            }
            return zf;
        }

        /// <summary>
        /// 获取Mac地址
        /// </summary>
        /// <returns></returns>
        public static string GetMac()
        {
            // The local address comes from a DNS lookup of the machine name, so an empty result
            // from that lookup yields an empty MAC.
            string ip = GetLocalIPAddress();
            return GetMac(ip);
        }
        
        public static string GetMac(string ip)
        {
            try
            {
                if (ip == string.Empty)
                {
                    return string.Empty;
                }
                byte[] mac = new byte[6];
                Int32 ldest = inet_addr(ip);
                Int32 llen = 6;
                // The native return code is not checked; if no address is written the array stays
                // zeroed and the text is "00-00-00-00-00-00".
                SendARP(ldest, 0, mac, ref llen);
                // BitConverter writes uppercase hex pairs joined by dashes, e.g.
                // "00-1A-2B-3C-4D-5E".
                return BitConverter.ToString(mac, 0, 6);
            }
            catch
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// 获取远程电脑Mac地址
        /// </summary>
        /// <param name="remoteIP">远程电脑的IP</param>
        /// <returns></returns>
        public static string getRemoteMac(string remoteIP)
        {
            string localip = "127.0.0.1";
            Int32 ldest = inet_addr(remoteIP);
            Int32 lhost = inet_addr(localip);
            string macinfo = String.Empty;

            string rtnmac = String.Empty;
            try
            {
                Int64 macl = 0;
               
                int llen = 6;
                // The six address bytes land in the low end of the integer in wire order, so the
                // first byte is the least significant one.
                SendARPRemote(ldest, 0, ref macl, ref llen);
                // Hex of the 64-bit value, left-padded to twelve digits so each byte has two
                // characters.
                macinfo = Convert.ToString(macl, 16).PadLeft(12, '0');
                // Pairs are read from the right to restore wire order: 0x5E4D3C2B1A00 gives
                // "5e4d3c2b1a00", and j = 5 down to 0 yields "00-1A-2B-3C-4D-5E" after
                // upper-casing.
                for (int j = 5; j >= 0; j--)
                {
                    rtnmac = rtnmac + macinfo.Substring(j * 2, 2) + (j == 0 ? string.Empty : "-");
                }
                rtnmac = rtnmac.ToUpper();
            }
            catch (Exception err)
            {

                Console.WriteLine("Error:{0}", err.Message);
                // Failures return "0" instead of an empty string.
                rtnmac = "0";
            }
            return rtnmac;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="ls_op_code"></param>
        /// <param name="as_keyword"></param>
        /// <param name="ai_operation_type">-1 加密 2 解密</param>
        /// <returns></returns>
        public static string SetCryption(string ls_op_code, string as_keyword, int ai_operation_type)
        {
            int li_len = 0;
            int i = 0;
            string ls_return = string.Empty;
            long ll_intters = 0;
            Random so_random = new Random();
            int random = so_random.Next(1, 32767);
            int ran = so_random.Next(1, 32767);
            byte[] bytes = null;
            // Mode -1 gives a one-way numeric sum, mode 2 decodes text, and any other mode returns
            // an empty string.
            switch (ai_operation_type)
            {
                case -1:
                    // The shorter of the two strings is padded with '\0', which adds nothing to
                    // the sum.
                    li_len = as_keyword.Length > ls_op_code.Length ? as_keyword.Length : ls_op_code.Length;
                    for (i = 0; i < li_len; i++)
                    {
                        char keyword = i < as_keyword.Length ? as_keyword[i] : '\0';
                        char conde = i < ls_op_code.Length ? ls_op_code[i] : '\0';
                        // Each position adds its characters times 333 and 199, scaled by the
                        // 1-based position: keyword "AB" with empty code gives 65*333*1 + 66*333*2
                        // = 65601.
                        ll_intters += (keyword) * 333 * (i + 1) + (conde) * 199 * (i + 1);
                    }
                    ls_return = ll_intters.ToString();
                    break;
                case 2:
                    // Bytes come from the system ANSI code page, so decoding depends on the
                    // machine's locale settings.
                    bytes = System.Text.Encoding.Default.GetBytes(as_keyword);
                    li_len = bytes.Length;
                    for (i = 0; i < li_len; i += 2)
                    {
                        // Only even-index bytes are used; the k-th of them (k from 0) becomes
                        // character 256 + k - byte, e.g. byte 190 at index 0 gives 66, 'B'.
                        ls_return += ((char)(255 - bytes[i] + (i + 1) / 2 + 1)).ToString();
                    }
                    break;
            }
            return ls_return;
        }

        public static string get_keyPress(string as_source)
        {
            string ls_g = string.Empty;
            string ls_odd = string.Empty;
            string ls_even = string.Empty;
            string ls_value = string.Empty;
            int i = 0;
            int total = 0;
            ls_odd = "";
            ls_even = "";
            total = 0;
            i = 0;
            // Keeps only the digits of the input in order; dashes, letters and dots are dropped.
            while (i < as_source.Length)
            {
                ls_value = as_source.Substring(i, 1);
                if (!IsNumber(ls_value))
                {
                }
                else
                    ls_g = ls_g + ls_value;
                i++;
            }

            as_source = ls_g;

            // The last digit is the check digit and is left out of the body; an input with no
            // digits makes this Substring throw.
            ls_g = ls_g.Substring(0, ls_g.Length - 1);
            for (i = 0; i < ls_g.Length; i++)
            {
                ls_value = ls_g.Substring(i, 1);
                total = total + Int32.Parse(ls_value);
                // Digits at 1-based odd positions are appended in order, digits at even positions
                // are prepended, so the even ones end up reversed.
                if ((i + 1) % 2 == 1)
                {
                    ls_odd = ls_odd + ls_value;
                }
                else
                {
                    ls_even = ls_value + ls_even;
                }
            }
            ls_value = ls_g.Substring(ls_g.Length - 1);

            // The body's digit sum mod 10 must equal the check digit: "12340" has body "1234", sum
            // 10, check 0, and returns "13" + "42" = "1342"; a mismatch returns an empty string.
            if ((total % 10) != Int32.Parse(as_source.Substring(as_source.Length - 1)))
            {
                ls_g = string.Empty;
            }
            else
            {
                ls_g = ls_odd + ls_even;
            }
            return ls_g;
        }

        public static int gf_posdegree(string as_str1, string as_str2)
        {

            Int32 li_len;

            int li_pos = 0;
            int as_return = 0;
            // Either string empty means no occurrences.
            if ((as_str1 == "" || as_str1 == string.Empty) || (as_str1 == "" || as_str1 == string.Empty) || as_str2 == "" || as_str2 == string.Empty)
            {
                return 0;
            }

            li_len = as_str2.Length;
            // Only as_str1 is lower-cased, so as_str2 must already be lower case to match letters.
            li_pos = as_str1.ToLower().IndexOf(as_str2);

            while (li_pos >= 0)
            {
                as_return = as_return + 1;
                // Searching resumes after the whole match, so occurrences never overlap: "aaa"
                // holds "aa" once, and "a(b)(c" holds "(" twice.
                as_str1 = as_str1.Substring(li_pos + li_len, as_str1.Length - li_pos - li_len);
                li_pos = as_str1.ToLower().IndexOf(as_str2);
            }
            return as_return;
        }
        public static List<string> gf_secdegree(string as_str1, string as_str2)
        {
            List<string> ls_result = new List<string>();
            string as_return = string.Empty;
            // The same fixed text is put on both ends so the first and last split pieces are never
            // empty, which closes runs of as_str2 at the very start or end.
            as_str1 = "qrfdgfhgfftrytytyuuytuyghhfhfghf" + as_str1 + "qrfdgfhgfftrytytyuuytuyghhfhfghf";

            string[] lss = { as_str2 };
            // Consecutive separators split into empty pieces; each empty piece adds one more
            // as_str2 to the pending run.
            string[] arr = as_str1.Split(lss, StringSplitOptions.None);
            for (int i = 0; i < arr.Length; i++)
            {
                if (arr[i] == string.Empty) as_return += as_str2;
                // A non-empty piece ends a run, so the list holds each maximal run of as_str2 in
                // order: "a--b-c" with "-" gives ["--", "-"].
                if (arr[i] != string.Empty && i > 0)
                {
                    as_return += as_str2;
                    ls_result.Add(as_return);
                    as_return = string.Empty;
                }
            }
            return ls_result;
        }
        //为SQL最后位置加where,void设定为-1
        public static string gf_add_where_union(string as_sql, string as_where,  int ai_part)
        {
            string ls_s_return = string.Empty;
            string[] lstr_s = new string[1];
            lstr_s[0] = "union all";
            // "union all" is tried first so its "all" is not left behind as part of the next
            // branch; the split is case-sensitive, which is why gf_add_where lower-cases union
            // before calling here.
            string[] lstr_union = as_sql.Split(lstr_s, StringSplitOptions.None);
            if (lstr_union.Length == 1)
            {
                lstr_s = new string[1];
                lstr_s[0] = "union";
                lstr_union = as_sql.Split(lstr_s, StringSplitOptions.None);
            }
            
            if (lstr_union.Length > 1) //存在union
            {
                as_sql = "";
                for (int li_n = 0; li_n < lstr_union.Length; li_n++)
                {
                    // ai_part 0 adds the condition to every branch; n adds it only to the n-th
                    // branch counted from 1, and a value matching no branch leaves them all
                    // unchanged.
                    if (ai_part == 0 || ai_part == li_n + 1)
                    {
                        ls_s_return = gf_add_where(lstr_union[li_n], as_where);
                    }
                    else
                    {
                        ls_s_return = lstr_union[li_n];
                    }
                    if (li_n < lstr_union.Length - 1)
                    {
                        // Branches are joined again with the separator on its own line, so branch
                        // text is kept while the whitespace around the keyword changes.
                        as_sql = as_sql + ls_s_return + "\r\n" + lstr_s[0] + "\r\n";
                    }
                    else
                    {
                        as_sql += ls_s_return;
                    }
                }
            }
            else
            {
                as_sql = gf_add_where(as_sql, as_where);
            }
            return as_sql;
        }
        //为SQL最后位置加where
        public static string gf_add_where(string as_sql, string as_where)
        {
            int li_pos;
            int li_len;
            string as_return = "";
            int i;

            // Both inputs are trimmed, and an empty condition returns the SQL unchanged.
            as_sql = as_sql.Trim();
            as_where = as_where.Trim();

            if (as_where == "" || as_where == string.Empty)
            {
                return as_sql;
            }
            // Lower-casing union and putting it on its own line lets gf_add_where_union's
            // case-sensitive split find it.
            as_sql = Regex.Replace(as_sql, "union", "\r\nunion\r\n", RegexOptions.IgnoreCase);
            //检测union
            li_pos = as_sql.ToLower().IndexOf("union");
            if (li_pos >= 0) //存在union
            {
                as_sql = gf_add_where_union(as_sql, as_where, 0);
                return as_sql;
            }

            as_where = as_where.Trim();

            // Leading and trailing "and" are cut so the condition can be joined with its own
            // "and"; the condition must be at least three characters long or Substring throws.
            if (as_where.ToLower().Substring(0, 3) == "and")
            {
                as_where = as_where.Substring(3, as_where.Length - 3);
            }
            as_where = as_where.Trim();

            if (as_where.ToLower().Substring(as_where.Length - 3, 3) == "and")
            {
                as_where = as_where.Substring(0, as_where.Length - 3);
            }


            // Parentheses keep any "or" in the new condition from mixing with the existing one.
            as_where = " ( " + as_where + " ) ";

            //第一个where
            li_pos = as_sql.ToLower().IndexOf("where");
            while (li_pos >= 0)
            {
                // An outer-level keyword has as many ")" as "(" after it; inside a subquery the
                // enclosing ")" still follows, so the counts differ and the search moves on.
                int li_right = gf_posdegree(as_sql.Substring(li_pos, as_sql.Length - li_pos), ")");
                int li_left = gf_posdegree(as_sql.Substring(li_pos, as_sql.Length - li_pos), "(");
                if (li_right == li_left) //where前面无括号,就是外层where
                {
                    //原条件到外层group by/order by/limit为止,加括号,其中的or才不越过新条件
                    li_len = as_sql.Length;
                    // Matches come in text order, so the first outer-level group by, order by or
                    // limit after the where sets the end of the old condition.
                    foreach (Match lm in Regex.Matches(as_sql, @"\b((group|order)\s+by|limit)\b", RegexOptions.IgnoreCase))
                    {
                        i = lm.Index;
                        if (i > li_pos && i < li_len && gf_posdegree(as_sql.Substring(i), ")") == gf_posdegree(as_sql.Substring(i), "(")) li_len = i;
                    }
                    // "select * from t where a=1 or b=2 order by c" with "x=3" becomes "select *
                    // from t where ( x=3 ) and ( a=1 or b=2 ) order by c", with extra spaces.
                    as_return = as_sql.Substring(0, li_pos) + " where " + as_where + " and ( " + as_sql.Substring(li_pos + 5, li_len - li_pos - 5) + " ) " + as_sql.Substring(li_len);
                    return as_return;
                }
                // Starting the next search inside the current match moves past this "where"
                // without skipping a later one.
                li_pos = as_sql.ToLower().IndexOf("where", li_pos + 4);
            }

            //第一个group by
            li_pos = as_sql.ToLower().IndexOf("group");
            while (li_pos >= 0)
            {
                int li_right = gf_posdegree(as_sql.Substring(li_pos, as_sql.Length - li_pos), ")");
                int li_left = gf_posdegree(as_sql.Substring(li_pos, as_sql.Length - li_pos), "(");
                if (li_right == li_left) //where前面无括号,就是外层where
                {
                    // With no outer where, the condition goes in front of the outer group by,
                    // which must follow the where clause.
                    as_return = as_sql.Substring(0, li_pos) + " where " + as_where + as_sql.Substring(li_pos, as_sql.Length - li_pos);
                    return as_return;
                }
                li_pos = as_sql.ToLower().IndexOf("group", li_pos + 4);
            }

            //第一个order by
            li_pos = as_sql.ToLower().IndexOf("order  ");
            while (li_pos >= 0)
            {
                // Runs of spaces after "order" are cut to one, so "order   by" becomes "order by"
                // and the search below finds it.
                as_sql = Regex.Replace(as_sql, "order  ", "order ", RegexOptions.IgnoreCase);
                li_pos = as_sql.ToLower().IndexOf("order  ");
            }
            li_pos = as_sql.ToLower().IndexOf("order by");
            while (li_pos >= 0)
            {
                int li_right = gf_posdegree(as_sql.Substring(li_pos, as_sql.Length - li_pos), ")");
                int li_left = gf_posdegree(as_sql.Substring(li_pos, as_sql.Length - li_pos), "(");
                if (li_right == li_left) //where前面无括号,就是外层where
                {
                    as_return = as_sql.Substring(0, li_pos) + " where " + as_where + as_sql.Substring(li_pos, as_sql.Length - li_pos);
                    return as_return;
                }
                li_pos = as_sql.ToLower().IndexOf("order by", li_pos + 4);
            }

            //其他情况
            return as_sql + " where " + as_where;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="as_sql"></param>
        /// <param name="as_tbname"></param>
        /// <returns></returns>
        public static int uf_get_sqltable(string as_sql, ref List<string> as_tbname)
        {
            string ls_value = string.Empty;
            // Works on lower-cased text, so the names added to the list are lower case.
            as_sql = as_sql.ToLower();

            //处理where
            //先看前面有没括号
            int li_pos = as_sql.IndexOf("where");
            while (li_pos >= 0)
            {
                int li_right = gf_posdegree(as_sql.Substring(li_pos, as_sql.Length - li_pos), ")");
                int li_left = gf_posdegree(as_sql.Substring(li_pos, as_sql.Length - li_pos), "(");
                if (li_right == li_left) //where前面无括号,就是外层where
                {
                    break;
                }
                li_pos = as_sql.IndexOf("where", li_pos + 4);
            }
            // Cutting at the outer where keeps commas and words of the condition out of the table
            // list.
            if (li_pos >= 0) as_sql = as_sql.Substring(0, li_pos);

            // The last "from" before the where is taken as the outer from clause.
            li_pos = as_sql.LastIndexOf("from");
            if (li_pos < 0) return 0;
            as_sql = as_sql.Substring(li_pos + 4).Trim();
            li_pos = as_sql.IndexOf("order by");
            if (li_pos > 0) as_sql = as_sql.Substring(0, li_pos);

            li_pos = as_sql.IndexOf("group by");
            if (li_pos > 0) as_sql = as_sql.Substring(0, li_pos);

            string[] ls_a = new string[1];
            ls_a[0] = ",";
            string[] ls_sep = as_sql.Split(ls_a, StringSplitOptions.None);


            foreach (string s in ls_sep)
            {
                as_sql = s.Trim();  //去掉前部空格
                string[] ls_se;
                ls_se = as_sql.Split(' ');
                // The last word of each comma piece is kept, so an alias wins over the table name:
                // "t1 x, t2" adds "x" and "t2".
                ls_value = ls_se[ls_se.Length - 1].Trim();
                if (ls_value == string.Empty) continue;

                as_tbname.Add(ls_value);
            }
            // Names are appended to the caller's list, so the count includes anything it held
            // before.
            return as_tbname.Count;
        }

        /// <summary>
        /// 提取SQL中最后一个表名
        /// </summary>
        /// <param name="as_sql">sql语句</param>
        /// <returns></returns>
        public static string gf_get_sqltable(string as_sql)
        {
            // With -1 the result is the first table of the from clause, not the last.
            return gf_get_sqltable(as_sql, -1);
        }
        /// <summary>
        /// 提取SQL指定位置中的表名,当sql存在union时,提取出来的表是连起来的
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <param name="index">提取表的位置</param>
        /// <returns></returns>
        public static string gf_get_sqltable(string as_sql, int li_index)
        {
            string ls_value = string.Empty;
            as_sql = as_sql.ToLower();

            //处理where
            //先看前面有没括号
            int li_pos = as_sql.IndexOf("where");
            while (li_pos >= 0)
            {
                int li_right = gf_posdegree(as_sql.Substring(li_pos, as_sql.Length - li_pos), ")");
                int li_left = gf_posdegree(as_sql.Substring(li_pos, as_sql.Length - li_pos), "(");
                if (li_right == li_left) //where前面无括号,就是外层where
                {
                    break;
                }
                li_pos = as_sql.IndexOf("where", li_pos + 4);
            }
            // Same outer-where cut as uf_get_sqltable, so only the outer from clause is read.
            if (li_pos >= 0) as_sql = as_sql.Substring(0, li_pos);

            li_pos = as_sql.LastIndexOf("from");
            if (li_pos < 0) return ls_value;
            as_sql = as_sql.Substring(li_pos + 4).Trim();
            li_pos = as_sql.IndexOf("order by");
            if (li_pos > 0) as_sql = as_sql.Substring(0, li_pos);

            li_pos = as_sql.IndexOf("group by");
            if (li_pos > 0) as_sql = as_sql.Substring(0, li_pos);

            string[] ls_a = new string[1];
            ls_a[0] = ",";
            string[] ls_sep = as_sql.Split(ls_a, StringSplitOptions.None);
            if (ls_sep.Length > 0)
            {
                as_sql = ls_sep[0].Trim();  //去掉前部空格
                string[] ls_se;
                ls_se = as_sql.Split(' ');
                // Last word of the first comma piece, so "from orders o, items" returns "o"; no
                // from at all returns an empty string.
                ls_value = ls_se[ls_se.Length - 1];
            }
            return ls_value;
        }

        /// <summary>
        /// 读入一个文本文件
        /// </summary>
        /// <param name="filename">文件名</param>
        /// <returns>文件全文内容</returns>
        public static string readFile(string filename)
        {
            string return_value = string.Empty;

            
            if (!File.Exists(filename)) return string.Empty;
            // When the encoding found for the file equals the ANSI default it is used; otherwise
            // ReadAllText detects a byte order mark and falls back to UTF-8.
            Encoding lo_Encoding = p.GetType(filename);
            if (lo_Encoding == Encoding.Default)
               return File.ReadAllText(filename, lo_Encoding);
           
            return File.ReadAllText(filename);
        }

        
        /// <summary>
        /// 功能:取得计算机名
        /// </summary>
        /// <returns>计算机名</returns>
        public static string GetLocalComputerName()
        {
            string ComputerName = System.Environment.MachineName;
            // Only one fixed machine name, matched case-insensitively, is lower-cased; every other
            // name is returned as the system reports it.
            if (ComputerName.ToLower() == "workstation01") ComputerName = ComputerName.ToLower();
            return ComputerName;
        }

        /// <summary>
        /// 取本机IP
        /// </summary>
        /// <returns>返回IP</returns>
        public static string GetLocalIPAddress()
        {
            return GetIPAddressByName(GetLocalComputerName());
        }

        /// <summary>
        /// 功能:根据机器名获取IP地址
        /// </summary>
        /// <param name="ComputerName"></param>
        /// <returns></returns>
        public static string GetIPAddressByName(string ComputerName)
        {
             try
            {
                 IPHostEntry ip = Dns.GetHostEntry(ComputerName);
                 // The first address in the order DNS returns them, IPv4 or IPv6; lookup failures
                 // or an empty list give an empty string.
                 return ip.AddressList[0].ToString();
             }
             catch
             {
                 return string.Empty;
             }
         
        }


        //自动产生GUID值，并转换为大写
        public static string GenerateGUID()
        {
            // Default format: 36 characters with dashes, upper-cased.
            return Guid.NewGuid().ToString().ToUpper();
        }

        public static bool ue_WriteFile(string ls_FileName, string ls_value)
        {
            return ue_writeFile(ls_FileName, ls_value);
        }

        public static bool ue_writeFile(string ls_FileName, string ls_value)
        {
            FileStream fs = null;
            StreamWriter sw = null;
            bool rtn = false;
            try
            {
                // Deleting first matters because OpenOrCreate does not truncate, so shorter new
                // text would otherwise leave old bytes at the end.
                if (File.Exists(ls_FileName)) File.Delete(ls_FileName);
                fs = new FileStream(ls_FileName, FileMode.OpenOrCreate);
                // StreamWriter writes UTF-8 here; any failure returns false instead of throwing.
                sw = new StreamWriter(fs);
                sw.Write(ls_value);
                sw.Flush();
                rtn = true;
            }
            catch
            {
                rtn = false;
            }
            finally
            {
                // Closing the writer also closes the stream, so the second Close has nothing left
                // to release.
                if (sw != null) sw.Close();
                if (fs != null) fs.Close();
            }

            return rtn;
        }

        public static bool AppendFile(string ls_FileName, string ls_value)
        {

            if (!File.Exists(ls_FileName))
            {
                // Creates an empty file so AppendText below has a target.
                FileStream fs = new FileStream(ls_FileName, FileMode.OpenOrCreate);
                fs.Close();
            }
            if (File.Exists(ls_FileName))
            {
                StreamWriter writer = File.AppendText(ls_FileName);
                // A line break is written before each value, so the first append to a new file
                // leaves an empty first line; write errors propagate and the result is otherwise
                // always true.
                writer.WriteLine();
                writer.Write(ls_value);
                writer.Close();
            }
            return true;
        }

        /// <summary>
        /// 添加七位或十二位条码中的校验位
        /// </summary>
        /// <param name="sCode">七位或十二位条码</param>
        /// <returns></returns>
        public static string GetBarcode(string sCode)
        {
            int iLen = 0;   //条码长度
            // An eight- or thirteen-digit code is treated as carrying an old check digit, which is
            // dropped and recomputed.
            if (sCode.Length == 7 || sCode.Length == 8)
            {
                iLen = 7;       //路条七位
            }
            else if (sCode.Length == 12 || sCode.Length == 13)
            {
                iLen = 12;      //普通十二位
            }
            else
            {
                return "";
            }
            return sCode.Substring(0, iLen) + GetBarcodeFlag(sCode.Substring(0, iLen));
        }
        /// <summary>
        /// 取出EAN13校验位  等同于 GetBarcodeFlag(sCode,"ean13")
        /// </summary>
        /// <param name="sCode">条形码</param>
        /// <returns></returns>
        public static string GetBarcodeFlag(string sCode)
        {
            // Twelve-digit bodies go to the left-weighted rule, seven-digit bodies to the reversed
            // rule.
            if (sCode.Length >= 9) return GetBarcodeFlagGB(sCode); else return GetBarcodeFlag(sCode, "ena13");

        }
        /// <summary>
        /// 取出指定类型校验位 EAN13 和 ITF14  
        /// </summary>
        /// <param name="sCode">条形码</param>
        /// <param name="sCodeType">条形码类型,ena13,itf14</param>
        /// <returns></returns>
        public static string GetBarcodeFlag(string sCode, string sCodeType)
        {
            int iLen = 0;       //条码长度
            string sBarcode = ""; //条码
            int odd = 0;        //奇数值
            int pair = 0;       //偶数值
            int all = 0;        //总加数值
            int rtn = 0;        //返回值

            switch (sCodeType)
            {
                case "ena13":
                    iLen = 12;      //ean13
                    // Codes shorter than ten characters use a seven-digit body.
                    if (sCode.Length < 10) iLen = 7;
                    sBarcode = sCode.Substring(0, iLen);
                    break;
                case "itf14":
                    iLen = 13;      //itf14 2012-03-27修改,取13位
                    sBarcode = sCode.Substring(0, iLen);
                    break;
            }

            string s = "";
            for (int i = sBarcode.Length; i > 0; i--)
            {
                // Reversing makes index 0 the rightmost digit, which gets weight 3.
                s += sBarcode.Substring(i - 1, 1);              //反向排列
            }
            sBarcode = s;
            //取出奇偶数
            for (int i = 0; i < sBarcode.Length; i++)
            {
                if (i % 2 == 0) pair += Convert.ToInt32(sBarcode.Substring(i, 1));
                if (i % 2 == 1) odd += Convert.ToInt32(sBarcode.Substring(i, 1));
            }
            all = pair * 3;     //奇数*3求和
            all += odd;         //偶数求和
            // "400638133393" reversed gives 3*(3+3+3+8+6+0) + (9+3+1+3+0+4) = 89, so the check
            // digit is 10 - 9 = 1; a sum ending in 0 gives 0, and an unknown code type gives an
            // empty body and "0".
            rtn = 10 - all % 10;
            if (rtn == 10) rtn = 0;
            return rtn.ToString();

        }
        /// <summary>
        /// ITF14类型取校验位
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string GetBarcodeFlagGB(string s)
        {
            //Y =(3* ( x1+x3+x5+x7 )+( x2+x4+x6 )) mod 10 
            int odd = 0;        //总加数值
            int pair = 0;       //奇数值

            //取出奇偶数
            for (int i = 0; i < s.Length; i += 2)
            {
                // Subtracting 48, the code of '0', turns a digit character into its value; other
                // characters give values outside 0..9 without an error.
                odd += s[i] - 48;
            }
            for (int i = 1; i < s.Length; i += 2)
            {
                pair += s[i] - 48;
            }

            // Left-to-right weights 1,3,1,3…: for "400638133393", (4+0+3+1+3+9) + 3*(0+6+8+3+3+3)
            // = 89, giving 1, the same as the reversed rule for a twelve-digit body.
            int rtn = odd + pair * 3;
            rtn %= 10;

            return System.Convert.ToString((rtn == 0 ? 0 : 10 - rtn));
        }

        /// <summary>
        /// 该函数用于在SQL语句中转换单引号
        /// </summary>
        /// <param name="obj">待处理的字段</param>
        /// <returns></returns>
        public static string EQ(object obj)
        {
            // Doubles each single quote for use inside a quoted SQL literal; a null argument
            // throws.
            return obj.ToString().Replace("'", "''");
        }

        /// <summary>
        /// 取ini文件中section分段数组
        /// </summary>
        /// <param name="Filename"></param>
        /// <returns></returns>
        public static List<string> ProFileSection(string Filename)
        {
            List<string> ls_a = new List<string>();
            string ls_value = string.Empty;

            StreamReader FILE = new StreamReader(Filename);
            while (!FILE.EndOfStream)
            {
                ls_value = FILE.ReadLine().Trim();
                // Lines shorter than three characters cannot hold a named section, so "[]" is
                // skipped.
                if (ls_value.Length < 3) continue;
                if (ls_value.StartsWith("[") && ls_value.EndsWith("]"))
                    ls_a.Add(ls_value.Substring(1, ls_value.Length - 2));
            }

            FILE.Close();
            return ls_a;
        }

        /// <summary>
        /// 判断电脑是否安装了 net 4.0
        /// </summary>
        /// <returns></returns>
        public static bool dotNet40Installed()
        {

            string s = System.Environment.GetEnvironmentVariable("SystemRoot")+"\\Microsoft.NET";
            if (!Directory.Exists(s)) return false;
            s += "\\Framework";
            if (!Directory.Exists(s)) return false;

            string[] ss = Directory.GetDirectories(s);

            foreach (string s1 in ss)
            {
                // Only the 32-bit Framework folder is checked for a directory named with the
                // "v4.0." prefix.
                if (Path.GetFileName(s1).StartsWith("v4.0.")) return true;
            }
            return false;
        }

        /// <summary>
        /// 为无 BOM 的 UTF-8 文件添加 BOM
        /// </summary>
        /// <param name="Filename"></param>
        public static bool FileAppendBOM(string Filename)
        {
            byte[] bomFlag = new byte[] { 0xEF, 0xBB, 0xBF };//UTF-8标签  
            try { 
                byte[] s = File.ReadAllBytes(Filename);
                // Only the first byte is checked; an empty file makes s[0] throw, which returns
                // false.
                if (s[0] != 0XEF)
                {
                    byte[] s1 = new byte[s.Length + 3];
                    // The three marker bytes come first, then the whole original content shifted
                    // by three.
                    System.Array.Copy(bomFlag, s1, 3);
                    System.Array.Copy(s, 0, s1, 3, s.Length);
                    File.WriteAllBytes(Filename, s1);
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        public static void AnsiToUTF8(string f)
        {
            // Encoding.UTF8 writes a byte order mark, so the file ends up as UTF-8 with BOM.
            File.WriteAllText(f, File.ReadAllText(f, Encoding.Default), Encoding.UTF8);
        }

        //取节点内容,[ ] 表示section
        public static string GetIniSectionMessage(string FileName, string sec)
        {

            string s = string.Empty;
            string ls = string.Empty;
            string ls_return = string.Empty;
            bool bStart = false;

            ls = readFile(FileName);
            // Line endings are unified so a plain '\n' split works for both CRLF and LF files.
            ls = ls.Replace("\r\n", "\n");
            string[] arr = ls.Split('\n');

            for (int i = 0; i < arr.Length; i++)
            {
                s = arr[i];

                // The header must match the whole line exactly, case and spaces included.
                if (s == "[" + sec + "]")
                {
                    bStart = true;
                    continue;
                }
                if (!bStart) continue;
                // The next line starting with "[" ends the section; the returned text keeps every
                // line in between, comments and blank lines included, each ending in CRLF.
                if (s.StartsWith("["))
                {
                    break;
                }

                ls_return = ls_return + s.Replace("\r\n", "").Replace("\n", "") + "\r\n";

            }

            return ls_return;
        }

        /// <summary>
        /// 取指定目录下的全部文件列表,返回List[string]
        /// </summary>
        /// <param name="ls_path"></param>
        /// <returns></returns>
        public static List<string> GetDirectoryFileList(string ls_path, string ls_filter, SearchOption ao = SearchOption.AllDirectories)
        {
            List<string> ls_value = new List<string>();
            if (!Directory.Exists(ls_path)) return ls_value;

            string[] ls_paths = Directory.GetFileSystemEntries(ls_path, ls_filter, ao);

            foreach (string s in ls_paths)
            {
                // With TopDirectoryOnly, each matching subfolder is searched again with
                // AllDirectories, so subfolders are entered only when their own names match
                // ls_filter.
                if (Directory.Exists(s) && ao == SearchOption.TopDirectoryOnly)
                {
                    List<string> ls_sub = GetDirectoryFileList(s, ls_filter, SearchOption.AllDirectories);
                    foreach (string fi in ls_sub)
                    {
                        ls_value.Add(fi);
                    }
                }
                else if (File.Exists(s))
                {
                    ls_value.Add(s);
                }
            }
            return ls_value;
        }

        /// <summary>
        /// 自动升级,此功能一定要放在应用程序入口函数中第一时间运行
        /// </summary>
        /// <returns></returns>
        public static bool AutoUpdate()
        {
            return AutoUpdate(string.Empty);
        }
        /// <summary>
        /// 自动升级,此功能一定要放在应用程序入口函数中第一时间运行
        /// </summary>
        /// <param name="ServerName"></param>
        /// <returns></returns>
        public static bool AutoUpdate(string ServerName)
        {
            string ls_from = string.Empty;
            string ls_to = string.Empty;
            // The updater runs from this folder, so it has to exist before the copies below.
            if (!Directory.Exists(NoName.ApplicationPath + "\\zgUpdate\\")) Directory.CreateDirectory(NoName.ApplicationPath + "\\zgUpdate\\");

            //把ini文件备份一下,防止更新升级中造成断电,文件未成功生成的处理
            string s = NoName.ApplicationPath + "\\" + NoName.ModuleFileName + ".ini";
            try
            {
                if (File.Exists(s))
                {
                    string s1 = s.Replace(".ini", ".cnf");
                    string s2 = readFile(s).Trim();
                    // Content counts as valid when it is longer than 20 characters and holds
                    // "MAIN" past the first character ("[Main]" upper-cased has it at index 1); a
                    // valid INI is copied to .cnf.
                    if (s2.Length > 20 && s2.ToUpper().IndexOf("MAIN") > 0)
                    {
                        File.Copy(s, s1, true);
                    }
                    else
                    {
                        // An INI that is missing its section or too short is restored from the
                        // .cnf copy if that copy is longer than 20 bytes; errors in this block are
                        // ignored.
                        if (File.Exists(s1))
                        {
                            if (GetFileLength(s1) > 20)
                            {
                                File.Copy(s1, s, true);
                            }
                        }
                    }
                }
            }
            catch
            { }
            //拷贝zgUpdate.exe
            List<string> ls_a = new List<string>();
            // The updater and the libraries it loads are copied into zgUpdate, so running from the
            // copies leaves the originals in the application folder free to be replaced.
            ls_a.Add("zgUpdate.exe");
            ls_a.Add("zgUpdate.pdb");
            ls_a.Add("MySql.Data.dll");
            ls_a.Add("Ionic.Zip.dll");
            ls_a.Add("us.a.dll");
            ls_a.Add("Forest.dll");

            foreach (string s1 in ls_a)
            {
                ls_from = NoName.ApplicationPath + "\\" + s1;
                ls_to = NoName.ApplicationPath + "\\zgUpdate\\" + s1;
                try
                {
                    if (File.Exists(ls_from)) File.Copy(ls_from, ls_to, true);
                }
                catch { }

                // Each .dll also gets its .pdb copied when one exists.
                if (ls_from.ToLower().EndsWith(".dll"))
                {
                    ls_from = Regex.Replace(ls_from, ".dll", ".pdb", RegexOptions.IgnoreCase);
                    ls_to = Regex.Replace(ls_to, ".dll", ".pdb", RegexOptions.IgnoreCase);
                    if (File.Exists(ls_from))
                    {
                        try
                        {
                            File.Copy(ls_from, ls_to, true);
                        }
                        catch { }
                    }
                }

                if (s1 == "zgUpdate.obj")
                {
                    ls_to = ls_to.Replace(".obj", ".exe");
                    if (File.Exists(ls_from))
                    {
                        try
                        {
                            File.Copy(ls_from, ls_to, true);
                        }
                        catch { }
                    }
                }
            }


            string lspath = NoName.ApplicationPath + @"\Update\" + NoName.ModuleFileName + ".zip";
            // An update is due only when Update\<module>.zip and the copied updater both exist.
            if (File.Exists(lspath) && File.Exists(NoName.ApplicationPath + "\\zgUpdate\\zgUpdate.exe"))
            {
                if(ServerName==string.Empty)
                System.Windows.Forms.MessageBox.Show("应用程序存在更新,按确定开始自动更新!", "自动升级");
                System.Diagnostics.Process ps = new System.Diagnostics.Process();
                ps.StartInfo.FileName = NoName.ApplicationPath + "\\zgUpdate\\zgUpdate.exe";
                // The updater gets the quoted path of this program and, when given, the quoted
                // server name.
                ps.StartInfo.Arguments = "\"" + NoName.ApplicationPath + "\\" + NoName.ModuleFileName + ".exe\"" + (ServerName == string.Empty ? string.Empty : " \"" + ServerName + "\"");
                ps.Start();
                Thread.Sleep(500);
                // After a 500 ms pause the current process ends itself; with no update the method
                // returns true and start-up goes on.
                Process.GetCurrentProcess().Kill();
                return false;
            }

            return true;
        }

        public static void GetUpdatePackage()
        {
            string ls_host = @"update-server.example";
            int li_port = 7195;
            // Uses a fixed built-in host and port.
            GetUpdatePackage(ls_host, li_port);
        }
        public static void GetUpdatePackage(string ls_host, int li_port)
        {
            Thread t = new Thread(delegate()
            {
                ConnectPipe lnv_conn = null;
                // Each cycle makes a new connection, fetches once, closes it and waits 600000 ms
                // (ten minutes); exceptions are swallowed so the loop never ends.
                while (true)
                {
                    try
                    {
                        lnv_conn = new ConnectPipe();
                        lnv_conn.IsBackground = true;
                        if (lnv_conn.Connect(ls_host, li_port))
                            lnv_conn.GetUpdatePackage();
                    }
                    catch
                    { }
                    finally
                    {
                        lnv_conn.Close();
                    }
                    Thread.Sleep(60 * 10 * 1000);
                }//while(true)
            });
            // A background thread does not keep the process alive when the main window closes.
            t.IsBackground = true;
            t.Start();
        }
        //把字符串根据编码加密
        public static string Base64(string as_str)
        {
            // Uses the ANSI code page, so UnBase64 only returns the original text on a machine
            // with the same code page.
            byte[] encbuff = System.Text.Encoding.Default.GetBytes(as_str);
            return Convert.ToBase64String(encbuff);
        }
        //把字符串根据编码解密base64
        public static string UnBase64(string as_str)
        {
            byte[] decbuff = Convert.FromBase64String(as_str);
            return System.Text.Encoding.Default.GetString(decbuff);
        }

        /// <summary>
        /// 判断某打印机是否存在
        /// </summary>
        /// <param name="PrinterName"></param>
        /// <returns></returns>
        public static bool PrinterExists(string PrinterName = "")
        {
            System.Drawing.Printing.PrinterSettings.StringCollection printers =
                System.Drawing.Printing.PrinterSettings.InstalledPrinters;
            if (printers == null)
                return false;
            // An empty name asks whether any printer is installed; with none, the loop below finds
            // nothing and returns false.
            if (PrinterName == string.Empty && PrinterName != null)
                if (printers.Count > 0) return true;

            foreach (string sPrint in printers)
            {
                // Names are compared trimmed and case-insensitively.
                if (sPrint.Trim().ToLower() == PrinterName.Trim().ToLower())
                    return true;
            }
            return false;
        }

        public static bool DownloadFile(string URL, string filename)
        {
            return DownloadFile(URL, filename, null);
        }
        public static bool DownloadFile(string URL, string filename, ProgressBar prog)
        {
            try
            {
                HttpWebRequest Myrq = (HttpWebRequest)HttpWebRequest.Create(URL);
                HttpWebResponse myrp = (HttpWebResponse)Myrq.GetResponse();
                long totalBytes = myrp.ContentLength;
                // ContentLength is -1 when the server sends no length, and then the progress bar
                // is left alone.
                if (prog != null && totalBytes >= 0)
                {
                    prog.Maximum = (int)totalBytes;
                }
                using (Stream st = myrp.GetResponseStream())
                using (Stream so = new FileStream(filename, FileMode.Create))
                {
                    long totalDownloadedByte = 0;
                    byte[] by = new byte[1024];
                    int osize = st.Read(by, 0, by.Length);
                    while (osize > 0)
                    {
                        totalDownloadedByte = osize + totalDownloadedByte;
                        // DoEvents lets the window repaint the bar while the download runs on the
                        // caller's UI thread.
                        Application.DoEvents();
                        so.Write(by, 0, osize);
                        if (prog != null && totalBytes >= 0)
                        {
                            prog.Value = (int)totalDownloadedByte;
                        }
                        osize = st.Read(by, 0, by.Length);
                    }
                }
            }
            catch (Exception e)
            {
                // Failures come back as a plain Exception carrying the original message, so the
                // method returns only true or throws.
                throw new Exception(e.Message);
            }
            return true;
        }


        //中文英文混合字符串长度  
        public static int GetChineseStringLength(string str)
        {
            int len = 0;
            for (int i = 0; i < str.Length; i++)
            {
                char s = str[i];
                len++;
                // Characters above code 127 count as two units: two ASCII letters plus one CJK
                // character give 4.
                if (s > 127)
                    len++;
            }
            return len;
        }


        /// <summary>  
        /// 截取指定长度的字符串  
        /// </summary>  
        /// <param name="str">要截取的字符串</param>  
        /// <param name="len">指定长度</param>  
        /// <returns>返回截取后的字符串</returns>  
        public static string GetChineseSubstring(string str, int len)
        {
            StringBuilder returnStr = new StringBuilder();
            int i = 0;
            for (int j = 0; j < str.Length; j++)
            {
                char m = str[j];
                if (m > 127)
                {
                    // A wide character that would go one unit past len is left out: "ab" plus two
                    // CJK characters with len 3 returns "ab", with len 4 returns "ab" plus the
                    // first one.
                    if (len - i == 1)
                    {
                        break;
                    }
                    returnStr.Append(m);
                    i += 2;
                }
                else
                {
                    returnStr.Append(m);
                    i++;
                }

                if (i == len)
                {
                    break;
                }
            }
            return returnStr.ToString();
        }

        /// <summary>  
        /// 删除文件夹及其子文件夹下的所有文件  
        /// 功能：如果dir为文件则删除文件  
        ///       如果为文件夹删除当前文件夹及其子文件夹  
        /// </summary>  
        /// <param name="dir">文件或文件夹路径</param>  
        public static void DeleteFolder(string dir)
        {
            // Unlike DeleteDirectory, a missing folder throws here.
            foreach (string d in Directory.GetFileSystemEntries(dir))
            {
                if (File.Exists(d))
                {
                    FileInfo fi = new FileInfo(d);
                    if (fi.Attributes.ToString().IndexOf("Readonly") != 1)
                    {
                        fi.Attributes = FileAttributes.Normal;
                    }
                    File.Delete(d);//直接删除其中的文件                    
                }
                else
                {
                    // Subfolders are emptied first because Directory.Delete below needs an empty
                    // folder.
                    DeleteFolder(d);//递归删除子文件夹
                }
            }
            Directory.Delete(dir);//删除已空文件夹 
        }


        // 判断字符串是否是日期格式
        public static bool IsDate(string str)
        {
            try
            {
                // Dots are not replaced here, unlike IsDateTime, so dotted dates depend on the
                // current culture.
                DateTime t = DateTime.Parse(str);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static double ConvertToDouble(object obj)
        {
            // A boxed value can only be unboxed to its exact type, so each numeric type is tested
            // before casting; a boxed int cast straight to double would throw.
            if (obj is double)
                return (double)obj;
            else if (obj is long)
                return (long)obj;
            else if (obj is int)
                return (int)obj;
            else
            {
                double li_value;
                // Other types, decimal included, go through their text and the current culture;
                // text that does not parse gives 0, and null throws.
                if (double.TryParse(obj.ToString(), out li_value))
                    return li_value;
                return 0;
            }

        }


        /// <summary>
        /// 从字符串中取第li_row 行 li_colum列
        /// </summary>
        /// <param name="ls_str">字符串</param>
        /// <param name="li_row">行数 从1开始</param>
        /// <param name="li_column">列数 从1开始</param>
        /// <returns>获取的列数据,串中未找到此数据则返回空字符串</returns>
        public static string GetCellFromString(string ls_str, int li_row, int li_column)
        {
            // Rows split on '\n' only, so text with CRLF keeps a '\r' at the end of each row's
            // last column.
            string[] arr_Row = ls_str.Split('\n');
            string ls_line = string.Empty;

            if (li_row > arr_Row.Length) return string.Empty;
            // Rows and columns count from 1; zero, negative or out-of-range positions give an
            // empty string, e.g. "a\tb\nc\td" row 2 column 1 gives "c".
            if (li_row <= 0 || li_column <= 0) return string.Empty;

            ls_line = arr_Row[li_row - 1];
            string[] arr_Column = ls_line.Split('\t');

            if (li_column > arr_Column.Length) return string.Empty;

            return arr_Column[li_column - 1];

        }




        public static bool ue_SetToolBarProp(ToolStrip toolBar1, string MenuName, string as_Prop, string as_value)
        {
            for (int i = 0; i < toolBar1.Items.Count; i++)
            {
                // Every item with this name is changed, not just the first.
                if (toolBar1.Items[i].Name == MenuName)
                {
                    try
                    {
                        switch (as_Prop.ToLower())
                        {
                            case "visible":
                                // Only "true" in any case shows the item; every other value hides
                                // it.
                                toolBar1.Items[i].Visible = as_value.ToLower() == "true" ? true : false;
                                break;
                            case "enabled":
                            case "enable":
                                // Enabled and Text are changed only while the item is Visible.
                                if (toolBar1.Items[i].Visible)
                                    toolBar1.Items[i].Enabled = as_value.ToLower() == "true" ? true : false;
                                break;
                            case "text":
                                if (toolBar1.Items[i].Visible)
                                    toolBar1.Items[i].Text = as_value;
                                break;
                        }
                    }
                    catch
                    {
                        return false;
                    }
                }
            }
            // True is returned even when no item has the name or the property is unknown.
            return true;
        }


        public static string GetToolBarProp(ToolStrip toolBar1, string MenuName, string as_Prop)
        {
            // "false" is returned when no item matches or the property is unknown; with several
            // matches, the last one decides.
            string ls_return = "false";
            for (int i = 0; i < toolBar1.Items.Count; i++)
            {
                if (toolBar1.Items[i].Name == MenuName)
                {
                    try
                    {
                        switch (as_Prop.ToLower())
                        {
                            case "visible":
                                ls_return = toolBar1.Items[i].Visible ? "true" : "false";
                                break;
                            case "enabled":
                            case "enable":
                                // A hidden item leaves "false" for Enabled and Text, whatever its
                                // real values are.
                                if (toolBar1.Items[i].Visible)
                                    ls_return = toolBar1.Items[i].Enabled ? "true" : "false";
                                break;
                            case "text":
                                if (toolBar1.Items[i].Visible)
                                    ls_return = toolBar1.Items[i].Text;
                                break;
                        }
                    }
                    catch
                    {
                        return string.Empty;
                    }
                }
            }
            return ls_return;
        }
    }



}
