using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ixtelin.ActionService;
using Ixtelin.ServiceClientBase;

namespace Ixtelin.Updater
{
    /// <summary>
    /// Every command calls EnsureConnected and then sends through a new handler on m_socket, so any
    /// call can open the pipe connection. Messages pushed by the service arrive through OnReceive
    /// and are raised as the events below, synchronously, on the thread that runs OnReceive.
    /// </summary>
    public class UpdateClient : AutoServiceClient
    {


        /// <summary>
        /// Both the regular and the optional module download messages raise these two events.
        /// </summary>
        public event EventHandler<DownloadProgressEventArgs> ModuleDownloadProgress;
        public event EventHandler<DownloadCompleteEventArgs> ModuleDownloadComplete;

        /// <summary>
        /// Both the regular and the optional module install messages raise these, so subscribers
        /// cannot tell the two kinds apart by event alone.
        /// </summary>
        public event EventHandler<ModuleInstallStartEventArgs> ModuleInstallStart;
        public event EventHandler<ModuleInstallCompleteEventArgs> ModuleInstallComplete;

        /// <summary>
        /// Only the optional module uninstall messages raise these.
        /// </summary>
        public event EventHandler<ModuleUninstallStartEventArgs> ModuleUninstallStart;
        public event EventHandler<ModuleUninstallCompleteEventArgs> ModuleUninstallComplete;

        /// <summary>
        /// Create a new instance using the default pipe
        /// </summary>
        public UpdateClient() : base(RzServiceType.Update, Common.PipeName) { }

        /// <summary>
        /// Create a new instance using the provided pipe name
        /// </summary>
        public UpdateClient(string pipeName) : base(RzServiceType.Update, pipeName) { }

        #region Events

        public event EventHandler<UpdatesAvailableEventArgs> UpdatesAvailable;
        /// <summary>
        /// Raised just before the process exits for an update. A subscriber can set Cancel to keep
        /// the application running.
        /// </summary>
        public event EventHandler<PrepareForUpdateEventArgs> PrepareForUpdate;

        #endregion

        #region Commands

        /// <summary>
        /// Register your product for updates. This must be called or the Update client will have no idea what product this is.
        /// </summary>
        /// <param name="storageLocation">The url where your update file resides.</param>
        /// <param name="projectName">The name of your project</param>
        /// <param name="currentVersion">Your projects current version</param>
        [Obsolete("Use the single-argument varient.")]
        public void RegisterForUpdates(string storageLocation, string projectName, Version currentVersion)
        {
            // Only the name, storage location and version are filled in here. Other ProductDetails
            // fields keep their defaults.
            var details = new ProductDetails(projectName)
            {
                StorageLocation = storageLocation,
                CurrentVersion = currentVersion,
            };
            RegisterForUpdates(details);
        }

        /// <summary>
        /// Register your product for updates. This must be called or the Update client will have no idea what product this is.
        /// </summary>
        public void RegisterForUpdates(ProductDetails details)
        {
            this.EnsureConnected();

            var handler = new RegisterForUpdatesHandler(m_socket);
            handler.Execute(details);
        }

        /// <summary>
        /// Register a single device for use in the update
        /// </summary>
        /// <param name="device">The device to register</param>
        public void RegisterDevice(IxtelinDevice device)
        {
            // A single device is wrapped in an array so it goes through the same packet as a
            // group.
            RegisterDevices(new IxtelinDevice[] { device });
        }

        /// <summary>
        /// Register a group of devices for use in the update
        /// </summary>
        /// <param name="devices">The devices to register</param>
        public void RegisterDevices(IEnumerable<IxtelinDevice> devices)
        {
            this.EnsureConnected();

            var handler = new RegisterDevicesHandler(m_socket);
            handler.Execute(devices);
        }

        /// <summary>
        /// Unregister a single device
        /// </summary>
        /// <param name="device">The device to unregister</param>
        public void UnregisterDevice(IxtelinDevice device)
        {
            UnregisterDevices(new IxtelinDevice[] { device });
        }

        /// <summary>
        /// Unregister a group of devices
        /// </summary>
        /// <param name="devices">The devices to unregister</param>
        public void UnregisterDevices(IEnumerable<IxtelinDevice> devices)
        {
            this.EnsureConnected();

            var handler = new UnregisterDevicesHandler(m_socket);
            handler.Execute(devices);
        }

        /// <summary>
        /// Remove all of the registered devices
        /// </summary>
        public void ClearRegisteredDevices()
        {
            this.EnsureConnected();

            var handler = new ClearRegisteredDevicesHandler(m_socket);
            handler.Execute();
        }

        /// <summary>
        /// Get the devices that are currently registered
        /// </summary>
        /// <returns>The registered devices</returns>
        public IEnumerable<IxtelinDevice> GetRegisteredDevices()
        {
            this.EnsureConnected();

            var handler = new GetRegisteredDevicesHandler(m_socket);
            return handler.Execute();
        }

        /// <summary>
        /// Set the icon path for your product
        /// </summary>
        /// <param name="projectName">The name of your project</param>
        /// <param name="iconPath">The path to your icon</param>
        [Obsolete("The icon path should now be set during product registration")]
        public void SetIconPath(string projectName, string iconPath)
        {
            this.EnsureConnected();

            var handler = new SetIconPathHandler(m_socket);
            handler.Execute(projectName, iconPath);
        }

        /// <summary>
        /// Checks for if an update is available
        /// Call the event before calling this
        /// You are not guaranteed to instantly have updates after calling this function because the server will do the
        /// update check asynchronously (but very quickly).
        /// </summary>
        public void CheckForUpdates()
        {
            // The result does not come back from this call. It arrives later through
            // UpdatesAvailable, so subscribe first or the event can be missed.
            this.EnsureConnected();

            var handler = new CheckForUpdatesHandler(m_socket);
            handler.Execute();
        }

        /// <summary>
        /// Checks for if an update is available
        /// </summary>
        /// <returns>A module update collection.</returns>
        public List<UpdateItem> GetUpdates()
        {
            this.EnsureConnected();

            var handler = new GetUpdatesHandler(m_socket);
            // Update items with no modules are dropped, so an empty list means there is nothing to
            // download.
            return new List<UpdateItem>(handler.Execute().Where(x => x.Modules.Count > 0));
        }

        /// <summary>
        /// Get a list of the modules that are installed locally
        /// </summary>
        /// <param name="product">The name of the product to query</param>
        /// <returns>A list of installed modules</returns>
        public List<InstalledModule> GetInstalledOptionalModules(string product)
        {
            this.EnsureConnected();

            var handler = new GetInstalledOptionalModulesHandler(m_socket);
            return handler.Execute(product);
        }

        /// <summary>
        /// Get a list of the modules that are available
        /// </summary>
        /// <param name="product">The name of the product to query</param>
        /// <returns>A list of available modules</returns>
        public List<UpdateModule> GetAvailableOptionalModules(string product)
        {
            this.EnsureConnected();

            var handler = new GetAvailableOptionalModulesHandler(m_socket);
            return handler.Execute(product);
        }

        /// <summary>
        /// Get a list of the modules that are installed locally and available from the server
        /// </summary>
        /// <param name="product">The name of the product to query</param>
        /// <returns>A list of installed locally modules</returns>
        public List<UpdateModule> GetOptionalModules(string product)
        {
            this.EnsureConnected();

            var handler = new GetOptionalModulesHandler(m_socket);
            return handler.Execute(product);
        }

        /// <summary>
        /// Download a single module for a product from the server
        /// </summary>
        /// <param name="product">The name of the product</param>
        /// <param name="moduleName">The name of the module</param>
        public void DownloadModule(string product, string moduleName)
        {
            DownloadModules(product, new string[] { moduleName });
        }

        /// <summary>
        /// Download multiple modules for a product from the server
        /// </summary>
        /// <param name="product">The name of the product</param>
        /// <param name="modules">The name of all modules to download</param>
        public void DownloadModules(string product, IEnumerable<string> modules)
        {
            this.EnsureConnected();

            var handler = new DownloadModuleHandler(m_socket);
            handler.Execute(product, modules);
        }

        public void PauseDownload(string product, IEnumerable<string> modules)
        {
            this.EnsureConnected();

            var handler = new PauseDownloadHandler(m_socket);
            handler.Execute(product, modules);
        }

        public void PauseDownload(string product, string moduleName)
        {
            this.PauseDownload(product, new[] { moduleName });
        }

        public void CancelDownload(string product, IEnumerable<string> modules)
        {
            this.EnsureConnected();

            var handler = new CancelDownloadHandler(m_socket);
            handler.Execute(product, modules);
        }

        public void CancelDownload(string product, string moduleName)
        {
            this.CancelDownload(product, new[] { moduleName });
        }

        /// <summary>
        /// Install a single previously-downloaded module
        /// </summary>
        /// <param name="product">The name of the product</param>
        /// <param name="moduleName">The name of the module</param>
        public void InstallModule(string product, string moduleName)
        {
            InstallModules(product, new string[] { moduleName });
        }

        /// <summary>
        /// Install multiple previously-downloaded modules
        /// </summary>
        /// <param name="product">The name of the product</param>
        /// <param name="modules">A list of the modules to install</param>
        public void InstallModules(string product, IEnumerable<string> modules)
        {
            this.EnsureConnected();

            var handler = new InstallModuleHandler(m_socket);
            handler.Execute(product, modules);
        }

        /// <summary>
        /// Uninstall an installed module
        /// </summary>
        /// <param name="product">The name of the product</param>
        /// <param name="moduleName">The name of the module</param>
        public void UninstallModule(string product, string moduleName)
        {
            UninstallModules(product, new string[] { moduleName });
        }

        /// <summary>
        /// Uninstall multiple installed modules
        /// </summary>
        /// <param name="product">The name of the product</param>
        /// <param name="modules">A list of the modules to uninstall</param>
        public void UninstallModules(string product, IEnumerable<string> modules)
        {
            this.EnsureConnected();

            var handler = new UninstallModuleHandler(m_socket);
            handler.Execute(product, modules);
        }

        /// <summary>
        /// Adds a single module. This module will be removed if the server has a newer version available.
        /// </summary>
        /// <param name="product">The name of the product</param>
        /// <param name="module">The name of the module</param>
        /// <param name="version">The version that is currently installed</param>
        [Obsolete("Use the version with the UpdateModule parameter")]
        public void AddModule(string product, string module, Version version)
        {
            AddModule(product, module, version, null);
        }

        /// <summary>
        /// Adds a single module. This module will be removed if the server has a newer version available.
        /// </summary>
        /// <param name="product">The name of the product</param>
        /// <param name="module">The name of the module</param>
        /// <param name="version">The version that is currently installed</param>
        /// <param name="updateModule">The server module information related to the module that is being added. Can be null.</param>
        public void AddModule(string product, string module, Version version, UpdateModule updateModule)
        {
            this.EnsureConnected();

            var handler = new AddInstalledModuleHandler(m_socket);
            handler.Execute(product, module, version, updateModule);
        }

        /// <summary>
        /// Removes an already registered module from the module list
        /// </summary>
        /// <param name="product">The name of the product</param>
        /// <param name="module">The name of the module</param>
        public void RemoveModule(string product, string module)
        {
            this.EnsureConnected();

            var handler = new RemoveInstalledModuleHandler(m_socket);
            handler.Execute(product, module);
        }

        /// <summary>
        /// Show the updaters update window. Call before calling CheckForUpdates to not recieve the event
        /// </summary>
        public void ShowUpdates()
        {
            this.EnsureConnected();

            var handler = new ShowUpdatesHandler(m_socket);
            handler.Execute();
        }

        /// <summary>
        /// Set the endpoint for a given product
        /// </summary>
        /// <param name="product">The name of the product</param>
        /// <param name="endpointName">The name of the endpoint</param>
        public void SetEndpoint(string product, string endpointName)
        {
            this.EnsureConnected();

            var handler = new SetEndpointHandler(m_socket);
            handler.Execute(product, endpointName);
        }

        #endregion


        #region Properties

        /// <summary>
        /// Whether the updater checks for updates automatically
        /// </summary>
        public bool AutomaticallyCheckForUpdates
        {
            get
            {
                this.EnsureConnected();

                // Every read of this property makes a round trip to the service. Nothing is
                // cached.
                var handler = new GetAutomaticUpdateCheckHandler(m_socket);
                return handler.Execute();
            }

        }

        #endregion

        #region Processing

        protected override void OnReceive(ClientPipeSocket socket, long packetId, byte[] data)
        {
            try
            {
                // The first four bytes hold the command as a little-endian UInt32. Data shorter
                // than four bytes throws here and is only logged. Commands not listed below are
                // silently ignored.
                Commands command = (Commands)BitConverter.ToUInt32(data, 0);
                switch (command)
                {
                    case Commands.UpdatesAvailable:
                        HandleUpdatesAvailable(socket, data);
                        break;
                    case Commands.PrepareForUpdate:
                        HandlePrepareForUpdate(socket, data);
                        break;

                    case Commands.ModuleDownloadProgress:
                        HandleModuleDownloadProgress(socket, data);
                        break;
                    case Commands.ModuleDownloadComplete:
                        HandleModuleDownloadComplete(socket, data);
                        break;

                    case Commands.ModuleInstallStart:
                        HandleModuleInstallStart(socket, data);
                        break;
                    case Commands.ModuleInstallComplete:
                        HandleModuleInstallComplete(socket, data);
                        break;

                    case Commands.OptionalModuleInstallStart:
                        HandleOptionalModuleInstallStart(socket, data);
                        break;
                    case Commands.OptionalModuleInstallComplete:
                        HandleOptionalModuleInstallComplete(socket, data);
                        break;

                    case Commands.OptionalModuleUninstallStart:
                        HandleOptionalModuleUninstallStart(socket, data);
                        break;
                    case Commands.OptionalModuleUninstallComplete:
                        HandleOptionalModuleUninstallComplete(socket, data);
                        break;
                }
            }
            catch (Exception e)
            {
                // Exceptions from parsing and from event subscribers are logged and swallowed.
                // They never reach the receive loop. A PrepareForUpdate subscriber that throws
                // stops the reply and the exit as well.
                Logger.Error("Exception in OnReceive", e);
            }
        }

        private void HandleUpdatesAvailable(ClientPipeSocket socket, byte[] data)
        {
            UpdatesAvailableEventArgs args = null;

            using (var stream = new MemoryStream(data))
            {
                using (var reader = new BinaryReader(stream))
                {
                    // This skips the four command bytes already read in OnReceive, so the payload
                    // read starts right after them.
                    reader.ReadInt32(); // Packet header

                    args = reader.ReadUpdatesAvailableEventArgs();
                }
            }

            OnUpdatesAvailable(args);
        }

        private void HandlePrepareForUpdate(ClientPipeSocket socket, byte[] data)
        {
            PrepareForUpdateEventArgs e = null;

            using (var stream = new MemoryStream(data))
            {
                using (var reader = new BinaryReader(stream))
                {
                    reader.ReadInt32(); // Packet header

                    e = reader.Read<PrepareForUpdateEventArgs>();
                }
            }

            // ReloadExe is set before subscribers run, so a subscriber can replace it. Whatever
            // value they leave is what gets sent back.
            e.ReloadExe = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;

            if (PrepareForUpdate != null)
            {
                PrepareForUpdate(this, e);
            }

            byte[] result;
            using (var mstream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(mstream))
                {
                    // The reply starts with PrepareForUpdate's command with its top bit set, followed
                    // by the args as subscribers left them, including Cancel and ReloadExe.
                    writer.Write(0x80010004u);
                    writer.Write(e);
                }
                // ToArray still works after the writer has closed the stream, because
                // MemoryStream.ToArray is valid on a closed stream.
                result = mstream.ToArray();
            }

            // The reply goes out before any exit, so the service hears the answer even when the
            // process ends next. A cancelled update is answered too.
            socket.Send(RzServiceType.Update, result);

            if (!e.Cancel)
            {
                // Application.MessageLoop only reflects the calling thread. Off the UI thread it
                // is false, and Environment.Exit ends the process at once with code 0 instead of
                // closing forms.
                if (System.Windows.Forms.Application.MessageLoop)
                {
                    // This lets the forms close and Application.Run return, so the process ends
                    // after the message loop finishes rather than here.
                    System.Windows.Forms.Application.Exit();
                }
                else
                {
                    Environment.Exit(0);
                }
            }
        }

        private void HandleModuleDownloadProgress(ClientPipeSocket socket, byte[] data)
        {
            DownloadProgressEventArgs e = null;

            using (var stream = new MemoryStream(data))
            {
                using (var reader = new BinaryReader(stream))
                {
                    reader.ReadInt32(); // Packet header

                    e = reader.Read<DownloadProgressEventArgs>();
                }
            }

            if (ModuleDownloadProgress != null)
            {
                ModuleDownloadProgress(this, e);
            }
        }

        private void HandleModuleDownloadComplete(ClientPipeSocket socket, byte[] data)
        {
            DownloadCompleteEventArgs e = null;

            using (var stream = new MemoryStream(data))
            {
                using (var reader = new BinaryReader(stream))
                {
                    reader.ReadInt32(); // Packet header

                    e = reader.Read<DownloadCompleteEventArgs>();
                }
            }

            if (ModuleDownloadComplete != null)
            {
                ModuleDownloadComplete(this, e);
            }
        }

        private void HandleModuleInstallStart(ClientPipeSocket socket, byte[] data)
        {
            ModuleInstallStartEventArgs e = null;

            using (var stream = new MemoryStream(data))
            {
                using (var reader = new BinaryReader(stream))
                {
                    reader.ReadInt32(); // Packet header

                    e = reader.Read<ModuleInstallStartEventArgs>();
                }
            }

            if (ModuleInstallStart != null)
            {
                ModuleInstallStart(this, e);
            }
        }

        private void HandleModuleInstallComplete(ClientPipeSocket socket, byte[] data)
        {
            ModuleInstallCompleteEventArgs e = null;

            using (var stream = new MemoryStream(data))
            {
                using (var reader = new BinaryReader(stream))
                {
                    reader.ReadInt32(); // Packet header

                    e = reader.Read<ModuleInstallCompleteEventArgs>();
                }
            }

            if (ModuleInstallComplete != null)
            {
                ModuleInstallComplete(this, e);
            }
        }

        private void HandleOptionalModuleInstallStart(ClientPipeSocket socket, byte[] data)
        {
            ModuleInstallStartEventArgs e = null;

            using (var stream = new MemoryStream(data))
            {
                using (var reader = new BinaryReader(stream))
                {
                    reader.ReadInt32(); // Packet header

                    e = reader.Read<ModuleInstallStartEventArgs>();
                }
            }

            // Optional module installs reuse the regular install event.
            if (ModuleInstallStart != null)
            {
                ModuleInstallStart(this, e);
            }
        }

        private void HandleOptionalModuleInstallComplete(ClientPipeSocket socket, byte[] data)
        {
            ModuleInstallCompleteEventArgs e = null;

            using (var stream = new MemoryStream(data))
            {
                using (var reader = new BinaryReader(stream))
                {
                    reader.ReadInt32(); // Packet header

                    e = reader.Read<ModuleInstallCompleteEventArgs>();
                }
            }

            // Optional module install completion reuses the regular completion event.
            if (ModuleInstallComplete != null)
            {
                ModuleInstallComplete(this, e);
            }
        }

        private void HandleOptionalModuleUninstallStart(ClientPipeSocket socket, byte[] data)
        {
            ModuleUninstallStartEventArgs e = null;

            using (var stream = new MemoryStream(data))
            {
                using (var reader = new BinaryReader(stream))
                {
                    reader.ReadInt32(); // Packet header

                    e = reader.Read<ModuleUninstallStartEventArgs>();
                }
            }

            if (ModuleUninstallStart != null)
            {
                ModuleUninstallStart(this, e);
            }
        }

        private void HandleOptionalModuleUninstallComplete(ClientPipeSocket socket, byte[] data)
        {
            ModuleUninstallCompleteEventArgs e = null;

            using (var stream = new MemoryStream(data))
            {
                using (var reader = new BinaryReader(stream))
                {
                    reader.ReadInt32(); // Packet header

                    e = reader.Read<ModuleUninstallCompleteEventArgs>();
                }
            }

            if (ModuleUninstallComplete != null)
            {
                ModuleUninstallComplete(this, e);
            }
        }

        /// <summary>
        /// Protected so that derived clients can raise the event themselves. Nothing happens when
        /// there are no subscribers.
        /// </summary>
        protected void OnUpdatesAvailable(UpdatesAvailableEventArgs args)
        {
            if (UpdatesAvailable != null)
            {
                UpdatesAvailable(this, args);
            }
        }

        #endregion

        #region Logger
        /// <summary>
        /// A single logger is shared by all instances.
        /// </summary>
        static readonly log4net.ILog Logger = Common.GetLogger("UpdateClient");
        #endregion

    }
}
