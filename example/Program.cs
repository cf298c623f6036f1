/*
 * Drives one update client through the update service's pipe from start to finish. Event handlers
 * print each pushed message, and the three completion handlers also release s_done, so Main can
 * wait for each download, install or uninstall to complete before it sends the next request. Main
 * registers the product and two devices and prints the service's answers to the queries. It then
 * runs an optional module through download, install and uninstall, and finally downloads and
 * installs a required module.
 */
using System;
using System.IO;
using System.Threading;
using Ixtelin.ActionService;
using Ixtelin.ServiceClientBase;
using Ixtelin.Updater;

namespace Example
{
    /// <summary>
    /// Uses UpdateClient against the update service: Example.exe [pipe name] [sample folder].
    /// </summary>
    public static class Program
    {
        private const string Product = "SampleApp";

        /// <summary>
        /// Starts unset. Each Set releases exactly one WaitOne and resets, and a Set that comes
        /// before the wait is kept, so a completion that arrives early is not lost.
        /// </summary>
        private static readonly AutoResetEvent s_done = new AutoResetEvent(false);

        public static void Main(string[] args)
        {
            // With no arguments the pipe defaults to Common.PipeName, "IxtelinUpdateService".
            string pipeName = args.Length > 0 ? args[0] : Common.PipeName;
            // A relative folder, given or default, is resolved against the current directory, so
            // the product's storage location goes out as a full path.
            string sample = Path.GetFullPath(args.Length > 1 ? args[1] : "stubs/UpdateService/sample");
            var client = new UpdateClient(pipeName);

            client.UpdatesAvailable += (sender, e) => e.Updates.ForEach(i => Print("UpdatesAvailable: " + i.ProductName + ": " + string.Join(", ", i.Modules)));
            client.ModuleDownloadProgress += (sender, e) => Print("ModuleDownloadProgress: " + e.Module + " " + e.Progress + " bytes");
            client.ModuleDownloadComplete += (sender, e) => Done("ModuleDownloadComplete: " + e.Module + " " + e.Result);
            client.ModuleInstallStart += (sender, e) => Print("ModuleInstallStart: " + e.Module);
            client.ModuleInstallComplete += (sender, e) => Done("ModuleInstallComplete: " + e.Module + " succeeded: " + e.Success);
            client.ModuleUninstallStart += (sender, e) => Print("ModuleUninstallStart: " + e.Module);
            client.ModuleUninstallComplete += (sender, e) => Done("ModuleUninstallComplete: " + e.Module + " succeeded: " + e.Success);
            client.PrepareForUpdate += (sender, e) => Print("PrepareForUpdate: " + e.Product + ", the service will start " + e.ReloadExe + "; this process ends now");

            client.RegisterForUpdates(new ProductDetails(Product) { StorageLocation = sample, CurrentVersion = new Version(1, 0, 0) });
            client.RegisterDevices(new[]
            {
                new IxtelinDevice { Model = "Scope", SerialNumber = "S-100" },
                new IxtelinDevice { Model = "Meter", SerialNumber = "M-200" },
            });
            Print("Registered devices: " + string.Join(", ", client.GetRegisteredDevices()));
            Print("AutomaticallyCheckForUpdates: " + client.AutomaticallyCheckForUpdates);

            client.CheckForUpdates();
            client.GetUpdates().ForEach(i => Print("GetUpdates: " + i.ProductName + ": " + string.Join(", ", i.Modules)));
            Print("Installed optional modules: " + string.Join(", ", client.GetInstalledOptionalModules(Product)));
            Print("Available optional modules: " + string.Join(", ", client.GetAvailableOptionalModules(Product)));
            Print("Optional modules: " + string.Join(", ", client.GetOptionalModules(Product)));

            client.DownloadModule(Product, "Reports");
            // Resumes on ModuleDownloadComplete whatever its Result, so the install below is
            // requested even after a failed or cancelled download.
            s_done.WaitOne();
            client.InstallModule(Product, "Reports");
            s_done.WaitOne();
            Print("Installed optional modules: " + string.Join(", ", client.GetInstalledOptionalModules(Product)));
            client.UninstallModule(Product, "Reports");
            s_done.WaitOne();

            client.DownloadModule(Product, "Core");
            s_done.WaitOne();
            // Core is required: installing it updates this program, which UpdateClient ends.
            client.InstallModule(Product, "Core");
            // Main never goes on past here, so the process does not exit on its own once the
            // install request has gone out.
            Thread.Sleep(Timeout.Infinite);
        }

        private static void Print(string text)
        {
            Console.WriteLine(text);
        }

        private static void Done(string text)
        {
            Print(text);
            // Releases the WaitOne in Main that is waiting for this completion.
            s_done.Set();
        }
    }
}
