using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Ixtelin.ActionService;

namespace Ixtelin.ServiceClientBase
{
    /// <summary>
    /// The client end of a service's named pipe. Every message is a frame: the service type
    /// (Int32), the packet id (Int64), the payload's length (Int32) and the payload. The service
    /// answers a request with a frame of the same packet id; a frame that no request waits for is
    /// a pushed message and goes to the receive callback, on the reading thread.
    /// </summary>
    public class ClientPipeSocket
    {
        private readonly NamedPipeClientStream m_stream;
        private readonly Action<ClientPipeSocket, long, byte[]> m_onReceive;
        private readonly object m_writeLock = new object();
        private readonly Dictionary<long, TaskCompletionSource<byte[]>> m_pending = new Dictionary<long, TaskCompletionSource<byte[]>>();
        private long m_lastPacketId;
        private bool m_closed;

        public ClientPipeSocket(string pipeName, Action<ClientPipeSocket, long, byte[]> onReceive)
        {
            m_stream = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut);
            m_onReceive = onReceive;
        }

        public bool IsConnected
        {
            get { lock (m_pending) return !m_closed && m_stream.IsConnected; }
        }

        /// <summary>
        /// Opens the pipe, waiting at most timeout milliseconds for the service, and starts reading.
        /// </summary>
        public void Connect(int timeout)
        {
            m_stream.Connect(timeout);
            new Thread(ReadLoop) { IsBackground = true, Name = "ClientPipeSocket" }.Start();
        }

        /// <summary>
        /// Sends a payload under a new packet id without waiting for an answer.
        /// </summary>
        public void Send(RzServiceType serviceType, byte[] payload)
        {
            long packetId = Interlocked.Increment(ref m_lastPacketId);
            lock (m_writeLock)
            {
                WriteFrame(m_stream, serviceType, packetId, payload);
            }
        }

        /// <summary>
        /// Sends a payload and waits for the service's answer to it.
        /// </summary>
        public byte[] Request(RzServiceType serviceType, byte[] payload)
        {
            var answer = new TaskCompletionSource<byte[]>();
            long packetId = Interlocked.Increment(ref m_lastPacketId);
            lock (m_pending)
            {
                if (m_closed)
                    throw new IOException("The pipe to the service is closed.");
                m_pending[packetId] = answer;
            }
            lock (m_writeLock)
            {
                WriteFrame(m_stream, serviceType, packetId, payload);
            }
            return answer.Task.GetAwaiter().GetResult();
        }

        private void ReadLoop()
        {
            try
            {
                RzServiceType serviceType;
                long packetId;
                byte[] payload;
                while ((payload = ReadFrame(m_stream, out serviceType, out packetId)) != null)
                {
                    TaskCompletionSource<byte[]> answer;
                    lock (m_pending)
                    {
                        if (m_pending.TryGetValue(packetId, out answer))
                            m_pending.Remove(packetId);
                    }
                    if (answer != null)
                        answer.SetResult(payload);
                    else
                        m_onReceive(this, packetId, payload);
                }
            }
            catch (IOException)
            {
                // The service went away; the requests still waiting fail below.
            }
            catch (ObjectDisposedException)
            {
            }
            lock (m_pending)
            {
                m_closed = true;
                foreach (var answer in m_pending.Values)
                    answer.TrySetException(new IOException("The pipe to the service was closed."));
                m_pending.Clear();
            }
            m_stream.Dispose();
        }

        public static void WriteFrame(Stream stream, RzServiceType serviceType, long packetId, byte[] payload)
        {
            payload = payload ?? new byte[0];
            var frame = new byte[16 + payload.Length];
            BitConverter.GetBytes((int)serviceType).CopyTo(frame, 0);
            BitConverter.GetBytes(packetId).CopyTo(frame, 4);
            BitConverter.GetBytes(payload.Length).CopyTo(frame, 12);
            payload.CopyTo(frame, 16);
            stream.Write(frame, 0, frame.Length);
            stream.Flush();
        }

        /// <summary>
        /// Reads one frame and returns its payload, or null when the stream ends between frames.
        /// </summary>
        public static byte[] ReadFrame(Stream stream, out RzServiceType serviceType, out long packetId)
        {
            serviceType = 0;
            packetId = 0;
            byte[] header = ReadExactly(stream, 16, true);
            if (header == null)
                return null;
            serviceType = (RzServiceType)BitConverter.ToInt32(header, 0);
            packetId = BitConverter.ToInt64(header, 4);
            return ReadExactly(stream, BitConverter.ToInt32(header, 12), false);
        }

        private static byte[] ReadExactly(Stream stream, int count, bool endAllowed)
        {
            var buffer = new byte[count];
            for (int read = 0, got; read < count; read += got)
            {
                got = stream.Read(buffer, read, count - read);
                if (got == 0)
                {
                    if (endAllowed && read == 0)
                        return null;
                    throw new EndOfStreamException("The pipe closed in the middle of a frame.");
                }
            }
            return buffer;
        }
    }
}
