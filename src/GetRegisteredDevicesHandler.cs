/*
 * Fetches the devices registered with the update service. Execute sends the command with a null
 * payload and returns Send's result, and Deserialize decodes reply bytes into a sequence of
 * IxtelinDevice through ReadIxtelinDeviceList.
 */
using System.Collections.Generic;
using System.IO;
using Ixtelin.ActionService;
using Ixtelin.ServiceClientBase;

namespace Ixtelin.Updater
{
    internal class GetRegisteredDevicesHandler : HandlerBase<IEnumerable<IxtelinDevice>>
    {
        public GetRegisteredDevicesHandler(ClientPipeSocket socket)
            : base(socket, RzServiceType.IxtelinUpdateService, Commands.GET_REGISTERED_DEVICES)
        {
        }

        public IEnumerable<IxtelinDevice> Execute()
        {
            return Send(null);
        }

        protected override IEnumerable<IxtelinDevice> Deserialize(byte[] data)
        {
            // A null data array throws from the MemoryStream constructor.
            using (var stream = new MemoryStream(data))
            {
                using (var reader = new BinaryReader(stream))
                {
                    // The reply must match ReadIxtelinDeviceList's layout.
                    return reader.ReadIxtelinDeviceList();
                }
            }
        }
    }
}
