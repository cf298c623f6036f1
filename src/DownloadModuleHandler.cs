/*
 * Requests that the update service download the named modules of one project. Execute writes the
 * project string and then the module list through a BinaryWriter, sends the bytes and ignores any
 * reply.
 */
using System.Collections.Generic;
using System.IO;
using Ixtelin.ActionService;
using Ixtelin.ServiceClientBase;

namespace Ixtelin.Updater
{
    internal class DownloadModuleHandler : HandlerBase<object>
    {
        public DownloadModuleHandler(ClientPipeSocket socket) 
            : base(socket, RzServiceType.IxtelinUpdateService, Commands.DOWNLOAD_MODULE)
        {
        }

        public void Execute(string project, IEnumerable<string> modules)
        {
            byte[] data;
            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream))
                {
                    // The standard string overload writes a length prefix before the text and
                    // throws on a null project.
                    writer.Write(project);
                    writer.Write(modules);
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
