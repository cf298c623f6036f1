using System.IO;

namespace Ixtelin.ActionService
{
    /// <summary>
    /// A type with one binary layout, written and read the same way by the client and the service.
    /// </summary>
    public interface IPacketData
    {
        void Write(BinaryWriter writer);

        void Read(BinaryReader reader);
    }
}
