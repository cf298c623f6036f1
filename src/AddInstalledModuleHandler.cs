/*
 * Asks the update service to record a module as installed for a product. Execute packs the product
 * name, module name, version and, when given, an update module into one byte payload, passes it to
 * the base Send and uses no reply data.
 */
using System;
using System.IO;
using Ixtelin.ActionService;
using Ixtelin.ServiceClientBase;

namespace Ixtelin.Updater
{
    internal class AddInstalledModuleHandler : HandlerBase<object>
    {
        public AddInstalledModuleHandler(ClientPipeSocket socket)
            : base(socket, RzServiceType.IxtelinUpdateService, Commands.ADD_INSTALLED_MODULE)
        {
        }

        public void Execute(string productName, string moduleName, Version moduleVersion, UpdateModule updateModule)
        {
            byte[] data;
            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream))
                {
                    writer.Write(productName);
                    writer.Write(moduleName);
                    writer.Write(moduleVersion);
                    // A null updateModule writes nothing, so the payload then ends right after the
                    // version.
                    if (updateModule != null)
                        writer.Write(updateModule);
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
