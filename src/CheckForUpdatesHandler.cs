/*
 * Sends the update-info check command with a null payload and returns whatever Send returns; the
 * Deserialize override discards any bytes and returns null.
 */
using Ixtelin.ActionService;
using Ixtelin.ServiceClientBase;

namespace Ixtelin.Updater
{
    internal class CheckForUpdatesHandler : HandlerBase<object>
    {
        public CheckForUpdatesHandler(ClientPipeSocket socket) 
            : base(socket, RzServiceType.IxtelinUpdateService, Commands.CHECK_UPDATE_INFO)
        {
        }

        public object Execute()
        {
            return Send(null);
        }

        protected override object Deserialize(byte[] data)
        {
            return null;
        }
    }
}
