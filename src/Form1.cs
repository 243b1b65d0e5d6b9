/*
 * Main window that lists every virtual COM port and holds the settings new ports are made with.
 * Form1 creates the shared maps and passes them to each AddVsport dialog it opens as an owned
 * form, along with the merge timeout, packet length, language and BaudrateFlag. The list is
 * redrawn from dic_Com_VSDate by a 500 ms timer and by LVupdeteFlag_delegate when other threads
 * call it. Checkbox changes are pushed to every owned AddVsport, and the Monitor button keeps at
 * most one Monitor open, for the selected row.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using AxVSPortLib;

namespace GarleRix
{
    /// <summary>
    /// 主界面：虚拟串口列表、合并设置、语言、严格波特率与中断位
    /// </summary>
    public class Form1 : Form
    {
        /// <summary>
        /// Every dialog gets these same instances; AddVsport also reads the static one for the COM
        /// names in use.
        /// </summary>
        public static Dictionary<string, VSDate> dic_Com_VSDate = new Dictionary<string, VSDate>();
        /// <summary>
        /// Form1 never reads these maps itself; it only creates them and hands the same instances
        /// to every AddVsport, so all dialogs see each other's entries.
        /// </summary>
        private Dictionary<string, AxVSPortAx> dic_Com_AxVSPort = new Dictionary<string, AxVSPortAx>();
        private Dictionary<Socket, AxVSPortAx> dic_Socket_VSport = new Dictionary<Socket, AxVSPortAx>();
        private Dictionary<Socket, VSDate> dic_Socket_VSDate = new Dictionary<Socket, VSDate>();
        private Dictionary<Socket, IPEndPoint> dic_Socket_point = new Dictionary<Socket, IPEndPoint>();
        private Dictionary<string, Socket> dic_Com_Socket = new Dictionary<string, Socket>();
        private Dictionary<string, UdpClient> dic_Com_UdpClient = new Dictionary<string, UdpClient>();
        private Dictionary<UdpClient, IPEndPoint> dic_LocClient_DestPoint = new Dictionary<UdpClient, IPEndPoint>();
        /// <summary>
        /// 0 English, 1 中文
        /// </summary>
        public byte LanguageFlagf;
        /// <summary>
        /// True from the moment a Monitor is shown until its FormClosed handler clears it;
        /// Monitor_button_Click uses it to close the previous window first.
        /// </summary>
        public bool minitorflag;
        /// <summary>
        /// Stays empty until the first Monitor is opened; after that it holds the text of the row
        /// that was selected.
        /// </summary>
        public string minitorCom = "";
        public Monitor monitor;

        public Form1()
        {
            InitializeComponent();
            // The combo starts with no selection, so setting index 0 raises SelectedIndexChanged,
            // which runs UI_LanguageInit. Without this call the labels, buttons and column headers
            // keep the empty text InitializeComponent gave them.
            Language_comboBox.SelectedIndex = LanguageFlagf;
        }

        private void UI_LanguageInit()
        {
            // The row is picked by LanguageFlagf. Each row has 12 entries to match the 12 columns
            // InitializeComponent adds.
            string[][] columns =
            {
                new[] { "COM", "Serial state", "Serial settings", "Protocol", "Net state", "Dest IP", "Dest port", "Local IP", "Local port", "Serial bytes", "Net bytes", "Note" },
                new[] { "串口", "串口状态", "串口参数", "网络协议", "网络状态", "目标IP", "目标端口", "本地IP", "本地端口", "串口接收", "网络接收", "备注" }
            };
            for (int i = 0; i < listView1.Columns.Count; i++)
                listView1.Columns[i].Text = columns[LanguageFlagf][i];
            // Only a flag of 1 gives Chinese; any other value falls through to English, here and
            // on the lines below.
            label1.Text = LanguageFlagf == 1 ? "合并超时(ms)：" : "Merge timeout(ms):";
            label2.Text = LanguageFlagf == 1 ? "打包长度：" : "Packet length:";
            label3.Text = LanguageFlagf == 1 ? "语言：" : "Language:";
            StrictBaudrate_checkBox.Text = LanguageFlagf == 1 ? "严格波特率" : "Strict baud rate";
            Break_checkBox.Text = LanguageFlagf == 1 ? "中断位" : "Break";
            Add_button.Text = LanguageFlagf == 1 ? "添加" : "Add";
            Monitor_button.Text = LanguageFlagf == 1 ? "监控" : "Monitor";
        }

        /// <summary>
        /// 刷新列表：每条记录一行，保留选中的行
        /// </summary>
        public void UpdateList()
        {
            foreach (VSDate vs in dic_Com_VSDate.Values)
            {
                // The ListView Items indexer finds an item by its Name. Add(key, text, imageIndex)
                // sets Name to VsNum, so each COM gets exactly one row, created on the first
                // refresh and reused afterwards. Because the row is not rebuilt, its selection
                // survives. Rows are never removed here.
                ListViewItem item = listView1.Items[vs.VsNum] ?? listView1.Items.Add(vs.VsNum, vs.VsNum, -1);
                string[] row = { vs.VsNum, vs.VsState, vs.VsPara, vs.VsNetpro, vs.VsNetState1, vs.VsDestIp, vs.VsDestPort,
                    vs.VsNetLocalIp, vs.VsNetLocalPort, vs.VsUartReceCnt, vs.VsNetReceCnt, vs.VsNote };
                // A new item has only one subitem, its text, so it is padded to 12 before the
                // index loop below writes every column.
                while (item.SubItems.Count < row.Length)
                    item.SubItems.Add("");
                for (int i = 0; i < row.Length; i++)
                    item.SubItems[i].Text = row[i];
            }
        }

        /// <summary>
        /// 委托列表动态更新：从工作线程调用，在界面线程刷新列表
        /// </summary>
        public void LVupdeteFlag_delegate(int flag = 0)
        {
            // Queues UpdateList on the UI thread and returns at once. The flag argument is not
            // used.
            BeginInvoke(new MethodInvoker(UpdateList));
        }

        /// <summary>
        /// Bit 0 turns strict baud rate off, bit 1 turns break on.
        /// </summary>
        private byte BaudrateFlag
        {
            // Example: strict checked and break unchecked gives 0; strict unchecked and break
            // checked gives 1 | 2 = 3.
            get { return (byte)((StrictBaudrate_checkBox.Checked ? 0 : 1) | (Break_checkBox.Checked ? 2 : 0)); }
        }

        private void Add_button_Click(object sender, EventArgs e)
        {
            // The up-downs are limited to 0..65535 for the interval and 1..65535 for the packet
            // length, so both casts fit ushort. These values are read once, at the click; later
            // edits reach this dialog only for strict baud rate and break, through the handlers
            // below.
            AddVsport addVsport = new AddVsport((ushort)interval_numericUpDown.Value, (ushort)PackLong_numericUpDown.Value,
                LanguageFlagf, dic_Com_VSDate, dic_Com_AxVSPort, dic_Socket_VSport, dic_Socket_VSDate, dic_Socket_point,
                dic_Com_Socket, dic_Com_UdpClient, dic_LocClient_DestPoint, BaudrateFlag);
            // Showing with this as owner puts the dialog in OwnedForms, which the checkbox
            // handlers walk.
            addVsport.Show(this);
        }

        private void Monitor_button_Click(object sender, EventArgs e)
        {
            if (listView1.SelectedItems.Count == 0)
                return;
            // Close raises the old window's FormClosed, which sets minitorflag to false. It is set
            // true again below, only after the new window exists.
            if (minitorflag)
                monitor.Close();
            minitorCom = listView1.SelectedItems[0].Text;
            monitor = new Monitor(LanguageFlagf, minitorCom);
            monitor.FormClosed += delegate { minitorflag = false; };
            minitorflag = true;
            monitor.Show(this);
        }

        private void StrictBaudrate_checkBox_CheckedChanged(object sender, EventArgs e)
        {
            // OwnedForms also holds the Monitor, so the cast filters it out. Every AddVsport gets
            // the new value, including dialogs whose port was already made.
            foreach (Form form in OwnedForms)
                (form as AddVsport)?.axVSPortAx_SetStrictBaudrate(StrictBaudrate_checkBox.Checked);
        }

        private void Break_checkBox_CheckedChanged(object sender, EventArgs e)
        {
            foreach (Form form in OwnedForms)
                (form as AddVsport)?.axVSPortAx_SetBreak(Break_checkBox.Checked);
        }

        private void Language_comboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            LanguageFlagf = (byte)Language_comboBox.SelectedIndex;
            UI_LanguageInit();
        }

        /// <summary>
        /// Builds the controls. It also starts List_timer, whose Tick calls UpdateList on the UI
        /// thread every 500 ms.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.label1 = new System.Windows.Forms.Label();
            this.interval_numericUpDown = new System.Windows.Forms.NumericUpDown();
            this.label2 = new System.Windows.Forms.Label();
            this.PackLong_numericUpDown = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.Language_comboBox = new System.Windows.Forms.ComboBox();
            this.StrictBaudrate_checkBox = new System.Windows.Forms.CheckBox();
            this.Break_checkBox = new System.Windows.Forms.CheckBox();
            this.Add_button = new System.Windows.Forms.Button();
            this.Monitor_button = new System.Windows.Forms.Button();
            this.listView1 = new System.Windows.Forms.ListView();
            this.List_timer = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.interval_numericUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.PackLong_numericUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            // 
            // interval_numericUpDown
            // 
            this.interval_numericUpDown.Location = new System.Drawing.Point(150, 12);
            this.interval_numericUpDown.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
            this.interval_numericUpDown.Name = "interval_numericUpDown";
            this.interval_numericUpDown.Size = new System.Drawing.Size(80, 25);
            this.interval_numericUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(250, 15);
            this.label2.Name = "label2";
            // 
            // PackLong_numericUpDown
            // 
            this.PackLong_numericUpDown.Location = new System.Drawing.Point(370, 12);
            this.PackLong_numericUpDown.Maximum = new decimal(new int[] { 65535, 0, 0, 0 });
            this.PackLong_numericUpDown.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.PackLong_numericUpDown.Name = "PackLong_numericUpDown";
            this.PackLong_numericUpDown.Size = new System.Drawing.Size(80, 25);
            this.PackLong_numericUpDown.Value = new decimal(new int[] { 1, 0, 0, 0 });
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(470, 15);
            this.label3.Name = "label3";
            // 
            // Language_comboBox
            // 
            this.Language_comboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.Language_comboBox.Items.AddRange(new object[] { "English", "中文" });
            this.Language_comboBox.Location = new System.Drawing.Point(560, 12);
            this.Language_comboBox.Name = "Language_comboBox";
            this.Language_comboBox.Size = new System.Drawing.Size(100, 23);
            this.Language_comboBox.SelectedIndexChanged += new System.EventHandler(this.Language_comboBox_SelectedIndexChanged);
            // 
            // StrictBaudrate_checkBox
            // 
            this.StrictBaudrate_checkBox.AutoSize = true;
            this.StrictBaudrate_checkBox.Checked = true;
            this.StrictBaudrate_checkBox.Location = new System.Drawing.Point(15, 48);
            this.StrictBaudrate_checkBox.Name = "StrictBaudrate_checkBox";
            this.StrictBaudrate_checkBox.CheckedChanged += new System.EventHandler(this.StrictBaudrate_checkBox_CheckedChanged);
            // 
            // Break_checkBox
            // 
            this.Break_checkBox.AutoSize = true;
            this.Break_checkBox.Location = new System.Drawing.Point(170, 48);
            this.Break_checkBox.Name = "Break_checkBox";
            this.Break_checkBox.CheckedChanged += new System.EventHandler(this.Break_checkBox_CheckedChanged);
            // 
            // Add_button
            // 
            this.Add_button.Location = new System.Drawing.Point(470, 44);
            this.Add_button.Name = "Add_button";
            this.Add_button.Size = new System.Drawing.Size(90, 30);
            this.Add_button.Click += new System.EventHandler(this.Add_button_Click);
            // 
            // Monitor_button
            // 
            this.Monitor_button.Location = new System.Drawing.Point(570, 44);
            this.Monitor_button.Name = "Monitor_button";
            this.Monitor_button.Size = new System.Drawing.Size(90, 30);
            this.Monitor_button.Click += new System.EventHandler(this.Monitor_button_Click);
            // 
            // listView1
            // 
            this.listView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            for (int i = 0; i < 12; i++)
                this.listView1.Columns.Add("", 80);
            this.listView1.FullRowSelect = true;
            this.listView1.HideSelection = false;
            this.listView1.Location = new System.Drawing.Point(12, 84);
            this.listView1.MultiSelect = false;
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(976, 360);
            this.listView1.View = System.Windows.Forms.View.Details;
            // 
            // List_timer
            // 
            this.List_timer.Enabled = true;
            this.List_timer.Interval = 500;
            this.List_timer.Tick += delegate { UpdateList(); };
            // 
            // Form1
            // 
            this.ClientSize = new System.Drawing.Size(1000, 456);
            this.Controls.Add(this.listView1);
            this.Controls.Add(this.Monitor_button);
            this.Controls.Add(this.Add_button);
            this.Controls.Add(this.Break_checkBox);
            this.Controls.Add(this.StrictBaudrate_checkBox);
            this.Controls.Add(this.Language_comboBox);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.PackLong_numericUpDown);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.interval_numericUpDown);
            this.Controls.Add(this.label1);
            this.Name = "Form1";
            this.Text = "GarleRix";
            ((System.ComponentModel.ISupportInitialize)(this.interval_numericUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.PackLong_numericUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.NumericUpDown interval_numericUpDown;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown PackLong_numericUpDown;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox Language_comboBox;
        private System.Windows.Forms.CheckBox StrictBaudrate_checkBox;
        private System.Windows.Forms.CheckBox Break_checkBox;
        private System.Windows.Forms.Button Add_button;
        private System.Windows.Forms.Button Monitor_button;
        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.Timer List_timer;
    }
}
