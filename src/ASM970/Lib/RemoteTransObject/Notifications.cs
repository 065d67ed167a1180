/*
 * Payload classes carried inside EventObj, one for each kind of notice. They cover errors,
 * start-up settings, privacy masks, image info, drag zoom, screen division, selection, playback
 * time, sync commands, health status, recorder redundancy, camera control and a selected face.
 * Each is a plain Serializable property bag with no logic, and reference-type properties stay null
 * until set. Several pair an IPAddress with a Channel or port to say which device a value belongs
 * to.
 */
using System;
using System.Collections.Generic;

namespace ASM970.Lib.RemoteTransObject
{
    /// <summary>エラー通知</summary>
    [Serializable]
    public class ClsErrorNotice
    {
        /// <summary>
        /// ClsCGIReception sends -1 here for errors raised by its listener.
        /// </summary>
        public int MonitorNo { get; set; }
        /// <summary>
        /// ClsCGIReception fills this with its own local listening address.
        /// </summary>
        public string IPAddress { get; set; }
        /// <summary>短縮エラーコード</summary>
        public int ErrorCode { get; set; }
        /// <summary>メソッド番号を含むエラーコード</summary>
        public int ErrorCodeFull { get; set; }
        /// <summary>
        /// When the error comes from ClsCGIReception, this is the exception's message text.
        /// </summary>
        public string ErrorMes { get; set; }
    }

    /// <summary>起動通知(START)</summary>
    [Serializable]
    public class ClsStartNotice
    {
        /// <summary>CGI待ち受けポート</summary>
        public int PortNo { get; set; }
        public string LocalIPAddress { get; set; }
        public string ASC970ServerIPAddress { get; set; }
        public int UserID { get; set; }
    }

    /// <summary>プライバシーマスク(640x480座標)</summary>
    [Serializable]
    public class ClsPrivacyMask
    {
        /// <summary>
        /// The device and Channel identify the camera. The rectangle uses 640x480 space, so a
        /// full-frame mask is X 0, Y 0, Width 640, Height 480.
        /// </summary>
        public string IPAddress { get; set; }
        public int Channel { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    /// <summary>カメラ画像情報</summary>
    [Serializable]
    public class ClsImageInfo
    {
        public string IPAddress { get; set; }
        public int Channel { get; set; }
        public int MaxStreamNum { get; set; }
    }

    /// <summary>ドラッグズーム範囲(640x480座標)</summary>
    [Serializable]
    public class ClsDragZoom
    {
        /// <summary>
        /// Corners in 640x480 space: a drag over the top-left quarter gives 0,0 to 320,240.
        /// </summary>
        public int StartX { get; set; }
        public int StartY { get; set; }
        public int EndX { get; set; }
        public int EndY { get; set; }
    }

    /// <summary>画面分割通知</summary>
    [Serializable]
    public class clsMonitorDivNotification
    {
        /// <summary>
        /// Both are short, the same type as MonitorStyleWindow's MonitorNumber and MonitorStyle.
        /// </summary>
        public short MonitorDivID { get; set; }
        public short MonitorDispPattern { get; set; }
    }

    /// <summary>画面選択通知</summary>
    [Serializable]
    public class clsMonSelectNotification
    {
        public int MonitorCh { get; set; }
        public int MonitorSelectState { get; set; }
    }

    /// <summary>再生時刻通知</summary>
    [Serializable]
    public class clsTimeNotification
    {
        public int SyncMode { get; set; }
        public int PlayMode { get; set; }
        public DateTime PlayDateTime { get; set; }
        public int chNo { get; set; }
    }

    /// <summary>クリック位置通知</summary>
    [Serializable]
    public class clsSelectPosNotification
    {
        /// <summary>
        /// Short coordinates, so each is limited to -32768..32767.
        /// </summary>
        public short PosX { get; set; }
        public short PosY { get; set; }
    }

    /// <summary>画面状態通知</summary>
    [Serializable]
    public class clsMonitorStateNotification
    {
        public int chNo { get; set; }
        public string MonitorState { get; set; }
    }

    /// <summary>同期再生設定通知</summary>
    [Serializable]
    public class clsSyncPlaySetNotification
    {
        /// <summary>
        /// One entry per screen in the sync-play list, which starts empty in EventObj.
        /// </summary>
        public int ChNo { get; set; }
        public string IPAddress { get; set; }
        public int PortNum { get; set; }
        public int DeviceType { get; set; }
        public int DispCH { get; set; }
        public string UserName { get; set; }
        public string PassWD { get; set; }
        /// <summary>yyyy/MM/ddUHH:mm:ss (UTC)</summary>
        public string PlayDateTime { get; set; }
    }

    /// <summary>同期再生コマンド通知</summary>
    [Serializable]
    public class clsSyncPlayCmdNotification
    {
        public string PlayCmd { get; set; }
        public int STEP { get; set; }
        /// <summary>
        /// This is a string, unlike clsTimeNotification.PlayDateTime, which is a DateTime.
        /// </summary>
        public string PlayDateTime { get; set; }
    }

    /// <summary>ヘルス状態</summary>
    [Serializable]
    public class ClsHealthStatus
    {
        /// <summary>ip:port</summary>
        public string IPAPort { get; set; }
        /// <summary>
        /// One state per ip:port key. ClsGetHealthStatus requests a list of the same keys.
        /// </summary>
        public int HlsState { get; set; }
    }

    /// <summary>ヘルス状態要求</summary>
    [Serializable]
    public class ClsGetHealthStatus
    {
        /// <summary>
        /// Null unless it is set, since this class has no constructor to create the list.
        /// </summary>
        public List<string> IPAPortList { get; set; }
    }

    /// <summary>レコーダ冗長化情報</summary>
    [Serializable]
    public class ClsRecRddNotify
    {
        public short xml_unitNumber { get; set; }
        public string xmlStr_MainRecorder { get; set; }
        public string xmlStr_RecRddStatus { get; set; }
        public string xmlStr_RecRddHistory { get; set; }
        public string xmlStr_BackupRecorder { get; set; }
    }

    /// <summary>カメラ制御(1000 = 変更なし)</summary>
    [Serializable]
    public class ClsCameraControlInfo
    {
        public int Zoom { get; set; }
        public int Pan { get; set; }
        public int Tilt { get; set; }
    }

    /// <summary>選択顔通知</summary>
    [Serializable]
    public class ClsSelectedFaceNotify
    {
        /// <summary>
        /// Raw image bytes. The setter stores the array reference, so later changes to the same
        /// array are visible through this property.
        /// </summary>
        public byte[] SelectedFaceImage { get; set; }
        public int OperateNo { get; set; }
    }
}
