/*
 * Tests the client's reconnect by serving its pipe by hand, with two server instances. The first
 * instance reads the first request and closes without answering, so the first property read must
 * throw IOException. The second read must connect again, to the second instance, and get a
 * one-byte answer that reads as true.
 */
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
            // A fresh pipe name, so that no running service or other test answers the client.
            string pipeName = "updater-test-" + Guid.NewGuid().ToString("N");
            var client = new UpdateClient(pipeName);
            Task.Run(() =>
            {
                RzServiceType serviceType;
                long packetId;
                // The second instance waits from the start, so the pipe keeps listening when the
                // first one closes.
                using (var second = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 2))
                {
                    using (var first = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 2))
                    {
                        first.WaitForConnection();
                        ClientPipeSocket.ReadFrame(first, out serviceType, out packetId);
                    }
                    second.WaitForConnection();
                    ClientPipeSocket.ReadFrame(second, out serviceType, out packetId);
                    // Answers under the request's own packet id, with the one byte that
                    // BitConverter gives for true.
                    ClientPipeSocket.WriteFrame(second, serviceType, packetId, new byte[] { 1 });
                    // Keeps the second instance open after the answer until the client sends again
                    // or goes away.
                    ClientPipeSocket.ReadFrame(second, out serviceType, out packetId);
                }
            });

            // The pipe closes after the request is read, so the call fails rather than waiting.
            Assert.Throws<IOException>(() => client.AutomaticallyCheckForUpdates);
            Assert.True(client.AutomaticallyCheckForUpdates);
        }
    }
}
