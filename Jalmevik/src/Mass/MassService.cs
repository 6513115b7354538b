/*
 * Windows service base that runs a g.tcpslistener<TToken> on a port the subclass chooses and
 * empties a temp folder around its lifetime. OnStart runs OnPreStart, starts InitService on a new
 * thread, calls OnBeforeListen, then creates and starts the listener on ListenPort. OnStop stops
 * the listener and runs ExitService, which stops every MassTimer and empties the folder again.
 */
using System.IO;
using System.Threading;
using System.Windows;
using System.ServiceProcess;

namespace Jalmevik.Mass
{
    public abstract class MassService<TToken> : ServiceBase
        where TToken : g.tcps, new()
    {
        private g.tcpslistener<TToken> _server;

        protected abstract int ListenPort { get; }

        protected override void OnStart(string[] args)
        {
            StartService();
        }

        protected override void OnStop()
        {
            StopService();
        }

        internal virtual void StartService()
        {
            OnPreStart();

            // Start Initializing thread
            new Thread(InitService).Start();

            // InitService may still be running on its thread here, so its cleanup can overlap with
            // listening.
            OnBeforeListen();

            // Start TCP Server
            _server = new g.tcpslistener<TToken>();
            _server.Start(ListenPort);
        }

        /// <summary>
        /// Relies on _server having been set by StartService.
        /// </summary>
        internal virtual void StopService()
        {
            // Stop TCP Server
            _server.Stop();

            ExitService();
        }

        protected virtual void OnPreStart()
        {
        }

        protected virtual void OnBeforeListen()
        {

        }

        protected virtual void InitService()
        {
            // Overrides that add startup work should call this base method to keep the cleanup.
            CleanTempFolder();
        }

        protected virtual void ExitService()
        {
            // Timers are disposed before the files are deleted.
            MassTimer.StopTimers();

            CleanTempFolder();
        }

        protected void CleanTempFolder()
        {
            // Only files directly in the folder are removed; subdirectories are left. A failed
            // delete is ignored so the remaining files are still tried.
            var files = Directory.GetFiles(Log.TempPath);
            foreach (var file in files)
            {
                try
                {
                    File.Delete(file);
                }
                catch
                {
                }
            }
        }
    }
}
