using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using Ixtelin.Updater;
using StandIn;
using Xunit;

namespace Ixtelin.Updater.Tests
{
    /// <summary>
    /// Starts the stand-in update service in the test's process, on a pipe and in a temporary
    /// folder of its own, with its console output kept.
    /// </summary>
    internal class StandInService
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "updater-test-" + Guid.NewGuid().ToString("N"));
        public readonly StringWriter Output = new StringWriter();
        public readonly Settings Settings = new Settings();

        public StandInService(bool automaticallyCheckForUpdates = false, int chunkDelay = 0)
        {
            Settings.PipeName = "updater-test-" + Guid.NewGuid().ToString("N");
            Settings.AutomaticallyCheckForUpdates = automaticallyCheckForUpdates;
            Settings.DownloadFolder = Path.Combine(Folder, "downloads");
            Settings.InstallFolder = Path.Combine(Folder, "installed");
            Settings.ChunkDelay = chunkDelay;
            new UpdateService(Settings, Output).Start();
        }

        public string View
        {
            get { return Output.ToString(); }
        }

        public UpdateClient Client()
        {
            return new UpdateClient(Settings.PipeName);
        }

        /// <summary>
        /// Writes a product's update file, with lines such as "Core 1.1.0 required core.module",
        /// and a module file of size bytes for each line; returns the folder.
        /// </summary>
        public string WriteUpdateFile(string product, int size, params string[] lines)
        {
            string folder = Path.Combine(Folder, "server", product);
            Directory.CreateDirectory(folder);
            File.WriteAllLines(Path.Combine(folder, UpdateFile.FileName), lines);
            foreach (string line in lines)
                File.WriteAllBytes(Path.Combine(folder, line.Split(' ')[3]), Enumerable.Range(0, size).Select(i => (byte)i).ToArray());
            return folder;
        }

        /// <summary>
        /// Records the client's module events as lines such as "progress Core 4096".
        /// </summary>
        public static BlockingCollection<string> Record(UpdateClient client)
        {
            var events = new BlockingCollection<string>();
            client.ModuleDownloadProgress += (sender, e) => events.Add("progress " + e.Module + " " + e.Progress);
            client.ModuleDownloadComplete += (sender, e) => events.Add("downloaded " + e.Module + " " + e.Result);
            client.ModuleInstallStart += (sender, e) => events.Add("installing " + e.Module);
            client.ModuleInstallComplete += (sender, e) => events.Add("installed " + e.Module + " " + e.Success);
            client.ModuleUninstallStart += (sender, e) => events.Add("uninstalling " + e.Module);
            client.ModuleUninstallComplete += (sender, e) => events.Add("uninstalled " + e.Module + " " + e.Success);
            return events;
        }

        public static T Next<T>(BlockingCollection<T> events)
        {
            T next;
            Assert.True(events.TryTake(out next, 10000), "No " + typeof(T).Name + " came.");
            return next;
        }
    }
}
