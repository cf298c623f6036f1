// Part of the stand-in for the real update service, which can't be had here: see Program.cs.
using System;
using System.IO;
using Ixtelin.ServiceClientBase;

namespace StandIn
{
    /// <summary>
    /// The stand-in's settings, from its command line:
    /// --pipe NAME, --auto-check, --downloads DIR, --install DIR, --delay MS.
    /// </summary>
    public class Settings
    {
        public string PipeName = Common.PipeName;

        /// <summary>
        /// What GET_SETTINGS answers: whether the service checks for updates by itself.
        /// </summary>
        public bool AutomaticallyCheckForUpdates;

        public string DownloadFolder = Path.Combine(Path.GetTempPath(), "UpdateService", "downloads");

        /// <summary>
        /// Installed module files go into a folder per product below this one.
        /// </summary>
        public string InstallFolder = Path.Combine(Path.GetTempPath(), "UpdateService", "installed");

        /// <summary>
        /// Milliseconds that each downloaded chunk takes, so that a pause or cancel can land.
        /// </summary>
        public int ChunkDelay;

        public static Settings Parse(string[] args)
        {
            var settings = new Settings();
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--pipe": settings.PipeName = args[++i]; break;
                    case "--auto-check": settings.AutomaticallyCheckForUpdates = true; break;
                    case "--downloads": settings.DownloadFolder = args[++i]; break;
                    case "--install": settings.InstallFolder = args[++i]; break;
                    case "--delay": settings.ChunkDelay = int.Parse(args[++i]); break;
                    default: throw new ArgumentException("Unknown setting " + args[i]);
                }
            }
            return settings;
        }
    }
}
