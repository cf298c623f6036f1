// Part of the stand-in for the real update service, which can't be had here: see Program.cs.
using System;
using System.Collections.Generic;
using System.IO;

namespace StandIn
{
    /// <summary>
    /// One module that a product's update file offers.
    /// </summary>
    public class Offer
    {
        public string Name;
        public Version Version;
        public bool Optional;

        /// <summary>
        /// The full path of the module's file, beside the update file.
        /// </summary>
        public string File;
    }

    /// <summary>
    /// The update file, updates.txt in a product's storage location (a folder, as a path or a
    /// file: URL). One module a line: name, version, "optional" or "required", file name.
    /// Blank lines and lines starting with # are passed over.
    /// </summary>
    public static class UpdateFile
    {
        public const string FileName = "updates.txt";

        /// <summary>
        /// The offers of the file at storageLocation; none when there is no such file.
        /// </summary>
        public static List<Offer> Read(string storageLocation)
        {
            var offers = new List<Offer>();
            string folder = storageLocation.StartsWith("file:") ? new Uri(storageLocation).LocalPath : storageLocation;
            string path = Path.Combine(folder, FileName);
            if (folder.Length == 0 || !System.IO.File.Exists(path))
                return offers;

            foreach (string line in System.IO.File.ReadAllLines(path))
            {
                string[] fields = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length == 0 || fields[0].StartsWith("#"))
                    continue;
                if (fields.Length != 4)
                    throw new FormatException(path + ": a module line needs 4 fields: " + line);
                offers.Add(new Offer
                {
                    Name = fields[0],
                    Version = new Version(fields[1]),
                    Optional = fields[2] == "optional",
                    File = Path.Combine(folder, fields[3]),
                });
            }
            return offers;
        }
    }
}
