/*
 * Registers devices with the update service by serializing the given IxtelinDevice sequence as the
 * whole payload and sending it, ignoring the reply.
 */
using System.Collections.Generic;
using System.IO;
using Ixtelin.ActionService;
using Ixtelin.ServiceClientBase;

namespace Ixtelin.Updater
{
    internal class RegisterDevicesHandler : HandlerBase<object>
    {
        public RegisterDevicesHandler(ClientPipeSocket socket)
            : base(socket, RzServiceType.IxtelinUpdateService, Commands.REGISTER_DEVICES)
        {
        }

        public void Execute(IEnumerable<IxtelinDevice> devices)
        {
            byte[] data;
            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream))
                {
                    // The device sequence is the entire payload, encoded by a BinaryWriter
                    // extension overload.
                    writer.Write(devices);
                }
                data = stream.ToArray();
            }

            Send(data);
        }

        protected override object Deserialize(byte[] data)
        {
            return null;
        }
    }
}
