/*
 * Delegates and plain data classes for what the monitor takes from CGI requests. These cover
 * division state, per-screen OSD and alarm, sync-play on pause, motion detection, screens to turn
 * off, and audio. Per-screen data arrives as dictionaries keyed by int, and the screens to turn
 * off arrive as a list of ints. clsAudio and clsAVMDInfo start chnl at -1, so an unset channel can
 * be told apart from a real one.
 */
using System.Collections.Generic;
using ASM970.Lib.RemoteTransObject;
using ASM970.monitor.ImageWindow;

namespace ASM970.monitor
{
    /// <summary>エラー通知</summary>
    public delegate void MyErrorHandler(object sender, EventObj sendMes);
    /// <summary>画面ごとのPS API情報</summary>
    public delegate void MyPSAPISetHandler(object sender, Dictionary<int, ClsPSAPISetting> PSAPISettingList);
    /// <summary>画面の分割状態</summary>
    public delegate void MyMonitorSetHandler(object sender, clsCGIParts MonDivState);
    /// <summary>画面ごとのOSD・アラーム</summary>
    public delegate void MyMonitorInfoHandler(object sender, Dictionary<int, clsMonDisp> MonDispList);
    /// <summary>PAUSE時のSYNCPLAY情報</summary>
    public delegate void MySyncPlayInfoHandler(object sender, clsSyncPlayInfo SyncPlayInfo);
    /// <summary>AVMD情報</summary>
    public delegate void MyAVMDInfoHandler(object sender, clsAVMDInfo AVMDInfo);
    /// <summary>画面OFF(画面番号の一覧)</summary>
    public delegate void MyMonitorOffHandler(object sender, List<int> OffMonList);
    /// <summary>音声ON/OFF</summary>
    public delegate void MyAudioHandler(object sender, clsAudio AudioInfo);

    /// <summary>
    /// 画面分割(SCREEN = 画面数, PATTERN = 配置)
    /// </summary>
    public class clsCGIParts
    {
        /// <summary>
        /// Both are strings, not numbers, so consumers must parse them.
        /// </summary>
        public string SCREEN { get; set; }
        public string PATTERN { get; set; }
    }

    /// <summary>
    /// 1画面分の表示情報(OSD 1..3 とアラーム枠)
    /// </summary>
    public class clsMonDisp
    {
        public string TITLE { get; set; }
        public string ScreenID { get; set; }
        public string CameraTitle { get; set; }
        /// <summary>枠色 または "off"</summary>
        public string ALARM { get; set; }
    }

    /// <summary>
    /// 音声ON/OFF(chnl = -1 は指定なし)
    /// </summary>
    public class clsAudio
    {
        public clsAudio()
        {
            // -1 marks that no channel was set.
            chnl = -1;
        }

        public int chnl { get; set; }
        /// <summary>"start" / "stop"</summary>
        public string AudioOnOff { get; set; }
    }

    /// <summary>
    /// AVMD(ビデオモーション)情報。det[0..4] は "TRUE" で発報
    /// </summary>
    public class clsAVMDInfo
    {
        public clsAVMDInfo()
        {
            chnl = -1;
            // Five empty strings rather than nulls, so each of det[0..4] can be compared with
            // "TRUE" without a null check.
            det = new string[] { "", "", "", "", "" };
        }

        public int chnl { get; set; }
        /// <summary>
        /// The setter is private, so callers can change elements but never replace the array.
        /// </summary>
        public string[] det { get; private set; }
    }

    /// <summary>
    /// PAUSE時のSYNCPLAY情報
    /// </summary>
    public class clsSyncPlayInfo
    {
        /// <summary>モニタごとの '0'/'1'</summary>
        public string targetMon { get; set; }
        /// <summary>"START" / "STOP"</summary>
        public string SYNCPLAY { get; set; }
    }
}
