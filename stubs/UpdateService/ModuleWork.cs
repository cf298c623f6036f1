// Part of the stand-in for the real update service, which can't be had here: see Program.cs.
using System.IO;
using System.Linq;
using System.Threading;
using Ixtelin.ActionService;

namespace StandIn
{
    /// <summary>
    /// Downloads, installs and uninstalls of modules, carried out on the module files and
    /// reported to the client that asked.
    /// </summary>
    public partial class UpdateService
    {
        private void ModuleWork(ServiceClient client, Commands command, string productName, string module)
        {
            Offer offer;
            Product product;
            Download download;
            bool isDownloaded;
            lock (m_lock)
            {
                offer = OffersOf(productName).FirstOrDefault(o => o.Name == module);
                m_downloads.TryGetValue(productName + "/" + module, out download);
                if (!m_products.TryGetValue(productName, out product))
                {
                    Print("No product registered as " + productName);
                    return;
                }
                isDownloaded = offer != null && product.Downloaded.Contains(module);
            }
            string downloaded = offer == null ? null : Path.Combine(m_settings.DownloadFolder, productName, Path.GetFileName(offer.File));
            var args = new DownloadCompleteEventArgs { Product = productName, Module = module, Result = DownloadResult.Cancelled };

            switch (command)
            {
                case Commands.DOWNLOAD_MODULE:
                    if (download != null)
                        return;
                    if (offer == null)
                    {
                        args.Result = DownloadResult.Failed;
                        client.Push(Commands.ModuleDownloadComplete, args);
                        return;
                    }
                    DownloadModule(client, product, offer, downloaded);
                    break;
                case Commands.PAUSE_MODULE_DOWNLOAD:
                    if (download != null)
                        download.Paused = true;
                    break;
                case Commands.CANCEL_MODULE_DOWNLOAD:
                    if (download != null)
                    {
                        download.Cancelled = true;
                        return;
                    }
                    if (downloaded != null && !isDownloaded)
                        File.Delete(downloaded);
                    client.Push(Commands.ModuleDownloadComplete, args);
                    break;
                case Commands.INSTALL_MODULE:
                    InstallModule(client, product, module, offer, isDownloaded ? downloaded : null);
                    break;
                case Commands.UNINSTALL_MODULE:
                    UninstallModule(client, product, module, offer);
                    break;
            }
        }

        /// <summary>
        /// Copies the module's file in chunks, on from what an earlier paused download left.
        /// </summary>
        private void DownloadModule(ServiceClient client, Product product, Offer offer, string target)
        {
            string key = product.Details.Name + "/" + offer.Name;
            var download = new Download();
            lock (m_lock)
            {
                m_downloads[key] = download;
            }
            var progress = new DownloadProgressEventArgs { Product = product.Details.Name, Module = offer.Name };
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            using (var input = File.OpenRead(offer.File))
            {
                using (var output = new FileStream(target, FileMode.Append))
                {
                    input.Position = output.Length;
                    var buffer = new byte[ChunkSize];
                    int read;
                    while (!download.Paused && !download.Cancelled && (read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        Thread.Sleep(m_settings.ChunkDelay);
                        output.Write(buffer, 0, read);
                        progress.Progress = output.Length;
                        client.Push(Commands.ModuleDownloadProgress, progress);
                    }
                }
            }

            var complete = new DownloadCompleteEventArgs { Product = progress.Product, Module = offer.Name, Result = DownloadResult.Finished };
            lock (m_lock)
            {
                m_downloads.Remove(key);
                if (download.Paused)
                    return;
                if (download.Cancelled)
                {
                    File.Delete(target);
                    complete.Result = DownloadResult.Cancelled;
                }
                else
                {
                    product.Downloaded.Add(offer.Name);
                }
            }
            client.Push(Commands.ModuleDownloadComplete, complete);
        }

        /// <summary>
        /// Installs a downloaded module (downloaded is null when it is not) into the product's
        /// install folder. A required module
        /// updates the running product, so its client is asked first whether it may.
        /// </summary>
        private void InstallModule(ServiceClient client, Product product, string module, Offer offer, string downloaded)
        {
            bool required = offer != null && !offer.Optional;
            var start = new ModuleInstallStartEventArgs { Product = product.Details.Name, Module = module };
            var complete = new ModuleInstallCompleteEventArgs { Product = start.Product, Module = module };
            Commands completeCommand = required ? Commands.ModuleInstallComplete : Commands.OptionalModuleInstallComplete;
            if (downloaded == null)
            {
                client.Push(completeCommand, complete);
                return;
            }

            PrepareForUpdateEventArgs prepare = null;
            if (required)
            {
                prepare = client.PrepareForUpdate(start.Product);
                if (prepare == null || prepare.Cancel)
                {
                    Print("The update of " + start.Product + " (" + module + ") was put off; it would start " + (prepare == null ? "nothing" : prepare.ReloadExe));
                    return;
                }
            }

            client.Push(required ? Commands.ModuleInstallStart : Commands.OptionalModuleInstallStart, start);
            string folder = Path.Combine(m_settings.InstallFolder, start.Product);
            Directory.CreateDirectory(folder);
            File.Copy(downloaded, Path.Combine(folder, Path.GetFileName(offer.File)), true);
            lock (m_lock)
            {
                product.Installed[module] = new Installed { Version = offer.Version };
            }
            complete.Success = true;
            client.Push(completeCommand, complete);
            if (required)
                Print("Installed " + module + " " + offer.Version + " of " + start.Product + "; the real service would now start " + prepare.ReloadExe);
        }

        private void UninstallModule(ServiceClient client, Product product, string module, Offer offer)
        {
            client.Push(Commands.OptionalModuleUninstallStart, new ModuleUninstallStartEventArgs { Product = product.Details.Name, Module = module });
            if (offer != null)
                File.Delete(Path.Combine(m_settings.InstallFolder, product.Details.Name, Path.GetFileName(offer.File)));
            bool removed;
            lock (m_lock)
            {
                removed = product.Installed.Remove(module);
            }
            client.Push(Commands.OptionalModuleUninstallComplete, new ModuleUninstallCompleteEventArgs { Product = product.Details.Name, Module = module, Success = removed });
        }
    }
}
