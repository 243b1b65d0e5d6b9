/*
 * Log window for one COM port. Each row holds a millisecond timestamp, the COM name, a byte count
 * and either the bytes in hex or a text note, coloured by the caller. AddListview_Dele lets worker
 * threads add data rows by queuing AddListview on the UI thread.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GarleRix
{
    /// <summary>
    /// 数据监控界面：串口到网络为黑色，网络到串口为蓝色，串口打开与关闭为红色
    /// </summary>
    public class Monitor : Form
    {
        public Monitor(byte LanguageFlag, string com)
        {
            InitializeComponent();
            // Only a flag of 1 gives the Chinese title and headers.
            Text = (LanguageFlag == 1 ? "数据监控 - " : "Monitor - ") + com;
            columnHeader1.Text = LanguageFlag == 1 ? "时间" : "Time";
            columnHeader2.Text = LanguageFlag == 1 ? "串口" : "COM";
            columnHeader3.Text = LanguageFlag == 1 ? "长度" : "Length";
            columnHeader4.Text = LanguageFlag == 1 ? "数据" : "Data";
        }

        /// <summary>
        /// 添加一行数据：时间、串口、长度、十六进制数据
        /// </summary>
        public void AddListview(string com, int count, byte[] data, Color color)
        {
            // Only the first count bytes are shown. BitConverter gives "41-42" for bytes 0x41 and
            // 0x42, which becomes "41 42". A count larger than the array makes BitConverter throw.
            AddRow(com, count.ToString(), BitConverter.ToString(data, 0, count).Replace("-", " "), color);
        }

        public void AddListview(string com, string text, Color color)
        {
            // Text rows, such as port open and close notes, leave the length column blank.
            AddRow(com, "", text, color);
        }

        /// <summary>
        /// 从工作线程添加数据
        /// </summary>
        public void AddListview_Dele(string com, int count, byte[] data, Color color)
        {
            // Returns before the row exists; AddListview runs later on the UI thread.
            BeginInvoke(new Action<string, int, byte[], Color>(AddListview), com, count, data, color);
        }

        private void AddRow(string com, string count, string text, Color color)
        {
            ListViewItem item = new ListViewItem(new[] { DateTime.Now.ToString("HH:mm:ss.fff"), com, count, text });
            item.ForeColor = color;
            // EnsureVisible scrolls the list so the newest row is in view.
            listView1.Items.Add(item).EnsureVisible();
        }

        private void InitializeComponent()
        {
            this.listView1 = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // listView1
            // 
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4});
            this.listView1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView1.FullRowSelect = true;
            this.listView1.Name = "listView1";
            this.listView1.View = System.Windows.Forms.View.Details;
            this.columnHeader1.Width = 100;
            this.columnHeader2.Width = 70;
            this.columnHeader3.Width = 60;
            this.columnHeader4.Width = 400;
            // 
            // Monitor
            // 
            this.ClientSize = new System.Drawing.Size(660, 400);
            this.Controls.Add(this.listView1);
            this.Name = "Monitor";
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ListView listView1;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;
    }
}
