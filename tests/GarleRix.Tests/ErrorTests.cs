/*
 * xUnit tests for the add dialog's refusals: a COM name already in use, a TCP client with no
 * server or a bad address, a TCP server on a taken or out-of-range port, and UDP on a taken port
 * or bad destination. Each failure is checked by its message and by AssertNothingMade. Most tests
 * then retry on the same dialog with good input, showing that a refused attempt leaves the dialog
 * usable. Because Form1.dic_Com_VSDate is static and shared by every test, each test uses its own
 * COM name.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace GarleRix.Tests
{
    /// <summary>
    /// The mistakes the dialog checks for: each shows its message, makes nothing, and leaves the
    /// COM name free to be chosen again.
    /// </summary>
    public class ErrorTests
    {
        /// <summary>
        /// Three checks: no record in the shared static map, a null from Ui.Row, and no file at the
        /// path Ui.Link gives.
        /// </summary>
        private static void AssertNothingMade(Form1 main, string com)
        {
            Assert.False(Form1.dic_Com_VSDate.ContainsKey(com));
            Assert.Null(Ui.Row(main, com));
            Assert.False(File.Exists(Ui.Link(com)));
        }

        [Fact]
        public void ComNameInUseIsRefused()
        {
            Form1 main = Ui.Main();
            UdpClient peer = Ui.Udp();
            // The first dialog takes COM120; the second tries the same name with another protocol.
            Ui.Confirm(Ui.Fill(Ui.Add(main), "COM120", "UDP", Ui.Port(peer), Ui.FreePort()));
            int count = Form1.dic_Com_VSDate.Count;
            AddVsport d = Ui.Fill(Ui.Add(main), "COM120", "Tcp Server", localPort: Ui.FreePort());
            Assert.Equal("Error,The Com port has been used!", Ui.ConfirmWithMessage(d));
            // The dialog stays open after the refusal, and the record count does not change.
            Assert.True(d.Visible);
            Assert.Equal(count, Form1.dic_Com_VSDate.Count);
        }

        [Fact]
        public void TcpClientWithNothingListeningOrAnAddressThatDoesNotParse()
        {
            Form1 main = Ui.Main();
            int port = Ui.FreePort();
            AddVsport d = Ui.Fill(Ui.Add(main), "COM121", "Tcp Client", port);
            // Nothing listens on this port yet, so the connect fails.
            Assert.StartsWith("Connection Error,Please check whether the server is on!", Ui.ConfirmWithMessage(d));
            AssertNothingMade(main, "COM121");
            // Same dialog, now with an address that is not an IP or host.
            Ui.Fill(d, "COM121", "Tcp Client", port, destIp: "not-an-address");
            Assert.StartsWith("Connection Error,Please check whether the server is on!", Ui.ConfirmWithMessage(d));
            AssertNothingMade(main, "COM121");

            // A listener on the same port lets the retry connect. Column 4 of the row is the
            // network state.
            TcpListener server = Ui.Listen(port);
            Ui.Fill(d, "COM121", "Tcp Client", port);
            Ui.Confirm(d);
            Assert.Equal("Connected", Ui.Row(main, "COM121")[4]);
            Assert.True(File.Exists(Ui.Link("COM121")));
        }

        [Fact]
        public void TcpServerWithALocalPortTakenOrAPortThatDoesNotParse()
        {
            Form1 main = Ui.Main();
            TcpListener taken = Ui.Listen();
            AddVsport d = Ui.Fill(Ui.Add(main), "COM122", "Tcp Server", localPort: Ui.Port(taken));
            Assert.EndsWith("Check to see if the same Tcp Sever port is created.", Ui.ConfirmWithMessage(d));
            AssertNothingMade(main, "COM122");
            // 70000 is above the largest TCP port, 65535, yet it gets the same message as a taken
            // port.
            Ui.Fill(d, "COM122", "Tcp Server", localPort: 70000);
            Assert.EndsWith("Check to see if the same Tcp Sever port is created.", Ui.ConfirmWithMessage(d));
            AssertNothingMade(main, "COM122");

            Ui.Fill(d, "COM122", "Tcp Server", localPort: Ui.FreePort());
            Ui.Confirm(d);
            Assert.Equal("Listen...", Ui.Row(main, "COM122")[4]);
        }

        [Fact]
        public void UdpWithALocalPortTakenOrADestinationThatDoesNotParse()
        {
            Form1 main = Ui.Main();
            // Held without address reuse, as another program holds it.
            Socket taken = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp) { ExclusiveAddressUse = true };
            taken.Bind(new IPEndPoint(IPAddress.Loopback, 0));
            // Destination and local port are both the one held exclusively by taken.
            AddVsport d = Ui.Fill(Ui.Add(main), "COM123", "UDP", Ui.Port(taken), Ui.Port(taken));
            Assert.StartsWith("Udp Error:", Ui.ConfirmWithMessage(d));
            AssertNothingMade(main, "COM123");
            int local = Ui.FreePort();
            // An octet over 255 is not a valid IPv4 address.
            Ui.Fill(d, "COM123", "UDP", Ui.Port(taken), local, destIp: "999.1.1.1");
            Assert.StartsWith("Udp Error:", Ui.ConfirmWithMessage(d));
            AssertNothingMade(main, "COM123");
            // The local port is let go, so another program can bind it.
            using (Socket probe = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp) { ExclusiveAddressUse = true })
                probe.Bind(new IPEndPoint(IPAddress.Loopback, local));

            // The retry uses the same local port, which the probe above just showed is free again.
            Ui.Fill(d, "COM123", "UDP", Ui.Port(taken), local);
            Ui.Confirm(d);
            Assert.Equal("UDP", Ui.Row(main, "COM123")[4]);
        }
    }
}
