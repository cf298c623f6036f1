/*
 * Asks the update service to remove one module's installed record for a product. The product name
 * and module name are sent as two length-prefixed strings, and no reply data is used.
 */
using System.IO;
using Ixtelin.ActionService;
using Ixtelin.ServiceClientBase;

namespace Ixtelin.Updater
{
    internal class RemoveInstalledModuleHandler : HandlerBase<object>
    {
        public RemoveInstalledModuleHandler(ClientPipeSocket socket)
            : base(socket, RzServiceType.IxtelinUpdateService, Commands.REMOVE_INSTALLED_MODULE)
        {
        }

        public void Execute(string productName, string moduleName)
        {
            byte[] data;
            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream))
                {
                    writer.Write(productName);
                    // Both names must be non-null, or the standard string overload throws
                    // ArgumentNullException before Send is reached.
                    writer.Write(moduleName);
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
