namespace ASM970.monitor.ImageWindow
{
    /// <summary>
    /// 1画面分の接続設定(CGI の LIVE / PLAY 要求から作られ、UserView に保存される)。
    /// </summary>
    public partial class ClsPSAPISetting
    {
        public ClsPSAPISetting()
        {
            DeviceType = -1;
        }

        /// <summary>機器アドレス(null/空 = 設定なし)</summary>
        public string IPAddress { get; set; }
        public int PortNo { get; set; }
        public int CHNo { get; set; }
        /// <summary>機器種別(-1 = 未確定)</summary>
        public int DeviceType { get; set; }
        /// <summary>0 JPEG, 1 MPEG-4, 3 H.264</summary>
        public int StreamFormat { get; set; }
        public string USRName { get; set; }
        public string PassWD { get; set; }
        public string MODEL { get; set; }
        /// <summary>0 正常, 1 異常</summary>
        public int HlsState { get; set; }
        public int INetMode { get; set; }
        /// <summary>再生コマンド(null/空 = ライブ)</summary>
        public string PLAYCMD { get; set; }
        /// <summary>yyMMddHHmmss</summary>
        public string TIME { get; set; }
        public int STEP { get; set; }
    }
}
