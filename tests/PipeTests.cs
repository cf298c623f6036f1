using System;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using Ixtelin.ActionService;
using Ixtelin.ServiceClientBase;
using Xunit;

namespace Ixtelin.Updater.Tests
{
    public class PipeTests
    {
        [Fact]
        public void ARequestFailsWhenTheServiceClosesThePipeAndTheNextCallConnectsAgain()
        {
            string pipeName = "updater-test-" + Guid.NewGuid().ToString("N");
            var client = new UpdateClient(pipeName);
            Task.Run(() =>
            {
                RzServiceType serviceType;
                long packetId;
                using (var pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 2))
                {
                    pipe.WaitForConnection();
                    ClientPipeSocket.ReadFrame(pipe, out serviceType, out packetId);
                }
                using (var pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 2))
                {
                    pipe.WaitForConnection();
                    ClientPipeSocket.ReadFrame(pipe, out serviceType, out packetId);
                    ClientPipeSocket.WriteFrame(pipe, serviceType, packetId, new byte[] { 1 });
                    ClientPipeSocket.ReadFrame(pipe, out serviceType, out packetId);
                }
            });

            Assert.Throws<IOException>(() => client.AutomaticallyCheckForUpdates);
            Assert.True(client.AutomaticallyCheckForUpdates);
        }
    }
}
