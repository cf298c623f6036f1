/*
 * Asks the update service to cancel downloading the listed modules of one project. The project
 * name and module list go into a byte payload for the base Send, and nothing is taken from the
 * reply.
 */
using System.Collections.Generic;
using System.IO;
using Ixtelin.ActionService;
using Ixtelin.ServiceClientBase;

namespace Ixtelin.Updater
{
    internal class CancelDownloadHandler : HandlerBase<object>
    {
        public CancelDownloadHandler(ClientPipeSocket socket) 
            : base(socket, RzServiceType.IxtelinUpdateService, Commands.CANCEL_MODULE_DOWNLOAD)
        {
        }

        public void Execute(string project, IEnumerable<string> modules)
        {
            byte[] data;
            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream))
                {
                    writer.Write(project);
                    writer.Write(modules);
                }
                // ToArray runs after the writer's disposal has flushed it, and a MemoryStream
                // still returns its bytes once closed.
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
