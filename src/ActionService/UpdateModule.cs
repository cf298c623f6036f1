/*
 * Holds a module's name and version and writes the name followed by the version text, which is
 * empty when there is no version; ToString gives, for example, "Reports 1.2.0".
 */
using System;
using System.IO;

namespace Ixtelin.ActionService
{
    /// <summary>
    /// A module as the update server offers it.
    /// </summary>
    public class UpdateModule : IPacketData
    {
        public string Name { get; set; }

        public Version Version { get; set; }

        public override string ToString()
        {
            return Name + " " + Version;
        }

        public void Write(BinaryWriter writer)
        {
            // Name must be set, because BinaryWriter refuses a null string.
            writer.Write(Name);
            writer.Write(Version);
        }

        public void Read(BinaryReader reader)
        {
            Name = reader.ReadString();
            Version = reader.ReadVersion();
        }
    }
}
