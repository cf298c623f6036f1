/*
 * Sends OPEN_VIEW_MODE to the update service with a null payload and ignores the result;
 * Deserialize returns null for any bytes.
 */
using Ixtelin.ActionService;
using Ixtelin.ServiceClientBase;

namespace Ixtelin.Updater
{
    internal class ShowUpdatesHandler : HandlerBase<object>
    {
        public ShowUpdatesHandler(ClientPipeSocket socket)
            : base(socket, RzServiceType.IxtelinUpdateService, Commands.OPEN_VIEW_MODE)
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
