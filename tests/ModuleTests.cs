using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Ixtelin.ActionService;
using Xunit;

namespace Ixtelin.Updater.Tests
{
    public class ModuleTests
    {
        private readonly StandInService m_service;
        private readonly UpdateClient m_client;
        /// <summary>
        /// Events of m_client as text in the order raised, such as "progress Reports 4096" or
        /// "downloaded Reports Finished".
        /// </summary>
        private readonly System.Collections.Concurrent.BlockingCollection<string> m_events;
        private readonly string m_server;

        public ModuleTests()
        {
            // With 60 ms per 4096-byte chunk, a 20000-byte download takes five chunks. A pause or
            // cancel sent after the first progress therefore lands before the download ends.
            m_service = new StandInService(chunkDelay: 60);
            m_client = m_service.Client();
            m_events = StandInService.Record(m_client);
            // The folder that holds the update file and the module files, used as Alpha's storage
            // location.
            m_server = m_service.WriteUpdateFile("Alpha", 20000, "Core 1.1.0 required core.module",
                "Reports 1.2.0 optional reports.module", "Export 2.0.0 optional export.module");
            m_client.RegisterForUpdates(new ProductDetails("Alpha") { StorageLocation = m_server, CurrentVersion = new Version(1, 0, 0) });
        }

        private string Downloaded(string file)
        {
            // For example, reports.module of Alpha lands in <DownloadFolder>/Alpha/reports.module.
            return Path.Combine(m_service.Settings.DownloadFolder, "Alpha", file);
        }

        private void Expect(params string[] events)
        {
            // Takes exactly one recorded event per expected event, in order, as the comparison
            // enumerates them. Later events stay in the collection for the next Expect or Settle.
            Assert.Equal(events, events.Select(e => StandInService.Next(m_events)));
        }

        /// <summary>
        /// Waits until the events stop and returns the last progress.
        /// </summary>
        private string Settle()
        {
            string last = null, next;
            // TryTake gives false once 500 ms pass with no event, so this returns null when no
            // event comes at all.
            while (m_events.TryTake(out next, 500))
                last = next;
            return last;
        }

        [Fact]
        public void DownloadModulesReportsProgressToTheFileSizeThenCompletes()
        {
            m_client.DownloadModule("Alpha", "Reports");
            // The last chunk is only the 3616 bytes left after 16384, so progress ends at the file
            // size, 20000.
            Expect("progress Reports 4096", "progress Reports 8192", "progress Reports 12288", "progress Reports 16384",
                "progress Reports 20000", "downloaded Reports Finished");

            m_client.DownloadModules("Alpha", new[] { "Missing", "Export" });
            // Missing is not in the update file. It must fail at once, and Export must start after
            // it, because the modules of one request are handled in order.
            Expect("downloaded Missing Failed", "progress Export 4096");
            Assert.Equal("downloaded Export Finished", Settle());
            Assert.Equal(File.ReadAllBytes(Path.Combine(m_server, "export.module")), File.ReadAllBytes(Downloaded("export.module")));
            // Reports, downloaded earlier in the test, keeps its full size.
            Assert.Equal(20000, new FileInfo(Downloaded("reports.module")).Length);
        }

        [Fact]
        public void PausedDownloadsResumeWithTheWholeFile()
        {
            m_client.DownloadModule("Alpha", "Reports");
            Expect("progress Reports 4096");
            m_client.PauseDownload("Alpha", "Reports");
            // Settle gives null when the pause landed before any further progress, and the last
            // event seen is then the first one.
            string last = Settle() ?? "progress Reports 4096";
            long paused = new FileInfo(Downloaded("reports.module")).Length;
            // The partial file is kept on pause, and its length equals the last progress reported.
            Assert.Equal("progress Reports " + paused, last);
            // The pause must land after the first chunk and before the last one.
            Assert.InRange(paused, 4096, 16384);

            m_client.DownloadModule("Alpha", "Reports");
            // Downloading again resumes from the paused length: the next progress is one chunk
            // past it, not 4096.
            Expect("progress Reports " + (paused + 4096));
            Assert.Equal("downloaded Reports Finished", Settle());
            Assert.Equal(File.ReadAllBytes(Path.Combine(m_server, "reports.module")), File.ReadAllBytes(Downloaded("reports.module")));

            m_client.DownloadModule("Alpha", "Export");
            Expect("progress Export 4096");
            // The same pause, through the overload that takes a list of modules.
            m_client.PauseDownload("Alpha", new[] { "Export" });
            Assert.NotEqual("downloaded Export Finished", Settle());
            m_client.DownloadModule("Alpha", "Export");
            Assert.Equal("downloaded Export Finished", Settle());
            Assert.Equal(20000, new FileInfo(Downloaded("export.module")).Length);
        }

        /// <summary>
        /// After a cancel, the download must end as Cancelled, and its partial file must be
        /// removed, both while running and while paused.
        /// </summary>
        [Fact]
        public void CancelledDownloadsCompleteAsCancelledAndLeaveNoFile()
        {
            m_client.DownloadModule("Alpha", "Reports");
            Expect("progress Reports 4096");
            m_client.CancelDownload("Alpha", "Reports");
            Assert.Equal("downloaded Reports Cancelled", Settle());
            Assert.False(File.Exists(Downloaded("reports.module")));

            m_client.DownloadModule("Alpha", "Export");
            Expect("progress Export 4096");
            m_client.PauseDownload("Alpha", "Export");
            // Drains the events up to the pause, so the next event must come from the cancel.
            Settle();
            m_client.CancelDownload("Alpha", new[] { "Export" });
            // A paused download, with no chunks running, still reports Cancelled when cancelled.
            Expect("downloaded Export Cancelled");
            Assert.False(File.Exists(Downloaded("export.module")));
        }

        [Fact]
        public void OptionalModulesInstallAndUninstall()
        {
            m_client.DownloadModules("Alpha", new[] { "Reports", "Export" });
            // Export is the last module of the request, so its Finished event ends both downloads.
            Assert.Equal("downloaded Export Finished", Settle());

            m_client.InstallModule("Alpha", "Reports");
            Expect("installing Reports", "installed Reports True");
            m_client.InstallModules("Alpha", new[] { "Export", "Core" });
            // Core, which was not downloaded in this test, must give False with no installing
            // event before it.
            Expect("installing Export", "installed Export True", "installed Core False");
            // Installed optional modules are listed in install order as "name version".
            Assert.Equal("Reports 1.2.0, Export 2.0.0", string.Join(", ", m_client.GetInstalledOptionalModules("Alpha")));
            string installed = Path.Combine(m_service.Settings.InstallFolder, "Alpha");
            // The file names are sorted, since Directory.GetFiles gives no fixed order.
            Assert.Equal(new[] { "export.module", "reports.module" }, Directory.GetFiles(installed).Select(Path.GetFileName).OrderBy(f => f));

            m_client.UninstallModule("Alpha", "Reports");
            Expect("uninstalling Reports", "uninstalled Reports True");
            m_client.UninstallModules("Alpha", new[] { "Export" });
            Expect("uninstalling Export", "uninstalled Export True");
            Assert.Empty(m_client.GetInstalledOptionalModules("Alpha"));
            Assert.Empty(Directory.GetFiles(installed));
        }

        [Fact]
        public void ARequiredModuleAsksPrepareForUpdateAndACancelPutsItOff()
        {
            m_client.DownloadModule("Alpha", "Core");
            Assert.Equal("downloaded Core Finished", Settle());
            string reloadExe = null;
            // The handler sees the ReloadExe the client filled in, then refuses the update and
            // names a different program to reload.
            m_client.PrepareForUpdate += (sender, e) =>
            {
                reloadExe = e.ReloadExe;
                e.Cancel = true;
                e.ReloadExe = "/opt/alpha/alpha.exe";
            };

            m_client.InstallModule("Alpha", "Core");
            // Polls the printed view for up to 100 × 50 ms, five seconds.
            for (int i = 0; i < 100 && !m_service.View.Contains("put off"); i++)
                Thread.Sleep(50);

            Assert.Equal(Process.GetCurrentProcess().MainModule.FileName, reloadExe);
            Assert.Contains("The update of Alpha (Core) was put off; it would start /opt/alpha/alpha.exe", m_service.View);
            // A cancelled prepare must raise no installing or installed event.
            Assert.Null(Settle());
            // Core was not recorded as installed, so 1.1.0 is still offered over the product's
            // 1.0.0.
            Assert.Equal("Core 1.1.0", m_client.GetUpdates().Single().Modules.Single().ToString());
        }
    }
}
