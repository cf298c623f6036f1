/*
 * Defines two handlers with one shape: each sends a product name to the update service and turns
 * reply bytes into a List<UpdateModule> through ReadUpdateModuleList. They differ only in the
 * command code, GET_AVAILABLE_OPTIONAL_MODULES versus GET_OPTIONAL_MODULES, so both expect the
 * same reply layout.
 */
using System.Collections.Generic;
using System.IO;
using Ixtelin.ActionService;
using Ixtelin.ServiceClientBase;

namespace Ixtelin.Updater
{
    public class GetAvailableOptionalModulesHandler : HandlerBase<List<UpdateModule>>
    {
        public GetAvailableOptionalModulesHandler(ClientPipeSocket socket) 
            : base(socket, RzServiceType.IxtelinUpdateService, Commands.GET_AVAILABLE_OPTIONAL_MODULES)
        {
        }

        public List<UpdateModule> Execute(string product)
        {
            byte[] data;
            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream))
                {
                    // Only the product string goes into the payload, written with its length
                    // prefix.
                    writer.Write(product);
                }
                data = stream.ToArray();
            }

            return Send(data);
        }

        protected override List<UpdateModule> Deserialize(byte[] data)
        {
            using (var stream = new MemoryStream(data))
            {
                using (var reader = new BinaryReader(stream))
                {
                    return reader.ReadUpdateModuleList();
                }
            }
        }
    }

    public class GetOptionalModulesHandler : HandlerBase<List<UpdateModule>>
    {
        public GetOptionalModulesHandler(ClientPipeSocket socket)
            : base(socket, RzServiceType.IxtelinUpdateService, Commands.GET_OPTIONAL_MODULES)
        {
        }

        public List<UpdateModule> Execute(string product)
        {
            byte[] data;
            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream))
                {
                    // The product is written with BinaryWriter's length-prefixed string encoding,
                    // and a null product throws before anything is sent.
                    writer.Write(product);
                }
                data = stream.ToArray();
            }

            return Send(data);
        }

        protected override List<UpdateModule> Deserialize(byte[] data)
        {
            // Disposing the reader also closes the stream, so the nested using blocks close it
            // twice, which MemoryStream permits.
            using (var stream = new MemoryStream(data))
            {
                using (var reader = new BinaryReader(stream))
                {
                    return reader.ReadUpdateModuleList();
                }
            }
        }
    }
}
