using System.ComponentModel;
using System.IO;

namespace Ixtelin.ActionService
{
    /// <summary>
    /// Sent by the service before it updates a running product. The answer carries Cancel, to put
    /// the update off, and ReloadExe, the program the service starts again afterwards.
    /// </summary>
    public class PrepareForUpdateEventArgs : CancelEventArgs, IPacketData
    {
        public string Product { get; set; }

        public string ReloadExe { get; set; }

        public void Write(BinaryWriter writer)
        {
            writer.Write(Product ?? string.Empty);
            writer.Write(ReloadExe ?? string.Empty);
            writer.Write(Cancel);
        }

        public void Read(BinaryReader reader)
        {
            Product = reader.ReadString();
            ReloadExe = reader.ReadString();
            Cancel = reader.ReadBoolean();
        }
    }
}
