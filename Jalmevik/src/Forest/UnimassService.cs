/*
 * 微服务(Unimass Service)
 * -------------------------
 * 各分支机构的主机上运行的服务。当SMD的操作员发起任务时只有该服务收到任务并进行处理。一般处理如数据的
 * 存取等，甚至有时会将数据直接反馈给监控辖域内的单机终端
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.CSharp;
using System.ServiceProcess;
using Ionic.Zip;
using System.CodeDom.Compiler;
using Jalmevik.Mass;
using System.Collections.Generic;
using g;

namespace Jalmevik.Forest
{
    public abstract class UnimassService<TToken> : MassService<TToken> where TToken : g.tcps, new()
    {
        /// <summary>
        /// Default listen port; InitService replaces it with the ini Main port when that is a
        /// positive number.
        /// </summary>
        int listenport = 7199;
        protected override int ListenPort { get { return listenport; } }

        public static string DataPath = string.Empty;
        public static string LogsPath = string.Empty;
        public static bool IsNeedsDbConnection = false;
        public static string MisType = string.Empty;
        public static string CorpID = String.Empty;
        public static string Organ = String.Empty;
        public static string ShopCode = String.Empty;
        public static string SmartList = String.Empty;
        public static string SmartListFile = String.Empty;
        public static bool IsAuthorizated = true;
        public static string ServerIP = String.Empty;
        public static bool IsServiceAvaiable = false;
        public static List<JSon> TokenList = null;
        public static string TokenListFile = NoName.ApplicationPath + "\\sys_token.dll";
        public static OptionCarry Options;
        public static string ConnectionString;
        public static string PackagePath;
        public static string TempPath;

        /// <summary>
        /// Loads Options from the ini named after the module file in the application folder;
        /// InitService loads the same file again into a new OptionCarry.
        /// </summary>
        protected override void OnBeforeListen()
        {
            base.OnBeforeListen();
            var cfgFile = NoName.ApplicationPath + "\\" + NoName.ModuleFileName + ".ini";
            Options = new OptionCarry(cfgFile);
        }

        protected override void InitService()
        {
            base.InitService();
            var pkgdir = NoName.ApplicationPath + "\\Package";
            var exflabel = NoName.ModuleFileName.Replace(".exe", "").ToLower();

            // is this service out of date?
            if (DateTime.Now > new DateTime(2016, 12, 20)) {
                var msg = "ERROR service is out of date";
                Log.Write(LogLevel.L5, msg);
                throw new Exception(msg);
            }

            // The module name is lowercased with .exe removed. Only tiger and puma start the
            // database watchdog, which runs as a background thread and so does not keep the
            // process alive.
            switch (exflabel) {
            case "tiger":
            case "puma":
                var dbThread = new Thread(CheckDbConnectionTimerWrapper);
                dbThread.IsBackground = true;
                dbThread.Start();
                break;
            }

            // 实施代码包上线
            var pkgpath = NoName.ApplicationPath + "\\Package.dll";
            // Package.dll is a zip extracted over the Package folder, overwriting existing files,
            // and is deleted only afterwards. If extraction throws, the file stays and is tried
            // again on the next start, and startup continues.
            if (File.Exists(pkgpath)) {
                try {
                    if (!Directory.Exists(pkgdir)) Directory.CreateDirectory(pkgdir);
                    using (var zipfile = new ZipFile(pkgpath, Encoding.Default))
                        zipfile.ExtractAll(NoName.ApplicationPath + "\\Package\\", ExtractExistingFileAction.OverwriteSilently);
                    File.Delete(pkgpath);
                } catch (Exception e) {
                    MsgBox.SaveException(e);
                    Console.WriteLine(e.Message);
                }
            }
            DataPath = NoName.ApplicationPath;
            string cfgFile = DataPath + "\\" + NoName.ModuleFileName + ".ini";
            Options = new OptionCarry(cfgFile);

            // Updates are skipped only when both settings match; otherwise the updater thread
            // starts and an immediate AutoUpdate runs, and a false result kills the process.
            if (Options.GetString("Main", "ServerPort") != "3303"
                || Options.GetString("Main", "BaseServer") != "YES") {

                var updThread = new Thread(GetUpdatePackage);
                updThread.IsBackground = true;
                updThread.Start(ServiceName);
                if (Log.AppType == Log.AppTypeEnum.Service) {
                    if (!base_function.AutoUpdate(ServiceName))
                        Process.GetCurrentProcess().Kill();
                } else {
                    if (!base_function.AutoUpdate())
                        Process.GetCurrentProcess().Kill();
                }
            }

            string strPort = Options.GetString("Main", "port");
            // A non-numeric, empty, zero or negative port leaves the default.
            if (strPort != string.Empty && base_function.IsNumber(strPort)) {
                if (int.Parse(strPort) > 0) listenport = int.Parse(strPort);
            }
            ConnectionString = base_function.GenarateConnectionString(cfgFile, "Main");

            TempPath = DataPath + "\\temp";
            PackagePath = DataPath + "\\Package";
            if (!Directory.Exists(TempPath)) {
                Directory.CreateDirectory(TempPath);
            }

            System.Threading.Timer timer = null;
            // First runs 5 seconds after start. Each run stops the timer and counts netstat -an
            // lines containing a colon followed by the listen port. At 100 or more it writes and
            // starts a batch file that restarts the service and deletes itself and its temp file,
            // leaving the timer stopped. Below that it rearms for another 180 seconds; the
            // 10-second period set there is cancelled at the start of each run.
            timer = new System.Threading.Timer((o) => {
                timer.Change(Timeout.Infinite, Timeout.Infinite);
                System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
                psi.FileName = "netstat.exe";
                psi.Arguments = "-an";
                psi.UseShellExecute = false;
                psi.RedirectStandardOutput = true;
                System.Diagnostics.Process netstat = new System.Diagnostics.Process();
                netstat.StartInfo = psi;
                netstat.Start();
                var text = netstat.StandardOutput.ReadToEnd();
                netstat.Close();
                var count = 0;
                foreach (var line in text.Split('\n')) {
                    // Substring match, so any line with the port digits after a colon, local or
                    // remote, counts; port 7199 also matches :71990.
                    if (line.Contains(":" + this.ListenPort.ToString()))
                        count++;
                }
                // 定时发现端口泄漏让它重启。猜测卡顿原因是从mariadb得到的连接数(在前置机上的)不能正确的关闭导致的。
                if (count >= 100) {
                    // 这个服务正式部署时必须是开机自启，否则不方便以后的远程tunnel

                    var tmpfile = System.IO.Path.GetTempFileName();
                    var tmpbat = tmpfile + ".bat";
                    System.IO.File.WriteAllText(tmpbat, 
                        "net stop " + this.ServiceName + "\r\n"
                        + "net start " + this.ServiceName + "\r\n"
                        + "del " + tmpfile + "\r\n"
                        + "del " + tmpbat
                        );
                    System.Diagnostics.ProcessStartInfo psiX = new System.Diagnostics.ProcessStartInfo();
                    psiX.FileName = tmpbat;
                    System.Diagnostics.Process exeBatch = new System.Diagnostics.Process();
                    exeBatch.StartInfo = psiX;
                    exeBatch.Start();
                } else {
                    timer.Change(180000, 10000);
                }
            }, null, 5000, 180000);
        }

        /// <summary>
        /// Loops forever on a background thread. Between 02:00 and 04:59, each pass runs AutoUpdate
        /// and kills the process when it fails. Every pass then tries to fetch an update package,
        /// ignoring any error, and sleeps ten minutes.
        /// </summary>
        public static void GetUpdatePackage(object sn)
        {
            var svcname = sn as string;
            var cp = new ConnectPipe();
            while (true) {
                // 尝试自升级
                if (DateTime.Now.Hour >= 2 && DateTime.Now.Hour <= 4) {
                    if (Log.AppType == Log.AppTypeEnum.Service) {
                        if (!base_function.AutoUpdate(svcname))
                            Process.GetCurrentProcess().Kill();
                    } else {
                        if (!base_function.AutoUpdate())
                            Process.GetCurrentProcess().Kill();
                    }
                }

                // 更新服务包
                try {
                    if (cp.Connect("updates.example", 7195))
                        cp.GetUpdatePackage();
                } catch {
                }
                Thread.Sleep(600000);
            }
        }

        /// <summary>
        /// Every three minutes, opens a connection from the ini Main section. When Open throws, it
        /// tries to start the Windows service named by provider and ignores any failure; the
        /// connection is closed each round before sleeping.
        /// </summary>
        protected void CheckDbConnectionTimerWrapper()
        {
            // 一旦mariadb停止工作就重启它
            string cfgFile = NoName.ApplicationPath + "\\" + NoName.ModuleFileName + ".ini";
            string provider = "MariaDB";
            SQLDbConnection conn = new SQLDbConnection();
            while (true) {
                try {
                    try {
                        conn.Open(cfgFile, "Main");
                    } catch {
                        try {
                            using (System.ServiceProcess.ServiceController svcCtrl = new ServiceController(provider))
                                svcCtrl.Start();
                        } catch { }
                    }
                } finally {
                    conn.Close();
                }
                Thread.Sleep(180000);
            }
        }
    }
}
