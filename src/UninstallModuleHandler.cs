/*
 * Requests uninstallation of the named modules of one project. The project string and module list
 * are packed into a byte array and sent, and any reply is dropped.
 */
using System.Collections.Generic;
using System.IO;
using Ixtelin.ActionService;
using Ixtelin.ServiceClientBase;

namespace Ixtelin.Updater
{
    internal class UninstallModuleHandler : HandlerBase<object>
    {
        public UninstallModuleHandler(ClientPipeSocket socket)
            : base(socket, RzServiceType.IxtelinUpdateService, Commands.UNINSTALL_MODULE)
        {
        }

        public void Execute(string project, IEnumerable<string> modules)
        {
            // The payload is built fully, with its streams closed, before Send runs, so a
            // serialization failure sends nothing.
            byte[] data;
            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream))
                {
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
