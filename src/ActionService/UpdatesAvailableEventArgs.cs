using System;
using System.Collections.Generic;
using System.IO;

namespace Ixtelin.ActionService
{
    /// <summary>
    /// The update items that the service found when asked to check for updates.
    /// </summary>
    public class UpdatesAvailableEventArgs : EventArgs, IPacketData
    {
        public List<UpdateItem> Updates { get; set; } = new List<UpdateItem>();

        public void Write(BinaryWriter writer)
        {
            writer.Write(Updates);
        }

        public void Read(BinaryReader reader)
        {
            Updates = reader.ReadUpdateItemList();
        }
    }
}
