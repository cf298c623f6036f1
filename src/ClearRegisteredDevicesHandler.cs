/*
 * Sends the clear-registered-devices command with a null payload; Execute drops Send's result and
 * Deserialize returns null for any input, so callers get no reply data.
 */
using Ixtelin.ActionService;
using Ixtelin.ServiceClientBase;

namespace Ixtelin.Updater
{
    internal class ClearRegisteredDevicesHandler : HandlerBase<object>
    {
        public ClearRegisteredDevicesHandler(ClientPipeSocket socket)
            : base(socket, RzServiceType.IxtelinUpdateService, Commands.CLEAR_REGISTERED_DEVICES)
        {
        }

        public void Execute()
        {
            Send(null);
        }

        protected override object Deserialize(byte[] data)
        {
            return null;
        }
    }
}
