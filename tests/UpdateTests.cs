using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Ixtelin.ActionService;
using Xunit;

namespace Ixtelin.Updater.Tests
{
    public class UpdateTests
    {
        /// <summary>
        /// Joins the items' ToString results with ", ", giving text such as "Core 1.1.0, Reports
        /// 1.2.0".
        /// </summary>
        private static string Names(IEnumerable<object> items)
        {
            return string.Join(", ", items);
        }

        [Fact]
        public void GetUpdatesListsNewerModulesAndDropsProductsWithNothingNewer()
        {
            var service = new StandInService();
            var client = service.Client();
            string alpha = service.WriteUpdateFile("Alpha", 10, "Core 1.1.0 required core.module", "Tools 1.0.0 required tools.module",
                "Reports 1.2.0 optional reports.module", "Export 2.0.0 optional export.module");
            string beta = service.WriteUpdateFile("Beta", 10, "Core 2.0.0 required core.module");
            client.RegisterForUpdates(new ProductDetails("Alpha") { StorageLocation = alpha, CurrentVersion = new Version(1, 0, 0) });
            // Beta's location is given as a file URI, while Alpha's is a plain path; both resolve.
            client.RegisterForUpdates(new ProductDetails("Beta") { StorageLocation = new Uri(beta).AbsoluteUri, CurrentVersion = new Version(2, 0, 0) });
            client.AddModule("Alpha", "Reports", new Version(1, 0), null);

            // Tools 1.0.0 is not newer than Alpha's 1.0.0, Export was never added, and Beta's Core
            // 2.0.0 equals its version, so only Alpha remains with Core and the added Reports.
            var updates = client.GetUpdates();
            Assert.Equal("Alpha", updates.Single().ProductName);
            Assert.Equal("Core 1.1.0, Reports 1.2.0", Names(updates.Single().Modules));

            client.RemoveModule("Alpha", "Reports");
            // With Beta's file now listing Core 2.1.0, Beta has something newer and reappears
            // after Alpha.
            File.WriteAllText(Path.Combine(beta, "updates.txt"), "Core 2.1.0 required core.module");
            updates = client.GetUpdates();
            Assert.Equal("Alpha: Core 1.1.0, Beta: Core 2.1.0", Names(updates.Select(i => i.ProductName + ": " + Names(i.Modules))));
        }

        [Fact]
        public void CheckForUpdatesRaisesUpdatesAvailableUnlessTheClientShowsUpdates()
        {
            var service = new StandInService();
            var client = service.Client();
            string alpha = service.WriteUpdateFile("Alpha", 10, "Core 1.1.0 required core.module");
            client.RegisterForUpdates(new ProductDetails("Alpha") { StorageLocation = alpha, CurrentVersion = new Version(1, 0, 0) });
            var raised = new BlockingCollection<UpdatesAvailableEventArgs>();
            client.UpdatesAvailable += (sender, e) => raised.Add(e);

            client.CheckForUpdates();
            Assert.Equal("Alpha: Core 1.1.0", Names(StandInService.Next(raised).Updates.Select(i => i.ProductName + ": " + Names(i.Modules))));

            client.ShowUpdates();
            client.CheckForUpdates();
            // Polls at most 100 times 50 ms until the service output holds the text twice, so
            // three split pieces mean two logged updates.
            for (int i = 0; i < 100 && service.View.Split(new[] { "update: Core 1.1.0" }, StringSplitOptions.None).Length < 3; i++)
                Thread.Sleep(50);
            Assert.Equal(3, service.View.Split(new[] { "update: Core 1.1.0" }, StringSplitOptions.None).Length);
            // After ShowUpdates, the second check is only logged by the service and raises no
            // UpdatesAvailable event.
            Assert.Empty(raised);
        }

        [Fact]
        public void OptionalModuleListsFollowAddModuleAndRemoveModule()
        {
            var service = new StandInService();
            var client = service.Client();
            string alpha = service.WriteUpdateFile("Alpha", 10, "Core 1.1.0 required core.module",
                "Reports 1.2.0 optional reports.module", "Export 2.0.0 optional export.module");
            client.RegisterForUpdates(new ProductDetails("Alpha") { StorageLocation = alpha, CurrentVersion = new Version(1, 0, 0) });
            Assert.Empty(client.GetInstalledOptionalModules("Alpha"));
            Assert.Equal("Reports 1.2.0, Export 2.0.0", Names(client.GetAvailableOptionalModules("Alpha")));

#pragma warning disable 618
            // The three-argument overload raises obsolete warning 618, which is turned off around
            // this one call.
            client.AddModule("Alpha", "Reports", new Version(1, 1));
#pragma warning restore 618
            client.AddModule("Alpha", "Export", new Version(2, 0), new UpdateModule { Name = "Export", Version = new Version(2, 0, 0, 7) });
            client.AddModule("Alpha", "Core", new Version(1, 0), null);

            // Core is added too but is not optional, so it is not listed.
            Assert.Equal("Reports 1.1, Export 2.0", Names(client.GetInstalledOptionalModules("Alpha")));
            Assert.Empty(client.GetAvailableOptionalModules("Alpha"));
            Assert.Equal("Reports 1.2.0, Export 2.0.0.7", Names(client.GetOptionalModules("Alpha")));

            client.RemoveModule("Alpha", "Export");
            Assert.Equal("Reports 1.1", Names(client.GetInstalledOptionalModules("Alpha")));
            Assert.Equal("Export 2.0.0", Names(client.GetAvailableOptionalModules("Alpha")));
            Assert.Equal("Reports 1.2.0, Export 2.0.0", Names(client.GetOptionalModules("Alpha")));
        }
    }
}
