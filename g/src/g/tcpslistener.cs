/*
 * Start binds the port on every interface and starts a background thread that accepts connections.
 * Each connection is served by a new T on its own background thread through tcps.Serve. Open
 * connections are kept in clients under its lock, so Stop can close them all after stopping the
 * listener. A connection is also closed and removed when its handler returns or throws. Handler
 * failures go to xerr.save_exception.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace g
{
    /// <summary>
    /// Listens on a port and serves each accepted connection with a new T on its own thread.
    /// </summary>
    public class tcpslistener<T> where T : tcps, new()
    {
        TcpListener listener;
        readonly List<TcpClient> clients = new List<TcpClient>();

        public void Start(int port)
        {
            listener = new TcpListener(IPAddress.Any, port);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
            lock (clients)
            {
                foreach (var client in clients) client.Close();
                clients.Clear();
            }
        }

        void Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                lock (clients) clients.Add(client);
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        void Serve(TcpClient client)
        {
            try
            {
                new T().Serve(client);
            }
            catch (Exception e)
            {
                // The socket error itself, as F's catch_filter judges resets and closed sockets.
                xerr.save_exception(e is System.IO.IOException && e.InnerException is SocketException ? e.InnerException : e);
            }
            finally
            {
                client.Close();
                lock (clients) clients.Remove(client);
            }
        }
    }
}
