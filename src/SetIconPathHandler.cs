/*
 * Sends the update service a product name followed by an icon path, both as length-prefixed
 * strings, under SET_ICON_PATH; Execute returns nothing and Deserialize returns null.
 */
using System.IO;
using Ixtelin.ActionService;
using Ixtelin.ServiceClientBase;

namespace Ixtelin.Updater
{
    internal class SetIconPathHandler : HandlerBase<object>
    {
        public SetIconPathHandler(ClientPipeSocket socket) 
            : base(socket, RzServiceType.IxtelinUpdateService, Commands.SET_ICON_PATH)
        {
        }
        
        public void Execute(string product, string iconPath)
        {
            byte[] data;
            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream))
                {
                    writer.Write(product);
                    // An empty path still gets a zero-length prefix and is sent, while a null path
                    // throws.
                    writer.Write(iconPath);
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
