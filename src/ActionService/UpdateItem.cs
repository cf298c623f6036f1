using System.Collections.Generic;
using System.IO;

namespace Ixtelin.ActionService
{
    /// <summary>
    /// The modules of one product that have a newer version on the server.
    /// </summary>
    public class UpdateItem : IPacketData
    {
        public string ProductName { get; set; }

        public List<UpdateModule> Modules { get; set; } = new List<UpdateModule>();

        public void Write(BinaryWriter writer)
        {
            writer.Write(ProductName);
            writer.Write(Modules);
        }

        public void Read(BinaryReader reader)
        {
            ProductName = reader.ReadString();
            Modules = reader.ReadUpdateModuleList();
        }
    }
}
