/*
 * Unregisters devices from the update service. Execute writes the IxtelinDevice sequence as the
 * only content of the payload and sends it, and Deserialize returns null.
 */
using System.Collections.Generic;
using System.IO;
using Ixtelin.ActionService;
using Ixtelin.ServiceClientBase;

namespace Ixtelin.Updater
{
    internal class UnregisterDevicesHandler : HandlerBase<object>
    {
        public UnregisterDevicesHandler(ClientPipeSocket socket)
            : base(socket, RzServiceType.IxtelinUpdateService, Commands.UNREGISTER_DEVICES)
        {
        }

        public void Execute(IEnumerable<IxtelinDevice> devices)
        {
            byte[] data;
            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream))
                {
                    // This uses the same device-sequence writer extension as
                    // RegisterDevicesHandler, so the two payloads share one layout and only the
                    // command code differs.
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
