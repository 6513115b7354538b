using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using System.Reflection;
using Jalmevik;
using Jalmevik.Forest;

namespace Jalmevik.Mass
{
    public abstract class Massrock
    {
        public static void Start<TToken>(MassService<TToken> service, params object[] options) where TToken : g.tcps, new()
        {
            if (Console.In.ToString().Contains("StreamReader+NullStreamReader") && Process.GetCurrentProcess().MainWindowHandle == IntPtr.Zero)
                Log.AppType = Log.AppTypeEnum.Service;
            else
                Log.AppType = Log.AppTypeEnum.Console;

            F.Init();
            ShowBanner();

            if (Log.AppType == Log.AppTypeEnum.Service)
            {
                ServiceBase[] services = new ServiceBase[] { service };
                ServiceBase.Run(services);
            }
            else
            {
                if (options.Length == 1)
                {
                    CheckStart(service.ServiceName);
                }
                else if (options.Length == 2)
                {
                    CheckInstall(service.ServiceName);
                }
                else
                {
                    Thread t = new Thread(service.StartService);
                    t.Start();

                    Console.WriteLine("+----------------------------------------------------------+");
                    Console.WriteLine("|  Type 'EXIT' command and press <ENTER> key to exit...    |");
                    Console.WriteLine("+----------------------------------------------------------+");
                    string cmd;
                    while ((cmd = Console.ReadLine()) != null && cmd.ToLower() != "exit") ;

                    t.Join();

                    service.StopService();
                }
            }
        }

        private static void ShowBanner()
        {
            Process p = Process.GetCurrentProcess();

            Log.Write(LogLevel.L1, "------------------------------------------------------------");
            Log.Write(LogLevel.L1, "Version: {0} <{1}>", p.MainModule.FileVersionInfo.FileVersion,
#if DEBUG
            "DEBUG"
#else
			"RELEASE"
#endif
            );

            Log.Write(LogLevel.L1, "Path: {0}", p.MainModule.FileName);
            Log.Write(LogLevel.L1, "Built: {0}", new FileInfo(p.MainModule.FileName).LastWriteTime.ToString("yyyy.MM.dd HH:mm:ss"));
            Log.Write(LogLevel.L1, "PID: {0}", p.Id);
        }

        private static ServiceController GetService(string svcname)
        {
            ServiceController[] scs = ServiceController.GetServices();
            foreach (ServiceController sc in scs)
            {
                if (sc.ServiceName != svcname)
                {
                    continue; // pass
                }
                return sc;
            }
            return null;
        }

        private static void CheckStart(string svcname)
        {
            ServiceController sc = GetService(svcname);
            if (sc == null)
            {
                CheckInstall(svcname);
                return;
            }
            Log.Write(LogLevel.L1, "service {0} status: {1}", svcname, sc.Status.ToString().ToLower());
            if (sc.Status == ServiceControllerStatus.Stopped)
            {
                if (MessageBox.Show("服务尚未启动。是否启动?", svcname, MessageBoxButtons.YesNo, MessageBoxIcon.Question
                    ) == DialogResult.Yes)
                {
                    try
                    {
                        Log.Write(LogLevel.L1, "starting service {0} ...", svcname);
                        sc.Start();
                        Log.Write(LogLevel.L1, "service started");
                        MessageBox.Show("服务启动成功。", svcname,
                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk
                            );
                    }
                    catch (Exception ex)
                    {
                        Log.Write(LogLevel.L1, "ERROR CheckStart/start: <{0}> {1}\r\n{2}", ex.GetType().ToString(), ex.Message, ex.StackTrace);
                        MessageBox.Show("无法启动服务。详细信息参见日志。", svcname,
                            MessageBoxButtons.OK, MessageBoxIcon.Hand
                            );
                    }
                }
            }
            else if (sc.Status == ServiceControllerStatus.Running)
            {
                if (MessageBox.Show("服务已经启动。是否停止?", svcname, MessageBoxButtons.YesNo, MessageBoxIcon.Question
                    ) == DialogResult.Yes)
                {
                    try
                    {
                        Log.Write(LogLevel.L1, "stopping service {0} ...", svcname);
                        sc.Stop();
                        Log.Write(LogLevel.L1, "service stopped");
                        MessageBox.Show("服务停止成功。", svcname,
                            MessageBoxButtons.OK, MessageBoxIcon.Asterisk
                            );
                    }
                    catch (Exception ex)
                    {
                        Log.Write(LogLevel.L1, "ERROR CheckStart/stop: <{0}> {1}\r\n{2}", ex.GetType().ToString(), ex.Message, ex.StackTrace);
                        MessageBox.Show("无法停止服务。详细信息参见日志。", svcname,
                            MessageBoxButtons.OK, MessageBoxIcon.Hand
                            );
                    }
                }
            }
            else
            {
                MessageBox.Show("服务当前状态: " + sc.Status.ToString(), svcname,
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk
                    );
            }
            sc.Close();
        }

        private static void CheckInstall(string svcname)
        {
            ServiceController sc = GetService(svcname);

            Log.Write(LogLevel.L1, "service {0} status: {1}", svcname, (sc == null ? "not installed" : "installed"));

            if (sc == null)
            {
                if (MessageBox.Show("服务没有安装。是否安装?", svcname, MessageBoxButtons.YesNo, MessageBoxIcon.Question
                    ) == DialogResult.Yes)
                {
                    // 安装服务。
                    InstallService(svcname);
                }
            }
            else
            {
                if (MessageBox.Show("服务已经安装。是否卸载?", svcname, MessageBoxButtons.YesNo, MessageBoxIcon.Question
                    ) == DialogResult.Yes)
                {
                    UninstallService(svcname);
                }
                sc.Close();
            }
        }

        private static void InstallService(string svcname)
        {
            Log.Write(LogLevel.L1, "starting install service {0} ...", svcname);
            try
            {
                System.Configuration.Install.AssemblyInstaller installer = new
                System.Configuration.Install.AssemblyInstaller(Assembly.GetEntryAssembly(), null);
                System.Collections.IDictionary mySavedState = new System.Collections.Hashtable();
                installer.Install(mySavedState);
                installer.Commit(mySavedState);
                Log.Write(LogLevel.L1, "installed successfully.");
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.L1, "ERROR InstallService/install: ({0}) {1}", ex.GetType().ToString(), ex.Message);
                MessageBox.Show("服务安装失败。详细信息参见日志。", svcname, MessageBoxButtons.OK, MessageBoxIcon.Hand
                    );

                return;
            }

            Log.Write(LogLevel.L1, "starting service {0} ...", svcname);

            try
            {
                using (ServiceController sc = new ServiceController(svcname))
                    sc.Start();

                Log.Write(LogLevel.L1, "service started.");
                MessageBox.Show("服务已经安装并启动成功。", svcname, MessageBoxButtons.OK, MessageBoxIcon.Asterisk
                    );
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.L1, "ERROR InstallService/start: ({0}) {1}", ex.GetType().ToString(), ex.Message);
                MessageBox.Show("服务安装成功，但启动失败。详细信息参见日志。", svcname, MessageBoxButtons.OK, MessageBoxIcon.Hand
                    );
            }
        }

        private static void UninstallService(string svcname)
        {
            Log.Write(LogLevel.L1, "stopping service {0} ...", svcname);

            try
            {
                using (ServiceController sc = new ServiceController(svcname))
                    if (sc.Status == System.ServiceProcess.ServiceControllerStatus.Running)
                        sc.Stop();

                Log.Write(LogLevel.L1, "service stopped.");
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.L1, "ERROR UninstallService/stop: ({0}) {1}", ex.GetType().ToString(), ex.Message);
                MessageBox.Show("服务停止失败。详细信息参见日志。", svcname, MessageBoxButtons.OK, MessageBoxIcon.Hand
                    );
                return;
            }

            Log.Write(LogLevel.L1, "starting uninstall service {0} ...", svcname);
            try
            {
                System.Configuration.Install.AssemblyInstaller installer = new
                System.Configuration.Install.AssemblyInstaller(Assembly.GetEntryAssembly(), null);
                System.Collections.IDictionary mySavedState = new System.Collections.Hashtable();
                installer.Uninstall(mySavedState);
                Log.Write(LogLevel.L1, "uninstalled successfully.");
                MessageBox.Show("服务已经停止并卸载成功。", svcname, MessageBoxButtons.OK, MessageBoxIcon.Asterisk
                    );
            }
            catch (Exception ex)
            {
                Log.Write(LogLevel.L1, "ERROR UninstallService/uninstall: ({0}) {1}", ex.GetType().ToString(), ex.Message);
                MessageBox.Show("服务已经停止但卸载可能不成功。详细信息参见日志。", svcname, MessageBoxButtons.OK, MessageBoxIcon.Hand
                    );
            }
        }

    }
}
