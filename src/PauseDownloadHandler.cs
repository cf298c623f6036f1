/*
 * Tells the update service to pause downloads for the listed modules of one project. Execute
 * serializes the project and then the modules, sends the bytes and discards Send's return.
 */
using System.Collections.Generic;
using System.IO;
using Ixtelin.ActionService;
using Ixtelin.ServiceClientBase;

namespace Ixtelin.Updater
{
    internal class PauseDownloadHandler : HandlerBase<object>
    {
        public PauseDownloadHandler(ClientPipeSocket socket) 
            : base(socket, RzServiceType.IxtelinUpdateService, Commands.PAUSE_MODULE_DOWNLOAD)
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
                    // Writing the list after the string fixes its position in the payload;
                    // swapping the two calls changes the byte layout.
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
