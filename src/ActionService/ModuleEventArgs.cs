/*
 * Defines the messages the service pushes about a module's download, install and uninstall, each
 * written and read through BinaryWriter and BinaryReader in one fixed field order. Each derived
 * class calls the base Write or Read first, so every payload starts with the product and module
 * strings and its own field follows. Read must mirror Write field for field, or the reader falls
 * out of step with the rest of the payload.
 */
using System;
using System.IO;

namespace Ixtelin.ActionService
{
    /// <summary>
    /// The product and module that a pushed download, install or uninstall message is about.
    /// </summary>
    public class ModuleEventArgs : EventArgs, IPacketData
    {
        public string Product { get; set; }

        public string Module { get; set; }

        public virtual void Write(BinaryWriter writer)
        {
            writer.Write(Product);
            writer.Write(Module);
        }

        public virtual void Read(BinaryReader reader)
        {
            Product = reader.ReadString();
            Module = reader.ReadString();
        }
    }

    /// <summary>
    /// A module message that also tells whether the work succeeded.
    /// </summary>
    public class ModuleResultEventArgs : ModuleEventArgs
    {
        public bool Success { get; set; }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            // Success follows the two strings as a single byte.
            writer.Write(Success);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            Success = reader.ReadBoolean();
        }
    }

    /// <summary>
    /// These four classes add no fields; only the type tells which step of an install or uninstall
    /// the message reports.
    /// </summary>
    public class ModuleInstallStartEventArgs : ModuleEventArgs { }

    public class ModuleInstallCompleteEventArgs : ModuleResultEventArgs { }

    public class ModuleUninstallStartEventArgs : ModuleEventArgs { }

    public class ModuleUninstallCompleteEventArgs : ModuleResultEventArgs { }

    /// <summary>
    /// How far a module's download has come, in bytes.
    /// </summary>
    public class DownloadProgressEventArgs : ModuleEventArgs
    {
        public long Progress { get; set; }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            // Progress goes out as eight bytes and is read back with ReadInt64.
            writer.Write(Progress);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            Progress = reader.ReadInt64();
        }
    }

    /// <summary>
    /// Members are sent as their Int32 values by declaration order, Finished 0, Failed 1 and
    /// Cancelled 2, so reordering them changes what both ends read.
    /// </summary>
    public enum DownloadResult
    {
        Finished,
        Failed,
        Cancelled,
    }

    /// <summary>
    /// How a module's download ended.
    /// </summary>
    public class DownloadCompleteEventArgs : ModuleEventArgs
    {
        public DownloadResult Result { get; set; }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write((int)Result);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            Result = (DownloadResult)reader.ReadInt32();
        }
    }
}
