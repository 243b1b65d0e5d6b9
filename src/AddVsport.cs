/*
 * Creates a virtual serial port through a VSPort ActiveX control and bridges it to a TCP client, a
 * TCP server with its accepted clients, or a UDP endpoint. The confirm handler creates the port,
 * opens the network side, fills the caller's shared dictionaries, hides the dialog and only then
 * starts a receive thread that looks those entries up. Serial bytes enter in the OnRxChar handlers
 * and network bytes on background threads. Unless packet length and interval are both 1, bytes
 * gather in list or list2 and leave in Packlong-sized packets, and any tail is flushed by timer or
 * timer2 after a quiet interval.
 */
#define TRACE

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using AxVSPortLib;

namespace GarleRix
{
    /// <summary>
    /// Each dialog owns three port controls, one per protocol, plus two flush timers and the merge
    /// buffers. After a successful confirm it is hidden rather than closed, so one instance keeps
    /// serving the bridge it created.
    /// </summary>
    public class AddVsport : Form
    {
        /// <summary>
        /// These maps lead from a COM name to the port's record and to its port control. Like the
        /// other maps below, they are the caller's instances, stored by reference, so entries added
        /// here are visible to the caller.
        /// </summary>
        public Dictionary<string, VSDate> _dic_Com_VSDate;
        public Dictionary<string, AxVSPortAx> _dic_Com_AxVSPort;
        /// <summary>
        /// _dic_Socket_VSport gets the client socket, or the listening socket and each accepted
        /// one. _dic_Socket_VSDate gets the client or listening socket. _dic_Socket_point gets only
        /// the client socket, whose dialled endpoint the reconnect logic reuses.
        /// </summary>
        public Dictionary<Socket, AxVSPortAx> _dic_Socket_VSport;
        public Dictionary<Socket, VSDate> _dic_Socket_VSDate;
        public Dictionary<Socket, IPEndPoint> _dic_Socket_point;
        /// <summary>
        /// Maps a COM name to its client or listening socket. The serial handlers compare against
        /// it to find which COM name a socket belongs to for the monitor check.
        /// </summary>
        public Dictionary<string, Socket> _dic_Com_Socket;
        /// <summary>
        /// UDP only: the first map leads from a COM name to its bound local UdpClient, and the
        /// second from that client to the destination that every datagram for the port is sent to.
        /// </summary>
        public Dictionary<string, UdpClient> _dic_Com_UdpClient;
        public Dictionary<UdpClient, IPEndPoint> _dic_LocClient_DestPoint;
        /// <summary>
        /// Receive loop for the Tcp Client mode, started on cli once the maps and form1 are set.
        /// </summary>
        private Thread th_ClientReceive;
        /// <summary>
        /// Accept loop for the Tcp Server mode. An older one that is still alive is aborted before
        /// a new one is created.
        /// </summary>
        private Thread Ser_thread;
        public Form1 form1;
        /// <summary>
        /// Listening socket of the Tcp Server mode. timer_Tick also compares WholeSocket with it to
        /// decide whether to send to every accepted client.
        /// </summary>
        private Socket Sersocket;
        /// <summary>
        /// Read only to seed the counter text of a new record. The running counts are kept on each
        /// VSDate record.
        /// </summary>
        public uint UartRecveBytes;
        public uint NetRecvBytes;
        /// <summary>
        /// Packet length given to the constructor and copied into each record this dialog creates.
        /// </summary>
        public ushort Packlong;
        /// <summary>
        /// Bit 0x01 turns strict baud rate off and bit 0x02 sets break on the created port, as the
        /// confirm handler applies it.
        /// </summary>
        private byte _BaudrateFlag;
        /// <summary>
        /// In this class's messages, 0 selects English and 1 selects Chinese. The value also
        /// indexes the language tables.
        /// </summary>
        private byte LanguageFlag;
        /// <summary>
        /// Receive loop for the UDP mode, started on the bound UdpClient.
        /// </summary>
        private Thread UDP_thread;
        /// <summary>
        /// Socket whose serial port timer2 writes the network-to-serial tail to while UdpFlag is
        /// false.
        /// </summary>
        private Socket WholeCLiKey;
        /// <summary>
        /// Socket that timer_Tick sends the serial-to-network tail to. When it equals Sersocket,
        /// the tail goes to every accepted client instead.
        /// </summary>
        private Socket WholeSocket;
        /// <summary>
        /// Set true by both UDP paths and not cleared in this class. While it is true, timer and
        /// timer2 take their UDP branch and use WholeUDPKey.
        /// </summary>
        private bool UdpFlag;
        private IPEndPoint WholeUdpCli;
        /// <summary>
        /// COM name of the UDP port that last buffered data, used by both timers in their UDP
        /// branch.
        /// </summary>
        private string WholeUDPKey;
        /// <summary>
        /// The three mode names. The confirm handler and the selection handler compare
        /// Netpro_comboBox.Text with these exact strings.
        /// </summary>
        private string[] netprotocol = new string[] { "Tcp Client", "Tcp Server", "UDP" };
        /// <summary>
        /// TCP client socket, created with the dialog and connected once by the confirm handler.
        /// Reconnects in ClientReceiveMsg use new sockets held in a local variable, not in this
        /// field.
        /// </summary>
        private Socket cli = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        /// <summary>
        /// Merge buffers: list holds serial-to-network bytes, flushed by timer, and list2
        /// network-to-serial bytes, flushed by timer2. Whichever handler stored bytes last sets
        /// WholeSocket, WholeCLiKey or WholeUDPKey, and that decides where a timer flush goes.
        /// The receive threads and timer2's pool thread share list2, so each uses it under its
        /// lock.
        /// </summary>
        private System.Collections.ArrayList list = new System.Collections.ArrayList(1024000);
        /// <summary>
        /// Both lists start with room for 1024000 elements and hold each byte boxed as an object.
        /// </summary>
        private System.Collections.ArrayList list2 = new System.Collections.ArrayList(1024000);
        private byte[] Buff1 = new byte[102400];
        /// <summary>
        /// Scratch buffer for serial-to-network sends. list is copied into it whole, so list must
        /// never hold more than 1024000 bytes or CopyTo throws.
        /// </summary>
        private byte[] Buff2 = new byte[1024000];

        /// <summary>
        /// 虚拟串口界面的构造函数
        /// </summary>
        /// <param name="dic_Com_VSDate"></param>
        /// <param name="dic_Com_AxVSPort"></param>
        /// <param name="dic_Client_Socket"></param>
        /// <param name="dic_Com_Socket"></param>
        public AddVsport(ushort interval,ushort PackLong,byte _LanguageFlag , Dictionary<string, VSDate> dic_Com_VSDate,
                 Dictionary<string, AxVSPortAx> dic_Com_AxVSPort, Dictionary<Socket, AxVSPortAx> dic_Socket_VSport,
                Dictionary<Socket, VSDate> dic_Socket_VSDate,Dictionary<Socket, IPEndPoint> dic_Socket_point, Dictionary<string, Socket> dic_Com_Socket,
                 Dictionary<string, UdpClient> dic_Com_UdpClient, Dictionary<UdpClient, IPEndPoint> dic_LocClient_DestPoint, byte BaudrateFlag)
        {
            // Builds the controls, including the three port controls and their event hookups,
            // before InitUi fills the lists.
            InitializeComponent();

            this._dic_Com_VSDate = dic_Com_VSDate;
            this._dic_Com_AxVSPort = dic_Com_AxVSPort;
            this._dic_Socket_VSport = dic_Socket_VSport;
            this._dic_Socket_VSDate = dic_Socket_VSDate;
            this._dic_Socket_point = dic_Socket_point;
            this._dic_Com_Socket = dic_Com_Socket;
            this._dic_Com_UdpClient = dic_Com_UdpClient;
            this._dic_LocClient_DestPoint = dic_LocClient_DestPoint;
            this.LanguageFlag = _LanguageFlag;
            // Of the fields set here, InitUi reads only LanguageFlag, so it can run before
            // BaudrateFlag and PackLong are stored.
            this.InitUi();

            this._BaudrateFlag = BaudrateFlag;
            this.Packlong = PackLong;
            // The title follows LanguageFlag: 1 gives the Chinese title and any other value the
            // English one.
            Text = LanguageFlag == 1 ? "添加虚拟串口" : "Add Vcom";
            // An interval of 0 becomes 1 ms, since neither timer type accepts a value below 1. The
            // same mapping is repeated wherever a record's interval is applied.
            if (interval == 0)
                timer.Interval = 1;
            else
                timer.Interval = interval;
            // timer is a Forms timer, so its ticks run on the UI thread. It stays off until a
            // serial handler buffers data.
            timer.Tick += new EventHandler(timer_Tick);
            timer.Enabled = false;

            if (interval == 0)
                timer2.Interval = 1;
            else
                timer2.Interval = interval;
            // timer2 is a System.Timers.Timer, so Elapsed runs on a pool thread. That is why
            // timer2_Tick and the receive threads each take the lock on list2.
            timer2.Elapsed += new ElapsedEventHandler(timer2_Tick);
            // AutoReset stays true, but each tick disables the timer after flushing, so it fires
            // once per restart.
            timer2.AutoReset = true;
            timer2.Enabled = false;
        }
        /// <summary>
        /// 初始化该界面的语言
        /// </summary>
        private void UI_LanguageInit()
        {
            // Label texts come from the language tables by index, so LanguageFlag must be a valid
            // index into each of them.
            label1.Text = language.label1_enum[LanguageFlag];
            label2.Text = language.label2_enum[LanguageFlag];
            label3.Text = language.label3_enum[LanguageFlag];
            label4.Text = language.label4_enum[LanguageFlag];
            label7.Text = language.label7_enum[LanguageFlag];
            label5.Text = language.label5_enum[LanguageFlag];
            label6.Text = language.label6_enum[LanguageFlag];
            Vsaffirm_button.Text = language.Vsaffirm_button_enum[LanguageFlag];
            Vscancle_button.Text = language.Vscancle_button_enum[LanguageFlag];
        }

        /// <summary>
        /// 虚拟串口界面的控件初始化
        /// </summary>
        public void InitUi()
        {
            UI_LanguageInit();
            // Offers the names COM1 to COM255.
            short i = 1;
            while (i <= 255)
            {
                Vsport_comboBox.Items.Add("COM" + i);
                i++;
            }

            // Names already in Form1's static dic_Com_VSDate map are removed, so only free names
            // remain. The instance map handed to the constructor is not consulted here.
            foreach (string key in Form1.dic_Com_VSDate.Keys)
            {
                Vsport_comboBox.Items.Remove(key);
            }

            // If all 255 names were taken, the list would be empty and this assignment would
            // throw.
            Vsport_comboBox.SelectedIndex = 0;
            i = 0;
            while (i <= 2)
            {
                this.Netpro_comboBox.Items.Add(netprotocol[i]);
                i++;
            }

            // Selecting index 0, Tcp Client, raises SelectedIndexChanged, which sets which address
            // fields are enabled.
            this.Netpro_comboBox.SelectedIndex = 0;
            // Every address the local host name resolves to is offered as both destination and
            // local IP. Index 0 is selected in both boxes, so at least one address is expected.
            foreach (IPAddress address in Dns.GetHostByName(Dns.GetHostName()).AddressList)
            {
                Destip_comboBox.Items.Add(address.ToString());
                Localip_comboBox.Items.Add(address.ToString());
            }
            Destip_comboBox.SelectedIndex = 0;
            Localip_comboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// 确定按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Vsaffirm_button_Click(object sender, EventArgs e)
        {
            
                // Each mode checks that the COM name is free, creates the port, opens the network
                // side, builds a VSDate record, fills the maps, hides the dialog and starts a
                // thread. Any other text does nothing.
                if (Netpro_comboBox.Text == "Tcp Client")
                {
                    // A used COM name is rejected before any port is created, so nothing has to be
                    // undone.
                    if (_dic_Com_AxVSPort.ContainsKey(Vsport_comboBox.Text))
                    {
                        MessageBox.Show(LanguageFlag == 1 ? "创建失败，该串口已被使用！" : "Error,The Com port has been used!");
                        return;
                    }

                    // Attach is tried only when CreatePort returns false. If both fail, no network
                    // resource is opened and only a warning is shown.
                    if (axVSPortAx1.CreatePort(Vsport_comboBox.Text) || axVSPortAx1.Attach(Vsport_comboBox.Text))
                    {
                        // Strict baud rate is on by default. Example: a flag of 3 turns strict
                        // baud rate off and also sets break, while a flag of 0 keeps it on with no
                        // break.
                        axVSPortAx1.SetStrictBaudrate(true);
                        if ((_BaudrateFlag & 0x01) == 0x01)
                        {
                            axVSPortAx1.SetStrictBaudrate(false);
                        }

                        if ((_BaudrateFlag & 0x02) == 0x02)
                        {
                            axVSPortAx1.SetBreak(true);
                        }

                        try
                        {
                            // A bad IP or port text throws here and lands in the catch, which
                            // deletes the port again.
                            IPEndPoint ipe = new IPEndPoint(IPAddress.Parse(Destip_comboBox.Text),
                                int.Parse(Destport_textBox.Text));
                            // Connect blocks the UI thread until the server accepts or refuses.
                            cli.Connect(ipe);
                            // The endpoint and port maps are filled here. The thread starts
                            // below, once the record and form1 are set too, because
                            // ClientReceiveMsg looks them up as soon as data arrives.
                            _dic_Socket_point.Add(cli, ipe);
                            th_ClientReceive = new Thread(ClientReceiveMsg);
                            th_ClientReceive.IsBackground = true;
                            _dic_Socket_VSport.Add(cli, axVSPortAx1);
                  

                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(LanguageFlag == 1 ? "连接错误,请检查服务器是否开启！" : "Connection Error,Please check whether the server is on!"+ex.Message, "");
                            // The port is removed so the same COM name can be chosen on a retry.
                            axVSPortAx1.Delete();
                            return;
                        }

                        string Note = Note_textBox.Text;
                        string VsportNum = Vsport_comboBox.Text;
                        string VsState = "";
                        string VsNetState = LanguageFlag == 1 ? "未连接" : "Disconnected";
                        string Vsnetpro = Netpro_comboBox.Text;
                        string VsDestIp = Destip_comboBox.Text;
                        string VsDestport = Destport_textBox.Text;
                        string VsNetLocalIp = cli.LocalEndPoint.ToString()
                            .Substring(0, cli.LocalEndPoint.ToString().IndexOf(":"));
                        string VsNetLocalPort = cli.LocalEndPoint.ToString()
                            .Substring(cli.LocalEndPoint.ToString().IndexOf(":") + 1);
                        string VsUartReceCnt = UartRecveBytes.ToString();
                        string VsNetReceCnt = NetRecvBytes.ToString();
                        string VsNetState1;
                        // After a successful Connect this yields Connected, while the VsNetState
                        // argument starts as Disconnected.
                        if (cli.Connected)
                        {
                            VsNetState1 = LanguageFlag == 1 ? "已连接" : "Connected";
                        }
                        else
                        {
                            VsNetState1 = LanguageFlag == 1 ? "未连接" : "Disconnected";
                        }

                        VSDate vsde = new VSDate(Note, VsportNum, VsState, VsNetState, Vsnetpro, VsDestIp, VsDestport,
                            VsNetLocalIp, VsNetLocalPort, VsUartReceCnt, VsNetReceCnt, VsNetState1);
                        // Every record gets this dialog's packet length, interval and Forms timer.
                        // The data handlers read Packlong and timerInterval from the record, not
                        // from this form.
                        vsde.Packlong = Packlong;
                        vsde.timerInterval = (ushort)timer.Interval;
                        vsde.Vstimer = timer;
                        // A duplicate key makes Add throw. The message is shown, the later Adds in
                        // the block are skipped, and the thread is still started below.
                        try
                        {
                            _dic_Com_VSDate.Add(vsde.VsNum, vsde);
                            _dic_Com_AxVSPort.Add(vsde.VsNum, axVSPortAx1);
                            _dic_Socket_VSDate.Add(cli, vsde);
                            _dic_Com_Socket.Add(vsde.VsNum, cli);
                        }
                        catch (Exception exception)
                        {
                            MessageBox.Show(exception.Message);
                        }
                        // The dialog is hidden, not closed, so its port control and timers, which
                        // carry the bridge's traffic, stay in use.
                        Visible = false;
                        // form1 must be set before the thread starts, as the receive loops read
                        // its language flag and monitor fields. An owner that is not a Form1
                        // leaves it null.
                        form1 = Owner as Form1;
                        th_ClientReceive.Start(cli);
                        form1.UpdateList();

                    }
                    else
                    {
                        // LanguageFlag 0 shows the English warning and returns. Any other value
                        // shows the Chinese one.
                        if (LanguageFlag == 0)
                        {
                            MessageBox.Show("Cannot be created port.", "Warning", MessageBoxButtons.OK);
                            return;
                        } 
                        
                        MessageBox.Show("不能创建端口", "警告", MessageBoxButtons.OK);
                    }
                }
                else if (Netpro_comboBox.Text == "Tcp Server")
                {
                    if (_dic_Com_AxVSPort.ContainsKey(Vsport_comboBox.Text))
                    {
                        MessageBox.Show(LanguageFlag == 1 ? "创建失败，该串口已被使用！" : "Error,The Com port has been used!");
                        return;
                    }

                    // Same port setup as the client mode, on the port control kept for Tcp Server.
                    if (axVSPortAx_TcpS.CreatePort(Vsport_comboBox.Text) || axVSPortAx_TcpS.Attach(Vsport_comboBox.Text))
                    {
                        axVSPortAx_TcpS.SetStrictBaudrate(true);
                        if ((_BaudrateFlag & 0x01) == 0x01)
                        {
                            axVSPortAx_TcpS.SetStrictBaudrate(false);
                        }

                        if ((_BaudrateFlag & 0x02) == 0x02)
                        {
                            axVSPortAx_TcpS.SetBreak(true);
                        }

                        try
                        {
                            IPEndPoint ipe = new IPEndPoint(IPAddress.Parse(Localip_comboBox.Text),
                                int.Parse(Localport_textBox.Text));
                            // A new listening socket is made on each confirm, so after a failure
                            // the catch closes it and nothing stays bound.
                            Sersocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream,
                                ProtocolType.Tcp);
                            // Bind throws if another socket holds this address and port. The catch
                            // then closes the socket and deletes the port.
                            Sersocket.Bind(ipe);
                            Sersocket.Listen(255); //最多允许255个客户端连接
                            if (Ser_thread != null && Ser_thread.IsAlive)
                            {
                                Ser_thread.Abort();
                            }

                            // The thread starts below, once the maps and form1 are set.
                            Ser_thread = new Thread(AcceptInfo);
                            Ser_thread.IsBackground = true;
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message+( LanguageFlag ==1 ? "请检查是否创建相同Tcp Sever端口。":"Check to see if the same Tcp Sever port is created."));
                            if (Sersocket != null)
                            {
                                Sersocket.Close();
                            }

                            if (axVSPortAx_TcpS.IsCreated)
                            {
                                axVSPortAx_TcpS.Delete();
                            }

                            return;

                        }

                        string Note = Note_textBox.Text;
                        string VsportNum = Vsport_comboBox.Text;
                        string VsState = "";
                        string VsNetState = LanguageFlag == 1 ? "未连接" : "Disconnected";
                        string Vsnetpro = Netpro_comboBox.Text;
                        // The destination columns start as -- and AcceptInfo overwrites them with
                        // each accepted client's address.
                        string VsDestIp = "--";
                        string VsDestport = "--";
                        string VsNetLocalIp = Localip_comboBox.Text;
                        string VsNetLocalPort = Localport_textBox.Text;
                        string VsUartReceCnt = UartRecveBytes.ToString();
                        string VsNetReceCnt = NetRecvBytes.ToString();
                        string VsNetState1 = LanguageFlag == 1 ? "监听..." : "Listen...";
                        VSDate vsde = new VSDate(Note, VsportNum, VsState, VsNetState, Vsnetpro, VsDestIp, VsDestport,
                        VsNetLocalIp, VsNetLocalPort, VsUartReceCnt, VsNetReceCnt, VsNetState1);
                        vsde.Packlong = Packlong;
                        vsde.timerInterval = (ushort)timer.Interval;
                        vsde.Vstimer = timer;
                        try
                        {
                            _dic_Com_VSDate.Add(vsde.VsNum, vsde);
                            _dic_Com_AxVSPort.Add(vsde.VsNum, axVSPortAx_TcpS);
                            // The listening socket is the key here. From it, AcceptInfo finds the
                            // port through _dic_Socket_VSport and the COM name through
                            // _dic_Com_Socket.
                            _dic_Socket_VSDate.Add(Sersocket,vsde);
                            _dic_Com_Socket.Add(vsde.VsNum, Sersocket);
                            _dic_Socket_VSport.Add(Sersocket,axVSPortAx_TcpS);

                        }
                        catch (Exception exception)
                        {
                            MessageBox.Show(exception.Message);
                        }
                        Visible = false;
                        form1 = Owner as Form1;
                        // The accept loop starts only after all five maps hold the listening
                        // socket.
                        Ser_thread.Start(Sersocket);
                        form1.UpdateList();
                   
                    }
                    else
                    {
                        if (LanguageFlag == 0)
                        {
                            MessageBox.Show("Cannot be created port.", "Warning", MessageBoxButtons.OK);
                            return;
                        } 
                        
                        MessageBox.Show("不能创建端口", "警告", MessageBoxButtons.OK);
                    }

                }
                else if (Netpro_comboBox.Text == "UDP")
                {
                    if (_dic_Com_AxVSPort.ContainsKey(Vsport_comboBox.Text))
                    {
                        MessageBox.Show(LanguageFlag == 1 ? "创建失败，该串口已被使用！" : "Error,The Com port has been used!");
                        return;
                    }

                    if (axVSPortAx_UDP.CreatePort(Vsport_comboBox.Text) || axVSPortAx_UDP.Attach(Vsport_comboBox.Text))
                    {
                        axVSPortAx_UDP.SetStrictBaudrate(true);
                        if ((_BaudrateFlag & 0x01) == 0x01)
                        {
                            axVSPortAx_UDP.SetStrictBaudrate(false);
                        }

                        if ((_BaudrateFlag & 0x02) == 0x02)
                        {
                            axVSPortAx_UDP.SetBreak(true);
                        }

                        // Declared outside the try so the catch can close a client that bound
                        // before a later step failed.
                        UdpClient locCli = null;
                        try
                        {
                            // Binding the UdpClient claims the local port. A port already in use
                            // throws here.
                            locCli = new UdpClient(new IPEndPoint(IPAddress.Parse(Localip_comboBox.Text),
                                int.Parse(Localport_textBox.Text)));
                            // The thread starts below, once the maps and form1 are set.
                            UDP_thread = new Thread(UDP_receiveMesg);
                            UDP_thread.IsBackground = true;

                            // A bad destination text throws after the bind, which is the case the
                            // catch's Close covers.
                            IPEndPoint DestPoint = new IPEndPoint(IPAddress.Parse(Destip_comboBox.Text),
                                int.Parse(Destport_textBox.Text));
                            // The destination is keyed by the local client, so both serial-to-UDP
                            // paths look it up through _dic_Com_UdpClient.
                            _dic_LocClient_DestPoint.Add(locCli, DestPoint);

                            string Note = Note_textBox.Text;
                            string VsportNum = Vsport_comboBox.Text;
                            string VsState = "";
                            string VsNetState = LanguageFlag == 1 ? "未连接" : "Disconnected";
                            string Vsnetpro = Netpro_comboBox.Text;
                            string VsDestIp = Destip_comboBox.Text;
                            string VsDestport = Destport_textBox.Text;
                            string VsNetLocalIp = Localip_comboBox.Text;
                            string VsNetLocalPort = Localport_textBox.Text;
                            string VsUartReceCnt = UartRecveBytes.ToString();
                            string VsNetReceCnt = NetRecvBytes.ToString();
                            // UDP has no connection, so the state column just shows UDP.
                            string VsNetState1 = "UDP";
                            VSDate vsde = new VSDate(Note, VsportNum, VsState, VsNetState, Vsnetpro, VsDestIp, VsDestport,
                            VsNetLocalIp, VsNetLocalPort, VsUartReceCnt, VsNetReceCnt, VsNetState1);
                            vsde.Packlong = Packlong;
                            vsde.timerInterval = (ushort)timer.Interval;
                            vsde.Vstimer = timer;
                            try
                            {
                                // UDP ports are registered only under their COM name. The socket
                                // maps are left untouched, and the UDP handlers find everything
                                // through the key.
                                _dic_Com_VSDate.Add(vsde.VsNum, vsde);
                                _dic_Com_AxVSPort.Add(vsde.VsNum, axVSPortAx_UDP);
                                _dic_Com_UdpClient.Add(vsde.VsNum, locCli);

                            }
                            catch (Exception exception)
                            {
                                MessageBox.Show("Udp Error:"+exception.Message);
                            }
                            Visible = false;
                            form1 = Owner as Form1;
                            // The receive loop gets the bound client directly as its argument.
                            UDP_thread.Start(locCli);
                            form1.UpdateList();

                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show("Udp Error:"+ex.Message + (LanguageFlag == 1 ? "请检查端口是否重复。":"Please check if the port is duplicate."), "");
                            // The bound client is closed so a retry can bind the same local port.
                            if (locCli != null)
                            {
                                locCli.Close();
                            }

                            axVSPortAx_UDP.Delete();
                            return;
                        }
                    }
                }
            
        }
        /// <summary>
        /// 接收客户端连接请求
        /// </summary>
        /// <param name="o"></param>
        private void AcceptInfo(object o)
        {
            // sk is the listening socket passed by the confirm handler. Its map entries must exist
            // before this loop runs.
            Socket sk = o as Socket;
            while (true)
            {
                Application.DoEvents();
                try
                {
                    // Accept blocks until a client connects. Once sk is closed it throws each
                    // time, and the loop sleeps 200 ms and tries again.
                    Socket socket = sk.Accept();

                    if (socket != null)
                    {
                    
                        // Each accepted client gets its own receive thread. The thread is created
                        // now and started only after the client's map entries are in place.
                        Thread thread = new Thread(TSer_ReceiveMsg);
                        thread.IsBackground = true;
                        // The client is mapped to the listener's port twice. _dic_Socket_VSport
                        // lets TSer_ReceiveMsg and timer2 find the port, and
                        // _dic_TcpCliSocket_VSport lets TcpSer_SendAll reach the client.
                        _dic_Socket_VSport.Add(socket, _dic_Socket_VSport[sk]);
                        _dic_TcpCliSocket_VSport.Add(socket, _dic_Socket_VSport[sk]);

                        // A copy of the keys is scanned because other threads change the map. The
                        // matching key is the COM name that owns this listener.
                        foreach (string key in new List<string>(_dic_Com_Socket.Keys))
                        {
                            if (_dic_Com_Socket[key].Equals(sk))
                            {
                                // The record is told "add" here and "sub" when the client goes
                                // away in TSer_ReceiveMsg.
                                _dic_Com_VSDate[key].TcpSer_SetVsNetState(form1.LanguageFlagf == 1 ? "已连接" : "Connected","add");
                                // TSer_ReceiveMsg finds the client's record through this static
                                // map on every read, so the entry must be added before the thread
                                // starts.
                                _dic_TcpCLiSocket_Com.Add(socket, key);
                                EndPoint clientep = socket.RemoteEndPoint;
                                // RemoteEndPoint prints as ip:port and is split at the first
                                // colon. With several clients, the columns show the latest one
                                // accepted.
                                _dic_Com_VSDate[key].SetVsDestIp(clientep.ToString().Substring(0, clientep.ToString().IndexOf(":")));
                                _dic_Com_VSDate[key].SetVsDestPort(clientep.ToString().Substring(clientep.ToString().IndexOf(":") + 1));
                                form1.LVupdeteFlag_delegate();
                            }
                        }



                        thread.Start(socket);
                    }
                    else
                    {
                        Thread.Sleep(200);
                        continue;
                    }
                }
                catch (Exception)
                {
                    // Any exception, for example from a closed listener, is dropped, and accepting
                    // resumes after 200 ms.
                    Thread.Sleep(200);
                    continue;
                }
            }
        }

        /// <summary>
        /// 接收客户端信息
        /// </summary>
        /// <param name="o"></param>
        private void TSer_ReceiveMsg(object o)
        {
            bool flag = true;
            // Each client gets one 1 MB buffer. Every read is copied into an array of its exact
            // length before use.
            Byte[] buff = new byte[1024 * 1024];
            Socket ClientSocket = o as Socket;
            while (true)
            {
                try
                {
                    // This form of Receive returns no bytes for a reset instead of throwing.
                    int temp = ClientSocket.Receive(buff, 0, buff.Length, SocketFlags.None, out SocketError error);
                    if (temp > 0)
                    {
                        Byte[] buff1 = new byte[temp];
                        Array.Copy(buff, buff1, temp);
                        // Bytes from a socket that is no longer mapped are dropped and not
                        // counted.
                        if (_dic_Socket_VSport.ContainsKey(ClientSocket))
                        {
                            // Packet length 1 with interval 1 means pass-through: each read goes
                            // to the port at once with no buffering.
                            if (_dic_Com_VSDate[_dic_TcpCLiSocket_Com[ClientSocket]].Packlong == 1 &&
                                _dic_Com_VSDate[_dic_TcpCLiSocket_Com[ClientSocket]].timerInterval == 1)
                            {
                                _dic_Socket_VSport[ClientSocket].WriteArray(buff1);
                            }
                            else
                            {
                                // Buffered mode. Example with Packlong 100: 30 waiting bytes plus
                                // a 250-byte read give 280. Bytes 0 to 99 and 100 to 199 are
                                // written as two packets, and the 80 bytes from 200 on are kept
                                // for the next read or for timer2.
                                lock (list2)
                                {
                                    if (_dic_Com_VSDate[_dic_TcpCLiSocket_Com[ClientSocket]].timerInterval == 0)
                                        timer2.Interval = 1;
                                    else
                                        timer2.Interval = _dic_Com_VSDate[_dic_TcpCLiSocket_Com[ClientSocket]].timerInterval;
                                    // Turning timer2 off and on restarts its interval, so the tail
                                    // is flushed only after that much time passes with no new
                                    // data.
                                    timer2.Enabled = false;
                                    timer2.Enabled = true;
                                    // Marks this client as the target for timer2's TCP branch.
                                    WholeCLiKey = ClientSocket;
                                    // StoreToList returns the new total, so this test also counts
                                    // bytes left over from earlier reads.
                                    if (StoreToList(list2, buff1, buff1.Length) >=
                                        _dic_Com_VSDate[_dic_TcpCLiSocket_Com[ClientSocket]].Packlong)
                                    {
                                        byte[] data1 = new byte[_dic_Com_VSDate[_dic_TcpCLiSocket_Com[ClientSocket]].Packlong];
                                        // timer2 is stopped while full packets are written and is
                                        // restarted only if a tail remains.
                                        timer2.Enabled = false;
                                        int nPackL = list2.Count /
                                                     _dic_Com_VSDate[_dic_TcpCLiSocket_Com[ClientSocket]].Packlong;
                                        UInt16 nSurplus = (ushort)(list2.Count %
                                                                   _dic_Com_VSDate[_dic_TcpCLiSocket_Com[ClientSocket]].Packlong);

                                        for (int i = 0; i < nPackL; i++)
                                        {
                                            list2.CopyTo(
                                                i *
                                                _dic_Com_VSDate[_dic_TcpCLiSocket_Com[ClientSocket]].Packlong,
                                                data1, 0,
                                                _dic_Com_VSDate[_dic_TcpCLiSocket_Com[ClientSocket]].Packlong);
                                            _dic_Socket_VSport[ClientSocket].WriteArray(data1);


                                            // A 2 ms pause follows each packet written to the
                                            // port.
                                            Thread.Sleep(2);
                                        }

                                        if (nSurplus != 0)
                                        {
                                            byte[] TempData1 = new byte[nSurplus];

                                            list2.CopyTo(
                                                nPackL *
                                                _dic_Com_VSDate[_dic_TcpCLiSocket_Com[ClientSocket]].Packlong,
                                                TempData1, 0, nSurplus);
                                            // The tail is copied out, list2 is cleared, and the
                                            // tail is stored back so it starts at index 0 for the
                                            // next packet count.
                                            list2.Clear();

                                            StoreToList(list2, TempData1, nSurplus);
                                            timer2.Enabled = true;
                                        }
                                        else
                                        {
                                            list2.Clear();
                                            timer2.Enabled = false;
                                        }
                                    }

                                }
                            }
                           
                                // The count is kept on the record. The int sum is cast back to
                                // uint.
                                int netCount =
                                    (int)_dic_Com_VSDate[_dic_TcpCLiSocket_Com[ClientSocket]].NetRecvBytes + temp;
                                _dic_Com_VSDate[_dic_TcpCLiSocket_Com[ClientSocket]].NetRecvBytes = (uint)netCount;
                                _dic_Com_VSDate[_dic_TcpCLiSocket_Com[ClientSocket]].SetVsNetReceCnt((uint)netCount);

                            // The monitor gets the bytes only when monitoring is on and this
                            // client's COM name is the one watched. Receive threads call
                            // AddListview_Dele, while the serial handlers call AddListview.
                            foreach (string iss in new List<string>(_dic_Com_VSDate.Keys))
                            {
                                if (iss == _dic_TcpCLiSocket_Com[ClientSocket] && form1.minitorflag &&
                                    form1.minitorCom.Equals(iss))
                                {
                                    form1.monitor.AddListview_Dele(iss, temp, buff1, Color.Blue);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Receive returning no bytes means the client closed or reset the
                        // connection. The flag makes the cleanup below run once before the thread
                        // ends.
                        Thread.Sleep(100);

                        if (flag)
                        {
                            flag = false;
                            // The first key equal to this socket gets "sub" and the list refresh.
                            foreach (Socket iss in new List<Socket>(_dic_TcpCLiSocket_Com.Keys))
                            {
                                if (iss.Equals(ClientSocket))
                                {
                                    _dic_Com_VSDate[_dic_TcpCLiSocket_Com[iss]].TcpSer_SetVsNetState(form1.LanguageFlagf == 1 ? "已连接" : "Connected", "sub");
                                
                                    form1.LVupdeteFlag_delegate();
                                    break;
                                }
                            }
                            // Once removed from these maps, the socket no longer gets serial data
                            // and no longer counts toward this port, and it is closed.
                            _dic_TcpCLiSocket_Com.Remove(ClientSocket);
                            _dic_Socket_VSport.Remove(ClientSocket);
                            _dic_TcpCliSocket_VSport.Remove(ClientSocket);
                            ClientSocket.Close();

                        }
                        else
                        {
                            continue;
                        }
                     
                        break;
                    }
                }
                catch (Exception)
                {
                  // Any exception ends the thread without the map cleanup that a zero-byte read
                  // performs.
                  break;
                }
            }
        }


        /// <summary>
        /// Tcp客户端接收服务端数据
        /// </summary>
        /// <param name="o"></param>
        private void ClientReceiveMsg(object o)
        {
            bool flag = true;
            Socket ClientSocket = o as Socket;
            // A 1024-byte buffer, so a larger burst from the server arrives over several reads.
            Byte[] buff = new byte[1024];
            // The endpoint, port and record are kept so the socket's map entries can be rebuilt
            // after a reconnect. All three maps are filled before this thread starts.
            IPEndPoint ipe = _dic_Socket_point[ClientSocket];
            AxVSPortAx Serport = _dic_Socket_VSport[ClientSocket];
            VSDate Serdate = _dic_Socket_VSDate[ClientSocket];
            while (true)
            {
                try
                {
                    // Receive returns 0 when the server closes the connection, and throws once
                    // ClientSocket has been closed.
                    int temp = ClientSocket.Receive(buff);
                    
                    if (temp > 0)
                    {
                        Byte[] buff1 = new byte[temp];
                        Array.Copy(buff, buff1, temp);
                        // Scans a copy of the map's keys for this thread's own socket, as other
                        // threads add and remove sockets meanwhile.
                        foreach (Socket ii in new List<Socket>(_dic_Socket_VSport.Keys))
                        {
                            // The match is by reference to the current ClientSocket, which changes
                            // after each reconnect.
                            if (ii == ClientSocket && ClientSocket != null)
                            {
                                // Same pass-through and packet logic as TSer_ReceiveMsg, with the
                                // record found through _dic_Socket_VSDate.
                                if (_dic_Socket_VSDate[ii].Packlong == 1 && _dic_Socket_VSDate[ii].timerInterval == 1)
                                {
                                    _dic_Socket_VSport[ii].WriteArray(buff1);
                                }
                                else
                                {
                                    lock (list2)
                                    {
                                        if (_dic_Socket_VSDate[ii].timerInterval == 0)
                                            timer2.Interval =1;
                                        else
                                            timer2.Interval = _dic_Socket_VSDate[ii].timerInterval;
                                        timer2.Enabled = false;
                                        timer2.Enabled = true;
                                        WholeCLiKey = ii;
                                        if (StoreToList(list2, buff1, buff1.Length) >= _dic_Socket_VSDate[ii].Packlong)
                                        {
                                            byte[] data1 = new byte[_dic_Socket_VSDate[ii].Packlong];
                                            timer2.Enabled = false;
                                            // Example: Packlong 64 and 200 buffered bytes give 3
                                            // packets and an 8-byte tail.
                                            UInt16 nPackL = (ushort)(list2.Count / _dic_Socket_VSDate[ii].Packlong);
                                            UInt16 nSurplus = (ushort)(list2.Count % _dic_Socket_VSDate[ii].Packlong);

                                            for (int i = 0; i < nPackL; i++)
                                            {
                                                list2.CopyTo(i * _dic_Socket_VSDate[ii].Packlong, data1, 0,
                                                    _dic_Socket_VSDate[ii].Packlong);
                                                _dic_Socket_VSport[ii].WriteArray(data1);


                                                Thread.Sleep(2);
                                            }

                                            if (nSurplus != 0)
                                            {
                                                byte[] TempData = new byte[nSurplus];

                                                list2.CopyTo(nPackL * _dic_Socket_VSDate[ii].Packlong, TempData, 0,
                                                    nSurplus);
                                                list2.Clear();

                                                StoreToList(list2, TempData, nSurplus);
                                                timer2.Enabled = true;

                                            }
                                            else
                                            {
                                                list2.Clear();
                                                timer2.Enabled = false;
                                            }
                                        }
                                    }
                                }

                                // The count and the Connected text are refreshed on each read.
                                int netCount = (int)_dic_Socket_VSDate[ii].NetRecvBytes + temp;
                                _dic_Socket_VSDate[ii].NetRecvBytes = (uint)netCount;
                                _dic_Socket_VSDate[ii].SetVsNetReceCnt((uint) netCount);
                                // The assignment inside the argument stores the text on VsNetState
                                // and passes the same text to SetVsNetState.
                                _dic_Socket_VSDate[ii].SetVsNetState(_dic_Socket_VSDate[ii].VsNetState =
                                    form1.LanguageFlagf == 1 ? "已连接" : "Connected");

                                foreach (string iss in new List<string>(_dic_Com_Socket.Keys))
                                {
                                    if (_dic_Com_Socket[iss] == ii && form1.minitorflag &&
                                        form1.minitorCom.Equals(iss))
                                    {
                                        form1.monitor.AddListview_Dele(iss, temp, buff1, Color.Blue);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // First zero-byte read: the record is marked Disconnected and the socket
                        // is closed. The next Receive then throws, and the outer catch redials.
                        if (flag)
                        {
                            flag = false;
                            foreach (Socket ii in new List<Socket>(_dic_Socket_VSport.Keys))
                            {
                                if (ii == ClientSocket && ClientSocket != null)
                                {
                                    _dic_Socket_VSDate[ii].SetVsNetState(_dic_Socket_VSDate[ii].VsNetState =
                                        form1.LanguageFlagf == 1 ? "未连接" : "Disconnected");
                                    form1.LVupdeteFlag_delegate(1);

                                }
                            }

                            ClientSocket.Close();
                        }
                        else
                        {
                                // Later zero-byte reads, which can only happen on a socket from a
                                // redial, redial directly. A new socket connects to the saved
                                // endpoint, its map entries replace the old socket's, and the old
                                // socket is closed last.
                                Socket TempCli = null;
                                try
                                {
                                    foreach (Socket ii in new List<Socket>(_dic_Socket_VSport.Keys))
                                    {
                                        if (ii == ClientSocket && ClientSocket != null)
                                        {
                                            _dic_Socket_VSDate[ii].SetVsNetState(_dic_Socket_VSDate[ii].VsNetState =
                                                form1.LanguageFlagf == 1
                                                ? "未连接"
                                                : "Disconnected");
                                            form1.LVupdeteFlag_delegate(1);
                                            TempCli = new Socket(AddressFamily.InterNetwork, SocketType.Stream,
                                                ProtocolType.Tcp);
                                            TempCli.Connect(ipe);
                                            // Old entries are removed before the new socket is
                                            // added under the same values, since _dic_Com_Socket
                                            // is keyed by COM name and would reject a duplicate.
                                            _dic_Socket_point.Remove(ii);
                                            _dic_Socket_VSport.Remove(ii);
                                            if (_dic_Com_Socket.ContainsValue(ii))
                                            {
                                                // The COM entry is found by the record's number and
                                                // is re-added with the new socket below.
                                                _dic_Com_Socket.Remove(_dic_Socket_VSDate[ii].GetVsNum());
                                            }

                                            ClientSocket = TempCli;
                                            _dic_Socket_point.Add(ClientSocket, ipe);
                                            _dic_Socket_VSport.Add(ClientSocket, Serport);
                                            _dic_Socket_VSDate.Add(ClientSocket, Serdate);
                                            _dic_Com_Socket.Add(_dic_Socket_VSDate[ClientSocket].GetVsNum(),
                                                ClientSocket);
                                            if (ClientSocket != null)
                                            {
                                                // ii is the old socket, which is still in
                                                // _dic_Socket_VSDate at this point. Its record is
                                                // the same Serdate object that the new socket now
                                                // maps to.
                                                _dic_Socket_VSDate[ii].SetVsNetState(_dic_Socket_VSDate[ii].VsNetState =
                                                    form1.LanguageFlagf == 1
                                                    ? "已连接"
                                                    : "Connected");
                                                form1.LVupdeteFlag_delegate(1);
                                            }

                                            // The old socket and its record go, as in the redial
                                            // below.
                                            _dic_Socket_VSDate.Remove(ii);
                                            ii.Close();
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                    // A socket that failed to connect is closed before the next
                                    // try.
                                    if (TempCli != null && TempCli != ClientSocket)
                                    {
                                        TempCli.Close();
                                    }

                                    Thread.Sleep(200);
                                    continue;
                                }
                        }

                    }
                }
                catch (Exception)
                {
                 
                    Socket TempCli = null;
                    try
                    {
                        // Redial after an exception: the new socket connects to the endpoint saved
                        // at thread start, and only then are the old entries swapped out. A failed
                        // connect therefore leaves the maps pointing at the closed socket.
                        TempCli= new Socket(AddressFamily.InterNetwork, SocketType.Stream,
                            ProtocolType.Tcp);
                        TempCli.Connect(ipe);
                        _dic_Socket_point.Remove(ClientSocket);
                        _dic_Socket_VSport.Remove(ClientSocket);
                        if (_dic_Com_Socket.ContainsValue(ClientSocket))
                        {
                            _dic_Com_Socket.Remove(_dic_Socket_VSDate[ClientSocket].GetVsNum());
                        }

                        // Here the record entry is removed before the re-add, as the old key is
                        // not used for the status update that follows.
                        _dic_Socket_VSDate.Remove(ClientSocket);
                        ClientSocket = TempCli;
                        _dic_Socket_point.Add(ClientSocket, ipe);
                        _dic_Socket_VSport.Add(ClientSocket, Serport);
                         _dic_Socket_VSDate.Add(ClientSocket, Serdate);
                        _dic_Com_Socket.Add(_dic_Socket_VSDate[ClientSocket].GetVsNum(), ClientSocket);
                        foreach (Socket ii in new List<Socket>(_dic_Socket_VSport.Keys))
                        {
                            
                            
                            
                            // TempCli.Connected is true after a successful Connect, so the record
                            // is marked Connected.
                            if (ii == ClientSocket && TempCli.Connected)
                            {
                                _dic_Socket_VSDate[ii].SetVsNetState(_dic_Socket_VSDate[ii].VsNetState =
                                    form1.LanguageFlagf == 1
                                    ? "已连接"
                                    : "Connected");
                                form1.LVupdeteFlag_delegate(1);
                            }
                        }
                        // A failed redial lands in the inner catch. The next Receive on the closed
                        // socket throws again, so redialling is retried every 200 ms, as a refused
                        // connect can return at once.
                        continue;
                    }
                    catch (Exception)
                    {
                        // A socket that failed to connect is closed before the next try.
                        if (TempCli != null && TempCli != ClientSocket)
                        {
                            TempCli.Close();
                        }

                        Thread.Sleep(200);
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// 合并串口包
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timer2_Tick(object sender, EventArgs e)
        {
            // Holds the same lock as the receive threads, so a flush cannot interleave with a
            // packet split in progress.
            lock (list2)
            {
                // UdpFlag picks the target: the port mapped to WholeCLiKey for TCP, or the port of
                // WholeUDPKey for UDP. All of list2 is written, then cleared, and the timer is
                // stopped.
                if (UdpFlag == false)
                {
                    byte[] data = new byte[list2.Count];
                    list2.CopyTo(0, data, 0, list2.Count);
                    _dic_Socket_VSport[WholeCLiKey].WriteArray(data);
                    list2.Clear();
                    timer2.Enabled = false;
                }
                else
                {
                    byte[] data = new byte[list2.Count];
                    list2.CopyTo(0, data, 0, list2.Count);
                    _dic_Com_AxVSPort[WholeUDPKey].WriteArray(data);
                    list2.Clear();
                    timer2.Enabled = false;
                }
            }
        }

        /// <summary>
        /// 定时器事件，将列表中剩余的数据发送到网络
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void timer_Tick(object sender, EventArgs e)
        {
            // Ticks on the UI thread and uses list without a lock. The whole tail is copied into
            // Buff2 and sent in one call.
            if (UdpFlag == false)
            {
                list.CopyTo(0, Buff2, 0, list.Count);
                // WholeSocket equal to Sersocket means the Tcp Server handler buffered last, so
                // the tail goes to every accepted client.
                if (WholeSocket == Sersocket)
                    TcpSer_SendAll(Buff2, list.Count);
                else
                    WholeSocket.Send(Buff2, list.Count, SocketFlags.None);
                list.Clear();
                timer.Enabled = false;
            }
            else
            {
                list.CopyTo(0, Buff2, 0, list.Count);
                // The UDP tail goes from the COM name's client to its mapped destination.
                _dic_Com_UdpClient[WholeUDPKey].Send(Buff2, list.Count, _dic_LocClient_DestPoint[_dic_Com_UdpClient[WholeUDPKey]]);
                list.Clear();
                timer.Enabled = false;
            }
        }

        private void ClientSendList(object o)
        {
            Socket sk = o as Socket;
            while (list.Count > _dic_Socket_VSDate[sk].Packlong)
            {
                list.CopyTo(0, Buff2, 0, list.Count);
                sk.Send(Buff2, list.Count, SocketFlags.None);
                list.Clear();
            }
        }

        /// <summary>
        /// 返回当前链表的总长度
        /// </summary>
        /// <param name="buf"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        private int StoreToList(System.Collections.ArrayList list, byte[] buf, int size)
        {
            // Appends the first size bytes of buf one at a time, so size must not exceed
            // buf.Length. The return value is the list's new total, not the count added.
            for (int i = 0; i < size; i++)
            {
                list.Add(buf[i]);
            }

            return list.Count;
        }
        /// <summary>
        /// 虚拟串口接收事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void axVSPortAx1_OnRxChar(object sender, _IVSPortAxEvents_OnRxCharEvent e)
        {
            // Reads the e.count bytes the port reports as received.
            byte[] data = axVSPortAx1.ReadArray(e.count) as byte[];
            int writeBytes = data.Length;
            foreach (Socket ii in _dic_Socket_VSport.Keys)
            {
                // Every socket mapped to the sending port is served. In Tcp Client mode that is
                // the one connected socket.
                if (_dic_Socket_VSport[ii].Equals(sender))
                {
                    // Sockets without a record are skipped, and so are their counters.
                    if (_dic_Socket_VSDate.ContainsKey(ii))
                    {
                        // Pass-through when packet length and interval are both 1: the read is
                        // sent as it is.
                        if (_dic_Socket_VSDate[ii].Packlong == 1 && _dic_Socket_VSDate[ii].timerInterval == 1)
                        {
                            ii.Send(data);
                        }
                        else
                        {
                            // Restarting timer makes the tail go out only after one interval
                            // without new serial data.
                            if (_dic_Socket_VSDate[ii].timerInterval == 0)
                                timer.Interval = 1;
                            else
                                timer.Interval = _dic_Socket_VSDate[ii].timerInterval;
                            timer.Enabled = false;
                            timer.Enabled = true;
                            WholeSocket = ii;

                            // The ushort cast keeps only the low 16 bits of the read length.
                            // Example: a read of 70000 bytes would store 4464.
                            if (StoreToList(list, data, (ushort) data.Length) >=
                                _dic_Socket_VSDate[ii].Packlong)
                            {
                                timer.Enabled = false;
                                // Example with Packlong 64: 10 waiting bytes plus a 150-byte read
                                // give 160. Bytes 0 to 63 and 64 to 127 are sent, and the 32 bytes
                                // from 128 on stay in list.
                                UInt16 nPackL = (ushort) (list.Count / _dic_Socket_VSDate[ii].Packlong);
                                UInt16 nSurplus = (ushort) (list.Count % _dic_Socket_VSDate[ii].Packlong);

                                for (var i = 0; i < nPackL; i++)
                                {
                                    list.CopyTo(i * _dic_Socket_VSDate[ii].Packlong, Buff2, 0,
                                        _dic_Socket_VSDate[ii].Packlong);
                                    // Buff2 is reused for every packet: each slice is copied to
                                    // its start, and exactly Packlong bytes are sent.
                                    ii.Send(Buff2, _dic_Socket_VSDate[ii].Packlong, SocketFlags.None);

                                    Thread.Sleep(2);
                                }

                                if (nSurplus != 0)
                                {
                                    byte[] TempData = new byte[nSurplus];

                                    list.CopyTo(nPackL * _dic_Socket_VSDate[ii].Packlong, TempData, 0, nSurplus);
                                    list.Clear();

                                    StoreToList(list, TempData, nSurplus);
                                    timer.Enabled = true;
                                }
                                else
                                {
                                    timer.Enabled = false;
                                    list.Clear();
                                }
                            }
                        }

                        // The serial count is kept on the record, as for network bytes.
                        int uartCount = (int) _dic_Socket_VSDate[ii].UartRecveBytes + writeBytes;
                        _dic_Socket_VSDate[ii].UartRecveBytes = (uint) uartCount;
                        _dic_Socket_VSDate[ii].SetVsUartReceCnt((uint) uartCount);
                        // Finds the COM name whose socket is this one, for the monitor check.
                        foreach (string iss in _dic_Com_Socket.Keys)
                        {
                            if (_dic_Com_Socket[iss] == ii && form1.minitorflag && form1.minitorCom.Equals(iss))
                            {
                                form1.monitor.AddListview(iss, writeBytes, data, Color.Black);
                            }
                        }
                    }
                    
                }
            }
        }


        /// <summary>
        /// Enables the address fields that each mode reads in the confirm handler: destination for
        /// Tcp Client, local for Tcp Server, and both for UDP.
        /// </summary>
        private void Netpro_comboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (Netpro_comboBox.Text == "Tcp Client")
            {
                Localport_textBox.Enabled = false;
                Localip_comboBox.Enabled = false;
                Destip_comboBox.Enabled = true;
                Destport_textBox.Enabled = true;
            }
            else if (Netpro_comboBox.Text == "Tcp Server")
            {
                Localport_textBox.Enabled = true;
                Localip_comboBox.Enabled = true;
                Destport_textBox.Enabled = false;
                Destip_comboBox.Enabled = false;
            }
            else if (Netpro_comboBox.Text == "UDP")
            {
                // In UDP mode, label3 is reset from the language table.
                label3.Text = language.label3_enum[LanguageFlag];
                Localport_textBox.Enabled = true;
                Localip_comboBox.Enabled = true;
                Destip_comboBox.Enabled = true;
                Destport_textBox.Enabled = true;
            }
        }

        /// <summary>
        /// Marks a record Connected when the port opens and PortOpenAppPath is non-empty, and
        /// Disconnected on any other open or close event. Every COM name mapped to the sender is
        /// updated and logged to the monitor if it is watched.
        /// </summary>
        private void axVSPortAx1_OnOpenClose(object sender, _IVSPortAxEvents_OnOpenCloseEvent e)
        {
            if (e.opened && axVSPortAx1.PortOpenAppPath.Length != 0)
            {
                foreach (string key in _dic_Com_AxVSPort.Keys)
                {
                    if (sender.Equals(_dic_Com_AxVSPort[key]))
                    {
                        _dic_Com_VSDate[key].SetVsState(true,form1.LanguageFlagf ==1 ?"已连接":"Connected");
                        form1.LVupdeteFlag_delegate();
                        if (form1.minitorflag && form1.minitorCom.Equals(key))
                        {
                            form1.monitor.AddListview(key, form1.LanguageFlagf ==1 ? "串口连接":"COM Open" , Color.Red);
                        }
                    }
                }
            }
            else
            {
                foreach (string key in _dic_Com_AxVSPort.Keys)
                {
                    if (sender.Equals(_dic_Com_AxVSPort[key]))
                    {
                        _dic_Com_VSDate[key].SetVsState(false,form1.LanguageFlagf == 1? "未连接":"Disconnected");
                        form1.LVupdeteFlag_delegate();
                        if (form1.minitorflag && form1.minitorCom.Equals(key))
                        {
                            form1.monitor.AddListview(key, form1.LanguageFlagf == 1 ? "串口断开" :"COM Close" , Color.Red);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same handling as axVSPortAx1_OnOpenClose, for the Tcp Server port.
        /// </summary>
        private void axVSPortAx_TcpS_OnOpenClose(object sender, _IVSPortAxEvents_OnOpenCloseEvent e)
        {
            if (e.opened && axVSPortAx_TcpS.PortOpenAppPath.Length != 0)
            {
                foreach (string key in _dic_Com_AxVSPort.Keys)
                {
                    if (sender.Equals(_dic_Com_AxVSPort[key]))
                    {
                        _dic_Com_VSDate[key].SetVsState(true,form1.LanguageFlagf == 1 ? "已连接" :"Connected");
                        form1.LVupdeteFlag_delegate();
                        if (form1.minitorflag && form1.minitorCom.Equals(key))
                        {
                            form1.monitor.AddListview(key, form1.LanguageFlagf == 1 ? "串口连接" :"COM Open", Color.Red);
                        }
                    }
                }
            }
            else
            {
                foreach (string key in _dic_Com_AxVSPort.Keys)
                {
                    if (sender.Equals(_dic_Com_AxVSPort[key]))
                    {
                        _dic_Com_VSDate[key].SetVsState(false,form1.LanguageFlagf == 1 ? "未连接":"Disconnected");
                        form1.LVupdeteFlag_delegate();
                        if (form1.minitorflag && form1.minitorCom.Equals(key))
                        {
                            form1.monitor.AddListview(key, form1.LanguageFlagf == 1 ? "串口断开" :"COM Close" , Color.Red);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Serial data from the TCP server port. Each read is handled once and goes to every
        /// accepted client whose port is the sender, using the record found by matching the port
        /// in _dic_Com_AxVSPort.
        /// </summary>
        private void axVSPortAx_TcpS_OnRxChar(object sender, _IVSPortAxEvents_OnRxCharEvent e)
        {
            // Every read is taken from the port even when no client is connected, so serial data
            // that arrives with no client is discarded.
            byte[] data = axVSPortAx_TcpS.ReadArray(e.count) as byte[];
            int writeBytes = data.Length;
            // A read is handled once, and only while a client is connected.
            if (_dic_TcpCliSocket_VSport.ContainsValue(axVSPortAx_TcpS))
            {
                foreach (string key in _dic_Com_AxVSPort.Keys)
                {
                    if (_dic_Com_AxVSPort[key].Equals(sender))
                    {
                        if (_dic_Com_VSDate[key].Packlong == 1 && _dic_Com_VSDate[key].timerInterval == 1)
                        {
                            // Pass-through sends the read to every accepted client.
                            TcpSer_SendAll(data, data.Length);
                        }
                        else
                        {
                            if (_dic_Com_VSDate[key].timerInterval == 0)
                                timer.Interval = 1;
                            else
                                timer.Interval = _dic_Com_VSDate[key].timerInterval;
                            timer.Enabled = false;
                            timer.Enabled = true;
                            // Tells timer_Tick to send the leftovers to every client.
                            WholeSocket = Sersocket;
                            // Same packet split as the other serial handlers, but each packet and
                            // the tail go to all accepted clients.
                            if (StoreToList(list, data, (ushort) data.Length) >= _dic_Com_VSDate[key].Packlong)
                            {
                                timer.Enabled = false;
                                UInt16 nPackL = (ushort) (list.Count / _dic_Com_VSDate[key].Packlong);
                                UInt16 nSurplus = (ushort) (list.Count % _dic_Com_VSDate[key].Packlong);
                                for (int i = 0; i < nPackL; i++)
                                {
                                    list.CopyTo(i * _dic_Com_VSDate[key].Packlong, Buff2, 0,
                                        _dic_Com_VSDate[key].Packlong);
                                    TcpSer_SendAll(Buff2, _dic_Com_VSDate[key].Packlong);

                                    Thread.Sleep(2);
                                }

                                if (nSurplus != 0)
                                {
                                    byte[] TempData = new byte[nSurplus];

                                    list.CopyTo(nPackL * _dic_Com_VSDate[key].Packlong, TempData, 0, nSurplus);
                                    list.Clear();

                                    StoreToList(list, TempData, nSurplus);
                                    timer.Enabled = true;
                                }
                                else
                                {
                                    timer.Enabled = false;
                                    list.Clear();
                                }
                            }
                        }

                        // Counts are updated only while a client is connected, as the whole block
                        // sits inside that check.
                        int uartCount = (int)_dic_Com_VSDate[key].UartRecveBytes + writeBytes;
                        _dic_Com_VSDate[key].UartRecveBytes = (uint) uartCount;
                        _dic_Com_VSDate[key].SetVsUartReceCnt((uint) uartCount);
                        if (form1.minitorflag && form1.minitorCom.Equals(key))
                        {
                            form1.monitor.AddListview(key, writeBytes, data, Color.Black);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends to every client connected to this dialog's TCP server port.
        /// </summary>
        private void TcpSer_SendAll(byte[] buf, int size)
        {
            // Walks this dialog's own client map, not the static one. A Send that throws stops the
            // loop, so later clients miss that data.
            foreach (Socket ii in _dic_TcpCliSocket_VSport.Keys)
            {
                if (_dic_TcpCliSocket_VSport[ii].Equals(axVSPortAx_TcpS))
                {
                    ii.Send(buf, size, SocketFlags.None);
                }
            }
        }

        /// <summary>
        /// A baud-rate event rebuilds the settings text for each COM name mapped to the sender.
        /// </summary>
        private void axVSPortAx1_OnBaudRate(object sender, _IVSPortAxEvents_OnBaudRateEvent e)
        {
            foreach (string key in _dic_Com_AxVSPort.Keys)
            {
                if (_dic_Com_AxVSPort[key].Equals(sender))
                {
                    this.BuildPortSettings(key);
                }
            }
        }

        /// <summary>
        /// 虚拟串口的协议显示
        /// </summary>
        /// <param name="com"></param>
        private void BuildPortSettings(string com)
        {
            // Runs only while the port is open. Otherwise the settings text is left as it was.
            if (_dic_Com_AxVSPort[com].IsOpened)
            {
                // Builds text such as 9600,N,8,1: the baud rate, a parity letter, the data bits,
                // then 1 or 2 stop bits.
                string s = Convert.ToString(_dic_Com_AxVSPort[com].Baudrate);
                // Parity values 0 to 4 map to N, O, E, M and S. Any other value adds no letter.
                switch (_dic_Com_AxVSPort[com].Parity)
                {
                    case 0:
                        s = s + ",N";
                        break;

                    case 1:
                        s = s + ",O";
                        break;

                    case 2:
                        s = s + ",E";
                        break;

                    case 3:
                        s = s + ",M";
                        break;

                    case 4:
                        s = s + ",S";
                        break;
                }

                s = s + "," + _dic_Com_AxVSPort[com].Databits;
                // StopBits 0 prints as 1, and every other value as 2.
                s = s + "," + ((_dic_Com_AxVSPort[com].StopBits == 0) ? "1" : "2");
                long controlHandShake = _dic_Com_AxVSPort[com].ControlHandShake;
                long flowReplace = _dic_Com_AxVSPort[com].FlowReplace;
                // X is added when handshake bit 0x1 and all flow bits 0x43 are set. Otherwise P is
                // added when handshake bits 0x1a and flow bit 0x80 are set and flow bits 0x3 are
                // not both set. If neither holds, no letter is added.
                if (((controlHandShake & 1L) == 1L) && ((flowReplace & 0x43L) == 0x43L))
                {
                    s = s + ",X";
                }
                else if ((((controlHandShake & 0x1aL) == 0x1aL) && ((flowReplace & 0x80L) == 0x80L)) &&
                         ((flowReplace & 3L) != 3L))
                {
                    s = s + ",P";
                }

                _dic_Com_VSDate[com].SetVsPara(s);
                form1.LVupdeteFlag_delegate();
            }
        }

        /// <summary>
        /// Same as axVSPortAx1_OnBaudRate, for the Tcp Server port.
        /// </summary>
        private void axVSPortAx_TcpS_OnBaudRate(object sender, _IVSPortAxEvents_OnBaudRateEvent e)
        {
            foreach (string key in _dic_Com_AxVSPort.Keys)
            {
                if (_dic_Com_AxVSPort[key].Equals(sender))
                {
                    this.BuildPortSettings(key);
                }
            }
        }

        /// <summary>
        /// 客户端接收UDP消息
        /// </summary>
        /// <param name="o"></param>
        public void UDP_receiveMesg(object o)
        {
            // locCliInUdpOnrx is the bound client passed by the confirm handler.
            UdpClient locCliInUdpOnrx = o as UdpClient;

            // Receive overwrites senderPoint with each datagram's source, and the loop does not
            // use it.
            IPEndPoint senderPoint = new IPEndPoint(IPAddress.Any, 0);
            while (true)
            {
                try
                {
                    // Each datagram is one read and is passed whole to the port or to list2.
                    byte[] recvData = locCliInUdpOnrx.Receive(ref senderPoint);
                    int writeBytes = recvData.Length;
                    // A copy of the keys is scanned. The key whose client is this one is the
                    // port's COM name.
                    foreach (string key in new List<string>(_dic_Com_UdpClient.Keys))
                    {
                        if (_dic_Com_UdpClient[key].Equals(locCliInUdpOnrx))
                        {
                            if (_dic_Com_VSDate[key].Packlong == 1 && _dic_Com_VSDate[key].timerInterval == 1)
                            {
                                _dic_Com_AxVSPort[key].WriteArray(recvData);
                            }
                            else
                            {
                                lock (list2)
                                {
                                    if (_dic_Com_VSDate[key].timerInterval == 0)
                                        timer2.Interval = 1;
                                    else
                                        timer2.Interval = _dic_Com_VSDate[key].timerInterval;
                                    timer2.Enabled = false;
                                    timer2.Enabled = true;
                                    // Setting UdpFlag sends timer2's flush to the port named by
                                    // WholeUDPKey.
                                    UdpFlag = true;
                                    WholeUDPKey = key;
                                    // Same split as TSer_ReceiveMsg: full packets are written to
                                    // the port with 2 ms pauses, and the tail stays in list2 for
                                    // timer2.
                                    if (StoreToList(list2, recvData, recvData.Length) >= _dic_Com_VSDate[key].Packlong)
                                    {
                                        byte[] data1 = new byte[_dic_Com_VSDate[key].Packlong];
                                        timer2.Enabled = false;
                                        UInt16 nPackL = (ushort) (list2.Count / _dic_Com_VSDate[key].Packlong);
                                        UInt16 nSurplus = (ushort) (list2.Count % _dic_Com_VSDate[key].Packlong);

                                        for (int i = 0; i < nPackL; i++)
                                        {
                                            list2.CopyTo(
                                                i *
                                                _dic_Com_VSDate[key].Packlong,
                                                data1, 0,
                                                _dic_Com_VSDate[key].Packlong);
                                            _dic_Com_AxVSPort[key].WriteArray(data1);
                                            Thread.Sleep(2);
                                        }

                                        if (nSurplus != 0)
                                        {
                                            byte[] TempData1 = new byte[nSurplus];

                                            list2.CopyTo(
                                                nPackL *
                                                _dic_Com_VSDate[key].Packlong,
                                                TempData1, 0, nSurplus);
                                            list2.Clear();

                                            StoreToList(list2, TempData1, nSurplus);
                                            timer2.Enabled = true;
                                        }
                                        else
                                        {
                                            list2.Clear();
                                            timer2.Enabled = false;
                                        }
                                    }
                                }
                            }
                            // Counted on the record, then shown to the monitor in blue if this COM
                            // name is watched.
                            int netCount = (int) _dic_Com_VSDate[key].NetRecvBytes + writeBytes;
                            _dic_Com_VSDate[key].NetRecvBytes = (uint) netCount;
                            _dic_Com_VSDate[key].SetVsNetReceCnt((uint) netCount);
                            if (form1.minitorflag && form1.minitorCom.Equals(key))
                            {
                                form1.monitor.AddListview_Dele(key, writeBytes, recvData, Color.Blue);
                            }
                        }
                    }
                }
                catch (SocketException)
                {
                }
            }

        }

        /// <summary>
        /// Same handling as axVSPortAx1_OnOpenClose, for the UDP port.
        /// </summary>
        private void axVSPortAx_UDP_OnOpenClose(object sender, _IVSPortAxEvents_OnOpenCloseEvent e)
        {
            if (e.opened && axVSPortAx_UDP.PortOpenAppPath.Length != 0)
            {
                foreach (string key in _dic_Com_AxVSPort.Keys)
                {
                    if (sender.Equals(_dic_Com_AxVSPort[key]))
                    {


                        _dic_Com_VSDate[key].SetVsState(true, form1.LanguageFlagf == 1 ? "已连接" : "Connected");
                        form1.LVupdeteFlag_delegate();
                        if (form1.minitorflag && form1.minitorCom.Equals(key))
                        {
                            form1.monitor.AddListview(key, form1.LanguageFlagf == 1 ? "串口连接" : "COM Open", Color.Red);
                        }
                    }
                }
            }
            else
            {
                foreach (string key in _dic_Com_AxVSPort.Keys)
                {
                    if (sender.Equals(_dic_Com_AxVSPort[key]))
                    {
                        _dic_Com_VSDate[key].SetVsState(false, form1.LanguageFlagf == 1 ? "未连接" : "Disconnected");
                        form1.LVupdeteFlag_delegate();
                        if (form1.minitorflag && form1.minitorCom.Equals(key))
                        {
                            form1.monitor.AddListview(key, form1.LanguageFlagf == 1 ? "串口断开" : "COM Close", Color.Red);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Serial data from the UDP port is sent as datagrams to the destination mapped to the
        /// port's client.
        /// </summary>
        private void axVSPortAx_UDP_OnRxChar(object sender, _IVSPortAxEvents_OnRxCharEvent e)
        {
            byte[] data = axVSPortAx_UDP.ReadArray(e.count) as byte[];
            int writeBytes = data.Length;
            foreach (string key in _dic_Com_AxVSPort.Keys)
            {
                if (_dic_Com_AxVSPort[key].Equals(sender))
                {
                    if (_dic_Com_VSDate[key].Packlong == 1 && _dic_Com_VSDate[key].timerInterval == 1)
                    {
                        // Pass-through sends each read as one datagram.
                        _dic_Com_UdpClient[key].Send(data, data.Length, _dic_LocClient_DestPoint[_dic_Com_UdpClient[key]]);
                    }
                    else
                    {
                        if (_dic_Com_VSDate[key].timerInterval == 0)
                            timer.Interval = 1;
                        else
                            timer.Interval = _dic_Com_VSDate[key].timerInterval;
                        timer.Enabled = false;
                        timer.Enabled = true;
                        // Marks the UDP branch for timer_Tick, which then sends the tail from
                        // WholeUDPKey's client.
                        UdpFlag = true;
                        WholeUDPKey = key;
                        if (StoreToList(list, data, (ushort) data.Length) >= _dic_Com_VSDate[key].Packlong)
                        {
                            timer.Enabled = false;
                            UInt16 nPackL = (ushort) (list.Count / _dic_Com_VSDate[key].Packlong);
                            UInt16 nSurplus = (ushort) (list.Count % _dic_Com_VSDate[key].Packlong);
                            for (int i = 0; i < nPackL; i++)
                            {
                                list.CopyTo(i * _dic_Com_VSDate[key].Packlong, Buff2, 0,
                                    _dic_Com_VSDate[key].Packlong);
                                // Each full packet is one datagram of Packlong bytes taken from
                                // Buff2.
                                _dic_Com_UdpClient[key].Send(Buff2, _dic_Com_VSDate[key].Packlong,
                                    _dic_LocClient_DestPoint[_dic_Com_UdpClient[key]]);
                                Thread.Sleep(2);
                            }

                            if (nSurplus != 0)
                            {
                                byte[] TempData = new byte[nSurplus];

                                list.CopyTo(nPackL * _dic_Com_VSDate[key].Packlong, TempData, 0, nSurplus);
                                list.Clear();

                                StoreToList(list, TempData, nSurplus);
                                timer.Enabled = true;
                            }
                            else
                            {
                                list.Clear();
                                timer.Enabled = false;
                            }
                        }
                    }

                    int uartCount = (int)_dic_Com_VSDate[key].UartRecveBytes + writeBytes;
                    _dic_Com_VSDate[key].UartRecveBytes = (uint)uartCount;
                    _dic_Com_VSDate[key].SetVsUartReceCnt((uint)uartCount);
                    if (form1.minitorflag && form1.minitorCom.Equals(key))
                    {
                        form1.monitor.AddListview(key, writeBytes, data, Color.Black);
                    }
                }
            }
        }


        /// <summary>
        /// Same as axVSPortAx1_OnBaudRate, for the UDP port.
        /// </summary>
        private void axVSPortAx_UDP_OnBaudRate(object sender, _IVSPortAxEvents_OnBaudRateEvent e)
        {
            foreach (string key in _dic_Com_AxVSPort.Keys)
            {
                if (_dic_Com_AxVSPort[key].Equals(sender))
                {
                    this.BuildPortSettings(key);
                }
            }
        }

        /// <summary>
        /// 严格波特率设置
        /// </summary>
        /// <param name="Checked"></param>
        public void axVSPortAx_SetStrictBaudrate(bool Checked)
        {
            // Applies the setting to all three of this dialog's port controls, whichever one is in
            // use.
            if (axVSPortAx1 != null || axVSPortAx_TcpS != null || axVSPortAx_UDP != null)
            {
                axVSPortAx1.SetStrictBaudrate(Checked);
                axVSPortAx_TcpS.SetStrictBaudrate(Checked);
                axVSPortAx_UDP.SetStrictBaudrate(Checked);
            }
        }

        /// <summary>
        /// 设置所有虚拟串口的中断位
        /// </summary>
        /// <param name="Checked"></param>
        public void axVSPortAx_SetBreak(bool Checked)
        {
            // Applies the break setting to all three port controls in the same way.
            if (axVSPortAx1 != null || axVSPortAx_TcpS != null || axVSPortAx_UDP != null)
            {
                axVSPortAx1.SetBreak(Checked);
                axVSPortAx_TcpS.SetBreak(Checked);
                axVSPortAx_UDP.SetBreak(Checked);
            }
        }

        /// <summary>
        /// Closes the dialog. A successful confirm hides it, so this is reached only while the
        /// dialog is still shown.
        /// </summary>
        private void Vscancle_button_Click(object sender, EventArgs e)
        {
            Close();
        }
        /// <summary>
        /// 释放所有正在使用的资源。
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// 添加虚拟串口的控件
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AddVsport));
            this.label1 = new System.Windows.Forms.Label();
            this.Vsport_comboBox = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.Netpro_comboBox = new System.Windows.Forms.ComboBox();
            this.Destport_textBox = new System.Windows.Forms.TextBox();
            this.Localport_textBox = new System.Windows.Forms.TextBox();
            this.Note_textBox = new System.Windows.Forms.TextBox();
            this.Vsaffirm_button = new System.Windows.Forms.Button();
            this.Vscancle_button = new System.Windows.Forms.Button();
            this.Destip_comboBox = new System.Windows.Forms.ComboBox();
            this.axVSPortAx1 = new AxVSPortLib.AxVSPortAx();
            this.axVSPortAx_TcpS = new AxVSPortLib.AxVSPortAx();
            this.axVSPortAx_UDP = new AxVSPortLib.AxVSPortAx();
            this.Localip_comboBox = new System.Windows.Forms.ComboBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.axVSPortAx1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.axVSPortAx_TcpS)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.axVSPortAx_UDP)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(63, 49);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(82, 15);
            this.label1.TabIndex = 0;
            this.label1.Text = "虚拟串口：";
            // 
            // Vsport_comboBox
            // 
            this.Vsport_comboBox.FormattingEnabled = true;
            this.Vsport_comboBox.Location = new System.Drawing.Point(183, 46);
            this.Vsport_comboBox.Name = "Vsport_comboBox";
            this.Vsport_comboBox.Size = new System.Drawing.Size(168, 23);
            this.Vsport_comboBox.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(63, 90);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(82, 15);
            this.label2.TabIndex = 2;
            this.label2.Text = "网络协议：";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(63, 165);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(82, 15);
            this.label4.TabIndex = 4;
            this.label4.Text = "目标端口：";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(63, 234);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(82, 15);
            this.label5.TabIndex = 5;
            this.label5.Text = "本地端口：";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(63, 270);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(84, 15);
            this.label6.TabIndex = 6;
            this.label6.Text = "备    注：";
            // 
            // Netpro_comboBox
            // 
            this.Netpro_comboBox.FormattingEnabled = true;
            this.Netpro_comboBox.Location = new System.Drawing.Point(183, 87);
            this.Netpro_comboBox.Name = "Netpro_comboBox";
            this.Netpro_comboBox.Size = new System.Drawing.Size(168, 23);
            this.Netpro_comboBox.TabIndex = 7;
            this.Netpro_comboBox.SelectedIndexChanged += new System.EventHandler(this.Netpro_comboBox_SelectedIndexChanged);
            // 
            // Destport_textBox
            // 
            this.Destport_textBox.Location = new System.Drawing.Point(183, 159);
            this.Destport_textBox.Name = "Destport_textBox";
            this.Destport_textBox.Size = new System.Drawing.Size(168, 25);
            this.Destport_textBox.TabIndex = 9;
            this.Destport_textBox.Text = "20108";
            // 
            // Localport_textBox
            // 
            this.Localport_textBox.Enabled = false;
            this.Localport_textBox.Location = new System.Drawing.Point(183, 231);
            this.Localport_textBox.Name = "Localport_textBox";
            this.Localport_textBox.Size = new System.Drawing.Size(168, 25);
            this.Localport_textBox.TabIndex = 10;
            this.Localport_textBox.Text = "8234";
            // 
            // Note_textBox
            // 
            this.Note_textBox.Location = new System.Drawing.Point(183, 268);
            this.Note_textBox.Name = "Note_textBox";
            this.Note_textBox.Size = new System.Drawing.Size(168, 25);
            this.Note_textBox.TabIndex = 11;
            // 
            // Vsaffirm_button
            // 
            this.Vsaffirm_button.Location = new System.Drawing.Point(66, 320);
            this.Vsaffirm_button.Name = "Vsaffirm_button";
            this.Vsaffirm_button.Size = new System.Drawing.Size(75, 34);
            this.Vsaffirm_button.TabIndex = 12;
            this.Vsaffirm_button.Text = "确认";
            this.Vsaffirm_button.UseVisualStyleBackColor = true;
            this.Vsaffirm_button.Click += new System.EventHandler(this.Vsaffirm_button_Click);
            // 
            // Vscancle_button
            // 
            this.Vscancle_button.Location = new System.Drawing.Point(276, 320);
            this.Vscancle_button.Name = "Vscancle_button";
            this.Vscancle_button.Size = new System.Drawing.Size(75, 34);
            this.Vscancle_button.TabIndex = 13;
            this.Vscancle_button.Text = "取消";
            this.Vscancle_button.UseVisualStyleBackColor = true;
            this.Vscancle_button.Click += new System.EventHandler(this.Vscancle_button_Click);
            // 
            // Destip_comboBox
            // 
            this.Destip_comboBox.FormattingEnabled = true;
            this.Destip_comboBox.Location = new System.Drawing.Point(183, 123);
            this.Destip_comboBox.Name = "Destip_comboBox";
            this.Destip_comboBox.Size = new System.Drawing.Size(168, 23);
            this.Destip_comboBox.TabIndex = 15;
            // 
            // axVSPortAx1
            // 
            this.axVSPortAx1.Enabled = true;
            this.axVSPortAx1.Location = new System.Drawing.Point(1, 0);
            this.axVSPortAx1.Name = "axVSPortAx1";
            this.axVSPortAx1.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axVSPortAx1.OcxState")));
            this.axVSPortAx1.Size = new System.Drawing.Size(32, 32);
            this.axVSPortAx1.TabIndex = 23;
            this.axVSPortAx1.OnRxChar += new AxVSPortLib._IVSPortAxEvents_OnRxCharEventHandler(this.axVSPortAx1_OnRxChar);
            this.axVSPortAx1.OnOpenClose += new AxVSPortLib._IVSPortAxEvents_OnOpenCloseEventHandler(this.axVSPortAx1_OnOpenClose);
            this.axVSPortAx1.OnBaudRate += new AxVSPortLib._IVSPortAxEvents_OnBaudRateEventHandler(this.axVSPortAx1_OnBaudRate);
            // 
            // axVSPortAx_TcpS
            // 
            this.axVSPortAx_TcpS.Enabled = true;
            this.axVSPortAx_TcpS.Location = new System.Drawing.Point(39, 0);
            this.axVSPortAx_TcpS.Name = "axVSPortAx_TcpS";
            this.axVSPortAx_TcpS.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axVSPortAx_TcpS.OcxState")));
            this.axVSPortAx_TcpS.Size = new System.Drawing.Size(32, 32);
            this.axVSPortAx_TcpS.TabIndex = 24;
            this.axVSPortAx_TcpS.OnRxChar += new AxVSPortLib._IVSPortAxEvents_OnRxCharEventHandler(this.axVSPortAx_TcpS_OnRxChar);
            this.axVSPortAx_TcpS.OnOpenClose += new AxVSPortLib._IVSPortAxEvents_OnOpenCloseEventHandler(this.axVSPortAx_TcpS_OnOpenClose);
            this.axVSPortAx_TcpS.OnBaudRate += new AxVSPortLib._IVSPortAxEvents_OnBaudRateEventHandler(this.axVSPortAx_TcpS_OnBaudRate);
            // 
            // axVSPortAx_UDP
            // 
            this.axVSPortAx_UDP.Enabled = true;
            this.axVSPortAx_UDP.Location = new System.Drawing.Point(77, 0);
            this.axVSPortAx_UDP.Name = "axVSPortAx_UDP";
            this.axVSPortAx_UDP.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axVSPortAx_UDP.OcxState")));
            this.axVSPortAx_UDP.Size = new System.Drawing.Size(32, 32);
            this.axVSPortAx_UDP.TabIndex = 25;
            this.axVSPortAx_UDP.OnRxChar += new AxVSPortLib._IVSPortAxEvents_OnRxCharEventHandler(this.axVSPortAx_UDP_OnRxChar);
            this.axVSPortAx_UDP.OnOpenClose += new AxVSPortLib._IVSPortAxEvents_OnOpenCloseEventHandler(this.axVSPortAx_UDP_OnOpenClose);
            this.axVSPortAx_UDP.OnBaudRate += new AxVSPortLib._IVSPortAxEvents_OnBaudRateEventHandler(this.axVSPortAx_UDP_OnBaudRate);
            // 
            // Localip_comboBox
            // 
            this.Localip_comboBox.FormattingEnabled = true;
            this.Localip_comboBox.Location = new System.Drawing.Point(183, 196);
            this.Localip_comboBox.Name = "Localip_comboBox";
            this.Localip_comboBox.Size = new System.Drawing.Size(168, 23);
            this.Localip_comboBox.TabIndex = 27;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(63, 199);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(99, 15);
            this.label7.TabIndex = 26;
            this.label7.Text = "本地IP/域名:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(63, 127);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(106, 15);
            this.label3.TabIndex = 29;
            this.label3.Text = "目标IP/域名：";
            // 
            // AddVsport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(427, 398);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.Localip_comboBox);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.axVSPortAx_UDP);
            this.Controls.Add(this.axVSPortAx_TcpS);
            this.Controls.Add(this.axVSPortAx1);
            this.Controls.Add(this.Destip_comboBox);
            this.Controls.Add(this.Vscancle_button);
            this.Controls.Add(this.Vsaffirm_button);
            this.Controls.Add(this.Note_textBox);
            this.Controls.Add(this.Localport_textBox);
            this.Controls.Add(this.Destport_textBox);
            this.Controls.Add(this.Netpro_comboBox);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.Vsport_comboBox);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "AddVsport";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "添加虚拟串口";
            ((System.ComponentModel.ISupportInitialize)(this.axVSPortAx1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.axVSPortAx_TcpS)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.axVSPortAx_UDP)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox Vsport_comboBox;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ComboBox Netpro_comboBox;
        private System.Windows.Forms.TextBox Destport_textBox;
        private System.Windows.Forms.TextBox Localport_textBox;
        private System.Windows.Forms.TextBox Note_textBox;
        private System.Windows.Forms.Button Vsaffirm_button;
        private System.Windows.Forms.Button Vscancle_button;
        private System.Windows.Forms.ComboBox Destip_comboBox;
        /// <summary>
        /// Port control for Tcp Client mode. It is public, unlike the other two.
        /// </summary>
        public AxVSPortLib.AxVSPortAx axVSPortAx1;
        /// <summary>
        /// Port control for Tcp Server mode.
        /// </summary>
        private AxVSPortLib.AxVSPortAx axVSPortAx_TcpS;
        /// <summary>
        /// Port control for UDP mode.
        /// </summary>
        private AxVSPortLib.AxVSPortAx axVSPortAx_UDP;
        private System.Windows.Forms.ComboBox Localip_comboBox;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label3;

        /// <summary>
        /// Flushes this dialog's network-to-serial leftovers. Each dialog has its own, as it has
        /// its own timer.
        /// </summary>
        private System.Timers.Timer timer2 = new System.Timers.Timer();
        /// <summary>
        /// 添加所有Tcp连接成功的Socket 以及所对应的虚拟串口
        /// 当关闭串口时，根据Socket关闭
        /// </summary>
        public static Dictionary<Socket, string> _dic_TcpCLiSocket_Com = new Dictionary<Socket, string>();
        /// <summary>
        /// This dialog's accepted clients and their port. AcceptInfo adds entries and
        /// TSer_ReceiveMsg removes them on disconnect, while TcpSer_SendAll and the server's serial
        /// handler read it.
        /// </summary>
        public Dictionary<Socket, AxVSPortAx> _dic_TcpCliSocket_VSport = new Dictionary<Socket, AxVSPortAx>();
        /// <summary>
        /// Flushes the serial-to-network tail. Each record this dialog makes holds a reference to
        /// it as Vstimer.
        /// </summary>
        private System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        /// <summary>
        /// Text tables indexed by LanguageFlag.
        /// </summary>
        private readonly Language language = new Language();

        /// <summary>
        /// 委托列表动态更新
        /// </summary>
        private delegate void Form1ListUpdate();
    }
}
