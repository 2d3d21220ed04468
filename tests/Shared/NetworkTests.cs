/*
 * Checks the shared network helpers over loopback: UDP_Server receiving its own datagram, a DHCP
 * server leasing from a one-address pool, endpoint parsing and subnet-mask lengths. FreePort gets
 * an unused port by binding port 0 and releases it on dispose. The DHCP test sets the server's
 * static configuration before starting it, and that configuration holds for every DHCPServer in
 * the process.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using item.Shared.Network;
using item.Shared.Network.DHCP;
using Xunit;

namespace item.Tests.Shared
{
    public class NetworkTests
    {
        static int FreePort()
        {
            using var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        }

        [Fact]
        public async Task UdpServerSendsAndReceivesOnLoopback()
        {
            int port = FreePort();
            var udp = new UDP_Server();
            var received = new TaskCompletionSource<string>();
            udp.OnDataReceived += (s, e) => received.TrySetResult(Encoding.ASCII.GetString(e.Message));
            udp.OpenConnection(true, "127.0.0.1", "", port, true, "127.0.0.1", 0, "127.0.0.1", port);
            udp.SendData("ping");
            // The same port number is given twice to OpenConnection, so the datagram comes back to
            // this server. WaitAsync caps the wait at 3 s, so a lost datagram fails the test
            // instead of hanging it.
            Assert.Equal("ping", await received.Task.WaitAsync(TimeSpan.FromSeconds(3)));
            udp.CloseConnection();
        }

        class LoopbackDHCPServer : DHCPServer
        {
            // The test range is on this machine, so the ping check would find every address taken.
            public override bool CheckAlive(string IpAdd) => false;
        }

        static byte[] Request(DHCPMessageType type)
        {
            // Builds a 240-byte fixed header. The byte at offset 4 returns as the reply's first
            // transaction-id byte, and the option list with the message type is appended after the
            // header.
            byte[] p = new byte[240];
            p[0] = 1; p[1] = 1; p[2] = 6; p[4] = 0x42; p[28] = 0xAA; p[33] = 0x01;
            new byte[] { 99, 130, 83, 99 }.CopyTo(p, 236);
            return p.Concat(new byte[] { 53, 1, (byte)type, 55, 2, 1, 3, 255 }).ToArray();
        }

        [Fact]
        public void DHCPServerOffersAndAcknowledgesOnLoopback()
        {
            DHCPServer.BIND_IPADDRESS = DHCPServer.CLIENT_IPADDRESS = "127.0.0.1";
            // Start and stop are the same address, so the pool holds one address and both replies
            // must offer 127.0.0.2.
            DHCPServer.START_IPADDRESS = DHCPServer.STOP_IPADDRESS = "127.0.0.2";
            DHCPServer.SERVER_PORT = FreePort();
            DHCPServer.CLIENT_PORT = FreePort();
            var server = new LoopbackDHCPServer();
            server.StartDHCPServer();
            using var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, DHCPServer.CLIENT_PORT));
            // Receive throws after 3 s without a reply instead of blocking the test.
            client.Client.ReceiveTimeout = 3000;
            var to = new IPEndPoint(IPAddress.Loopback, DHCPServer.SERVER_PORT);
            IPEndPoint from = null;
            foreach (var (ask, answer) in new[] { (DHCPMessageType.DHCPDISCOVER, DHCPMessageType.DHCPOFFER), (DHCPMessageType.DHCPREQUEST, DHCPMessageType.DHCPACK) })
            {
                client.Send(Request(ask), to);
                var reply = new DHCPMessage(client.Receive(ref from));
                Assert.Equal(answer, server.GetMessageType(reply));
                Assert.Equal("127.0.0.2", new IPAddress(reply.Payload.D_yiaddr).ToString());
                Assert.Equal(0x42, reply.Payload.D_xid[0]);
            }
            // A pad option (0) before the others is skipped: the REQUEST is still acknowledged.
            byte[] padded = Request(DHCPMessageType.DHCPREQUEST);
            // Inserts a single zero byte at offset 240, in front of the first option.
            client.Send(padded[..240].Append((byte)0).Concat(padded[240..]).ToArray(), to);
            Assert.Equal(DHCPMessageType.DHCPACK, server.GetMessageType(new DHCPMessage(client.Receive(ref from))));
            server.StopDHCPServer();
        }

        [Theory]
        [InlineData("127.0.0.1:10000", 0, "127.0.0.1:10000")]
        [InlineData("127.0.0.1", 8802, "127.0.0.1:8802")]
        [InlineData("10.0.0.7:80/tag", 0, "10.0.0.7:80")]
        [InlineData("[::1]:5", 0, "[::1]:5")]
        public void ParseEndpoint(string text, int defaultPort, string expected)
        {
            // An explicit port wins over the default, the default fills a missing port, text after
            // a slash is dropped, and bracketed IPv6 keeps its port.
            Assert.Equal(expected, NetHelper.ParseEndpoint(text, defaultPort).ToString());
        }

        [Theory]
        [InlineData("127.0.0.1:70000")]
        [InlineData("127.0.0.1:x")]
        [InlineData("no.such.host.invalid:80")]
        public void ParseEndpointRejectsBadPort(string text)
        {
            // Ports above 65535, non-numeric ports and host names that do not resolve all end in
            // FormatException.
            Assert.Throws<FormatException>(() => NetHelper.ParseEndpoint(text));
        }

        [Theory]
        [InlineData("255.255.0.0", 16u)]
        [InlineData("255.255.255.128", 25u)]
        [InlineData("0.0.0.0", 0u)]
        public void SubnetMaskLength(string mask, uint length)
        {
            Assert.Equal(length, NetHelper.GetSubnetMask(mask));
        }
    }
}
