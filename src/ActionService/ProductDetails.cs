using System;
using System.IO;

namespace Ixtelin.ActionService
{
    /// <summary>
    /// What the update service needs to know of a product to find and report its updates.
    /// </summary>
    public class ProductDetails : IPacketData
    {
        public ProductDetails(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>
        /// The url where the product's update file resides.
        /// </summary>
        public string StorageLocation { get; set; }

        public Version CurrentVersion { get; set; }

        public string IconPath { get; set; }

        public void Write(BinaryWriter writer)
        {
            // Fields left unset go out empty, since BinaryWriter refuses a null string.
            writer.Write(Name ?? string.Empty);
            writer.Write(StorageLocation ?? string.Empty);
            writer.Write(CurrentVersion);
            writer.Write(IconPath ?? string.Empty);
        }

        public void Read(BinaryReader reader)
        {
            Name = reader.ReadString();
            StorageLocation = reader.ReadString();
            CurrentVersion = reader.ReadVersion();
            IconPath = reader.ReadString();
        }
    }
}
