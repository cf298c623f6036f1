using System;
using Ixtelin.ActionService;

namespace Ixtelin.ServiceClientBase
{
    /// <summary>
    /// Sends one command to the service and turns its answer into a T.
    /// </summary>
    public abstract class HandlerBase<T>
    {
        private readonly ClientPipeSocket m_socket;
        private readonly RzServiceType m_serviceType;
        private readonly Commands m_command;

        protected HandlerBase(ClientPipeSocket socket, RzServiceType serviceType, Commands command)
        {
            m_socket = socket;
            m_serviceType = serviceType;
            m_command = command;
        }

        /// <summary>
        /// Sends the command followed by data (none when null), waits for the service's answer and
        /// returns it deserialized.
        /// </summary>
        protected T Send(byte[] data)
        {
            data = data ?? new byte[0];
            var payload = new byte[4 + data.Length];
            BitConverter.GetBytes((uint)m_command).CopyTo(payload, 0);
            data.CopyTo(payload, 4);

            return Deserialize(m_socket.Request(m_serviceType, payload));
        }

        protected abstract T Deserialize(byte[] data);
    }
}
