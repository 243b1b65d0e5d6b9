/*
 * Caption pairs for the add-port dialog's labels and buttons; each array is indexed by the
 * language flag.
 */
namespace GarleRix
{
    /// <summary>
    /// 界面文字：索引 0 为英文，1 为中文
    /// </summary>
    public class Language
    {
        public string[] label1_enum = { "Virtual COM:", "虚拟串口：" };
        public string[] label2_enum = { "Protocol:", "网络协议：" };
        public string[] label3_enum = { "Dest IP/Domain:", "目标IP/域名：" };
        public string[] label4_enum = { "Dest Port:", "目标端口：" };
        public string[] label5_enum = { "Local Port:", "本地端口：" };
        public string[] label6_enum = { "Note:", "备    注：" };
        public string[] label7_enum = { "Local IP/Domain:", "本地IP/域名:" };
        public string[] Vsaffirm_button_enum = { "OK", "确认" };
        public string[] Vscancle_button_enum = { "Cancel", "取消" };
    }
}
