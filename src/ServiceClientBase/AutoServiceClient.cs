using Ixtelin.ActionService;

namespace Ixtelin.ServiceClientBase
{
    /// <summary>
    /// A service client that opens its pipe connection when a command needs it, and again after
    /// the service has closed it.
    /// </summary>
    public abstract class AutoServiceClient
    {
        /// <summary>
        /// How long, in milliseconds, a connection waits for the service's pipe.
        /// </summary>
        private const int ConnectTimeout = 5000;

        private readonly string m_pipeName;
        private readonly object m_connectLock = new object();

        protected ClientPipeSocket m_socket;

        /// <summary>
        /// The service type is named by each handler, which sends it in its frames.
        /// </summary>
        protected AutoServiceClient(RzServiceType serviceType, string pipeName)
        {
            m_pipeName = pipeName;
        }

        protected void EnsureConnected()
        {
            lock (m_connectLock)
            {
                if (m_socket != null && m_socket.IsConnected)
                    return;

                var socket = new ClientPipeSocket(m_pipeName, OnReceive);
                socket.Connect(ConnectTimeout);
                m_socket = socket;
            }
        }

        /// <summary>
        /// Called on the socket's reading thread for every message that answers no request.
        /// </summary>
        protected abstract void OnReceive(ClientPipeSocket socket, long packetId, byte[] data);
    }
}
