/*
 * Numeric codes shared by the controller and the monitor. Function holds orders sent to the
 * monitor, numbered from 100. The monitor's notice numbers in FuncNo, FunctionNumber, MINTEvent
 * and MonitorFunction all stay below 100. A number can appear in two groups: 38 is both
 * MINTEvent.REQUEST_VIEW_NOTICE and MonitorFunction.MonitorStateNotice.
 */
namespace ASM970.Lib.RemoteTransObject
{
    /// <summary>イベント種別</summary>
    public enum EventNo
    {
        EVENT_MONITOR = 1,
    }

    /// <summary>コントローラからモニタへの指示(モニタからの通知番号と重ならない値)</summary>
    public enum Function
    {
        /// <summary>
        /// START through EVENT_CAM_CTRL run from 100 to 115 with no gaps.
        /// </summary>
        START = 100,
        END = 101,
        REQUEST_CONN = 102,
        REGISTRY_CHANGE_INFOMATION = 103,
        RESIZE = 104,
        MONITOR_SELECT = 105,
        SYNC_MON_CMD = 106,
        SYNC_MON_TIME = 107,
        CONNCT_REQUEST_ACCEPT = 108,
        INFO_CHANGE = 109,
        HEALTH_STATUS_NOTICE = 110,
        HEALTH_STATUS = 111,
        CHANGE_IPADDRESS = 112,
        CHG_RECREDD_INFO = 113,
        CHG_ASR500CAMID = 114,
        EVENT_CAM_CTRL = 115,
    }

    /// <summary>モニタからコントローラへの通知番号</summary>
    public static class FuncNo
    {
        public const int ClientViewSelect = 7;
        public const int ClientNotifySendStop = 18;
        public const int ExecPlayingBack = 31;
        public const int ClientFaceTrackingEnd = 33;
        public const int ClientFaceThumbOperate = 34;
        public const int NoticeScreenPosition = 41;
    }

    public static class FunctionNumber
    {
        public const int ChgPlayBackSync = 35;
        public const int SyncPlayTarget = 36;
    }

    public enum MINTEvent
    {
        GETHEALTH_INFO = 37,
        REQUEST_VIEW_NOTICE = 38,
    }

    public enum MonitorFunction
    {
        MonitorStateNotice = 38,
    }

    /// <summary>
    /// The values 10 to 22 here do not coincide with any FuncNo, FunctionNumber or MINTEvent
    /// number.
    /// </summary>
    public enum DelegateType
    {
        MonitorDivNotice = 10,
        MonitorLock = 14,
        OsdDispSwitching = 15,
        OutputSwitching = 16,
        AudioOutputMute = 17,
        Logout = 22,
    }

    /// <summary>ASR 系レコーダ種別</summary>
    public enum MINTDeviceType1
    {
        TYPE_NO = 0,
        NS202 = 1,
        Other = 4,
    }

    /// <summary>
    /// Numbered from 1, so a default 0 in EventObj.EndFromMonitor matches neither reason.
    /// </summary>
    public enum EndReason
    {
        CLOSINGFORM = 1,
        LOGOUT = 2,
    }

    public static class CommonTransObject
    {
        public const int MONITOR_NORMAL = 0;
        public const int MONITOR_SELECT = 1;
        /// <summary>音声送信が可能な機器種別(CGI で決まる DeviceType: カメラ直結 2、エンコーダボックス 3)</summary>
        public const int DT_PoECAMERA = 2;
        public const int DT_P1BOX = 3;
    }

    /// <summary>再生時刻通知の区分</summary>
    public static class PlayTimeNotice
    {
        public enum SyncState
        {
            NOSYNCPLAY = 0,
            SYNCPLAY = 1,
        }

        public enum PlayMode
        {
            NORMAL = 0,
            SYNC = 1,
            PLAYING = 2,
        }
    }
}
