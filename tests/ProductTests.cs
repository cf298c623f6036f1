using System;
using System.Collections.Generic;
using System.Linq;
using Ixtelin.ActionService;
using Ixtelin.ServiceClientBase;
using Xunit;

namespace Ixtelin.Updater.Tests
{
    public class ProductTests
    {
        [Fact]
        public void RegisterForUpdatesKeepsTheDetailsInBothForms()
        {
            var service = new StandInService();
            var client = service.Client();

            client.RegisterForUpdates(new ProductDetails("Alpha") { StorageLocation = "/srv/alpha", CurrentVersion = new Version(1, 2), IconPath = "alpha.ico" });
#pragma warning disable 618
            // The obsolete overload (warning 618) takes the storage location, then the name, then
            // the version.
            client.RegisterForUpdates("/srv/beta", "Beta", new Version(3, 0, 1));
#pragma warning restore 618
            client.ShowUpdates();

            // Version(1, 2) prints as "1.2". The details follow the product line, one per line, in
            // this order.
            Assert.Contains("Product Alpha 1.2" + Environment.NewLine + "  storage location: /srv/alpha" + Environment.NewLine + "  icon path: alpha.ico", service.View);
            Assert.Contains("Product Beta 3.0.1" + Environment.NewLine + "  storage location: /srv/beta", service.View);
        }

        [Fact]
        public void DevicesAreRegisteredOnceUnregisteredAndCleared()
        {
            var client = new StandInService().Client();
            var scope = new IxtelinDevice { Model = "Scope", SerialNumber = "1" };
            // Meter shares the serial number of scope, but has another model, so both are kept.
            var meter = new IxtelinDevice { Model = "Meter", SerialNumber = "1" };
            var probe = new IxtelinDevice { Model = "Probe", SerialNumber = "7" };

            client.RegisterDevices(new[] { scope, meter });
            client.RegisterDevice(probe);
            // A separate but equal Scope 1 device adds nothing, so devices are matched by their
            // values, not by reference.
            client.RegisterDevice(new IxtelinDevice { Model = "Scope", SerialNumber = "1" });
            // Registration order is kept, and the duplicate does not move scope.
            Assert.Equal(new[] { scope, meter, probe }, client.GetRegisteredDevices());

            client.UnregisterDevice(meter);
            Assert.Equal(new[] { scope, probe }, client.GetRegisteredDevices());
            client.UnregisterDevices(new[] { scope, probe });
            Assert.Empty(client.GetRegisteredDevices());

            client.RegisterDevices(new[] { scope, meter });
            client.ClearRegisteredDevices();
            Assert.Empty(client.GetRegisteredDevices());
        }

        [Fact]
        public void ShowUpdatesPrintsTheIconPathEndpointAndDevices()
        {
            var service = new StandInService();
            var client = service.Client();
            client.RegisterForUpdates(new ProductDetails("Alpha") { CurrentVersion = new Version(1, 0) });
            client.RegisterDevice(new IxtelinDevice { Model = "Scope", SerialNumber = "42" });

#pragma warning disable 618
            client.SetIconPath("Alpha", "/icons/alpha.png");
#pragma warning restore 618
            client.SetEndpoint("Alpha", "beta-channel");
            client.ShowUpdates();

            Assert.Contains("  icon path: /icons/alpha.png" + Environment.NewLine + "  endpoint: beta-channel", service.View);
            // A device prints as its model and serial number.
            Assert.Contains("Devices:" + Environment.NewLine + "  Scope 42", service.View);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AutomaticallyCheckForUpdatesAnswersTheServiceSetting(bool setting)
        {
            // The service is started with the given setting, and the property must give it back.
            Assert.Equal(setting, new StandInService(setting).Client().AutomaticallyCheckForUpdates);
        }

        [Fact]
        public void SetIconPathWithoutAPathThrowsBeforeSendingAndTheClientGoesOn()
        {
            var service = new StandInService();
            var client = service.Client();
            client.RegisterForUpdates(new ProductDetails("Alpha") { IconPath = "kept.ico" });

#pragma warning disable 618
            // The null path is rejected on the client before any request goes out. The next
            // request must then still work, and the earlier icon path must be kept.
            Assert.Throws<ArgumentNullException>(() => client.SetIconPath("Alpha", null));
#pragma warning restore 618
            client.ShowUpdates();

            Assert.Contains("  icon path: kept.ico", service.View);
        }

        /// <summary>
        /// Calls the protected OnReceive directly, so that pushed payloads can be fed in without a
        /// service.
        /// </summary>
        private class ReceivingClient : UpdateClient
        {
            public ReceivingClient() : base("updater-test-unused") { }

            public void Receive(byte[] data)
            {
                OnReceive(null, 1, data);
            }
        }

        [Fact]
        public void PushedMessagesTooShortOrUnknownAreDroppedAndTheNextIsRaised()
        {
            var client = new ReceivingClient();
            var raised = new List<UpdatesAvailableEventArgs>();
            client.UpdatesAvailable += (sender, e) => raised.Add(e);
            var args = new UpdatesAvailableEventArgs();
            args.Updates.Add(new UpdateItem { ProductName = "Alpha" });

            // Two bytes are shorter than the four-byte command, and must be dropped without an
            // exception.
            client.Receive(new byte[] { 2, 0 });
            // A full command word that the client does not know, also dropped.
            client.Receive(BitConverter.GetBytes(0x0001FFFFu));
            client.Receive(StandIn.UpdateService.Bytes(writer =>
            {
                writer.Write((uint)Commands.UpdatesAvailable);
                writer.Write(args);
            }));

            Assert.Equal("Alpha", raised.Single().Updates.Single().ProductName);
        }
    }
}
