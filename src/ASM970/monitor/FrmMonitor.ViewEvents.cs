/*
 * Reacts to events raised by the window's UserView panes and by a floating PlaybackController,
 * turning them into pane icon and mark changes, local UI actions, operation-log entries and
 * EventObj messages passed to mc.sendmessage. Play-status events move a pane into HOLD and between
 * the two sync-play lists. Popup-menu events are first mapped to a FunctionNo, where -1 means
 * handled locally and not sent, and are then logged in a second switch. Error events are sorted by
 * code into audio-mark updates or stream teardown. Teardown keeps per-IP counts in
 * LiveHDRManageIPA and SyncPlayManageIPAddr, so panes sharing one IP are disconnected one by one
 * and the last is closed. The playbackControllerStart flag links the menu, which opens one
 * controller while it is false, and playback_OnAction, which clears it on ACTION_CLOSED.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml.Linq;
using ASM970.Lib;
using ASM970.Lib.ipropsapi;
using ASM970.Lib.OperationLog;
using ASM970.Lib.RemoteTransObject;
using ASM970.Lib.WriteLog;
using ASM970.Lib.XML;
using ASM970.monitor.ImageWindow;
using ASM970.monitor.RemoteTransObject;
using ASM970.monitor.WriteLog;
using Microsoft.Win32;
using LogLevel = ASM970.Lib.WriteLog.LogLevel;
using OpeType = ASM970.Lib.OperationLog.clsMonOpeLog.Mon.Menu.OpeType;

namespace ASM970.monitor
{
    public partial class FrmMonitor : System.Windows.Window, System.Windows.Markup.IComponentConnector
    {
        /// <summary>
        /// Handles a play-status report from a pane. A status of -1 is ignored. Any other value
        /// marks the pane as connected and clears a visible error mark. Status 1 also puts the pane
        /// in HOLD, both on its play icon and in the CgiDecoder play state. For a sync-play pane
        /// that has no nextDateDic entry, status 1 moves its view number from OnSyncPlayViewList to
        /// SyncPlayReadyViewList.
        /// </summary>
        private void View_MyUserViewPlayStatus(object sender, ASM970.Lib.ipropsapi.OnStatusArgs data)
        {
            OutputLog.OutputLog("[EVENT]View_MyUserViewPlayStatus", LogLevel.DEBUG);

            // A sender that is not a UserView becomes null here, and the handler then does nothing
            // beyond the debug log above.
            ASM970.monitor.ImageWindow.UserView lView = sender as ASM970.monitor.ImageWindow.UserView;

            if (lView != null)
            {
                int viewNum = lView.viewNum;
                OutputLog.OutputLog("playStatus in MonitorWindow vieNum[" + viewNum + "] data.Status[" + data.status + "]", LogLevel.DEBUG);

                // -1 is the one status value that is skipped; every other value, including values
                // other than 1, still runs the connected-state updates below.
                if (data.status != -1)
                {

                    // Hides the error mark that FrmMonitor_MyOnError shows when a live stream
                    // fails, so a pane that reports a status again no longer looks failed.
                    if (lView.ErrorMarkVisible == System.Windows.Visibility.Visible)
                    {
                        lView.ErrorMarkVisible = System.Windows.Visibility.Hidden;
                    }

                    // FrmMonitor_MyOnError reads ConnectFlg to decide whether a failing pane must
                    // first be stopped with PlayControl and have its image cleared; setting it
                    // here makes that stop happen on the next error.
                    lView.ConnectFlg = true;

                    if (data.status == 1)
                    {

                        // The icon and the CgiDecoder state are set together from the same
                        // VideoStatus value, as in View_MyPlayStatusConfirm and
                        // FrmMonitor_MyOnError.
                        lView.setPlayIconState((int)VideoStatus.HOLD, 0);
                        // CGIPLAYStatus is indexed by the VideoStatus value cast to int, so the
                        // table's order has to follow the VideoStatus enum.
                        CgiDecoder.setPlayState(viewNum, CgiDecoder.CGIPLAYStatus[(int)VideoStatus.HOLD]);

                        // Only a pane showing the sync mark is moved between the sync lists, and a
                        // pane that already has an entry in nextDateDic under its view number is
                        // left where it is.
                        if (lView.getSyncMarkVisible == System.Windows.Visibility.Visible && !nextDateDic.ContainsKey(lView.viewNum))
                        {
                            // The Contains checks keep duplicates out of both lists, so after this
                            // block the view number is in SyncPlayReadyViewList and not in
                            // OnSyncPlayViewList. Example: view 3 is in OnSyncPlayViewList and
                            // reports status 1; it is removed there and added once to
                            // SyncPlayReadyViewList, and a repeated status 1 for view 3 changes
                            // neither list.
                            if (OnSyncPlayViewList.Contains(lView.viewNum))
                            {
                                OnSyncPlayViewList.Remove(lView.viewNum);
                                OutputLog.OutputLog("Remove viewNum[" + lView.viewNum.ToString() + "] to OnSyncPlayList", LogLevel.DEBUG);
                            }
                            if (!SyncPlayReadyViewList.Contains(lView.viewNum))
                            {
                                SyncPlayReadyViewList.Add(lView.viewNum);
                                OutputLog.OutputLog("Add viewNum[" + lView.viewNum.ToString() + "] from SyncPlayReadyList", LogLevel.DEBUG);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Confirms a play state for a pane. State 1 sets the HOLD icon and the matching CgiDecoder
        /// play state, like status 1 in View_MyUserViewPlayStatus, but it does not touch
        /// ConnectFlg, the error mark or the sync lists. Any other state value, or a sender that is
        /// not a UserView, leaves everything unchanged.
        /// </summary>
        private void View_MyPlayStatusConfirm(object sender, int state)
        {
            ASM970.monitor.ImageWindow.UserView lView = sender as ASM970.monitor.ImageWindow.UserView;
            if (lView != null)
            {
                if (state == 1)
                {
                    lView.setPlayIconState((int)VideoStatus.HOLD, 0);
                    CgiDecoder.setPlayState(lView.viewNum, CgiDecoder.CGIPLAYStatus[(int)VideoStatus.HOLD]);
                }
            }
        }

        /// <summary>
        /// Dispatches a popup-menu action in two passes. The first switch either fills MonitorEvent
        /// with a FunctionNo (plus OnOff or MonViewNum where needed) for mc.sendmessage, or
        /// performs the action locally and sets FunctionNo to -1 so nothing is sent. The second
        /// switch writes an operation-log entry for a subset of the actions. actionType is cast to
        /// ClsMonOpLang.ActionItemType, so callers must pass values from that enum.
        /// </summary>
        private void View_MyPopupMenuEvent(object sender, int actionType)
        {
            // A new EventObj is built for each call; the window number is stamped on it just
            // before it is sent.
            EventObj MonitorEvent = new EventObj();

            switch ((ClsMonOpLang.ActionItemType)actionType)
            {
                // Each On/Off menu pair shares one FunctionNo and is told apart by OnOff alone.
                // Example: FoneAlertOff sends FunctionNo 11 with OnOff false, and FoneAlertOn
                // sends the same 11 with OnOff true. The four pairs use 11, 12, 13 and 19.
                case ClsMonOpLang.ActionItemType.FoneAlertOn:
                    MonitorEvent.FunctionNo = 11;
                    MonitorEvent.OnOff = true;
                    break;
                case ClsMonOpLang.ActionItemType.FoneAlertOff:
                    MonitorEvent.FunctionNo = 11;
                    MonitorEvent.OnOff = false;
                    break;
                case ClsMonOpLang.ActionItemType.RedinationOn:
                    MonitorEvent.FunctionNo = 12;
                    MonitorEvent.OnOff = true;
                    break;
                case ClsMonOpLang.ActionItemType.RedinationOff:
                    MonitorEvent.FunctionNo = 12;
                    MonitorEvent.OnOff = false;
                    break;
                case ClsMonOpLang.ActionItemType.FalseDetectionMaskOn:
                    MonitorEvent.FunctionNo = 13;
                    MonitorEvent.OnOff = true;
                    break;
                case ClsMonOpLang.ActionItemType.FalseDetectionMaskOff:
                    MonitorEvent.FunctionNo = 13;
                    MonitorEvent.OnOff = false;
                    break;
                case ClsMonOpLang.ActionItemType.AutoTrackingOn:
                    MonitorEvent.FunctionNo = 19;
                    MonitorEvent.OnOff = true;
                    break;
                case ClsMonOpLang.ActionItemType.AutoTrackingOff:
                    MonitorEvent.FunctionNo = 19;
                    MonitorEvent.OnOff = false;
                    break;
                // From here the -1 cases reuse the window's own button handlers. They are given
                // the pane as sender and null event arguments, so those handlers have to cope with
                // a null EventArgs when reached from the menu.
                case ClsMonOpLang.ActionItemType.SnapShot:
                    MonitorEvent.FunctionNo = -1;
                    BtnSnapShot_Click(sender, null);
                    break;
                case ClsMonOpLang.ActionItemType.AudioSendOn:
                    MonitorEvent.FunctionNo = -1;
                    Btn_AudioSend_On_Click(sender, null);
                    break;
                case ClsMonOpLang.ActionItemType.AudioSendOff:
                    MonitorEvent.FunctionNo = -1;
                    Btn_AudioSend_Off_Click(sender, null);
                    break;
                // Menu labels and zoom factors differ: Zoom25 maps to ZoomScale.ORIGINAL, Zoom50
                // to DOUBLE, Zoom100 to FOURTIMES and Zoom200 to EIGHTTIMES. The log pass below
                // records them as 1, 2, 4 and 8.
                case ClsMonOpLang.ActionItemType.Zoom25:
                    MonitorEvent.FunctionNo = -1;
                    zoom((int)ZoomScale.ORIGINAL);
                    break;
                case ClsMonOpLang.ActionItemType.Zoom50:
                    MonitorEvent.FunctionNo = -1;
                    zoom((int)ZoomScale.DOUBLE);
                    break;
                case ClsMonOpLang.ActionItemType.Zoom100:
                    MonitorEvent.FunctionNo = -1;
                    zoom((int)ZoomScale.FOURTIMES);
                    break;
                case ClsMonOpLang.ActionItemType.Zoom200:
                    MonitorEvent.FunctionNo = -1;
                    zoom((int)ZoomScale.EIGHTTIMES);
                    break;
                case ClsMonOpLang.ActionItemType.SplitScreen:
                    MonitorEvent.FunctionNo = -1;
                    SplitScreen_Click(sender, null);
                    break;
                // MaxScreen and MemoryMonitor share MaxScreen_Click_Pre and differ only in its
                // third argument, 0 and 1.
                case ClsMonOpLang.ActionItemType.MaxScreen:
                    MonitorEvent.FunctionNo = -1;
                    MaxScreen_Click_Pre(sender, null, 0);
                    break;
                case ClsMonOpLang.ActionItemType.MemoryMonitor:
                    MonitorEvent.FunctionNo = -1;
                    MaxScreen_Click_Pre(sender, null, 1);
                    break;
                // PTZ on and off use two FunctionNo values, 29 and 28, instead of OnOff, and carry
                // the pane's view number in MonViewNum. The direct cast requires sender to be a
                // UserView; any other sender throws InvalidCastException out of this handler.
                case ClsMonOpLang.ActionItemType.PTZOn:
                    MonitorEvent.FunctionNo = 29;
                    ASM970.monitor.ImageWindow.UserView on_View = (ASM970.monitor.ImageWindow.UserView)sender;
                    MonitorEvent.MonViewNum = on_View.viewNum;
                    break;
                case ClsMonOpLang.ActionItemType.PTZOff:
                    MonitorEvent.FunctionNo = 28;
                    ASM970.monitor.ImageWindow.UserView off_View = (ASM970.monitor.ImageWindow.UserView)sender;
                    MonitorEvent.MonViewNum = off_View.viewNum;
                    break;
                // PanoramaMode is sent as FunctionNo 30 unless the selected pane shows a fisheye
                // crop image. In that case FCropZoom(10) is applied locally and -1 cancels the
                // send. A negative NowSelectViewNum skips the check, and the message is sent.
                case ClsMonOpLang.ActionItemType.PanoramaMode:
                    MonitorEvent.FunctionNo = 30;
                    if (NowSelectViewNum >= 0)
                    {
                        ASM970.monitor.ImageWindow.UserView view = UserViewCtrls[NowSelectViewNum];
                        if (IsFisheyeCropImageDisplay(view) == true)
                        {
                            view.FCropZoom(10);
                            MonitorEvent.FunctionNo = -1;
                        }
                    }
                    break;
                case ClsMonOpLang.ActionItemType.Logout:
                    MonitorEvent.FunctionNo = -1;
                    BtnLogout_Click(sender, null);
                    break;
                // Opens a PlaybackController while playbackControllerStart is false. A second
                // request while the controller is open only sets the flag again and opens nothing.
                // playback_OnAction clears the flag when the controller reports ACTION_CLOSED,
                // which lets a new controller be opened.
                case ClsMonOpLang.ActionItemType.PlaybackKeyController:
                    MonitorEvent.FunctionNo = -1;
                    if (playbackControllerStart == false)
                    {
                        ASM970.monitor.PlaybackController playback = new ASM970.monitor.PlaybackController();

                        if (playback != null)
                        {
                            try
                            {
                                // The controller's top-left corner is placed at the mouse position
                                // read from System.Windows.Forms.Cursor; if reading or parsing
                                // fails, the controller opens at 0, 0.
                                string cursor_x = System.Windows.Forms.Cursor.Position.X.ToString();
                                string cursor_y = System.Windows.Forms.Cursor.Position.Y.ToString();
                                playback.Left = double.Parse(cursor_x);
                                playback.Top = double.Parse(cursor_y);
                            }
                            catch
                            {
                                playback.Left = 0;
                                playback.Top = 0;
                            }
                            // Actions of the controller reach playback_OnAction through this
                            // subscription, and that method removes it again on ACTION_CLOSED.
                            playback.playbackActionHandler += new System.EventHandler(this.playback_OnAction);
                            // Topmost keeps the controller above the monitor window while it is in
                            // use.
                            playback.Topmost = true;
                            playback.Show();
                        }
                    }

                    playbackControllerStart = true;
                    break;
                // Face actions are sent as FunctionNo 32 and need _isFace; without it they become
                // local no-ops with -1. Authentication starts face tracking directly, while the
                // four face actions further down also need a face id from pane 0.
                case ClsMonOpLang.ActionItemType.FaceAuthentiation:
                    if (_isFace == true)
                    {
                        MonitorEvent.FunctionNo = 32;
                        StartFaceTrack((int)FaceKeyCode.FaceAuthentication);
                    }
                    else
                    {
                        MonitorEvent.FunctionNo = -1;
                    }
                    break;
                // Handled locally with no message. FrmMonitor_MyOnError closes a visible
                // fisheyeControl when the selected pane reports an error.
                case ClsMonOpLang.ActionItemType.FisheyeControl:
                    MonitorEvent.FunctionNo = -1;
                    ShowFisheyeControl();
                    break;
                // The three fisheye crop styles are passed to SelectFCropStyle as 0 for center
                // point, 1 for rectangle and 2 for triple crop.
                case ClsMonOpLang.ActionItemType.CenterPointCropMode_Fisheye:
                    MonitorEvent.FunctionNo = -1;
                    SelectFCropStyle(0);
                    break;
                case ClsMonOpLang.ActionItemType.RectCropMode_Fisheye:
                    MonitorEvent.FunctionNo = -1;
                    SelectFCropStyle(1);
                    break;
                case ClsMonOpLang.ActionItemType.TripleCropMode_Fisheye:
                    MonitorEvent.FunctionNo = -1;
                    SelectFCropStyle(2);
                    break;
                // GetFaceTrack fills id from pane 0, not from the selected pane. When it succeeds,
                // tracking starts with the FaceEnrollment key, and then the same id and key go to
                // View_FaceThumbOperateEventHandler before FunctionNo 32 is set.
                case ClsMonOpLang.ActionItemType.FaceEnrollment:
                    if (_isFace == true)
                    {
                        Byte[] id = null;

                        if (UserViewCtrls[0].GetFaceTrack(ref id) == true)
                        {
                            StartFaceTrack((int)FaceKeyCode.FaceEnrollment);
                            View_FaceThumbOperateEventHandler(id, (int)FaceKeyCode.FaceEnrollment);
                            MonitorEvent.FunctionNo = 32;
                        }
                    }
                    else
                    {
                        MonitorEvent.FunctionNo = -1;
                    }
                    break;
                // Same sequence as FaceEnrollment, with FaceKeyCode.OneTimeTracking passed to both
                // StartFaceTrack and View_FaceThumbOperateEventHandler.
                case ClsMonOpLang.ActionItemType.FaceOneTimeTracking:
                    if (_isFace == true)
                    {
                        Byte[] id = null;

                        if (UserViewCtrls[0].GetFaceTrack(ref id) == true)
                        {
                            StartFaceTrack((int)FaceKeyCode.OneTimeTracking);
                            View_FaceThumbOperateEventHandler(id, (int)FaceKeyCode.OneTimeTracking);
                            MonitorEvent.FunctionNo = 32;
                        }
                    }
                    else
                    {
                        MonitorEvent.FunctionNo = -1;
                    }
                    break;
                // Same sequence as FaceEnrollment, with FaceKeyCode.ContinuousFaceTracking as the
                // key.
                case ClsMonOpLang.ActionItemType.FaceContinuousTracking:
                    if (_isFace == true)
                    {
                        Byte[] id = null;

                        if (UserViewCtrls[0].GetFaceTrack(ref id) == true)
                        {
                            StartFaceTrack((int)FaceKeyCode.ContinuousFaceTracking);
                            View_FaceThumbOperateEventHandler(id, (int)FaceKeyCode.ContinuousFaceTracking);
                            MonitorEvent.FunctionNo = 32;
                        }
                    }
                    else
                    {
                        MonitorEvent.FunctionNo = -1;
                    }
                    break;
                // Same sequence as FaceEnrollment, with FaceKeyCode.ImageCapture as the key.
                case ClsMonOpLang.ActionItemType.ImageCapture:
                    if (_isFace == true)
                    {
                        Byte[] id = null;

                        if (UserViewCtrls[0].GetFaceTrack(ref id) == true)
                        {
                            StartFaceTrack((int)FaceKeyCode.ImageCapture);
                            View_FaceThumbOperateEventHandler(id, (int)FaceKeyCode.ImageCapture);
                            MonitorEvent.FunctionNo = 32;
                        }
                    }
                    else
                    {
                        MonitorEvent.FunctionNo = -1;
                    }
                    break;
                // Same sequence as FaceEnrollment, with FaceKeyCode.OneTimeFaceTracking as the
                // key.
                case ClsMonOpLang.ActionItemType.OneTimeFaceTracking:
                    if (_isFace == true)
                    {
                        Byte[] id = null;

                        if (UserViewCtrls[0].GetFaceTrack(ref id) == true)
                        {
                            StartFaceTrack((int)FaceKeyCode.OneTimeFaceTracking);
                            View_FaceThumbOperateEventHandler(id, (int)FaceKeyCode.OneTimeFaceTracking);
                            MonitorEvent.FunctionNo = 32;
                        }
                    }
                    else
                    {
                        MonitorEvent.FunctionNo = -1;
                    }
                    break;
            }

            // Only actions whose FunctionNo is not -1 reach mc.sendmessage; the window number is
            // added just before that call.
            if (MonitorEvent.FunctionNo != -1)
            {
                MonitorEvent.MonitorWindowNumber = MonitorWindowNumber;
                mc.sendmessage(MonitorEvent);
                MonitorEvent = null;
            }

            sender = null;


            // Second pass: operation-log entries. The empty catch keeps a logging failure from
            // escaping the handler after the action has already run or been sent. SnapShot,
            // SplitScreen, the FalseDetectionMask pair, the PTZ pair, the face actions and the
            // fisheye actions have no case here and write no entry.
            try
            {
                switch ((ClsMonOpLang.ActionItemType)actionType)
                {
                    case ClsMonOpLang.ActionItemType.FoneAlertOn:
                        clsMonOpeLog.Mon.Menu.Write(OpeType.遠隔アラーム実行Onメニュー, false);
                        break;
                    case ClsMonOpLang.ActionItemType.FoneAlertOff:
                        clsMonOpeLog.Mon.Menu.Write(OpeType.遠隔アラーム実行Offメニュー, false);
                        break;
                    case ClsMonOpLang.ActionItemType.RedinationOn:
                        clsMonOpeLog.Mon.Menu.Write(OpeType.滞留検知Onメニュー, false);
                        break;
                    case ClsMonOpLang.ActionItemType.RedinationOff:
                        clsMonOpeLog.Mon.Menu.Write(OpeType.滞留検知Offメニュー, false);
                        break;
                    case ClsMonOpLang.ActionItemType.AutoTrackingOn:
                        clsMonOpeLog.Mon.Menu.Write(OpeType.オートトラッキングOnメニュー, false);
                        break;
                    case ClsMonOpLang.ActionItemType.AutoTrackingOff:
                        clsMonOpeLog.Mon.Menu.Write(OpeType.オートトラッキングOffメニュー, false);
                        break;
                    case ClsMonOpLang.ActionItemType.AudioSendOn:
                        clsMonOpeLog.Mon.Menu.Write(OpeType.音声送信Onメニュー, false);
                        break;
                    case ClsMonOpLang.ActionItemType.AudioSendOff:
                        clsMonOpeLog.Mon.Menu.Write(OpeType.音声送信Offメニュー, false);
                        break;
                    case ClsMonOpLang.ActionItemType.Zoom25:
                        // The zoom entries share one OpeType and pass the factor as text: 1, 2, 4
                        // or 8 for Zoom25 through Zoom200.
                        clsMonOpeLog.Mon.Menu.Write(OpeType.デジタルズームメニュー, false, "1");
                        break;
                    case ClsMonOpLang.ActionItemType.Zoom50:
                        clsMonOpeLog.Mon.Menu.Write(OpeType.デジタルズームメニュー, false, "2");
                        break;
                    case ClsMonOpLang.ActionItemType.Zoom100:
                        clsMonOpeLog.Mon.Menu.Write(OpeType.デジタルズームメニュー, false, "4");
                        break;
                    case ClsMonOpLang.ActionItemType.Zoom200:
                        clsMonOpeLog.Mon.Menu.Write(OpeType.デジタルズームメニュー, false, "8");
                        break;
                    case ClsMonOpLang.ActionItemType.MaxScreen:
                        clsMonOpeLog.Mon.Menu.Write(OpeType.映像最大表示メニュー, false);
                        break;
                    case ClsMonOpLang.ActionItemType.MemoryMonitor:
                        clsMonOpeLog.Mon.Menu.Write(OpeType.メモリーモニターメニュー, false);
                        break;
                    case ClsMonOpLang.ActionItemType.PanoramaMode:
                        clsMonOpeLog.Mon.Menu.Write(OpeType.パノラマ表示メニュー, false);
                        break;
                    case ClsMonOpLang.ActionItemType.Logout:
                        clsMonOpeLog.Mon.Menu.Write(OpeType.LogoutMenuメニュー, false);
                        break;
                    case ClsMonOpLang.ActionItemType.PlaybackKeyController:
                        clsMonOpeLog.Mon.Menu.Write(OpeType.PlayBackモニター画面操作Menuメニュー, false);
                        break;
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Receives actions from the PlaybackController opened by the popup menu. ACTION_CLOSED
        /// clears playbackControllerStart and unsubscribes. Any other action value is sent as the
        /// FunctionNo itself, stamped with the window number, so the controller's action codes
        /// double as FunctionNo values. Errors, including a sender that is not a
        /// PlaybackController, are swallowed by the empty catch.
        /// </summary>
        private void playback_OnAction(object sender, EventArgs e)
        {
            EventObj MonitorEvent = new EventObj();
            try
            {
                ASM970.monitor.PlaybackController playback = (ASM970.monitor.PlaybackController)sender;
                if (playback != null)
                {
                    int actionType = playback.getActionType();
                    if (actionType == PlaybackController.ACTION_CLOSED)
                    {
                        playbackControllerStart = false;
                        // Removing a newly built delegate works because delegates for the same
                        // target and method compare equal, so this detaches the handler added when
                        // the controller was opened.
                        playback.playbackActionHandler -= new System.EventHandler(this.playback_OnAction);
                        playback = null;
                    }
                    else
                    {
                        // getActionType is read a second time here, and the value it returns
                        // becomes FunctionNo unchanged.
                        MonitorEvent.FunctionNo = playback.getActionType();
                        MonitorEvent.MonitorWindowNumber = MonitorWindowNumber;
                        mc.sendmessage(MonitorEvent);
                        MonitorEvent = null;
                    }
                }
            }
            catch
            {
            }


        }

        /// <summary>
        /// Handles an error notice from a pane. After stamping the pane's number and IP into the
        /// notice and logging it, the code takes one of three paths. Audio-state codes listed in
        /// AudioStateError and codes from -2599 to -2500 only change audio marks. All other codes
        /// stop, close or reconnect the stream and forward the notice. After any of the three
        /// paths, OnErrorEnable is set back to 1 on an ASR500 pane, and a visible fisheye control
        /// for the selected pane is closed.
        /// </summary>
        private void FrmMonitor_MyOnError(object sender, EventObj e)
        {
            OutputLog.OutputLog("[EVENT]FrmMonitor_MyOnError", LogLevel.DEBUG);
            ASM970.monitor.ImageWindow.UserView lView = sender as ASM970.monitor.ImageWindow.UserView;

            // A sender that is not a UserView, or an event with no ErrorNotice, is only logged.
            if (lView != null && e.ErrorNotice != null)
            {
                int viewNum = lView.viewNum;
                // The notice carries the pane's view number and IP from here on, both in the error
                // log line and when it is forwarded on the stream path.
                e.ErrorNotice.MonitorNo = viewNum;
                e.ErrorNotice.IPAddress = lView.IPAddr;
                OutputLog.OutputLog("[ERROR]PS-API No." + e.ErrorNotice.MonitorNo.ToString() + ",lView:" + viewNum + ",ErrorCode [" + e.ErrorNotice.ErrorCode.ToString() + "] " + e.ErrorNotice.ErrorMes, LogLevel.ERROR);

                // When mc is null, nothing past the log runs, including the audio mark updates.
                if (mc != null)
                {
                    int errCode = e.ErrorNotice.ErrorCode;
                    // OnErrorEnable is held at 0 on an ASR500 pane while this handler runs and is
                    // set to 1 again at the end.
                    if (lView.DeviceType == DeviceType_ASR500)
                    {
                        lView.OnErrorEnable = 0;
                    }
                    // Of the AudioStateError codes, -2319 sets the receive error mark and -2320
                    // the send error mark; other listed codes change nothing.
                    if (this.AudioStateError.Contains(errCode))
                    {
                        switch (errCode)
                        {
                            case -2319:
                                opeAudioRcvError(lView, true);
                                break;
                            case -2320:
                                opeAudioSndErrorMark(lView, true);
                                break;
                        }
                    }
                    else if ((-2599 <= errCode) && (errCode <= -2500))
                    {
                        int methodCode = 0;

                        switch (errCode)
                        {
                            // For these codes the failing side is taken from the method code
                            // embedded in ErrorCodeFull: 43 points at the send side, and any other
                            // value at the receive side. getPSAPIErrorMethodCode shows the
                            // arithmetic.
                            case -2501:
                            case -2510:
                            case -2511:
                            case -2512:
                                methodCode = getPSAPIErrorMethodCode(e.ErrorNotice.ErrorCodeFull);
                                if (methodCode == 43)
                                {
                                    opeAudioSndErrorMark(lView, true);
                                }
                                else
                                {
                                    opeAudioRcvError(lView, true);
                                }
                                break;
                            // -2516 ends receiving on the pane without an error mark and hides
                            // both window-level audio button marks.
                            case -2516:
                                opeAudioRcvError(lView, false);
                                Btn_AudioRcvMarkVisible = System.Windows.Visibility.Hidden;
                                Btn_AudioSndMarkVisible = System.Windows.Visibility.Hidden;
                                break;
                            // -2518 ends receiving only, and -2517 and -2519 end sending only;
                            // none of them shows an error mark.
                            case -2518:
                                opeAudioRcvError(lView, false);
                                Btn_AudioRcvMarkVisible = System.Windows.Visibility.Hidden;
                                break;
                            case -2517:
                            case -2519:
                                opeAudioSndErrorMark(lView, false);
                                Btn_AudioSndMarkVisible = System.Windows.Visibility.Hidden;
                                break;
                            // -2515 shows the send error mark.
                            case -2515:
                                opeAudioSndErrorMark(lView, true);
                                break;
                            // -2502 ends both directions quietly. Codes from -2590 to -2583 end
                            // one direction, chosen by method code. Any other code in the outer
                            // range shows both error marks. Example: -2550 matches no case, is not
                            // -2502 and is outside -2590 to -2583, so both audio marks turn into
                            // error marks.
                            default:
                                if (errCode == -2502)
                                {
                                    opeAudioRcvError(lView, false);
                                    Btn_AudioRcvMarkVisible = System.Windows.Visibility.Hidden;
                                    opeAudioSndErrorMark(lView, false);
                                    Btn_AudioSndMarkVisible = System.Windows.Visibility.Hidden;
                                }
                                else if ((-2590 <= errCode) && (errCode <= -2583))
                                {
                                    methodCode = getPSAPIErrorMethodCode(e.ErrorNotice.ErrorCodeFull);
                                    if (methodCode == 43)
                                    {
                                        opeAudioSndErrorMark(lView, false);
                                        Btn_AudioSndMarkVisible = System.Windows.Visibility.Hidden;
                                    }
                                    else
                                    {
                                        opeAudioRcvError(lView, false);
                                        Btn_AudioRcvMarkVisible = System.Windows.Visibility.Hidden;
                                    }
                                }
                                else
                                {
                                    opeAudioRcvError(lView, true);
                                    opeAudioSndErrorMark(lView, true);
                                }
                                break;
                        }
                    }
                    else
                    {
                        // All other codes are stream errors. The audio marks become error marks
                        // first, with receiving muted, and the privacy mask and drag zoom are
                        // cleared before the pane is stopped.
                        if (lView.AudioRcvMarkVisible == System.Windows.Visibility.Visible)
                        {
                            // Same effect as opeAudioRcvError(lView, true), written out inline.
                            lView.AudioRcvMute = 1;
                            lView.AudioRcvMarkVisible = System.Windows.Visibility.Hidden;
                            lView.AudioRcvErrorMarkVisible = System.Windows.Visibility.Visible;
                        }

                        if (lView.AudioSndMarkVisible == System.Windows.Visibility.Visible)
                        {
                            lView.AudioSndMarkVisible = System.Windows.Visibility.Hidden;
                            lView.AudioSndErrorMarkVisible = System.Windows.Visibility.Visible;
                        }

                        if (lView.MaskShow == true)
                        {
                            lView.OpeClearPrivacyMask(false);
                        }
                        lView.opeClearDragzoom();

                        int playIconState = lView.getPlayIconState;
                        // A live error tears down the stream, while any other state is treated
                        // as playback and reconnected or released.
                        if (playIconState == (int)VideoStatus.PREVIEW)
                        {
                            // View_MyUserViewPlayStatus hides this mark again when the pane later
                            // reports a status other than -1. Stopping is guarded by ConnectFlg,
                            // so an error on a pane that is already stopped does not call
                            // PlayControl again. The snapshot button is disabled when the failing
                            // pane is the selected one.
                            lView.ErrorMarkVisible = System.Windows.Visibility.Visible;
                            OutputLog.OutputLog("lView.ConnectFlg[" + lView.ConnectFlg.ToString() + "]", LogLevel.DEBUG);
                            if (lView.ConnectFlg == true)
                            {
                                lView.PlayControl(1, 1, 0);
                                lView.ConnectFlg = false;
                                lView.ClearImage();
                                if (lView.viewNum == NowSelectViewNum)
                                {
                                    Btn_SnapshotIsEnable = false;
                                }
                            }
                            // Only these device types go through the LiveHDRManageUID and
                            // LiveHDRManageIPA bookkeeping here; panes of other types are stopped
                            // but not closed or disconnected in this branch.
                            if (lView.DeviceType == (int)MINTDeviceType1.Other || lView.DeviceType == (int)MINTDeviceType1.NS202 || lView.DeviceType == (int)MINTDeviceType1.TYPE_NO || lView.DeviceType == DeviceType_ASR500)
                            {
                                // The pane's IP must be in LiveHDRManageUID for any close or
                                // disconnect to happen, and that entry is removed first, whatever
                                // the IPA count turns out to be.
                                if (LiveHDRManageUID.ContainsKey(lView.IPAddr) == true)
                                {
                                    OutputLog.OutputLog("LiveHDRManageUID key IPA[" + lView.IPAddr + "]", LogLevel.DEBUG);
                                    LiveHDRManageUID.Remove(lView.IPAddr);
                                    OutputLog.OutputLog("LiveHDRManageUID Remove IPA[" + lView.IPAddr + "]", LogLevel.DEBUG);
                                    // LiveHDRManageIPA holds a count per IP. A count of 0 closes
                                    // this pane and drops the entry. A count above 0 disconnects
                                    // this pane, decrements the count and walks the other panes on
                                    // the same IP. A count below 0 is handled like 0 in the final
                                    // else.
                                    if (this.LiveHDRManageIPA.ContainsKey(lView.IPAddr) == true)
                                    {
                                        int nConnect = this.LiveHDRManageIPA[lView.IPAddr];
                                        OutputLog.OutputLog("###MyOnError LiveHDRManageIPA[" + lView.IPAddr + "] nConnect数[" + nConnect.ToString() + "]", LogLevel.DEBUG);
                                        if (nConnect == 0)
                                        {
                                            lView.Close();
                                            this.LiveHDRManageIPA.Remove(lView.IPAddr);
                                            OutputLog.OutputLog("LiveHDRManageIPA.Remove IPA[" + lView.IPAddr + "]", LogLevel.DEBUG);
                                        }
                                        else if (nConnect > 0)
                                        {
                                            // Example with count 2 and live panes A (failing), B
                                            // and C on one IP: A is disconnected and the count
                                            // becomes 1; B sees 1, is stopped and disconnected,
                                            // and the count becomes 0; C sees 0, is stopped,
                                            // closed, and the entry is removed. With count 1 and
                                            // panes A and B, A is disconnected and B is the one
                                            // closed. If no other live pane shares the IP, the
                                            // entry stays at 0, and a later error on that IP takes
                                            // the close branch.
                                            lView.DisConnect();
                                            this.LiveHDRManageIPA[lView.IPAddr] = this.LiveHDRManageIPA[lView.IPAddr] - 1;

                                            foreach (ASM970.monitor.ImageWindow.UserView otherView in UserViewCtrls)
                                            {
                                                if ((lView.Equals(otherView) == false))
                                                {
                                                    int otherPlayIconState = otherView.getPlayIconState;
                                                    // Only other panes that are visible, on the same IP
                                                    // and showing the live icon take part; hidden or
                                                    // playback panes on that IP are skipped.
                                                    if ((otherView.IPAddr.Equals(lView.IPAddr) == true) && (otherView.IsVisible == true) && (otherPlayIconState == (int)VideoStatus.PREVIEW))
                                                    {
                                                        if (LiveHDRManageIPA[lView.IPAddr] == 0)
                                                        {
                                                            if (otherView.ConnectFlg == true)
                                                            {
                                                                otherView.PlayControl(1, 1, 0);
                                                                otherView.ConnectFlg = false;
                                                                if (otherView.MaskShow == true)
                                                                {
                                                                    otherView.OpeClearPrivacyMask(false);
                                                                }
                                                                otherView.ClearImage();
                                                            }
                                                            OutputLog.OutputLog("###MyOnError LiveHDRManageIPA[" + lView.IPAddr + "] nConnect数[" + this.LiveHDRManageIPA[lView.IPAddr] + "]", LogLevel.DEBUG);

                                                            otherView.Close();
                                                            this.LiveHDRManageIPA.Remove(lView.IPAddr);
                                                            OutputLog.OutputLog("LiveHDRManageIPA.Remove IPA[" + lView.IPAddr + "]", LogLevel.DEBUG);
                                                            if (otherView.ErrorMarkVisible != System.Windows.Visibility.Visible)
                                                            {
                                                                otherView.ErrorMarkVisible = System.Windows.Visibility.Visible;
                                                            }
                                                            // The break is required because the IP key has just
                                                            // been removed, so reading
                                                            // LiveHDRManageIPA[lView.IPAddr] for a further pane
                                                            // would throw KeyNotFoundException.
                                                            break;
                                                        }
                                                        else
                                                        {
                                                            // When the count is still above 0, this pane is
                                                            // stopped and disconnected rather than closed, the
                                                            // count drops by one, and the pane gets the error
                                                            // mark too.
                                                            if (otherView.ConnectFlg == true)
                                                            {
                                                                otherView.PlayControl(1, 1, 0);
                                                                otherView.ConnectFlg = false;
                                                                if (otherView.MaskShow == true)
                                                                {
                                                                    otherView.OpeClearPrivacyMask(false);
                                                                }
                                                                otherView.ClearImage();
                                                            }
                                                            OutputLog.OutputLog("###MyOnError LiveHDRManageIPA[" + lView.IPAddr + "] nConnect数[" + this.LiveHDRManageIPA[lView.IPAddr] + "]", LogLevel.DEBUG);
                                                            otherView.DisConnect();

                                                            this.LiveHDRManageIPA[lView.IPAddr] = this.LiveHDRManageIPA[lView.IPAddr] - 1;
                                                            OutputLog.OutputLog("###LiveHDRManage Delete IPA[" + lView.IPAddr + "] Count[" + LiveHDRManageIPA[lView.IPAddr] + "]", LogLevel.DEBUG);
                                                            if (otherView.ErrorMarkVisible != System.Windows.Visibility.Visible)
                                                            {
                                                                otherView.ErrorMarkVisible = System.Windows.Visibility.Visible;
                                                            }
                                                        }

                                                    }

                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A negative count is handled like 0: this pane is
                                            // closed and the entry removed.
                                            lView.Close();
                                            this.LiveHDRManageIPA.Remove(lView.IPAddr);
                                            OutputLog.OutputLog("###[Error]LiveHDRManageIPA.Remove IPA[" + lView.IPAddr + "]", LogLevel.DEBUG);
                                        }
                                    }
                                    else
                                    {
                                        // When the IP has a UID entry but no count entry, the pane
                                        // is closed directly.
                                        lView.Close();
                                    }
                                }
                                else
                                {
                                    // Without a LiveHDRManageUID entry, nothing is closed or
                                    // disconnected here; the pane has only been stopped above.
                                    OutputLog.OutputLog("LiveHDRManageUID no key IPA[" + lView.IPAddr + "]", LogLevel.DEBUG);
                                }
                            }

                        }
                        else
                        {
                            // Playback path. A pane without the sync mark is stopped, closed and
                            // restarted live. A sync-play pane is torn down using the shared
                            // SyncPlayManageIPAddr count, and the stop is reported with
                            // ClientNotifySendStop.
                            OutputLog.OutputLog("###FrmMonitor_MyOnError: PlayState.Liveでない", LogLevel.DEBUG);

                            if (lView.getSyncMarkVisible != System.Windows.Visibility.Visible)
                            {

                                // The playback timer is stopped before PlayControl switches the
                                // pane back to PREVIEW at normal speed, and Close then drops its
                                // connection. ConnectFlg false means a later error will not try to
                                // stop the pane again.
                                lView.playTimerEnabled(false);
                                lView.PlayControl((int)VideoStatus.PREVIEW, VideoSpeedDef.SPEED_NORMAL, 0);

                                lView.Close();
                                lView.ConnectFlg = false;

                                if (lView.AudioRcvMarkVisible == System.Windows.Visibility.Visible)
                                {
                                    lView.AudioRcvMute = 1;
                                    lView.AudioRcvMarkVisible = System.Windows.Visibility.Hidden;
                                    lView.AudioRcvErrorMarkVisible = System.Windows.Visibility.Visible;
                                }

                                // The icon and the CGI play state are both reset to 0 (live). This
                                // keeps the status reported through CgiDecoder matching what the
                                // view shows.
                                lView.setPlayIconState((int)VideoStatus.PREVIEW, 0);
                                CgiDecoder.setPlayState(lView.viewNum, CgiDecoder.CGIPLAYStatus[(int)VideoStatus.PREVIEW]);

                                // With a stored address, the pane is rebuilt for live view in this
                                // order: resolution, stream number, display mode, H.264 colour
                                // range, the saved PSAPI settings, decode resolution, live rate
                                // and port. Audio is then checked for pane 0 only, and the privacy
                                // mask is set for the pane's IP and channel. opeLiveLocal runs
                                // last, after the settings have been applied.
                                if (lView.ViewPSAPISet.IPAddress != null)
                                {
                                    setResolutionALL(lView.viewNum);
                                    setStreamNum(Now_Div_Id, lView.viewNum, lView.ViewPSAPISet.StreamFormat, lView.ViewPSAPISet.IPAddress, lView.ViewPSAPISet.CHNo);
                                    setDispMode(lView.viewNum);
                                    setH264ColorRangeMode(lView.viewNum);
                                    lView.setPSAPI(lView.ViewPSAPISet);
                                    setDecResolutionMode(lView.viewNum);
                                    setLiveRate(lView.viewNum);
                                    setMpeg4H264Port(lView.viewNum);
                                    if (lView.viewNum == 0)
                                    {
                                        opeAudioCheck(lView.viewNum);
                                    }
                                    usrViewWrap_opeSetPrivacyMask(lView, lView.IPAddr, lView.DispCH);
                                    opeLiveLocal(lView.viewNum);
                                }
                                else
                                {
                                    // With no stored address there is nothing to reconnect to, so
                                    // the pane is left cleared and disconnected.
                                    lView.ClearImage();
                                }
                            }
                            else
                            {
                                if (lView.AudioRcvMarkVisible == System.Windows.Visibility.Visible)
                                {
                                    lView.AudioRcvMute = 1;
                                    lView.AudioRcvMarkVisible = System.Windows.Visibility.Hidden;
                                    lView.AudioRcvErrorMarkVisible = System.Windows.Visibility.Visible;
                                }

                                // For a sync-play pane, the sync mark is hidden first, then the
                                // timer stops, PlayControl switches to PREVIEW at normal speed and
                                // the image is cleared. The icon and CgiDecoder state are reset to
                                // PREVIEW as on the non-sync path.
                                lView.setSyncMarkVisible(System.Windows.Visibility.Hidden);
                                lView.playTimerEnabled(false);
                                lView.PlayControl((int)VideoStatus.PREVIEW, VideoSpeedDef.SPEED_NORMAL, 0);
                                lView.ClearImage();
                                lView.ConnectFlg = false;

                                lView.setPlayIconState((int)VideoStatus.PREVIEW, 0);
                                CgiDecoder.setPlayState(lView.viewNum, CgiDecoder.CGIPLAYStatus[(int)VideoStatus.PREVIEW]);
                                var ip = lView.IPAddr;
                                // SyncPlayManageIPAddr mirrors the live bookkeeping for sync
                                // playback. A count above 0 disconnects this pane, decrements the
                                // count and walks the other sync-marked visible panes on the same
                                // IP until the count reaches 0 and that pane is closed. A count of
                                // 0 or below closes this pane and removes the entry, and a missing
                                // entry closes this pane. Unlike the live walk, other panes are
                                // not filtered by play icon state.
                                if (SyncPlayManageIPAddr.ContainsKey(ip) == true)
                                {
                                    if (SyncPlayManageIPAddr[ip] > 0)
                                    {
                                        lView.DisConnect();
                                        this.SyncPlayManageIPAddr[ip] = this.SyncPlayManageIPAddr[ip] - 1;
                                        foreach (ASM970.monitor.ImageWindow.UserView otherView in UserViewCtrls)
                                        {
                                            if ((lView.Equals(otherView) == false) && (otherView.IPAddr.Equals(ip) == true) && (otherView.IsVisible == true) && (otherView.getSyncMarkVisible == System.Windows.Visibility.Visible))
                                            {
                                                if (SyncPlayManageIPAddr[ip] == 0)
                                                {
                                                    if (otherView.ConnectFlg == true)
                                                    {
                                                        otherView.PlayControl((int)VideoStatus.PREVIEW, VideoSpeedDef.SPEED_NORMAL, 0);
                                                        otherView.ConnectFlg = false;
                                                        if (otherView.MaskShow == true)
                                                        {
                                                            otherView.OpeClearPrivacyMask(false);
                                                        }
                                                        otherView.ClearImage();
                                                    }
                                                    OutputLog.OutputLog("MyOnError SyncPlayManageIPAddr[" + ip + "] nConnect数[" + this.SyncPlayManageIPAddr[lView.IPAddr] + "]", LogLevel.DEBUG);

                                                    otherView.Close();
                                                    this.SyncPlayManageIPAddr.Remove(ip);
                                                    // Panes touched by this teardown get HttpTimeout 5
                                                    // and SkipRecordGap 1, the same values set on the
                                                    // failing pane after the walk.
                                                    otherView.HttpTimeout = 5;
                                                    otherView.SkipRecordGap = 1;
                                                    OutputLog.OutputLog("SyncPlayManageIPAddr.Remove IPA[" + ip + "]", LogLevel.DEBUG);
                                                    if (otherView.ErrorMarkVisible != System.Windows.Visibility.Visible)
                                                    {
                                                        otherView.ErrorMarkVisible = System.Windows.Visibility.Visible;
                                                    }
                                                    // As in the live walk, the break avoids reading the
                                                    // removed key for the next pane.
                                                    break;
                                                }
                                                else
                                                {
                                                    if (otherView.ConnectFlg == true)
                                                    {
                                                        otherView.PlayControl((int)VideoStatus.PREVIEW, VideoSpeedDef.SPEED_NORMAL, 0);
                                                        otherView.ConnectFlg = false;
                                                        if (otherView.MaskShow == true)
                                                        {
                                                            otherView.OpeClearPrivacyMask(false);
                                                        }
                                                        otherView.ClearImage();
                                                    }
                                                    OutputLog.OutputLog("MyOnError SyncPlayManageIPAddr[" + ip + "] nConnect数[" + this.SyncPlayManageIPAddr[ip] + "]", LogLevel.DEBUG);
                                                    otherView.DisConnect();
                                                    otherView.HttpTimeout = 5;
                                                    otherView.SkipRecordGap = 1;
                                                    this.SyncPlayManageIPAddr[ip] = this.SyncPlayManageIPAddr[ip] - 1;
                                                    OutputLog.OutputLog("SyncPlayManageIPAddr Delete IPA[" + ip + "] Count[" + SyncPlayManageIPAddr[ip] + "]", LogLevel.DEBUG);
                                                    if (otherView.ErrorMarkVisible != System.Windows.Visibility.Visible)
                                                    {
                                                        otherView.ErrorMarkVisible = System.Windows.Visibility.Visible;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        lView.Close();
                                        this.SyncPlayManageIPAddr.Remove(ip);
                                    }
                                }
                                else
                                {
                                    lView.Close();
                                }
                                lView.HttpTimeout = 5;
                                lView.SkipRecordGap = 1;

                                // After sync teardown, a ClientNotifySendStop event with OnOff
                                // false is passed to mc.sendmessage, and the error notice itself
                                // follows below.
                                EventObj playBackEvent = new EventObj();
                                playBackEvent.FunctionNo = FuncNo.ClientNotifySendStop;
                                playBackEvent.OnOff = false;
                                playBackEvent.MonitorWindowNumber = MonitorWindowNumber;
                                mc.sendmessage(playBackEvent);
                                playBackEvent = null;
                            }
                        }

                        // Only the stream-error path forwards the notice; the audio-only paths
                        // above handle their codes locally.
                        e.MonitorWindowNumber = MonitorWindowNumber;
                        mc.sendmessage(e);
                    }

                    // Restores OnErrorEnable, which was set to 0 at the start of handling for
                    // ASR500 panes.
                    if (lView.DeviceType == DeviceType_ASR500)
                    {
                        lView.OnErrorEnable = 1;
                    }

                    // An error on the selected pane closes a visible fisheyeControl, whichever
                    // path handled the code.
                    if (this.NowSelectViewNum == lView.viewNum)
                    {
                        if (fisheyeControl != null)
                        {
                            if (fisheyeControl.Visible == true)
                            {
                                fisheyeControl.Close();
                            }
                        }
                    }
                }
            }
            e = null;
        }


        /*****************************************************
         *関数名    :getPSAPIErrorMethodCode
         *機能概要    :非同期のエラーコードからSendMessageメソッドのメソッドコードを取得する
         *機能説明    :
         *引数    :エラーコード
         *戻値    :メソッドコード
         *****************************************************/
        private int getPSAPIErrorMethodCode(int errorCode)
        {
            // Extracts the ten-thousands and thousands digits of the full error code: the
            // remainder below 100000 minus the remainder below 1000, divided by 1000. Example:
            // -1243510 % 100000 is -43510 and % 1000 is -510; (-43510 + 510) / 1000 is -43, which
            // is returned as 43. For 1243510 the same steps give 43 directly.
            int remainder = errorCode % 100000;
            int lowDigits = errorCode % 1000;
            int methodCode = (remainder - lowDigits) / 1000;
            // C# % keeps the sign of the dividend, so negative codes yield a negative quotient; it
            // is flipped so callers can compare against 43 whatever the sign.
            if (methodCode < 0)
            {
                methodCode = -1 * methodCode;
            }
            return methodCode;
        }





        /*****************************************************
         *関数名    :opeAudioRcvError
         *機能概要    :音声受信マークおよび音声受信エラーマークの表示を切り替える
         *機能説明    :
         *引数    :lView<br>
         *        :error<br>
         *戻値    :なし
         *****************************************************/
        private void opeAudioRcvError(ASM970.monitor.ImageWindow.UserView lView, bool error)
        {
            // Turns off the receive-audio mark on a pane. When the mark is visible, it mutes
            // receiving with AudioRcvMute 1, hides the mark and, if error is true, shows the error
            // mark. A pane whose receive mark is already hidden is left unchanged, so no error
            // mark appears there even with error true. Passing false does not hide an error mark
            // that is already showing.
            OutputLog.OutputLog("[Call]opeAudioRcvError", LogLevel.DEBUG);

            if (lView.AudioRcvMarkVisible == System.Windows.Visibility.Visible)
            {
                lView.AudioRcvMute = 1;
                lView.AudioRcvMarkVisible = System.Windows.Visibility.Hidden;
                if (error == true)
                {
                    // エラーマーク表示
                    lView.AudioRcvErrorMarkVisible = System.Windows.Visibility.Visible;
                }
            }
        }






    }
}
