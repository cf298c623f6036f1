/*
 * Retrieves update items by sending GET_UPDATE_INFO without a payload and decoding the reply into
 * a List<UpdateItem> with the ReadUpdateItemList reader extension.
 */
using System.Collections.Generic;
using System.IO;
using Ixtelin.ActionService;
using Ixtelin.ServiceClientBase;

namespace Ixtelin.Updater
{
    public class GetUpdatesHandler : HandlerBase<List<UpdateItem>>
    {
        public GetUpdatesHandler(ClientPipeSocket socket)
            : base(socket, RzServiceType.IxtelinUpdateService, Commands.GET_UPDATE_INFO)
        {
        }

        public List<UpdateItem> Execute()
        {
            return Send(null);
        }

        protected override List<UpdateItem> Deserialize(byte[] data)
        {
            // Reading starts at offset zero, so the list must begin at the first reply byte.
            using (var stream = new MemoryStream(data))
            {
                using (var reader = new BinaryReader(stream))
                {
                    return reader.ReadUpdateItemList();
                }
            }
        }
    }
}
