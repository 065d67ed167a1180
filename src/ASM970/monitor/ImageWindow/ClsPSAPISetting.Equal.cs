/*
 * Compares this setting with a view's current session. EqualParamPlay matches address, port,
 * channel and device type, and EqualParamLive also requires the same stream format.
 */
namespace ASM970.monitor.ImageWindow
{
    public partial class ClsPSAPISetting
    {
        /// <summary>画面が既にこの設定のライブを表示しているか</summary>
        public bool EqualParamLive(UserView v)
        {
            return EqualParamPlay(v) && v.StreamFormat == StreamFormat;
        }

        /// <summary>画面の再生セッションと同じ機器・チャンネルか</summary>
        public bool EqualParamPlay(UserView v)
        {
            return v.IPAddr == IPAddress && v.HttpPort == PortNo && v.DispCH == CHNo && v.DeviceType == DeviceType;
        }
    }
}
