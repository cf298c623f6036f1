/*
 * Asks the update service to install the given modules of a project. The project name and then the
 * module list are written into a byte array and sent, and nothing is read back.
 */
using System.Collections.Generic;
using System.IO;
using Ixtelin.ActionService;
using Ixtelin.ServiceClientBase;

namespace Ixtelin.Updater
{
    internal class InstallModuleHandler : HandlerBase<object>
    {
        public InstallModuleHandler(ClientPipeSocket socket) 
            : base(socket, RzServiceType.IxtelinUpdateService, Commands.INSTALL_MODULE)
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
                    // BinaryWriter has no built-in overload for IEnumerable<string>, so this call
                    // resolves to an extension method.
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
