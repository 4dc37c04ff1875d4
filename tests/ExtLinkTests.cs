using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ExtLink;
using Xunit;

public class ExtLinkTests
{
    [Fact]
    public void MessageReachesThePeerFramed()
    {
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
                peer.ReceiveTimeout = 5000;
                link.TransmitMessage("T3000[T1 N5 S22 X123 V0]");
                var received = new StringBuilder();
                var buffer = new byte[256];
                while (!received.ToString().EndsWith("\u0003"))
                    received.Append(Encoding.ASCII.GetString(buffer, 0, peer.GetStream().Read(buffer, 0, buffer.Length)));
                Assert.Equal("\u0002T3000[T1 N5 S22 X123 V0]~1|09\u0003", received.ToString());
            }
            Exception refused = Assert.Throws<Exception>(() => link.TransmitMessage("T3000 no brackets"));
            Assert.Equal("Error parsing message text", refused.Message);
        }
        finally
        {
            link.FinalizeInterface();
        }
    }
}
