/*
 * Sets a product's endpoint in the update service by sending the product name and then the
 * endpoint name as length-prefixed strings; the reply is ignored.
 */
using System.IO;
using Ixtelin.ActionService;
using Ixtelin.ServiceClientBase;

namespace Ixtelin.Updater
{
    internal class SetEndpointHandler : HandlerBase<object>
    {
        public SetEndpointHandler(ClientPipeSocket socket) 
            : base(socket, RzServiceType.IxtelinUpdateService, Commands.SET_ENDPOINT)
        {
        }

        public void Execute(string productName, string endpointName)
        {
            byte[] data;
            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream))
                {
                    writer.Write(productName);
                    writer.Write(endpointName);
                }
                // Disposing the writer flushes it before ToArray captures the bytes, which
                // MemoryStream still allows after closing.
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
