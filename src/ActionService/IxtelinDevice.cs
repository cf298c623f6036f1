using System.IO;

namespace Ixtelin.ActionService
{
    /// <summary>
    /// A device that takes part in a product's updates. Two devices are the same when their model
    /// and serial number are.
    /// </summary>
    public class IxtelinDevice : IPacketData
    {
        public string Model { get; set; }

        public string SerialNumber { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as IxtelinDevice;
            return other != null && other.Model == Model && other.SerialNumber == SerialNumber;
        }

        public override int GetHashCode()
        {
            return (Model + "/" + SerialNumber).GetHashCode();
        }

        public override string ToString()
        {
            return Model + " " + SerialNumber;
        }

        public void Write(BinaryWriter writer)
        {
            writer.Write(Model ?? string.Empty);
            writer.Write(SerialNumber ?? string.Empty);
        }

        public void Read(BinaryReader reader)
        {
            Model = reader.ReadString();
            SerialNumber = reader.ReadString();
        }
    }
}
