/*
 * Shared event argument classes, handler delegates, enums and constant tables used between the
 * image view, its player code and the monitor window. Several values are read as plain ints
 * elsewhere. VideoStatus numbers double as PlayControl commands, FORMAT_TYPE day values index the
 * date patterns used by UserView.getNowTime, and ActionItemType values are what the popup menu
 * reports.
 */
using System;
using ASM970.Lib.RemoteTransObject;

namespace ASM970.monitor.ImageWindow
{
    /// <summary>マウス位置(画像エリア内のピクセル)</summary>
    public class OnMouseArgs : EventArgs
    {
        public OnMouseArgs(int x, int y)
        {
            this.x = x;
            this.y = y;
        }

        /// <summary>
        /// Coordinates are relative to the picture area, whether they come from WPF mouse events or
        /// from the ASR500 panel.
        /// </summary>
        public int x { get; }
        public int y { get; }
    }

    /// <summary>ホイール回転量(1 ノッチ ±120)</summary>
    public class OnMouseWArgs : EventArgs
    {
        public OnMouseWArgs(int wheel)
        {
            this.wheel = wheel;
        }

        /// <summary>
        /// Raw wheel delta, passed through unchanged; it is positive when the wheel is rotated away
        /// from the user.
        /// </summary>
        public int wheel { get; }
    }

    /// <summary>引数なし</summary>
    public class NONEArgs : EventArgs
    {
    }

    /// <summary>文字列 1 つ(スナップショットのファイルパス)</summary>
    public class EventArgsString : EventArgs
    {
        public EventArgsString(string stringParam)
        {
            StringParam = stringParam;
        }

        public string StringParam { get; }
    }

    /// <summary>再生状態の確認結果(state 1 = 一時停止中)</summary>
    public delegate void MyPlayStatusConfirmHandler(object sender, int state);

    /// <summary>映像・音声のエラー通知(EventObj.ErrorNotice)</summary>
    public delegate void MyRecvHandler(object sender, EventObj e);

    /// <summary>再生状態・再生コマンド(PlayControl の cmd と共通)</summary>
    public enum VideoStatus
    {
        /// <summary>
        /// PlayControl reads these by number, but it treats 1 as stop live rather than play.
        /// </summary>
        PREVIEW = 0,
        PLAY = 1,
        REWSTEP = 2,
        HOLD = 3,
        FF = 4,
        REW = 5,
        NEXTFRAME = 6,
        PREVFRAME = 7,
        FF_FAST = 8,
        REW_FAST = 9,
    }

    public static class VideoSpeedDef
    {
        public const int SPEED_NORMAL = 1;
    }

    public enum PAUSE_PLAY_IMAGE
    {
        STOP = 0,
        PAUSE_LIVE = 1,
    }

    /// <summary>デコーダの戻り値</summary>
    public enum MpegDll
    {
        MPEG_ERR_OK = 0,
        /// <summary>機器が処理中(短縮形)。バックグラウンドで再試行する。</summary>
        PARAMETER_ERROR = -1003,
    }

    public enum FastLiveMode
    {
        OFF = 0,
        ON = 1,
    }

    public enum streamformat
    {
        H264 = 3,
    }

    public enum Mpeg4DecResolution
    {
        /// <summary>HD 表示(0 = 既定)</summary>
        MPEG4_RESOLUTION_LIVE = 1,
    }

    /// <summary>音声送信</summary>
    public enum TransmitState
    {
        Off = 0,
        On = 1,
    }

    /// <summary>デジタルズーム倍率</summary>
    public enum ZoomScale
    {
        /// <summary>
        /// Each value is the magnification factor itself.
        /// </summary>
        ORIGINAL = 1,
        DOUBLE = 2,
        FOURTIMES = 4,
        EIGHTTIMES = 8,
    }

    /// <summary>4 分割の位置</summary>
    public enum FaceQuadLocation
    {
        /// <summary>
        /// Only the upper-left pane (view number 0) offers the audio send items in the popup menu.
        /// </summary>
        Left_Up = 0,
    }

    /// <summary>顔操作の種類(ClsSelectedFaceNotify.OperateNo)</summary>
    public enum FaceKeyCode
    {
        FaceAuthentication = 1,
        FaceEnrollment = 2,
        OneTimeTracking = 3,
        ContinuousFaceTracking = 4,
        ImageCapture = 5,
        OneTimeFaceTracking = 6,
    }

    public class ClsMonOpLang
    {
        /// <summary>右クリックメニューの項目(UserView.MyPopupMenu の値)</summary>
        public enum ActionItemType
        {
            /// <summary>
            /// Menu items appear in this declaration order, and MyPopupMenu receives each item's
            /// integer value. Inserting or reordering members therefore changes the numbers that
            /// handlers see.
            /// </summary>
            SnapShot,
            AudioSendOn,
            AudioSendOff,
            Zoom25,
            Zoom50,
            Zoom100,
            Zoom200,
            SplitScreen,
            MaxScreen,
            MemoryMonitor,
            PTZOn,
            PTZOff,
            PanoramaMode,
            FoneAlertOn,
            FoneAlertOff,
            RedinationOn,
            RedinationOff,
            FalseDetectionMaskOn,
            FalseDetectionMaskOff,
            AutoTrackingOn,
            AutoTrackingOff,
            PlaybackKeyController,
            FisheyeControl,
            CenterPointCropMode_Fisheye,
            RectCropMode_Fisheye,
            TripleCropMode_Fisheye,
            FaceAuthentiation,
            FaceEnrollment,
            FaceOneTimeTracking,
            FaceContinuousTracking,
            ImageCapture,
            OneTimeFaceTracking,
            Logout,
        }
    }

    /// <summary>日付・時刻の表示形式</summary>
    public static class FORMAT_TYPE
    {
        /// <summary>
        /// Day values 0 to 4 index DayFormats in UserView in this same order; an out-of-range value
        /// falls back to FORMAT_YYYYMMDD.
        /// </summary>
        public const int FORMAT_DDMMYYYY = 0;
        public const int FORMAT_DDMMMYYYY = 1;
        public const int FORMAT_MMDDYYYY = 2;
        public const int FORMAT_MMMDDYYYY = 3;
        public const int FORMAT_YYYYMMDD = 4;
        /// <summary>
        /// The time constants belong to a separate setting (m_TimeFormat), so their values overlap
        /// the day formats. Only FORMAT_HHMMSS_12H selects the 12-hour pattern; any other value
        /// gives 24-hour.
        /// </summary>
        public const int FORMAT_HHMMSS_24H = 0;
        public const int FORMAT_HHMMSS_12H = 1;
    }
}
