/*
 * Checks that ExternalLinkInterface frames outgoing text for a TCP peer, refuses text it can't
 * parse and recovers after its peer leaves. ReadMessage collects ASCII until the ETX byte ends a
 * frame.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ExtLink;
using Xunit;

public class ExtLinkTests
{
    static string ReadMessage(TcpClient peer)
    {
        peer.ReceiveTimeout = 5000;
        var received = new StringBuilder();
        var buffer = new byte[256];
        while (!received.ToString().EndsWith("\u0003"))
            received.Append(Encoding.ASCII.GetString(buffer, 0, peer.GetStream().Read(buffer, 0, buffer.Length)));
        return received.ToString();
    }

    [Fact]
    public void MessageReachesThePeerFramed()
    {
        // Borrows a free port from the OS, then releases it so the interface can listen on it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var link = new ExternalLinkInterface { ListenIP = IPAddress.Loopback, ListenPort = port };
        link.InitializeInterface();
        try
        {
            using (var peer = new TcpClient("127.0.0.1", port))
            {
                link.TransmitMessage("T3000[T1 N5 S22 X123 V0]");
                Assert.Equal("\u0002T3000[T1 N5 S22 X123 V0]~1|09\u0003", ReadMessage(peer));
            }
            Exception refused = Assert.Throws<Exception>(() => link.TransmitMessage("T3000 no brackets"));
            Assert.Equal("Error parsing message text", refused.Message);

            // The peer has gone: a message whose send fails waits for the next peer.
            link.TransmitMessage("T3000[T1 N5 S22 X124 V0]");
            Thread.Sleep(500);
            link.TransmitMessage("T3000[T1 N5 S22 X125 V0]");
            Thread.Sleep(500);
            // Only X125 is checked here; whether X124 also arrives isn't asserted.
            using (var peer = new TcpClient("127.0.0.1", port))
                Assert.Contains("X125", ReadMessage(peer));
        }
        finally
        {
            // Runs even when an assertion fails, so the interface is always shut down.
            link.FinalizeInterface();
        }
    }
}
