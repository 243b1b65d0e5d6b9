/*
 * Record behind one row of the main list; UpdateList copies its string fields straight into the
 * twelve columns. The setters replace those strings. TcpSer_SetVsNetState keeps a count of
 * connected TCP clients, so the shown network state falls back to its starting text when the count
 * reaches zero or below.
 */
namespace GarleRix
{
    /// <summary>
    /// 一个虚拟串口的记录，主界面列表的一行
    /// </summary>
    public class VSDate
    {
        public string VsNote;
        public string VsNum;
        public string VsState;
        /// <summary>
        /// Changed only through SetVsState, together with VsState.
        /// </summary>
        public bool VsOpened;
        public string VsPara = "";
        /// <summary>
        /// Stored but not shown; UpdateList puts VsNetState1 in the network-state column.
        /// </summary>
        public string VsNetState;
        public string VsNetpro;
        public string VsDestIp;
        public string VsDestPort;
        public string VsNetLocalIp;
        public string VsNetLocalPort;
        public string VsUartReceCnt;
        public string VsNetReceCnt;
        /// <summary>
        /// The network state the list shows. A TCP server goes back to the text it was made with
        /// once no client is connected.
        /// </summary>
        public string VsNetState1;
        /// <summary>
        /// Captured once, in the constructor, as the text TcpSer_SetVsNetState restores.
        /// </summary>
        private readonly string VsNetStateInit;
        /// <summary>
        /// Starts at 0. It is not clamped, so extra "sub" calls can drive it negative.
        /// </summary>
        private int TcpSerClients;
        public ushort Packlong;
        public ushort timerInterval;
        public System.Windows.Forms.Timer Vstimer;
        /// <summary>
        /// Raw counts. The list shows VsUartReceCnt and VsNetReceCnt, which change only through
        /// their setters.
        /// </summary>
        public uint UartRecveBytes;
        public uint NetRecvBytes;

        public VSDate(string Note, string VsportNum, string VsState, string VsNetState, string Vsnetpro, string VsDestIp,
            string VsDestport, string VsNetLocalIp, string VsNetLocalPort, string VsUartReceCnt, string VsNetReceCnt,
            string VsNetState1)
        {
            this.VsNote = Note;
            this.VsNum = VsportNum;
            this.VsState = VsState;
            this.VsNetState = VsNetState;
            this.VsNetpro = Vsnetpro;
            this.VsDestIp = VsDestIp;
            this.VsDestPort = VsDestport;
            this.VsNetLocalIp = VsNetLocalIp;
            this.VsNetLocalPort = VsNetLocalPort;
            this.VsUartReceCnt = VsUartReceCnt;
            this.VsNetReceCnt = VsNetReceCnt;
            this.VsNetState1 = VsNetState1;
            // Both start equal, so the fallback text is whatever state the record was created
            // with.
            this.VsNetStateInit = VsNetState1;
        }

        public string GetVsNum()
        {
            return VsNum;
        }

        public void SetVsState(bool opened, string state)
        {
            VsOpened = opened;
            VsState = state;
        }

        public void SetVsNetState(string state)
        {
            VsNetState1 = state;
        }

        /// <summary>
        /// Tcp服务端的客户端计数："add" 加一，"sub" 减一
        /// </summary>
        public void TcpSer_SetVsNetState(string state, string op)
        {
            // Any op other than "add" counts as a removal. Example: add, add, sub leaves 1, which
            // still shows state; one more sub gives 0 and restores VsNetStateInit.
            TcpSerClients += op == "add" ? 1 : -1;
            VsNetState1 = TcpSerClients > 0 ? state : VsNetStateInit;
        }

        public void SetVsDestIp(string ip)
        {
            VsDestIp = ip;
        }

        public void SetVsDestPort(string port)
        {
            VsDestPort = port;
        }

        public void SetVsUartReceCnt(uint count)
        {
            VsUartReceCnt = count.ToString();
        }

        public void SetVsNetReceCnt(uint count)
        {
            VsNetReceCnt = count.ToString();
        }

        public void SetVsPara(string para)
        {
            VsPara = para;
        }
    }
}
