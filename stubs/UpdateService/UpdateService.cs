// Part of the stand-in for the real update service, which can't be had here: see Program.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;
using System.Threading;
using Ixtelin.ActionService;

namespace StandIn
{
    /// <summary>
    /// Listens on the update pipe, a thread for each client, and keeps the registered products,
    /// their installed modules and the registered devices in memory.
    /// </summary>
    public partial class UpdateService
    {
        private const int ChunkSize = 4096;

        private readonly Settings m_settings;
        private readonly TextWriter m_out;
        private readonly object m_lock = new object();
        private readonly Dictionary<string, Product> m_products = new Dictionary<string, Product>();
        private readonly List<IxtelinDevice> m_devices = new List<IxtelinDevice>();
        private readonly Dictionary<string, Download> m_downloads = new Dictionary<string, Download>();

        private class Product
        {
            public ProductDetails Details;
            public string Endpoint;
            public Dictionary<string, Installed> Installed = new Dictionary<string, Installed>();
            public HashSet<string> Downloaded = new HashSet<string>();
        }

        private class Installed
        {
            public Version Version;
            public UpdateModule Module;
        }

        private class Download
        {
            public volatile bool Paused;
            public volatile bool Cancelled;
        }

        public UpdateService(Settings settings, TextWriter output)
        {
            m_settings = settings;
            m_out = TextWriter.Synchronized(output);
        }

        public void Start()
        {
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Print(string text)
        {
            m_out.WriteLine(text);
        }

        public static byte[] Bytes(Action<BinaryWriter> write)
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = new BinaryWriter(stream))
                {
                    write(writer);
                }
                return stream.ToArray();
            }
        }

        private void Listen()
        {
            while (true)
            {
                var pipe = new NamedPipeServerStream(m_settings.PipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances);
                pipe.WaitForConnection();
                new Thread(new ServiceClient(this, pipe).Run) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Carries out one request and answers it at once; work that pushes messages runs after
        /// the answer, on a thread of its own.
        /// </summary>
        public void Serve(ServiceClient client, long packetId, Commands command, BinaryReader reader)
        {
            byte[] answer = null;
            Action later = null;
            lock (m_lock)
            {
                switch (command)
                {
                    case Commands.RegisterForUpdates:
                        var details = reader.ReadProductDetails();
                        if (!m_products.ContainsKey(details.Name))
                            m_products[details.Name] = new Product();
                        m_products[details.Name].Details = details;
                        break;
                    case Commands.SET_ICON_PATH:
                        Find(reader.ReadString(), product => product.Details.IconPath = reader.ReadString());
                        break;
                    case Commands.SET_ENDPOINT:
                        Find(reader.ReadString(), product => product.Endpoint = reader.ReadString());
                        break;
                    case Commands.REGISTER_DEVICES:
                        m_devices.AddRange(reader.ReadIxtelinDeviceList().Distinct().Where(d => !m_devices.Contains(d)));
                        break;
                    case Commands.UNREGISTER_DEVICES:
                        reader.ReadIxtelinDeviceList().ForEach(d => m_devices.Remove(d));
                        break;
                    case Commands.CLEAR_REGISTERED_DEVICES:
                        m_devices.Clear();
                        break;
                    case Commands.GET_REGISTERED_DEVICES:
                        answer = Bytes(writer => writer.Write(m_devices));
                        break;
                    case Commands.GET_SETTINGS:
                        answer = BitConverter.GetBytes(m_settings.AutomaticallyCheckForUpdates);
                        break;
                    case Commands.OPEN_VIEW_MODE:
                        client.ShowsUpdates = true;
                        PrintView();
                        break;
                    case Commands.GET_UPDATE_INFO:
                        answer = Bytes(writer => writer.Write(GetUpdates()));
                        break;
                    case Commands.CHECK_UPDATE_INFO:
                        later = () => CheckForUpdates(client);
                        break;
                    case Commands.ADD_INSTALLED_MODULE:
                        AddInstalled(reader);
                        break;
                    case Commands.REMOVE_INSTALLED_MODULE:
                        Find(reader.ReadString(), product => product.Installed.Remove(reader.ReadString()));
                        break;
                    case Commands.GET_INSTALLED_OPTIONAL_MODULES:
                        answer = Bytes(writer => writer.Write(InstalledOptional(reader.ReadString())
                            .Select(x => new InstalledModule { Name = x.Key, Version = x.Value.Version })));
                        break;
                    case Commands.GET_AVAILABLE_OPTIONAL_MODULES:
                        answer = Bytes(writer => writer.Write(AvailableOptional(reader.ReadString())));
                        break;
                    case Commands.GET_OPTIONAL_MODULES:
                        string name = reader.ReadString();
                        var offers = OffersOf(name);
                        answer = Bytes(writer => writer.Write(InstalledOptional(name)
                            .Select(x => x.Value.Module ?? AsModule(offers.FirstOrDefault(o => o.Name == x.Key)) ?? new UpdateModule { Name = x.Key, Version = x.Value.Version })
                            .Concat(AvailableOptional(name))));
                        break;
                    case Commands.DOWNLOAD_MODULE:
                    case Commands.PAUSE_MODULE_DOWNLOAD:
                    case Commands.CANCEL_MODULE_DOWNLOAD:
                    case Commands.INSTALL_MODULE:
                    case Commands.UNINSTALL_MODULE:
                        string project = reader.ReadString();
                        List<string> modules = reader.ReadStringList();
                        later = () => modules.ForEach(module => ModuleWork(client, command, project, module));
                        break;
                    default:
                        Print("Unknown command " + command);
                        break;
                }
            }

            client.Answer(packetId, answer);
            if (later != null)
            {
                new Thread(() =>
                {
                    try
                    {
                        later();
                    }
                    catch (Exception e)
                    {
                        Print(command + " failed: " + e.Message);
                    }
                }) { IsBackground = true }.Start();
            }
        }

        private void Find(string productName, Action<Product> action)
        {
            Product product;
            if (m_products.TryGetValue(productName, out product))
                action(product);
            else
                Print("No product registered as " + productName);
        }

        private void AddInstalled(BinaryReader reader)
        {
            string productName = reader.ReadString();
            var installed = new Installed();
            string module = reader.ReadString();
            installed.Version = reader.ReadVersion();
            // The update module has no marker: it is there when data is left.
            if (reader.BaseStream.Position < reader.BaseStream.Length)
                installed.Module = reader.Read<UpdateModule>();
            Find(productName, product => product.Installed[module] = installed);
        }

        private List<Offer> OffersOf(string productName)
        {
            Product product;
            return m_products.TryGetValue(productName, out product) ? UpdateFile.Read(product.Details.StorageLocation) : new List<Offer>();
        }

        private static UpdateModule AsModule(Offer offer)
        {
            return offer == null ? null : new UpdateModule { Name = offer.Name, Version = offer.Version };
        }

        /// <summary>
        /// The installed modules that the update file does not mark as required.
        /// </summary>
        private IEnumerable<KeyValuePair<string, Installed>> InstalledOptional(string productName)
        {
            var required = OffersOf(productName).Where(o => !o.Optional).Select(o => o.Name);
            Product product;
            if (!m_products.TryGetValue(productName, out product))
                return Enumerable.Empty<KeyValuePair<string, Installed>>();
            return product.Installed.Where(x => !required.Contains(x.Key)).ToList();
        }

        /// <summary>
        /// The optional modules offered that are not installed yet.
        /// </summary>
        private List<UpdateModule> AvailableOptional(string productName)
        {
            Product product;
            if (!m_products.TryGetValue(productName, out product))
                return new List<UpdateModule>();
            return OffersOf(productName).Where(o => o.Optional && !product.Installed.ContainsKey(o.Name)).Select(AsModule).ToList();
        }

        /// <summary>
        /// An item for each product with the offered modules newer than the installed ones. A
        /// required module not recorded as installed is at the product's version; an optional one
        /// that is not installed is no update.
        /// </summary>
        private List<UpdateItem> GetUpdates()
        {
            var items = new List<UpdateItem>();
            foreach (var product in m_products.Values)
            {
                var item = new UpdateItem { ProductName = product.Details.Name };
                foreach (var offer in UpdateFile.Read(product.Details.StorageLocation))
                {
                    Installed installed;
                    Version current = product.Installed.TryGetValue(offer.Name, out installed) ? installed.Version
                        : offer.Optional ? null : product.Details.CurrentVersion;
                    if (current != null && offer.Version > current)
                        item.Modules.Add(AsModule(offer));
                }
                items.Add(item);
            }
            return items;
        }

        private void CheckForUpdates(ServiceClient client)
        {
            var args = new UpdatesAvailableEventArgs();
            lock (m_lock)
            {
                if (client.ShowsUpdates)
                {
                    PrintView();
                    return;
                }
                args.Updates = GetUpdates();
            }
            client.Push(Commands.UpdatesAvailable, args);
        }

        /// <summary>
        /// Prints what the real service's update window shows.
        /// </summary>
        private void PrintView()
        {
            var view = new StringBuilder("== Updates ==").AppendLine();
            var updates = GetUpdates();
            foreach (var product in m_products.Values)
            {
                var details = product.Details;
                view.AppendLine("Product " + details.Name + " " + details.CurrentVersion);
                view.AppendLine("  storage location: " + details.StorageLocation);
                view.AppendLine("  icon path: " + details.IconPath);
                view.AppendLine("  endpoint: " + product.Endpoint);
                foreach (var module in updates.First(i => i.ProductName == details.Name).Modules)
                    view.AppendLine("  update: " + module);
            }
            view.AppendLine("Devices:");
            m_devices.ForEach(d => view.AppendLine("  " + d));
            m_out.Write(view.ToString());
        }
    }
}
