/*
 * Gives BinaryWriter and BinaryReader the protocol's shared layouts; each IPacketData type builds
 * its Write and Read from these calls, so both ends read back exactly what was written. A list is
 * copied once to learn its count. For example, the strings "a" and "b" go out as 02 00 00 00, 01
 * 'a', 01 'b', since BinaryWriter writes an Int32 little-endian and prefixes each string with its
 * length.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Ixtelin.ActionService
{
    /// <summary>
    /// The binary layouts of the protocol types. A list is its count as an Int32 followed by its
    /// items; a Version is its text, empty for none.
    /// </summary>
    public static class BinaryExtensions
    {
        public static void Write(this BinaryWriter writer, Version version)
        {
            writer.Write(version == null ? string.Empty : version.ToString());
        }

        public static Version ReadVersion(this BinaryReader reader)
        {
            string text = reader.ReadString();
            // A null written as empty comes back as null; text that is not a valid version makes
            // the Version constructor throw.
            return text.Length == 0 ? null : new Version(text);
        }

        public static void Write(this BinaryWriter writer, IPacketData data)
        {
            data.Write(writer);
        }

        public static T Read<T>(this BinaryReader reader) where T : IPacketData, new()
        {
            var data = new T();
            data.Read(reader);
            return data;
        }

        public static void Write(this BinaryWriter writer, IEnumerable<string> items)
        {
            // Copying first fixes the count ahead of the items and enumerates the source only
            // once.
            var list = new List<string>(items);
            writer.Write(list.Count);
            list.ForEach(writer.Write);
        }

        public static List<string> ReadStringList(this BinaryReader reader)
        {
            var list = new List<string>();
            // A count of zero or below reads nothing and gives an empty list.
            for (int count = reader.ReadInt32(); count > 0; count--)
                list.Add(reader.ReadString());
            return list;
        }

        public static void Write<T>(this BinaryWriter writer, IEnumerable<T> items) where T : IPacketData
        {
            var list = new List<T>(items);
            writer.Write(list.Count);
            list.ForEach(item => item.Write(writer));
        }

        public static List<T> ReadList<T>(this BinaryReader reader) where T : IPacketData, new()
        {
            var list = new List<T>();
            for (int count = reader.ReadInt32(); count > 0; count--)
                list.Add(reader.Read<T>());
            return list;
        }

        public static ProductDetails ReadProductDetails(this BinaryReader reader)
        {
            // ProductDetails has no parameterless constructor, so it cannot go through Read<T>;
            // Read replaces the null name.
            var details = new ProductDetails(null);
            details.Read(reader);
            return details;
        }

        public static UpdatesAvailableEventArgs ReadUpdatesAvailableEventArgs(this BinaryReader reader)
        {
            return reader.Read<UpdatesAvailableEventArgs>();
        }

        public static List<InstalledModule> ReadInstalledModuleList(this BinaryReader reader)
        {
            return reader.ReadList<InstalledModule>();
        }

        public static List<UpdateModule> ReadUpdateModuleList(this BinaryReader reader)
        {
            return reader.ReadList<UpdateModule>();
        }

        public static List<IxtelinDevice> ReadIxtelinDeviceList(this BinaryReader reader)
        {
            return reader.ReadList<IxtelinDevice>();
        }

        public static List<UpdateItem> ReadUpdateItemList(this BinaryReader reader)
        {
            return reader.ReadList<UpdateItem>();
        }
    }
}
