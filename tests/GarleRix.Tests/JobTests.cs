/*
 * End-to-end tests, one for each job: startup defaults, the add dialog, TCP client, TCP server and
 * UDP bridging, merge mode, TCP client redial, serial open and close, serial settings, the
 * monitor, and strict baud rate and break. Rows are read by column index: 0 COM, 1 serial state, 2
 * serial settings, 3 protocol, 4 net state, 5 dest IP, 6 dest port, 7 local IP, 8 local port, 9
 * serial bytes, 10 net bytes. The static record map is shared across tests, so counts are read
 * from it rather than fixed.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows.Forms;
using AxVSPortLib;
using Xunit;

namespace GarleRix.Tests
{
    /// <summary>One test for each job of the program.</summary>
    public class JobTests
    {
        [Fact]
        public void StartShowsTheListTheSettingsAndTheButtons()
        {
            Form1 main = Ui.Main();
            // These match InitializeComponent: both up-downs at 1, English selected at index 0,
            // strict checked, break unchecked, 12 columns.
            Assert.Equal(1, Ui.Find<NumericUpDown>(main, "interval_numericUpDown").Value);
            Assert.Equal(1, Ui.Find<NumericUpDown>(main, "PackLong_numericUpDown").Value);
            Assert.Equal("English", Ui.Find<ComboBox>(main, "Language_comboBox").Text);
            Assert.True(Ui.Find<CheckBox>(main, "StrictBaudrate_checkBox").Checked);
            Assert.False(Ui.Find<CheckBox>(main, "Break_checkBox").Checked);
            Assert.Equal("Add", Ui.Find<Button>(main, "Add_button").Text);
            Assert.Equal("Monitor", Ui.Find<Button>(main, "Monitor_button").Text);
            Assert.Equal(12, Ui.Find<ListView>(main, "listView1").Columns.Count);
        }

        [Fact]
        public void AddDialogOffersFreeNamesProtocolsAddressesAndLanguage()
        {
            Form1 main = Ui.Main();
            using (UdpClient peer = Ui.Udp())
                Ui.Confirm(Ui.Fill(Ui.Add(main), "COM102", "UDP", Ui.Port(peer), Ui.FreePort()));
            AddVsport d = Ui.Add(main);
            Assert.Equal("Add Vcom", d.Text);
            Assert.Equal("Virtual COM:", Ui.Find<Label>(d, "label1").Text);
            ComboBox names = Ui.Find<ComboBox>(d, "Vsport_comboBox");
            // The offered names shrink by one for every record already in the shared map.
            Assert.Equal(255 - Form1.dic_Com_VSDate.Count, names.Items.Count);
            Assert.DoesNotContain("COM102", names.Items.Cast<string>());
            Assert.Equal(new[] { "Tcp Client", "Tcp Server", "UDP" }, Ui.Find<ComboBox>(d, "Netpro_comboBox").Items.Cast<string>());
            string[] host = Dns.GetHostByName(Dns.GetHostName()).AddressList.Select(a => a.ToString()).ToArray();
            Assert.Equal(host, Ui.Find<ComboBox>(d, "Destip_comboBox").Items.Cast<string>());
            Assert.Equal(host, Ui.Find<ComboBox>(d, "Localip_comboBox").Items.Cast<string>());
            Assert.Equal("20108", Ui.Find<TextBox>(d, "Destport_textBox").Text);
            Assert.Equal("8234", Ui.Find<TextBox>(d, "Localport_textBox").Text);

            string[] fields = { "Destip_comboBox", "Destport_textBox", "Localip_comboBox", "Localport_textBox" };
            // Selects a protocol, then reads Enabled for dest IP, dest port, local IP and local
            // port, in that order.
            Func<string, bool[]> enabled = protocol =>
            {
                Ui.Find<ComboBox>(d, "Netpro_comboBox").SelectedItem = protocol;
                return fields.Select(f => Ui.Find<Control>(d, f).Enabled).ToArray();
            };
            // A TCP server uses only the local fields, UDP uses all four, and a TCP client uses
            // only the destination fields.
            Assert.Equal(new[] { false, false, true, true }, enabled("Tcp Server"));
            Assert.Equal(new[] { true, true, true, true }, enabled("UDP"));
            Assert.Equal("Dest IP/Domain:", Ui.Find<Label>(d, "label3").Text);
            Assert.Equal(new[] { true, true, false, false }, enabled("Tcp Client"));

            int count = Form1.dic_Com_VSDate.Count;
            // Cancel disposes the dialog and adds no record.
            Ui.Find<Button>(d, "Vscancle_button").PerformClick();
            Assert.True(d.IsDisposed);
            Assert.Equal(count, Form1.dic_Com_VSDate.Count);

            // The language change relabels the main window through its handler and reaches only
            // dialogs opened afterwards.
            Ui.Find<ComboBox>(main, "Language_comboBox").SelectedIndex = 1;
            d = Ui.Add(main);
            Assert.Equal("添加虚拟串口", d.Text);
            Assert.Equal("确认", Ui.Find<Button>(d, "Vsaffirm_button").Text);
            Assert.Equal("添加", Ui.Find<Button>(main, "Add_button").Text);
        }

        [Fact]
        public void TcpClientBridgeRelaysBothWaysAndCounts()
        {
            Form1 main = Ui.Main();
            TcpListener server = Ui.Listen();
            Ui.Confirm(Ui.Fill(Ui.Add(main), "COM103", "Tcp Client", Ui.Port(server)));
            Socket peer = server.AcceptSocket();
            string[] row = Ui.Row(main, "COM103");
            Assert.Equal(new[] { "COM103", "Tcp Client", "Connected", "127.0.0.1", Ui.Port(server).ToString(), "127.0.0.1" },
                new[] { row[0], row[3], row[4], row[5], row[6], row[7] });
            // The local port column shows the client's own port, as the server sees it.
            Assert.Equal(((IPEndPoint)peer.RemoteEndPoint).Port.ToString(), row[8]);
            using (Serial sp = new Serial("COM103"))
            {
                Ui.WaitFor(() => Ui.Row(main, "COM103")[1] == "Connected");
                sp.Write("ping");
                Assert.Equal("ping", Ui.Receive(peer, 4));
                peer.Send(Ui.Bytes("pong!"));
                Assert.Equal("pong!", sp.Read(5));
                // 4 serial bytes from "ping" and 5 network bytes from "pong!".
                Ui.WaitFor(() => Ui.Row(main, "COM103")[9] == "4" && Ui.Row(main, "COM103")[10] == "5", 2000);
            }
        }

        [Fact]
        public void TcpServerBridgeServesEveryClientAndTakesOffThoseThatLeave()
        {
            Form1 main = Ui.Main();
            int port = Ui.FreePort();
            Ui.Confirm(Ui.Fill(Ui.Add(main), "COM104", "Tcp Server", localPort: port));
            // Before any client connects, the state is the text TcpSer_SetVsNetState falls back
            // to.
            Assert.Equal("Listen...", Ui.Row(main, "COM104")[4]);
            using (Serial sp = new Serial("COM104"))
            {
                TcpClient c1 = Ui.Connect(main, "COM104", port);
                TcpClient c2 = Ui.Connect(main, "COM104", port);
                Assert.Equal(new[] { "Connected", "127.0.0.1" }, Ui.Row(main, "COM104").Skip(4).Take(2));

                // One serial write reaches every client, but column 9 counts its bytes once, as 3,
                // not once for each client.
                sp.Write("all");
                Assert.Equal("all", Ui.Receive(c1.Client, 3));
                Assert.Equal("all", Ui.Receive(c2.Client, 3));
                Ui.WaitFor(() => Ui.Row(main, "COM104")[9] == "3");
                c1.Client.Send(Ui.Bytes("one"));
                Assert.Equal("one", sp.Read(3));
                c2.Client.Send(Ui.Bytes("two"));
                Assert.Equal("two", sp.Read(3));

                // A client that resets is taken off too, and the others still get the data.
                c1.Client.LingerState = new LingerOption(true, 0);
                c1.Client.Close();
                System.Threading.Thread.Sleep(300);
                sp.Write("left");
                Assert.Equal("left", Ui.Receive(c2.Client, 4));
                c2.Close();
                // Once the last client has gone, the client count is back to zero and the row
                // shows Listen... again.
                Ui.WaitFor(() => Ui.Row(main, "COM104")[4] == "Listen...");
            }
        }

        [Fact]
        public void UdpBridgeRelaysDatagramsToAndFromTheDestination()
        {
            Form1 main = Ui.Main();
            UdpClient peer = Ui.Udp();
            int local = Ui.FreePort();
            Ui.Confirm(Ui.Fill(Ui.Add(main), "COM105", "UDP", Ui.Port(peer), local));
            // Protocol and net state both read UDP; the local columns show the loopback address
            // and the chosen port.
            Assert.Equal(new[] { "UDP", "UDP", "127.0.0.1", local.ToString() }, Ui.Row(main, "COM105").Skip(3).Take(2).Concat(Ui.Row(main, "COM105").Skip(7).Take(2)));
            using (Serial sp = new Serial("COM105"))
            {
                Ui.WaitFor(() => Ui.Row(main, "COM105")[1] == "Connected");
                peer.Send(Ui.Bytes("dgram"), 5, new IPEndPoint(IPAddress.Loopback, local));
                Assert.Equal("dgram", sp.Read(5));
                sp.Write("back");
                Assert.Equal("back", Ui.Receive(peer));
            }
        }

        [Fact]
        public void MergeModeSendsFullPacketsAtOnceAndTheRestAfterTheTimeout()
        {
            Form1 main = Ui.Main(packLong: 4, interval: 300);
            Ui.Find<Button>(Ui.Add(main), "Vscancle_button").PerformClick();
            UdpClient peer = Ui.Udp();
            int local = Ui.FreePort();
            Ui.Confirm(Ui.Fill(Ui.Add(main), "COM106", "UDP", Ui.Port(peer), local));
            using (Serial sp = new Serial("COM106"))
            {
                Ui.WaitFor(() => Ui.Row(main, "COM106")[1] == "Connected");
                Stopwatch watch = Stopwatch.StartNew();
                sp.Write("0123456789");
                // With a packet length of 4, the ten bytes go out as two full packets at once, and
                // the last two only after the 300 ms timeout, hence the elapsed-time check.
                Assert.Equal("0123", Ui.Receive(peer));
                Assert.Equal("4567", Ui.Receive(peer));
                Assert.Equal("89", Ui.Receive(peer));
                Assert.True(watch.ElapsedMilliseconds >= 250);

                peer.Send(Ui.Bytes("abcdefghij"), 10, new IPEndPoint(IPAddress.Loopback, local));
                Assert.Equal("abcdefgh", sp.Read(8));
                // Right after the eight bytes of two full packets arrive, nothing more is waiting:
                // the "ij" leftover is held until the timeout.
                Assert.Equal(0, sp.BytesToRead);
                Assert.Equal("ij", sp.Read(2));

                // Both directions within one timeout: each goes its own way.
                sp.Write("xy");
                peer.Send(Ui.Bytes("uv"), 2, new IPEndPoint(IPAddress.Loopback, local));
                Assert.Equal("xy", Ui.Receive(peer));
                Assert.Equal("uv", sp.Read(2));
            }

            // A Tcp Server port gives every client the same packets and leftovers.
            int port = Ui.FreePort();
            Ui.Confirm(Ui.Fill(Ui.Add(main), "COM114", "Tcp Server", localPort: port));
            TcpClient c1 = Ui.Connect(main, "COM114", port);
            TcpClient c2 = Ui.Connect(main, "COM114", port);
            using (Serial sp = new Serial("COM114"))
            {
                Stopwatch watch = Stopwatch.StartNew();
                sp.Write("0123456789");
                // Over TCP the two full packets arrive together as eight stream bytes at each
                // client, and the leftover "89" follows after the timeout.
                Assert.Equal("01234567", Ui.Receive(c1.Client, 8));
                Assert.Equal("01234567", Ui.Receive(c2.Client, 8));
                Assert.Equal("89", Ui.Receive(c1.Client, 2));
                Assert.Equal("89", Ui.Receive(c2.Client, 2));
                Assert.True(watch.ElapsedMilliseconds >= 250);

                // Both clients sending at once: each byte reaches the serial program once.
                string got = "";
                // Each round two clients send 400 bytes each at the same time, so 800 are read.
                // The expected total of 'a' is 3 rounds × 2 clients × 100 = 600. The sleep and the
                // zero BytesToRead check show that nothing arrives twice.
                for (int i = 0; i < 3; i++)
                {
                    Parallel.ForEach(new[] { c1, c2 }, c => c.Client.Send(Ui.Bytes(string.Concat(Enumerable.Repeat("abcd", 100)))));
                    got += sp.Read(800);
                }
                System.Threading.Thread.Sleep(400);
                Assert.Equal(0, sp.BytesToRead);
                Assert.Equal(600, got.Count(ch => ch == 'a'));
            }
        }

        [Fact]
        public void TcpClientRedialsTheSameAddressAfterTheServerDrops()
        {
            Form1 main = Ui.Main();
            TcpListener server = Ui.Listen();
            int port = Ui.Port(server);
            Ui.Confirm(Ui.Fill(Ui.Add(main), "COM107", "Tcp Client", port));
            // A second, unrelated port, checked at the end to show the redial left it alone.
            Ui.Confirm(Ui.Fill(Ui.Add(main), "COM115", "Tcp Server", localPort: Ui.FreePort()));
            // The server drops the connection and stops listening, so the client port must notice
            // and show Disconnected.
            server.AcceptSocket().Close();
            server.Stop();
            Ui.WaitFor(() => Ui.Row(main, "COM107")[4] == "Disconnected");
            // While the server is down the redial is paced, not spinning a core.
            TimeSpan cpu = Process.GetCurrentProcess().TotalProcessorTime;
            System.Threading.Thread.Sleep(1000);
            // Less than 500 ms of CPU time over one second of waiting.
            Assert.True((Process.GetCurrentProcess().TotalProcessorTime - cpu).TotalMilliseconds < 500);

            // Listening again on the same port; Pending turns true once the redial arrives.
            server = Ui.Listen(port);
            Ui.WaitFor(server.Pending);
            Socket peer = server.AcceptSocket();
            Ui.WaitFor(() => Ui.Row(main, "COM107")[4] == "Connected");
            using (Serial sp = new Serial("COM107"))
            {
                Ui.WaitFor(() => Ui.Row(main, "COM107")[1] == "Connected");
                sp.Write("again");
                Assert.Equal("again", Ui.Receive(peer, 5));
            }
            // The redial changes only its own port's record.
            Assert.Equal("Listen...", Ui.Row(main, "COM115")[4]);
        }

        [Fact]
        public void SerialOpenAndCloseShowInTheRowAndTheMonitor()
        {
            Form1 main = Ui.Main();
            using (UdpClient peer = Ui.Udp())
                Ui.Confirm(Ui.Fill(Ui.Add(main), "COM108", "UDP", Ui.Port(peer), Ui.FreePort()));
            // The row is found by its key, the COM name that UpdateList sets as the item's Name.
            Ui.Find<ListView>(main, "listView1").Items["COM108"].Selected = true;
            Ui.Find<Button>(main, "Monitor_button").PerformClick();
            ListView lines = Ui.Find<ListView>(main.monitor, "listView1");

            Serial sp = new Serial("COM108");
            Ui.WaitFor(() => Ui.Row(main, "COM108")[1] == "Connected");
            sp.Dispose();
            Ui.WaitFor(() => Ui.Row(main, "COM108")[1] == "Disconnected");
            // Opening and closing the serial side are the only two monitor lines, and both are
            // red.
            Assert.Equal(new[] { "COM Open", "COM Close" }, lines.Items.Cast<ListViewItem>().Select(i => i.SubItems[3].Text));
            Assert.All(lines.Items.Cast<ListViewItem>(), i => Assert.Equal(Color.Red, i.ForeColor));
        }

        [Fact]
        public void SerialSettingsShowInTheRow()
        {
            Form1 main = Ui.Main();
            using (UdpClient peer = Ui.Udp())
                Ui.Confirm(Ui.Fill(Ui.Add(main), "COM109", "UDP", Ui.Port(peer), Ui.FreePort()));
            using (new Serial("COM109", Serial.B115200, Serial.IXON_IXOFF, Serial.CSTOPB))
                Ui.WaitFor(() => Ui.Row(main, "COM109")[2] == "115200,N,8,2,X");
            using (new Serial("COM109", Serial.B9600, 0, Serial.CRTSCTS))
                Ui.WaitFor(() => Ui.Row(main, "COM109")[2] == "9600,N,8,1,P");
        }

        [Fact]
        public void MonitorShowsOnlyTheSelectedPortsDataInItsColours()
        {
            Form1 main = Ui.Main();
            UdpClient peer = Ui.Udp();
            int local = Ui.FreePort();
            Ui.Confirm(Ui.Fill(Ui.Add(main), "COM110", "UDP", Ui.Port(peer), local));
            Ui.Confirm(Ui.Fill(Ui.Add(main), "COM111", "UDP", Ui.Port(peer), Ui.FreePort()));
            Ui.Find<ListView>(main, "listView1").Items["COM110"].Selected = true;
            Ui.Find<Button>(main, "Monitor_button").PerformClick();
            ListView lines = Ui.Find<ListView>(main.monitor, "listView1");
            using (Serial other = new Serial("COM111"))
            using (Serial sp = new Serial("COM110"))
            {
                // The first line is the open note for COM110.
                Ui.WaitFor(() => lines.Items.Count == 1);
                // Data on COM111 still goes out, but it adds no line to COM110's monitor.
                other.Write("zz");
                Assert.Equal("zz", Ui.Receive(peer));
                sp.Write("AB");
                Assert.Equal("AB", Ui.Receive(peer));
                peer.Send(new byte[] { 1, 0xFE }, 2, new IPEndPoint(IPAddress.Loopback, local));
                Ui.WaitFor(() => lines.Items.Count == 3);
            }
            var shown = lines.Items.Cast<ListViewItem>().Select(i => new { com = i.SubItems[1].Text, count = i.SubItems[2].Text, data = i.SubItems[3].Text, i.ForeColor }).ToArray();
            Assert.Equal(new { com = "COM110", count = "", data = "COM Open", ForeColor = Color.Red }, shown[0]);
            // Serial-to-network bytes are black and shown in hex; network-to-serial bytes are
            // blue.
            Assert.Equal(new { com = "COM110", count = "2", data = "41 42", ForeColor = Color.Black }, shown[1]);
            Assert.Equal(new { com = "COM110", count = "2", data = "01 FE", ForeColor = Color.Blue }, shown[2]);
            Assert.All(shown, s => Assert.Equal("COM110", s.com));
            main.monitor.Close();
            // The FormClosed handler set by Monitor_button_Click has cleared the flag.
            Assert.False(main.minitorflag);
        }

        [Fact]
        public void StrictBaudrateAndBreakGoToNewPortsAndToPortsAlreadyMade()
        {
            Form1 main = Ui.Main();
            CheckBox strict = Ui.Find<CheckBox>(main, "StrictBaudrate_checkBox");
            CheckBox brk = Ui.Find<CheckBox>(main, "Break_checkBox");
            // Break is set before the dialog opens, so the BaudrateFlag passed to its constructor
            // already carries it; strict is on by default.
            brk.Checked = true;
            AddVsport d = Ui.Add(main);
            using (UdpClient peer = Ui.Udp())
                Ui.Confirm(Ui.Fill(d, "COM112", "UDP", Ui.Port(peer), Ui.FreePort()));
            AxVSPortAx port = Ui.Find<AxVSPortAx>(d, "axVSPortAx_UDP");
            Assert.True(port.StrictBaudrate && port.Break);

            // Changes made after the port exists still reach it, through Form1's handlers walking
            // OwnedForms.
            strict.Checked = false;
            brk.Checked = false;
            Assert.False(port.StrictBaudrate || port.Break);

            d = Ui.Add(main);
            using (UdpClient peer = Ui.Udp())
                Ui.Confirm(Ui.Fill(d, "COM113", "UDP", Ui.Port(peer), Ui.FreePort()));
            // A dialog opened after the change starts with strict baud rate off.
            Assert.False(Ui.Find<AxVSPortAx>(d, "axVSPortAx_UDP").StrictBaudrate);
        }
    }
}
