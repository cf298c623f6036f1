/*
 * Serializes a ProductDetails with a BinaryWriter and passes the bytes to the base handler's Send;
 * Deserialize yields null for any reply data.
 */
using System.IO;
using Ixtelin.ActionService;
using Ixtelin.ServiceClientBase;

namespace Ixtelin.Updater
{
    class RegisterForUpdatesHandler : HandlerBase<object>
    {
        public RegisterForUpdatesHandler(ClientPipeSocket socket)
            : base(socket, RzServiceType.Update, Commands.RegisterForUpdates)
        {

        }

        public void Execute(ProductDetails details)
        {
            byte[] data;
            using (MemoryStream stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream))
                {
                    writer.Write(details);
                }
                // Disposing the writer above flushed it, and ToArray still works on the closed
                // MemoryStream.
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
