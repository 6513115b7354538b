using System.Net.Sockets;

namespace g
{
    /// <summary>
    /// A handler of one accepted connection; tcpslistener makes a new one for each.
    /// </summary>
    public abstract class tcps
    {
        protected TcpClient Client { get; private set; }

        internal void Serve(TcpClient client)
        {
            Client = client;
            Serve();
        }

        protected abstract void Serve();
    }
}
