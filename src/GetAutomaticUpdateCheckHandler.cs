/*
 * Fetches a boolean from the update service by sending GET_SETTINGS with a null payload.
 */
using System;
using Ixtelin.ActionService;
using Ixtelin.ServiceClientBase;

namespace Ixtelin.Updater
{
    internal class GetAutomaticUpdateCheckHandler : HandlerBase<bool>
    {
        public GetAutomaticUpdateCheckHandler(ClientPipeSocket socket)
            : base(socket, RzServiceType.IxtelinUpdateService, Commands.GET_SETTINGS)
        {
        }

        public bool Execute()
        {
            return Send(null);
        }

        protected override bool Deserialize(byte[] data)
        {
            // A nonzero first byte gives true and any extra bytes are ignored; a null or empty
            // array throws.
            return BitConverter.ToBoolean(data, 0);
        }
    }
}
