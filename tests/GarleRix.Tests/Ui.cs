using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarleRix.Tests
{
    /// <summary>
    /// Drives the program as its user does: the main window and its dialogs, a serial program on
    /// the virtual port's link, and network peers on 127.0.0.1.
    /// </summary>
    static class Ui
    {
        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true)[0];
        }

        /// <summary>Pumps the UI thread, where the port's events come, until the condition holds.</summary>
        public static void WaitFor(Func<bool> condition, int ms = 5000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out waiting");
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        public static Form1 Main(int packLong = 1, int interval = 1)
        {
            Form1 main = new Form1();
            main.Show();
            Find<NumericUpDown>(main, "PackLong_numericUpDown").Value = packLong;
            Find<NumericUpDown>(main, "interval_numericUpDown").Value = interval;
            return main;
        }

        public static AddVsport Add(Form1 main)
        {
            Find<Button>(main, "Add_button").PerformClick();
            Application.DoEvents();
            return main.OwnedForms.OfType<AddVsport>().Last();
        }

        public static AddVsport Fill(AddVsport d, string com, string protocol, int destPort = 0, int localPort = 0, string destIp = "127.0.0.1")
        {
            Find<ComboBox>(d, "Vsport_comboBox").Text = com;
            Find<ComboBox>(d, "Netpro_comboBox").SelectedItem = protocol;
            Find<ComboBox>(d, "Destip_comboBox").Text = destIp;
            Find<TextBox>(d, "Destport_textBox").Text = destPort.ToString();
            Find<ComboBox>(d, "Localip_comboBox").Text = "127.0.0.1";
            Find<TextBox>(d, "Localport_textBox").Text = localPort.ToString();
            return d;
        }

        public static void Confirm(AddVsport d)
        {
            Find<Button>(d, "Vsaffirm_button").PerformClick();
            Application.DoEvents();
        }

        /// <summary>Confirms, and returns the text of the message box that confirming shows, closing it.</summary>
        public static string ConfirmWithMessage(AddVsport d)
        {
            string text = null;
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += delegate
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    text = (string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
                    f.Close();
                }
            };
            timer.Start();
            Confirm(d);
            timer.Dispose();
            return text;
        }

        /// <summary>The list's row for a COM name: COM, serial state, settings, protocol, network state,
        /// dest IP, dest port, local IP, local port, serial bytes, network bytes, note.</summary>
        public static string[] Row(Form1 main, string com)
        {
            ListViewItem item = Find<ListView>(main, "listView1").Items[com];
            return item == null ? null : item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text).ToArray();
        }

        public static string Link(string com)
        {
            return Path.Combine(Path.GetTempPath(), "vsport", com);
        }

        public static string Receive(Socket peer, int count)
        {
            WaitFor(() => peer.Available >= count);
            byte[] data = new byte[count];
            for (int n = 0; n < count; )
                n += peer.Receive(data, n, count - n, SocketFlags.None);
            return Encoding.ASCII.GetString(data);
        }

        public static string Receive(UdpClient peer)
        {
            WaitFor(() => peer.Available > 0);
            IPEndPoint from = null;
            return Encoding.ASCII.GetString(peer.Receive(ref from));
        }

        public static byte[] Bytes(string text)
        {
            return Encoding.ASCII.GetBytes(text);
        }

        public static TcpListener Listen(int port = 0)
        {
            TcpListener server = new TcpListener(IPAddress.Loopback, port);
            server.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            server.Start();
            return server;
        }

        /// <summary>Connects a client to a Tcp Server port and waits until the port's row shows it.</summary>
        public static TcpClient Connect(Form1 main, string com, int port)
        {
            TcpClient client = new TcpClient("127.0.0.1", port);
            WaitFor(() => Row(main, com)[6] == ((IPEndPoint)client.Client.LocalEndPoint).Port.ToString());
            return client;
        }

        public static UdpClient Udp()
        {
            return new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        }

        public static int Port(object owner)
        {
            Socket socket = owner as Socket ?? (owner is TcpListener ? ((TcpListener)owner).Server : ((UdpClient)owner).Client);
            return ((IPEndPoint)socket.LocalEndPoint).Port;
        }

        /// <summary>A port nothing listens on: taken from the system, then let go.</summary>
        public static int FreePort()
        {
            using (UdpClient udp = Udp())
            {
                TcpListener tcp = Listen(Port(udp));
                tcp.Stop();
                return Port(udp);
            }
        }
    }

    /// <summary>
    /// A serial program on the virtual port's link: it opens the device as a Linux program opens a
    /// tty, sets raw mode, the speed and the given flags, and reads and writes it.
    /// </summary>
    sealed class Serial : IDisposable
    {
        public const uint B9600 = 13, B115200 = 0x1002, IXON_IXOFF = 0x1400, CSTOPB = 0x40, CRTSCTS = 0x80000000;
        private readonly int fd;

        public Serial(string com, uint speed = B9600, uint iflag = 0, uint cflag = 0)
        {
            fd = open(Ui.Link(com), 2 | 0x100);
            Assert.True(fd >= 0);
            byte[] termios = new byte[60];
            tcgetattr(fd, termios);
            cfmakeraw(termios);
            cfsetspeed(termios, speed);
            // The device keeps what the last program set: the flags are set or cleared here.
            BitConverter.GetBytes(BitConverter.ToUInt32(termios, 0) & ~IXON_IXOFF | iflag).CopyTo(termios, 0);
            BitConverter.GetBytes(BitConverter.ToUInt32(termios, 8) & ~(CSTOPB | CRTSCTS) | cflag).CopyTo(termios, 8);
            tcsetattr(fd, 0, termios);
        }

        public int BytesToRead
        {
            get { int n; ioctl(fd, 0x541B, out n); return n; }
        }

        public void Write(string text)
        {
            write(fd, Ui.Bytes(text), (IntPtr)text.Length);
        }

        public string Read(int count)
        {
            Ui.WaitFor(() => BytesToRead >= count);
            byte[] data = new byte[count];
            read(fd, data, (IntPtr)count);
            return Encoding.ASCII.GetString(data);
        }

        public void Dispose()
        {
            close(fd);
        }

        [DllImport("libc")] private static extern int open(string path, int flags);
        [DllImport("libc")] private static extern int close(int fd);
        [DllImport("libc")] private static extern int read(int fd, byte[] buff, IntPtr count);
        [DllImport("libc")] private static extern int write(int fd, byte[] buff, IntPtr count);
        [DllImport("libc")] private static extern int ioctl(int fd, int request, out int value);
        [DllImport("libc")] private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] private static extern int tcsetattr(int fd, int actions, byte[] termios);
        [DllImport("libc")] private static extern void cfmakeraw(byte[] termios);
        [DllImport("libc")] private static extern int cfsetspeed(byte[] termios, uint speed);
    }
}
