// Stand-in for the virtual serial port driver and its ActiveX control, a device these machines lack.
// Each virtual port is a Linux pseudo-terminal in raw mode, and <VSPORT_DIR, else the temp folder's
// vsport>/<name> is a symbolic link to its device, so any serial program can open the port by that
// link. Only the members that GarleRix calls are here; the events come on the holder's UI thread.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace AxVSPortLib
{
    public delegate void _IVSPortAxEvents_OnRxCharEventHandler(object sender, _IVSPortAxEvents_OnRxCharEvent e);
    public delegate void _IVSPortAxEvents_OnOpenCloseEventHandler(object sender, _IVSPortAxEvents_OnOpenCloseEvent e);
    public delegate void _IVSPortAxEvents_OnBaudRateEventHandler(object sender, _IVSPortAxEvents_OnBaudRateEvent e);

    public class _IVSPortAxEvents_OnRxCharEvent
    {
        public int count;
        public _IVSPortAxEvents_OnRxCharEvent(int count) { this.count = count; }
    }

    public class _IVSPortAxEvents_OnOpenCloseEvent
    {
        public bool opened;
        public _IVSPortAxEvents_OnOpenCloseEvent(bool opened) { this.opened = opened; }
    }

    public class _IVSPortAxEvents_OnBaudRateEvent
    {
    }

    public class AxVSPortAx : Control, ISupportInitialize
    {
        /// <summary>
        /// One pseudo-terminal and its link. It outlives a control that is disposed without
        /// Delete, so that another control can Attach to it.
        /// </summary>
        private class Port
        {
            public string Name, Link, Slave, AppPath = "";
            public int Fd;
            public volatile bool Opened, Deleted;
            public volatile AxVSPortAx Holder;
            public byte[] Termios = new byte[TermiosSize];
            public readonly List<byte> Rx = new List<byte>();
        }

        private const int O_RDWR = 2, O_NOCTTY = 0x100, POLLIN = 1, POLLHUP = 0x10, TermiosSize = 60;
        private const uint PARENB = 0x100, PARODD = 0x200, CMSPAR = 0x40000000, CSTOPB = 0x40, CRTSCTS = 0x80000000, IXON = 0x400, IXOFF = 0x1000;
        // Line speeds by the codes of c_cflag's CBAUD bits: 0 to 15, then 0x1001 on.
        private static readonly int[] Speeds = { 0, 50, 75, 110, 134, 150, 200, 300, 600, 1200, 1800, 2400, 4800, 9600, 19200, 38400,
            57600, 115200, 230400, 460800, 500000, 576000, 921600, 1000000, 1152000, 1500000, 2000000, 2500000, 3000000, 3500000, 4000000 };
        private static readonly Dictionary<string, Port> ports = new Dictionary<string, Port>();
        private Port port;

        public event _IVSPortAxEvents_OnRxCharEventHandler OnRxChar;
        public event _IVSPortAxEvents_OnOpenCloseEventHandler OnOpenClose;
        public event _IVSPortAxEvents_OnBaudRateEventHandler OnBaudRate;

        /// <summary>The ActiveX control's saved state; the stand-in takes none.</summary>
        public AxHost.State OcxState { get; set; }
        /// <summary>Kept as settings: a pseudo-terminal has no strict baud rate or break to emulate.</summary>
        public bool StrictBaudrate { get; private set; }
        public bool Break { get; private set; }

        public void BeginInit() { }
        public void EndInit() { }

        public bool IsCreated { get { return port != null; } }
        public bool IsOpened { get { return port != null && port.Opened; } }
        public string PortOpenAppPath { get { return IsOpened ? port.AppPath : ""; } }
        public int Baudrate { get { uint code = Flag(8) & 0x100F; return Speeds[code < 16 ? code : code - 0x1001 + 16]; } }
        /// <summary>0 none, 1 odd, 2 even, 3 mark, 4 space.</summary>
        public int Parity
        {
            get
            {
                uint c = Flag(8);
                if ((c & PARENB) == 0) return 0;
                if ((c & CMSPAR) != 0) return (c & PARODD) != 0 ? 3 : 4;
                return (c & PARODD) != 0 ? 1 : 2;
            }
        }
        public int Databits { get { return 5 + (int)((Flag(8) >> 4) & 3); } }
        public int StopBits { get { return (Flag(8) & CSTOPB) != 0 ? 2 : 0; } }
        public int ControlHandShake { get { return ((Flag(0) & (IXON | IXOFF)) != 0 ? 0x01 : 0) | ((Flag(8) & CRTSCTS) != 0 ? 0x1A : 0); } }
        public int FlowReplace { get { return ((Flag(0) & (IXON | IXOFF)) != 0 ? 0x43 : 0) | ((Flag(8) & CRTSCTS) != 0 ? 0x80 : 0); } }

        public void SetStrictBaudrate(bool on) { StrictBaudrate = on; }
        public void SetBreak(bool on) { Break = on; }

        /// <summary>
        /// Makes a raw pseudo-terminal and links the name to it. False, and nothing made, when a
        /// live port of that name exists.
        /// </summary>
        public bool CreatePort(string name)
        {
            lock (ports)
            {
                if (ports.ContainsKey(name))
                    return false;
                int fd = posix_openpt(O_RDWR | O_NOCTTY);
                if (fd < 0)
                    return false;
                Port p = new Port { Name = name, Fd = fd, Holder = this };
                string dir = Environment.GetEnvironmentVariable("VSPORT_DIR");
                dir = string.IsNullOrEmpty(dir) ? Path.Combine(Path.GetTempPath(), "vsport") : dir;
                Directory.CreateDirectory(dir);
                p.Link = Path.Combine(dir, name);
                // A link left behind by a process that has gone is replaced.
                unlink(p.Link);
                // The slave is opened and closed once, so the master shows POLLHUP, as it does
                // after a program has closed the port, until a program opens it.
                if (grantpt(fd) != 0 || unlockpt(fd) != 0 || tcgetattr(fd, p.Termios) != 0 ||
                    (p.Slave = Marshal.PtrToStringAnsi(ptsname(fd))) == null ||
                    close(open(p.Slave, O_RDWR | O_NOCTTY)) != 0 || symlink(p.Slave, p.Link) != 0)
                {
                    close(fd);
                    return false;
                }
                cfmakeraw(p.Termios);
                tcsetattr(fd, 0, p.Termios);
                ports.Add(name, p);
                port = p;
            }
            Thread thread = new Thread(Watch);
            thread.IsBackground = true;
            thread.Start(port);
            return true;
        }

        /// <summary>Takes over a port of that name that this process made and no control holds.</summary>
        public bool Attach(string name)
        {
            lock (ports)
            {
                Port p;
                if (!ports.TryGetValue(name, out p) || (p.Holder != null && !p.Holder.IsDisposed))
                    return false;
                p.Holder = this;
                port = p;
                return true;
            }
        }

        /// <summary>Closes the pseudo-terminal and removes the link.</summary>
        public void Delete()
        {
            if (port == null)
                return;
            lock (ports)
                ports.Remove(port.Name);
            unlink(port.Link);
            port.Deleted = true;
            port = null;
        }

        public object ReadArray(int count)
        {
            lock (port.Rx)
            {
                byte[] data = port.Rx.GetRange(0, Math.Min(count, port.Rx.Count)).ToArray();
                port.Rx.RemoveRange(0, data.Length);
                return data;
            }
        }

        /// <summary>Hands bytes to the serial program; dropped while no program has the port open.</summary>
        public void WriteArray(byte[] data)
        {
            Port p = port;
            if (p != null && p.Opened)
                lock (p)
                    write(p.Fd, data, (IntPtr)data.Length);
        }

        private uint Flag(int offset)
        {
            return BitConverter.ToUInt32(port.Termios, offset);
        }

        /// <summary>
        /// Watches the master side: POLLHUP while no program has the slave open, data to read,
        /// and line settings changed by the serial program.
        /// </summary>
        private static void Watch(object o)
        {
            Port p = (Port)o;
            byte[] buff = new byte[4096];
            while (!p.Deleted)
            {
                PollFd pfd = new PollFd { fd = p.Fd, events = POLLIN };
                poll(ref pfd, 1, 50);
                bool hup = (pfd.revents & POLLHUP) != 0;
                if (!hup && !p.Opened)
                {
                    p.AppPath = FindOpener(p.Slave);
                    p.Opened = true;
                    Raise(p, c => c.OnOpenClose?.Invoke(c, new _IVSPortAxEvents_OnOpenCloseEvent(true)));
                    // Shows the settings the program found, as a driver reports them on open.
                    p.Termios = new byte[TermiosSize];
                }
                if ((pfd.revents & POLLIN) != 0)
                {
                    int n = read(p.Fd, buff, (IntPtr)buff.Length);
                    if (n > 0)
                    {
                        lock (p.Rx)
                            p.Rx.AddRange(new ArraySegment<byte>(buff, 0, n));
                        Raise(p, c => c.OnRxChar?.Invoke(c, new _IVSPortAxEvents_OnRxCharEvent(n)));
                    }
                }
                if (hup)
                {
                    if (p.Opened)
                    {
                        p.Opened = false;
                        p.AppPath = "";
                        Raise(p, c => c.OnOpenClose?.Invoke(c, new _IVSPortAxEvents_OnOpenCloseEvent(false)));
                    }
                    Thread.Sleep(50);
                    continue;
                }
                byte[] termios = new byte[TermiosSize];
                if (tcgetattr(p.Fd, termios) == 0 && !termios.SequenceEqual(p.Termios))
                {
                    p.Termios = termios;
                    Raise(p, c => c.OnBaudRate?.Invoke(c, new _IVSPortAxEvents_OnBaudRateEvent()));
                }
            }
            close(p.Fd);
        }

        private static void Raise(Port p, Action<AxVSPortAx> handler)
        {
            AxVSPortAx c = p.Holder;
            try
            {
                c.BeginInvoke(handler, c);
            }
            catch (Exception)
            {
                // No holder, or its window is gone: the event has nobody to reach.
            }
        }

        /// <summary>The program that holds the slave device open, found through /proc.</summary>
        private static string FindOpener(string slave)
        {
            foreach (string proc in Directory.GetDirectories("/proc"))
            {
                try
                {
                    foreach (string fd in Directory.GetFiles(proc + "/fd"))
                    {
                        if (ReadLink(fd) == slave)
                            return ReadLink(proc + "/exe");
                    }
                }
                catch (Exception)
                {
                    // A process that has ended, or is not ours to read.
                }
            }
            return "";
        }

        private static string ReadLink(string path)
        {
            byte[] buff = new byte[4096];
            int n = readlink(path, buff, (IntPtr)buff.Length);
            return n > 0 ? Encoding.UTF8.GetString(buff, 0, n) : "";
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int fd;
            public short events, revents;
        }

        [DllImport("libc")] private static extern int posix_openpt(int flags);
        [DllImport("libc")] private static extern int grantpt(int fd);
        [DllImport("libc")] private static extern int unlockpt(int fd);
        [DllImport("libc")] private static extern IntPtr ptsname(int fd);
        [DllImport("libc")] private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] private static extern int tcsetattr(int fd, int actions, byte[] termios);
        [DllImport("libc")] private static extern void cfmakeraw(byte[] termios);
        [DllImport("libc")] private static extern int poll(ref PollFd fds, uint count, int timeout);
        [DllImport("libc")] private static extern int read(int fd, byte[] buff, IntPtr count);
        [DllImport("libc")] private static extern int write(int fd, byte[] buff, IntPtr count);
        [DllImport("libc")] private static extern int open(string path, int flags);
        [DllImport("libc")] private static extern int close(int fd);
        [DllImport("libc")] private static extern int symlink(string target, string link);
        [DllImport("libc")] private static extern int unlink(string path);
        [DllImport("libc")] private static extern int readlink(string path, byte[] buff, IntPtr size);
    }
}
