/*
 * Queries the update service for one product's installed optional modules. Execute serializes the
 * product name alone and Send carries it. The Deserialize override rebuilds a
 * List<InstalledModule> from the bytes it receives, using the ReadInstalledModuleList reader
 * extension.
 */
using System.Collections.Generic;
using System.IO;
using Ixtelin.ActionService;
using Ixtelin.ServiceClientBase;

namespace Ixtelin.Updater
{
    public class GetInstalledOptionalModulesHandler : HandlerBase<List<InstalledModule>>
    {
        public GetInstalledOptionalModulesHandler(ClientPipeSocket socket) 
            : base(socket, RzServiceType.IxtelinUpdateService, Commands.GET_INSTALLED_OPTIONAL_MODULES)
        {
        }

        public List<InstalledModule> Execute(string product)
        {
            byte[] data;
            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream))
                {
                    writer.Write(product);
                }
                data = stream.ToArray();
            }

            return Send(data);
        }

        protected override List<InstalledModule> Deserialize(byte[] data)
        {
            // A null array throws here; an empty one reaches the reader with nothing to read.
            using (var stream = new MemoryStream(data))
            {
                using (var reader = new BinaryReader(stream))
                {
                    return reader.ReadInstalledModuleList();
                }
            }
        }
    }
}
