// Part of the stand-in for the real update service, which can't be had here: see Program.cs.
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using Ixtelin.ActionService;
using Ixtelin.ServiceClientBase;

namespace StandIn
{
    /// <summary>
    /// One connected client: reads its requests, answers them and pushes messages to it. A
    /// client that has gone away is only no longer written to.
    /// </summary>
    public class ServiceClient
    {
        private const uint PrepareForUpdateAnswer = (uint)Commands.PrepareForUpdate | 0x80000000;

        private readonly UpdateService m_service;
        private readonly NamedPipeServerStream m_pipe;
        private readonly object m_writeLock = new object();
        private long m_lastPushId;
        private volatile bool m_closed;
        private TaskCompletionSource<PrepareForUpdateEventArgs> m_prepareAnswer;

        public ServiceClient(UpdateService service, NamedPipeServerStream pipe)
        {
            m_service = service;
            m_pipe = pipe;
        }

        /// <summary>
        /// Set once the client has asked for the update view: its update checks are then shown in
        /// the view instead of being pushed.
        /// </summary>
        public bool ShowsUpdates { get; set; }

        public void Run()
        {
            try
            {
                RzServiceType serviceType;
                long packetId;
                byte[] payload;
                while ((payload = ClientPipeSocket.ReadFrame(m_pipe, out serviceType, out packetId)) != null)
                {
                    using (var reader = new BinaryReader(new MemoryStream(payload)))
                    {
                        uint command = reader.ReadUInt32();
                        if (command == PrepareForUpdateAnswer)
                        {
                            m_prepareAnswer.TrySetResult(reader.Read<PrepareForUpdateEventArgs>());
                            continue;
                        }
                        try
                        {
                            m_service.Serve(this, packetId, (Commands)command, reader);
                        }
                        catch (Exception e)
                        {
                            m_service.Print("Request " + (Commands)command + " failed: " + e.Message);
                            Answer(packetId, null);
                        }
                    }
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                m_closed = true;
                if (m_prepareAnswer != null)
                    m_prepareAnswer.TrySetResult(null);
                m_pipe.Dispose();
            }
        }

        public void Answer(long packetId, byte[] data)
        {
            Write(packetId, data);
        }

        public void Push(Commands command, IPacketData args)
        {
            byte[] payload = UpdateService.Bytes(writer =>
            {
                writer.Write((uint)command);
                writer.Write(args);
            });
            // Pushed messages take negative packet ids, which no request of the client uses.
            Write(Interlocked.Decrement(ref m_lastPushId), payload);
        }

        /// <summary>
        /// Pushes PrepareForUpdate for the product and waits for the client's answer; null when
        /// the client has gone away.
        /// </summary>
        public PrepareForUpdateEventArgs PrepareForUpdate(string product)
        {
            var answer = new TaskCompletionSource<PrepareForUpdateEventArgs>();
            m_prepareAnswer = answer;
            if (m_closed)
                return null;
            Push(Commands.PrepareForUpdate, new PrepareForUpdateEventArgs { Product = product });
            return answer.Task.Result;
        }

        private void Write(long packetId, byte[] payload)
        {
            try
            {
                lock (m_writeLock)
                {
                    ClientPipeSocket.WriteFrame(m_pipe, RzServiceType.Update, packetId, payload);
                }
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                // The client has gone away.
            }
        }
    }
}
