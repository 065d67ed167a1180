/*
 * Defines the message object passed between the controller and the monitor windows, plus the
 * delegate that receives it. A message is a flat bag: EventNo and FunctionNo say what kind it is.
 * Only the properties that kind needs are filled, and the rest stay at their defaults. The class
 * is Serializable, and the payload classes it references are marked Serializable as well.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace ASM970.Lib.RemoteTransObject
{
    /// <summary>コントローラからの通知を受け取るデリゲート</summary>
    public delegate void CallEventHandler(EventObj eventMsg);

    /// <summary>
    /// コントローラとモニタウィンドウの間でやり取りするメッセージ。
    /// FunctionNo の既定値 -1 は「送信しない」。
    /// </summary>
    [Serializable]
    public class EventObj
    {
        public EventObj()
        {
            // FunctionNo starts at -1, so a sender must set a real function number.
            FunctionNo = -1;
            // Only these two lists start empty. The other lists and objects stay null until a
            // sender fills them, so readers must check for null.
            PrivacyMask = new List<ClsPrivacyMask>();
            SyncPlayNoticeList = new List<clsSyncPlaySetNotification>();
        }

        /// <summary>
        /// Event category number, for example EventNo.EVENT_MONITOR (1).
        /// </summary>
        public int EventNo { get; set; }
        /// <summary>
        /// Holds a Function value from 100 upwards for orders to the monitor, or a smaller notice
        /// number for messages coming from it.
        /// </summary>
        public int FunctionNo { get; set; }
        public bool OnOff { get; set; }
        public int MonitorWindowNumber { get; set; }
        public int MonViewNum { get; set; }

        public ClsErrorNotice ErrorNotice { get; set; }
        public ClsStartNotice StartNotice { get; set; }
        /// <summary>
        /// Nullable, so a message can leave these three flags unset as null, which is distinct from
        /// false.
        /// </summary>
        public bool? MultiCastAutoStart { get; set; }
        public bool? AudioRecep { get; set; }
        public bool? AudioTrans { get; set; }
        public List<ClsPrivacyMask> PrivacyMask { get; set; }
        public bool? IproForDragzoom { get; set; }
        public bool IsFace { get; set; }
        public bool IsFaceSearch { get; set; }
        public bool IsFaceReg { get; set; }
        public bool IsFaceKnowWho { get; set; }
        public bool IsFisheyeCamera { get; set; }
        public string OperationLogParam { get; set; }
        public string OpeLogFolderPath { get; set; }
        public DataTable ASR500CamID { get; set; }
        public List<ClsImageInfo> ImageInfoList { get; set; }
        public List<string> FisheyeSupportModelList { get; set; }

        public clsMonitorDivNotification MonDivNotice { get; set; }
        public string RegistryName { get; set; }
        public List<string> RegistryNameList { get; set; }
        public clsMonSelectNotification MonSelectNotice { get; set; }
        public List<clsSyncPlaySetNotification> SyncPlayNoticeList { get; set; }
        public clsTimeNotification PlayTimeNotice { get; set; }
        public clsSyncPlayCmdNotification SyncPlayCmdNotice { get; set; }
        public ClsHealthStatus HealthStatusNotice { get; set; }
        public List<ClsHealthStatus> HealthStatusNoticeList { get; set; }
        public string ServerIPA { get; set; }
        public ClsRecRddNotify RecRddNotify { get; set; }
        public ClsCameraControlInfo CameraControlInfo { get; set; }
        public ClsGetHealthStatus GetHealthStatusReq { get; set; }
        public clsMonitorStateNotification MonitorStateNotice { get; set; }
        public List<int> SyncTargetMonList { get; set; }
        /// <summary>
        /// EndReason values start at 1, so the default 0 matches neither CLOSINGFORM nor LOGOUT.
        /// </summary>
        public EndReason EndFromMonitor { get; set; }
        public clsSelectPosNotification SelectPosNotice { get; set; }
        public int Zoom { get; set; }
        public ClsDragZoom DragZoomData { get; set; }
        public ClsSelectedFaceNotify SelectedFace { get; set; }
        public short ScreenPosition { get; set; }
    }
}
