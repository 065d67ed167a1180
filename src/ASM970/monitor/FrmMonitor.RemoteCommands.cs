/*
 * Receives commands from a remote server channel and applies them to the window's grid of UserView
 * controls, and also handles alarm colouring, disconnecting a view, choosing a culture name and
 * shutting the application down. ms_Setup creates a ClsServer and subscribes ms_MyProcRecved,
 * which moves each EventObj onto the window's dispatcher thread before opeMyProcRecved switches on
 * its FunctionNo. Several commands answer through mc.sendmessage with a new EventObj stamped with
 * MonitorWindowNumber, and sync-play time replies are built from opeGetViewNumOnSyncPlay and
 * opeGetPlayTimeInView, which parses a view's on-screen time text. State shared across calls
 * includes flgUseMonToCon (set by START, cleared by END, read by DisConnect), NowSelectViewNum,
 * SyncPlayManageIPAddr, ASR500CamID and the timers started here. END starts processTimer, whose
 * tick tears down timers and dialogs and ends the application.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using ASM970.Lib.XML;
using ASM970.Lib.Common;
using ASM970.Lib.WriteLog;
using ASM970.monitor.WriteLog;
using ASM970.monitor.RemoteTransObject;
using ASM970.monitor.ImageWindow;
using ASM970ControlOCX;
using ASM970.Lib.RemoteTransObject;
using ASM970.Lib.OperationLog;

namespace ASM970.monitor
{
    /// <summary>
    /// FrmMonitor.xaml の相互作用ロジック
    /// </summary>
    public partial class FrmMonitor : Window
    {
        /// <summary>
        /// With "off" the alarm border is hidden and the information bar goes back to grey when
        /// unselected or orange when selected, and either alarm state is mapped to its normal
        /// counterpart. Any other string is used as the colour of both the bar and the alarm, the
        /// border is shown and normal states become alarm states. For example, SEL_NORMAL with
        /// "#FFFF0000" ends as SEL_ALARM with a red bar and border. A SelectState outside the four
        /// known values keeps its value. The index i must be valid for UserViewCtrls.
        /// </summary>
        private void setAlarmBorder(int i, string strColor)//指定位置アラーム用enabled可視不可視と色変更
        {
            OutputLog.OutputLog("[CALL]setAlarmBorder strColor [" + strColor + "]", LogLevel.DEBUG);

            // The match is an exact, case-sensitive comparison, so "Off" or "OFF" is taken as a
            // colour string.
            if (strColor == "off")
            {
                UserViewCtrls[i].AlarmBorderVisible = Visibility.Hidden;
                // The NOSEL_NORMAL and SEL_NORMAL cases assign the state they already hold, so
                // only the two alarm cases actually change SelectState here; the bar and font are
                // repainted in every case.
                switch (UserViewCtrls[i].SelectState)
                {
                    case (int)UserView.SELECT_STATE.NOSEL_NORMAL:
                        UserViewCtrls[i].InformationBarColorChange("#FF808080");
                        UserViewCtrls[i].InformationFontColorChange(false);
                        UserViewCtrls[i].SelectState = (int)UserView.SELECT_STATE.NOSEL_NORMAL;
                        break;
                    case (int)UserView.SELECT_STATE.SEL_NORMAL:
                        UserViewCtrls[i].InformationBarColorChange("#FFFF7C00");
                        UserViewCtrls[i].InformationFontColorChange(true);
                        UserViewCtrls[i].SelectState = (int)UserView.SELECT_STATE.SEL_NORMAL;
                        break;
                    case (int)UserView.SELECT_STATE.NOSEL_ALARM:
                        UserViewCtrls[i].InformationBarColorChange("#FF808080");
                        UserViewCtrls[i].InformationFontColorChange(false);
                        UserViewCtrls[i].SelectState = (int)UserView.SELECT_STATE.NOSEL_NORMAL;
                        break;
                    case (int)UserView.SELECT_STATE.SEL_ALARM:
                        UserViewCtrls[i].InformationBarColorChange("#FFFF7C00");
                        UserViewCtrls[i].InformationFontColorChange(true);
                        UserViewCtrls[i].SelectState = (int)UserView.SELECT_STATE.SEL_NORMAL;
                        break;
                }
            }
            else
            {
                // The alarm colour replaces the bar colour whether or not the view is selected, so
                // in alarm a selected view no longer shows the orange bar.
                UserViewCtrls[i].InformationBarColorChange(strColor);
                UserViewCtrls[i].AlarmColorChange(strColor);
                UserViewCtrls[i].AlarmBorderVisible = Visibility.Visible;
                // The font is set to its unselected style even for a selected view, matching the
                // alarm bar that replaced the orange one.
                UserViewCtrls[i].InformationFontColorChange(false);

                // Alarm states map to themselves, so a repeated alarm only repaints the colours
                // and keeps the selection half of the state.
                switch (UserViewCtrls[i].SelectState)
                {
                    case (int)UserView.SELECT_STATE.NOSEL_NORMAL:
                        UserViewCtrls[i].SelectState = (int)UserView.SELECT_STATE.NOSEL_ALARM;
                        break;
                    case (int)UserView.SELECT_STATE.SEL_NORMAL:
                        UserViewCtrls[i].SelectState = (int)UserView.SELECT_STATE.SEL_ALARM;
                        break;
                    case (int)UserView.SELECT_STATE.NOSEL_ALARM:
                        UserViewCtrls[i].SelectState = (int)UserView.SELECT_STATE.NOSEL_ALARM;
                        break;
                    case (int)UserView.SELECT_STATE.SEL_ALARM:
                        UserViewCtrls[i].SelectState = (int)UserView.SELECT_STATE.SEL_ALARM;
                        break;
                }
            }
        }

        /// <summary>
        /// Sets only the view's SettingDisp flag; the index must be valid for UserViewCtrls.
        /// </summary>
        private void SettingDisp(int i)//設定中表示
        {
            OutputLog.OutputLog("[CALL]SettingDisp", LogLevel.ERROR);
            UserViewCtrls[i].SettingDisp = true;
        }

        /// <summary>
        /// Takes one of three paths. A connected view without the sync mark is stopped and, if the
        /// stop succeeds, closed. A connected view with the sync mark is stopped, cleared and
        /// either disconnected or closed according to SyncPlayManageIPAddr, then marked DISCONNECT
        /// for both the view and the CGI status. A view already in DISCONNECT gets a play command
        /// when its background worker is idle. Every path ends by saving ConnectFlg into
        /// BeforeConnectFlg.
        /// </summary>
        private void DisConnect(int viewNum)//見るのやめるボタン・サイズ変更のとき
        {
            OutputLog.OutputLog("[CALL]DisConnect ViewNum[" + viewNum + "]", LogLevel.DEBUG);

            int ret = 0;

            if (UserViewCtrls[viewNum].getPlayIconState != (int)UserView.PLAYICON_STATUS.DISCONNECT)
            {
                //シンクロマーク表示時はSpecialPlayTimeを待避しない(仕様)
                if (UserViewCtrls[viewNum].getSyncMarkVisible == Visibility.Hidden)
                {
                    // SpecialPlayTime is saved only while commands come from the monitor window, a
                    // mode set by START and cleared by END.
                    if (flgUseMonToCon == true)
                    {
                        // The frame time must not be null here, since its Length is read directly.
                        string ftime = UserViewCtrls[viewNum].GetFrameTime;
                        // A frame time longer than TIME_FORMAT_TEXT is cut to that length; a
                        // shorter one clears SpecialPlayTime to null rather than keeping a partial
                        // time.
                        if (ftime.Length >= TIME_FORMAT_TEXT.Length)
                        {
                            UserViewCtrls[viewNum].SpecialPlayTime = ftime.Substring(0, TIME_FORMAT_TEXT.Length);
                        }
                        else
                        {
                            UserViewCtrls[viewNum].SpecialPlayTime = null;
                        }
                    }

                    // The play timer is turned off before the stop command, so it is off even when
                    // the stop fails and the view stays open.
                    UserViewCtrls[viewNum].playTimerEnabled(false);
                    ret = UserViewCtrls[viewNum].PlayControl((int)RPD_Function.RPDSTOP, 1, 0);
                    // Close runs only when RPDSTOP returns 0; any other code leaves the view open.
                    if (ret == 0)
                    {
                        UserViewCtrls[viewNum].Close();
                    }
                }
                else
                {
                    // The sync-mark path runs the stop without checking its result, so teardown
                    // goes ahead even if stopping fails.
                    UserView uCtrl = UserViewCtrls[viewNum];
                    uCtrl.setSyncMarkVisible(Visibility.Hidden);
                    uCtrl.playTimerEnabled(false);
                    uCtrl.PlayControl((int)RPD_Function.RPDSTOP, 1, 0);
                    uCtrl.ClearImage();

                    string tmpIPA = uCtrl.IPAddr;
                    // SyncPlayManageIPAddr works as a per-address counter. While the count is
                    // above zero the view only disconnects and the count drops by one, and the
                    // call that finds zero closes the view and removes the address. For example, a
                    // count of 2 gives DisConnect (count 1), DisConnect (count 0), then Close and
                    // removal. An address not in the map is simply closed.
                    if (SyncPlayManageIPAddr.ContainsKey(tmpIPA))
                    {
                        if (SyncPlayManageIPAddr[tmpIPA] > 0)
                        {
                            uCtrl.DisConnect();
                            SyncPlayManageIPAddr[tmpIPA]--;
                        }
                        else
                        {
                            uCtrl.Close();
                            SyncPlayManageIPAddr.Remove(tmpIPA);
                        }
                    }
                    else
                    {
                        uCtrl.Close();
                    }

                    // After a sync-play disconnect these three properties are reset to fixed
                    // values before the view is reused.
                    uCtrl.HttpTimeout = 5;
                    uCtrl.SkipRecordGap = 1;
                    uCtrl.OnRecordStatusEnable = 0;

                    // The play icon is set to DISCONNECT, which sends a later call to this method
                    // down the already-disconnected path.
                    uCtrl.setPlayIconState((int)UserView.PLAYICON_STATUS.DISCONNECT, 0);
                    //CGIのステータス管理を更新
                    if (CgiDecoder != null)
                    {
                        // The CGI status update is skipped when CgiDecoder has not been created.
                        CgiDecoder.setPlayState(viewNum, CgiDecoder.CGIPLAYStatus[(int)ClsCGIDecode.CGIPLAYSTATUS.DISCONNECT]);
                    }
                }
            }
            else
            {
                // Nothing happens while the view's background worker is running, which also keeps
                // ConnectFlg set further down.
                if (!UserViewCtrls[viewNum].bgwIsBusy)
                {
                    // Audio is stopped before the play command is sent to the disconnected view.
                    opeAudioStop(viewNum);//表示終了->音声停止
                    ret = UserViewCtrls[viewNum].PlayControl((int)RPD_Function.RPDPLAY, 1, 0);//DISCONNECTからDISCONNECTを受けた時
                    if (ret != 0)
                    {
                        // Folds the return code: the digits from the ten-millions place upward are
                        // scaled by 1000 and the last three digits are added. For example, ret
                        // 123004567 gives 12 * 1000 + 567 = 12567. The arithmetic is done in int
                        // and then widened to long; for a negative ret, C# division and remainder
                        // both keep the sign.
                        long chk = ret / 10000000 * 1000 + ret % 1000;
                        // Only a folded code equal to PARAMETER_ERROR starts the background
                        // worker; other error codes are ignored.
                        if (chk == (Int64)MpegDll.PARAMETER_ERROR)
                        {
                            // The busy flag is checked again right before bgw_start, so a worker
                            // is not started twice.
                            if(!UserViewCtrls[viewNum].bgwIsBusy)
                            {
                                UserViewCtrls[viewNum].bgw_start();
                            }
                        }
                    }
                    else
                    {
                        OutputLog.OutputLog("DisConnect:viewNum[" + viewNum + "] DisConnectHDR()", LogLevel.DEBUG);
                        // A successful play command on a disconnected view leads to DisConnectHDR.
                        DisConnectHDR(viewNum);
                    }
                }
            }

            // BeforeConnectFlg is captured before ConnectFlg is cleared, so it holds the
            // pre-disconnect value on every path.
            UserViewCtrls[viewNum].BeforeConnectFlg = UserViewCtrls[viewNum].ConnectFlg;

            // ConnectFlg stays true while the background worker runs, so a view whose reconnect
            // worker was just started still counts as connected.
            if (!UserViewCtrls[viewNum].bgwIsBusy)
            {
                UserViewCtrls[viewNum].ConnectFlg = false;
            }
        }

        /// <summary>
        /// Maps 0 to "en-US", 1 to "zh-cn" and 3 to "en-GB". Value 2 and any other value fall to
        /// the default "en-US". The method only stores m_CultureName and applies nothing itself.
        /// </summary>
        private void ChgCultureName(int language)
        {
            OutputLog.OutputLog("[CALL]ChgCultureName", LogLevel.DEBUG);

            switch (language)
            {
                case 0:
                    m_CultureName = "en-US";
                    break;

                case 1:
                    m_CultureName = "zh-cn";
                    break;

                case 3:
                    m_CultureName = "en-GB";
                    break;

                default:
                    m_CultureName = "en-US";
                    break;
            }
        }

        #region Remote Server
        /// <summary>
        /// Each call creates a new ClsServer and stores it in ms. The receive handler is attached
        /// before create_server_channel is called with param.
        /// </summary>
        private void ms_Setup(string param)
        {
            ms = new ClsServer();

            ms.SendReceiveMessage += new CallEventHandler(ms_MyProcRecved);
            ms.create_server_channel(param);
        }

        /// <summary>
        /// Events can arrive off the UI thread. When CheckAccess is false, Dispatcher.Invoke at
        /// Send priority runs opeMyProcRecved synchronously on the dispatcher thread, so the caller
        /// waits until the command has been handled.
        /// </summary>
        private void ms_MyProcRecved(EventObj eventMsg)
        {
            if (this.Dispatcher.CheckAccess())
            {
                opeMyProcRecved(eventMsg);
            }
            else
            {
                this.Dispatcher.Invoke(DispatcherPriority.Send, (Action)(() =>
                {
                    opeMyProcRecved(eventMsg);
                }));
            }
            return;
        }

        /// <summary>
        /// Handles only EVENT_MONITOR events; other event numbers fall through untouched. Any
        /// exception escaping a case is logged at the end and the rest of that command is
        /// abandoned, although steps already done remain. When reached through ms_MyProcRecved this
        /// runs on the dispatcher thread, so the CheckAccess checks below take the direct branch.
        /// </summary>
        private void opeMyProcRecved(EventObj eventMsg)
        {
            try
            {
                if (eventMsg.EventNo == (int)EventNo.EVENT_MONITOR)
                {
                    // SYNC_MON_TIME is left out of the debug log; every other function number is
                    // logged.
                    if (eventMsg.FunctionNo != (int)Function.SYNC_MON_TIME)
                    {
                        OutputLog.OutputLog("[CALL]ms_MyProcRecved", LogLevel.DEBUG);
                        OutputLog.OutputLog("FunctionNo:" + eventMsg.FunctionNo, LogLevel.DEBUG);
                    }

                    switch (eventMsg.FunctionNo)
                    {
                        // START does nothing unless StartNotice is present, and it switches
                        // DisConnect into the mode where it saves SpecialPlayTime.
                        case (int)Function.START:

                            if (eventMsg.StartNotice != null)
                            {

                                //モニタウインドウからの指示に切り替え                        
                                flgUseMonToCon = true;

                                //同接続で生成してあるViewを想定...
                                if (eventMsg.MultiCastAutoStart != null)
                                {
                                    // The loop starts at index 1, so view 0 does not receive
                                    // MultiCastAutoStart, while the audio settings below go only
                                    // to view 0.
                                    for (int i = 1; i < UserViewCtrls.Count; i++)
                                    {
                                        UserViewCtrls[i].m_MultiCastAutoStart = eventMsg.MultiCastAutoStart;
                                    }
                                }

                                if (eventMsg.AudioRecep != null)
                                {
                                    UserViewCtrls[0].AudioRecep = eventMsg.AudioRecep;
                                }
                                if (eventMsg.AudioTrans != null)
                                {
                                    UserViewCtrls[0].AudioTrans = eventMsg.AudioTrans;
                                }

                                // PrivacyMask is read without a null check. If it is null, the
                                // exception reaches the outer catch and all later START steps,
                                // including the CGI server start, are skipped.
                                if (eventMsg.PrivacyMask.Count > 0)
                                {
                                    foreach (var itm in UserViewCtrls)
                                    {
                                        itm.PrivacyMaskInView = eventMsg.PrivacyMask;
                                    }
                                }

                                if (eventMsg.IproForDragzoom != null)
                                {
                                    foreach (var itm in UserViewCtrls)
                                    {
                                        itm.IproForDragzoom = eventMsg.IproForDragzoom;
                                    }
                                }

                                // CgiDecoder is used here without the null check used elsewhere,
                                // so START relies on it being created beforehand.
                                CgiDecoder.CGIServerPortNum = eventMsg.StartNotice.PortNo;
                                // All three CGI server settings are assigned before CGIServerStart
                                // is called.
                                CgiDecoder.CGIServerLocalIPA = eventMsg.StartNotice.LocalIPAddress;
                                CgiDecoder.CGIServerIPAddress = eventMsg.StartNotice.ASC970ServerIPAddress;
                                CgiDecoder.CGIServerStart();

                                UserID = eventMsg.StartNotice.UserID;
                                // Face handling is enabled only when IsFace and IsFaceSearch are
                                // both true; either flag alone leaves _isFace false.
                                _isFace = eventMsg.IsFace && eventMsg.IsFaceSearch;

                                if (_isFace)
                                {
                                    // Face detection is initialised on the dispatcher thread, and
                                    // IsFaceKnowWho is applied only to view 0.
                                    if (this.Dispatcher.CheckAccess())
                                    {
                                        FaceDetectInitialize(eventMsg.IsFaceReg);
                                        UserViewCtrls[0].IsFaceKnowWho = eventMsg.IsFaceKnowWho;
                                    }
                                    else
                                    {
                                        Action act = () =>
                                        {
                                            FaceDetectInitialize(eventMsg.IsFaceReg);
                                            UserViewCtrls[0].IsFaceKnowWho = eventMsg.IsFaceKnowWho;
                                        };
                                        this.Dispatcher.Invoke(act);
                                        act = null;
                                    }
                                }

                                // _isFisheye is stored even when false, but FisheyeInitialize runs
                                // only when it is true, so its argument here is always true.
                                _isFisheye = eventMsg.IsFisheyeCamera;
                                if (_isFisheye)
                                {
                                    if (this.Dispatcher.CheckAccess())
                                    {
                                        FisheyeInitialize(eventMsg.IsFisheyeCamera);
                                    }
                                    else
                                    {
                                        Action act = () =>
                                        {
                                            FisheyeInitialize(eventMsg.IsFisheyeCamera);
                                        };
                                        this.Dispatcher.Invoke(act);
                                        act = null;
                                    }
                                }

                                // Quotes are stripped and the text is split on commas, and Init
                                // runs only with exactly five fields. For example,
                                // "\"a\",\"b\",\"c\",\"d\",\"e\"" becomes a, b, c, d and e, while
                                // four or six fields skip Init silently. Any exception here,
                                // including a null OperationLogParam, is swallowed so START
                                // continues.
                                try{
                                    string strOpeLogParam = eventMsg.OperationLogParam.Replace("\"", string.Empty);
                                    string[] arrOpeLogParam = strOpeLogParam.Split(',');
                                    if (arrOpeLogParam.Length == 5)
                                    {
                                        clsMonOpeLog.Init(arrOpeLogParam[0], arrOpeLogParam[1], arrOpeLogParam[2], arrOpeLogParam[3], arrOpeLogParam[4]);
                                    }

                                    if (!string.IsNullOrEmpty(eventMsg.OpeLogFolderPath))
                                    {
                                        clsMonOpeLog.SetOpeLogFolderPath(eventMsg.OpeLogFolderPath);
                                    }
                                }
                                catch { 
                                    //client.dllのバージョンが違うため出来ませんでした。
                                }

                                // Every view receives the new camera ID table, and the window then
                                // keeps its own copy made with Copy() as the local reference.
                                if (eventMsg.ASR500CamID != null)
                                {
                                    for (int i = 0; i < UserViewCtrls.Count; i++)
                                    {
                                        UserViewCtrls[i].updateASR500CamID(eventMsg.ASR500CamID);
                                    }
                                    //ローカルで持っているデータテーブルを最新にする
                                    if (ASR500CamID != null)
                                    {
                                        ASR500CamID = null;
                                    }
                                    ASR500CamID = eventMsg.ASR500CamID.Copy();
                                }

                                // An empty or missing ImageInfoList leaves the views' and window's
                                // existing lists unchanged.
                                if (eventMsg.ImageInfoList != null && eventMsg.ImageInfoList.Count > 0)
                                {
                                    foreach (var itm in UserViewCtrls)
                                    {
                                        itm.ImageInfoList = eventMsg.ImageInfoList;
                                    }
                                    ImageInfoList = eventMsg.ImageInfoList;
                                }

                                // The fisheye model list is passed to every view only when it is
                                // non-empty.
                                if (eventMsg.FisheyeSupportModelList != null && eventMsg.FisheyeSupportModelList.Count > 0)
                                {
                                    foreach (var itm in UserViewCtrls)
                                    {
                                        itm.FisheyeSupportModel = eventMsg.FisheyeSupportModelList;
                                    }
                                }

                                // The layout is rebuilt in order: division id to DIV, show it,
                                // apply the display pattern only for DIV_1 or DIV_4, choose the
                                // fisheye pattern, then finish setup. Only after that is
                                // REQUEST_CONN sent, and it is sent only when mc exists.
                                if (eventMsg.MonDivNotice != null)
                                {
                                    DIV div = chgDIVID(eventMsg.MonDivNotice.MonitorDivID);

                                    Div_Show(div);

                                    if (div == DIV.DIV_1 || div == DIV.DIV_4)
                                    {
                                        Chg_DispPattern(eventMsg.MonDivNotice.MonitorDispPattern.ToString(), true);
                                    }

                                    DivChangeFisheye();  //魚眼パターンの決定
                                    DivChangedSetup();
                                    EventObj evMsg = new EventObj();
                                    evMsg.FunctionNo = (int)(Function.REQUEST_CONN);
                                    if (mc != null)
                                    {
                                        evMsg.MonitorWindowNumber = MonitorWindowNumber;
                                        mc.sendmessage(evMsg);
                                    }
                                    evMsg = null;
                                }
                            }
                            break;

                        // Leaving monitor-window mode here stops DisConnect from saving
                        // SpecialPlayTime. Starting processTimer leads to processTimer_Tick, which
                        // shuts the application down.
                        case (int)Function.END:
                            flgUseMonToCon = false;
                            //クライアント再起動時最後に参照したDIV、パターンが出ているとおかしいため
                            if (processTimer != null)
                            {
                                processTimer.Start();
                            }
                            break;

                        // A single RegistryName takes precedence over RegistryNameList; when both
                        // are empty nothing is done.
                        case (int)Function.REGISTRY_CHANGE_INFOMATION:
                            if (string.IsNullOrEmpty(eventMsg.RegistryName) == false)
                            {
                                opeReflectChgRegist(eventMsg.RegistryName);
                            }
                            else if ((eventMsg.RegistryNameList != null) && (eventMsg.RegistryNameList.Count > 0))
                            {
                                opeRegistryChgPerf(eventMsg.RegistryNameList);
                            }
                            break;

                        case (int)Function.RESIZE:
                            // The resize is done on the dispatcher thread, using Invoke only when
                            // called from another thread.
                            if (this.Dispatcher.CheckAccess())
                            {
                                chgFormSize();
                            }
                            else
                            {
                                Action act = () =>
                                {
                                    chgFormSize();
                                };
                                this.Dispatcher.Invoke(act);
                                act = null;
                            }
                            break;

                        // A notice for this window selects a view here. A notice for another
                        // window clears the selection in this one.
                        case (int)Function.MONITOR_SELECT:
                            if (eventMsg.MonSelectNotice != null)
                            {
                                if (eventMsg.MonitorWindowNumber == this.MonitorWindowNumber)
                                {
                                    // MonitorCh is 1-based and views are 0-based, so channel 3
                                    // selects view 2.
                                    int ChNo = eventMsg.MonSelectNotice.MonitorCh - 1;
                                    int State = eventMsg.MonSelectNotice.MonitorSelectState;
                                    if (this.Dispatcher.CheckAccess())
                                    {
                                        opeMonitorSelectAction(ChNo, State);
                                    }
                                    else
                                    {                                    
                                        Action act = () =>
                                        {
                                            opeMonitorSelectAction(ChNo, State);
                                        };
                                        this.Dispatcher.Invoke(act);
                                        act = null;
                                    }
                                }
                                else                                
                                {
                                    // The loop runs to MAX_COUNT_VIEW, so UserViewCtrls must hold
                                    // at least that many views. A selected normal view is
                                    // repainted grey and unselected, while a selected alarm view
                                    // only drops its selection and keeps its alarm colours.
                                    for(int idx = 0; idx < MAX_COUNT_VIEW; idx++)
                                    {
                                        switch (UserViewCtrls[idx].SelectState)
                                        {
                                            case (int)UserView.SELECT_STATE.SEL_NORMAL:
                                                    UserViewCtrls[idx].InformationBarColorChange("#FF808080");
                                                    UserViewCtrls[idx].InformationFontColorChange(false);
                                                    UserViewCtrls[idx].SelectState = (int)UserView.SELECT_STATE.NOSEL_NORMAL;
                                            	break;
                                            case (int)UserView.SELECT_STATE.SEL_ALARM:
                                                UserViewCtrls[idx].SelectState = (int)UserView.SELECT_STATE.NOSEL_ALARM;
                                            	break;
                                            default:
                                            	break;
                                        }
                                    }
                                    // 同期再生リンク情報更新
                                    NowSelectViewNum = -1;
                                    // NowSelectViewNum of -1 means no view is selected, which the
                                    // EVENT_CAM_CTRL case checks before acting.
                                    flgNoticeMonSelect = false;
                                }
                            }
                            break;

                        case (int)Function.SYNC_MON_CMD:
                            // SyncPlayNoticeList must be non-null, and an empty list is ignored.
                            // The work is deferred: the list is parked in the timer's Tag and
                            // handled on its tick.
                            if (eventMsg.SyncPlayNoticeList.Count > 0)
                            {
                                if (SyncPlayTimer != null)
                                {
                                    // CONNCT_REQUEST_ACCEPT also writes SyncPlayTimer.Tag with a
                                    // different object, so Tag holds whichever notice was assigned
                                    // last before the tick.
                                    SyncPlayTimer.Tag = eventMsg.SyncPlayNoticeList;
                                    SyncPlayTimer.Start();
                                }
                            }
                            break;

                        // In SYNCPLAY mode the reply carries the time of the representative sync
                        // view; in any other mode an instant reply for the requested channel is
                        // sent.
                        case (int)Function.SYNC_MON_TIME:
                            if (eventMsg.PlayTimeNotice != null)
                            {
                                try
                                {
                                    if (eventMsg.PlayTimeNotice.SyncMode == ((int)PlayTimeNotice.SyncState.SYNCPLAY))
                                    {
                                        // Passing -1 means the result stays -1 unless a sync list
                                        // supplies a view.
                                        int viewNum = opeGetViewNumOnSyncPlay(-1);

                                        EventObj evMsg = new EventObj();
                                        evMsg.PlayTimeNotice = new clsTimeNotification();
                                        evMsg.FunctionNo = (int)Function.SYNC_MON_TIME;

                                        if (viewNum != -1)
                                        {
                                            evMsg.PlayTimeNotice.PlayMode = (int)PlayTimeNotice.PlayMode.SYNC;
                                            DateTime lTime = new DateTime();

                                            // If the view's time text cannot be parsed, the reply
                                            // falls back to PLAYING with the current clock time.
                                            int ret = opeGetPlayTimeInView(viewNum, ref lTime);

                                            if (ret == 0)
                                            {
                                                evMsg.PlayTimeNotice.PlayDateTime = lTime;
                                            }
                                            else
                                            {
                                                evMsg.PlayTimeNotice.PlayMode = (int)PlayTimeNotice.PlayMode.PLAYING;
                                                evMsg.PlayTimeNotice.PlayDateTime = System.DateTime.Now;
                                            }
                                        }
                                        else
                                        {
                                            // With no sync view, the requested chNo is echoed back
                                            // with the current time.
                                            viewNum = eventMsg.PlayTimeNotice.chNo;
                                            evMsg.PlayTimeNotice.PlayMode = (int)PlayTimeNotice.PlayMode.PLAYING;
                                            evMsg.PlayTimeNotice.PlayDateTime = System.DateTime.Now;
                                        }

                                        evMsg.PlayTimeNotice.SyncMode = eventMsg.PlayTimeNotice.SyncMode;
                                        evMsg.PlayTimeNotice.chNo = viewNum;
                                        evMsg.MonitorWindowNumber = MonitorWindowNumber;

                                        // mc is used without a null check here. Any exception in
                                        // this case is discarded by the empty catch below without
                                        // logging.
                                        mc.sendmessage(evMsg);

                                        evMsg.PlayTimeNotice = null;
                                        evMsg = null;
                                    }
                                    else
                                    {
                                        int viewNum = eventMsg.PlayTimeNotice.chNo;
                                        // Only channels 0 to 15 are answered; any other chNo gets
                                        // no reply.
                                        if (viewNum >= 0 && viewNum <= 15)
                                        {
                                            opeInstantSendTime(viewNum, eventMsg.PlayTimeNotice.SyncMode);
                                        }
                                    }
                                }
                                catch { }
                            }
                            break;

                        case (int)Function.CONNCT_REQUEST_ACCEPT:
                            // The accept notice goes into SyncPlayTimer.Tag and is handled on the
                            // timer tick, just like SYNC_MON_CMD.
                            if (eventMsg.SyncPlayCmdNotice != null)
                            {
                                if (SyncPlayTimer != null)
                                {
                                    SyncPlayTimer.Tag = eventMsg.SyncPlayCmdNotice;
                                    SyncPlayTimer.Start();
                                }
                            }
                            break;

                        case (int)Function.INFO_CHANGE:
                            // Replies with the current division id, narrowed to short, and the
                            // current display pattern; nothing is sent when mc is null.
                            EventObj evMsgResp = new EventObj();
                            evMsgResp.FunctionNo = (int)(Function.INFO_CHANGE);
                            evMsgResp.MonDivNotice = new clsMonitorDivNotification();
                            evMsgResp.MonDivNotice.MonitorDivID = (short)(Now_Div_Id);
                            evMsgResp.MonDivNotice.MonitorDispPattern = Now_Disp_Pattern;
                            if (mc != null)
                            {
                                evMsgResp.MonitorWindowNumber = MonitorWindowNumber;
                                mc.sendmessage(evMsgResp);
                            }
                            evMsgResp.MonDivNotice = null;
                            evMsgResp = null;                        
                        break;

                        case (int)Function.HEALTH_STATUS_NOTICE:
                            if (eventMsg.HealthStatusNotice != null)
                            {
                                string IPAPort = eventMsg.HealthStatusNotice.IPAPort;
                                int HlsState = eventMsg.HealthStatusNotice.HlsState;
                                // The health state for one address is applied on the dispatcher
                                // thread.
                                if (this.Dispatcher.CheckAccess())
                                {
                                    UpdateHlsStatus(IPAPort, HlsState);
                                }
                                else
                                {
                                    Action act = () =>
                                    {
                                        UpdateHlsStatus(IPAPort, HlsState);
                                    };
                                    this.Dispatcher.Invoke(act);
                                    act = null;
                                }
                            }
                            break;

                        case (int)Function.HEALTH_STATUS:
                            if (eventMsg.HealthStatusNoticeList != null)
                            {
                                // Adds or updates each address's state. Entries with an empty
                                // IPAPort are skipped, and a later duplicate address in the same
                                // list overwrites the earlier one. The list is emptied and
                                // released afterwards.
                                foreach (ClsHealthStatus healthStatus in eventMsg.HealthStatusNoticeList)
                                {
                                    if (string.IsNullOrEmpty(healthStatus.IPAPort) == false)
                                    {
                                        if (!_HlsChkRecStatusList.ContainsKey(healthStatus.IPAPort))
                                        {
                                            _HlsChkRecStatusList.Add(healthStatus.IPAPort, healthStatus.HlsState);
                                        }
                                        else
                                        {
                                            _HlsChkRecStatusList[healthStatus.IPAPort] = healthStatus.HlsState;
                                        }
                                    }
                                }
                                
                                eventMsg.HealthStatusNoticeList.Clear();
                                eventMsg.HealthStatusNoticeList = null;
                            }
                            break;

                        case (int)Function.CHANGE_IPADDRESS:
                            // The new server address reaches CgiDecoder only when the address is
                            // non-empty and the decoder exists.
                            if (string.IsNullOrEmpty(eventMsg.ServerIPA) == false)
                            {
                                if (CgiDecoder != null)
                                {
                                    CgiDecoder.CGIServerIPAddress = eventMsg.ServerIPA;
                                }
                            }
                            eventMsg.ServerIPA = null;
                            break;

                        case (int)Function.CHG_RECREDD_INFO:
                            if (eventMsg.RecRddNotify != null)
                            {
                                // The five recorder XML fields are passed through unchanged, and
                                // the notice is dropped afterwards.
                                RecRdd_UpdateInfo(eventMsg.RecRddNotify.xml_unitNumber,
                                                  eventMsg.RecRddNotify.xmlStr_MainRecorder,
                                                  eventMsg.RecRddNotify.xmlStr_RecRddStatus,
                                                  eventMsg.RecRddNotify.xmlStr_RecRddHistory,
                                                  eventMsg.RecRddNotify.xmlStr_BackupRecorder
                                                  );

                                eventMsg.RecRddNotify = null;
                            }
                            break;

                        case (int)Function.CHG_ASR500CAMID:
                            // Same table update as in START, but available as a separate command.
                            if (eventMsg.ASR500CamID != null )
                            {
                                for (int i = 0; i < UserViewCtrls.Count; i++)
                                {
                                    UserViewCtrls[i].updateASR500CamID(eventMsg.ASR500CamID);
                                }
                                //ローカルで持っているデータテーブルを最新にする
                                if (ASR500CamID != null)
                                {
                                    ASR500CamID = null;
                                }
                                ASR500CamID = eventMsg.ASR500CamID.Copy();
                            }
                            break;

                        case (int)Function.EVENT_CAM_CTRL:
                            // Camera control is applied only to the selected view, only when it is
                            // a fisheye camera, and only when FisheyeModeCheck returns 1 (full-circle
                            // mode).
                            if (eventMsg.CameraControlInfo == null) { break; }; // 必要情報なし
                            if (NowSelectViewNum < 0) { break; }; // 選択されていない
                            if (!(UserViewCtrls[NowSelectViewNum].IsFisheyeCamera())) { break; }; // Fisheye じゃない
                            if (FisheyeModeCheck(NowSelectViewNum) != 1) { break; }; // 全周モードじゃない

                            UserView w = UserViewCtrls[NowSelectViewNum];
                            int zoom = eventMsg.CameraControlInfo.Zoom;
                            // A zoom of 1000 skips the zoom step.
                            if(zoom != 1000)
                            {
                                w.FCropZoom(zoom);
                            }

                            int pan = eventMsg.CameraControlInfo.Pan;
                            int tilt = eventMsg.CameraControlInfo.Tilt;

                            // Pan and tilt move together only when neither equals 1000. For
                            // example, pan 1000 with tilt 20 moves nothing. The crop info is
                            // refreshed only after an actual move.
                            if (pan != 1000 && tilt != 1000)
                            {
                                w.FCropPanTilt(pan, tilt);
                                FisheyeCropInfoUpdateAfterPanTilt(w);
                            }

                            break;

                        default:
                            break;
                    }
                }

                eventMsg = null;
            }

            catch (Exception ex)
            {
                // Only the exception message is logged, and the command is dropped.
                OutputLog.OutputLog("[Error]ms_MyProcRecved :" + ex.Message, LogLevel.ERROR);
            }

        }

        //全画面表示(同期再生)用
        private void opeInstantSendTime(int viewNum, int SyncMode)
        {
            // Builds a SYNC_MON_TIME reply for one view. A connected view with the sync mark
            // visible reports SYNC mode and uses the representative sync view from
            // opeGetViewNumOnSyncPlay. Another connected view reports NORMAL. A failed time parse
            // or a disconnected view reports PLAYING with the current time. The SyncMode set in
            // either branch is overwritten by the parameter below, so the reply always echoes the
            // caller's SyncMode. The reply is sent only when mc exists.
            int playIconState = UserViewCtrls[viewNum].getPlayIconState;
            EventObj evMsg = new EventObj();
            evMsg.PlayTimeNotice = new clsTimeNotification();
            evMsg.FunctionNo = (int)Function.SYNC_MON_TIME;
            if (playIconState != (int)UserView.PLAYICON_STATUS.DISCONNECT)
            {
                if (UserViewCtrls[viewNum].getSyncMarkVisible == Visibility.Visible)
                {
                    evMsg.PlayTimeNotice.PlayMode = (int)PlayTimeNotice.PlayMode.SYNC;
                    evMsg.PlayTimeNotice.SyncMode = (int)PlayTimeNotice.SyncState.SYNCPLAY;
                    // viewNum is replaced before the time is read, so both the time and the
                    // reported chNo come from the representative view and may differ from the
                    // requested channel.
                    viewNum = opeGetViewNumOnSyncPlay(viewNum);
                }
                else
                {
                    evMsg.PlayTimeNotice.PlayMode = (int)PlayTimeNotice.PlayMode.NORMAL;
                    evMsg.PlayTimeNotice.SyncMode = (int)PlayTimeNotice.SyncState.NOSYNCPLAY;
                }
                DateTime lTime = new DateTime();
                int ret = opeGetPlayTimeInView(viewNum, ref lTime);
                if (ret == 0)
                {
                    evMsg.PlayTimeNotice.PlayDateTime = lTime;
                }
                else
                {
                    evMsg.PlayTimeNotice.PlayMode = (int)PlayTimeNotice.PlayMode.PLAYING;
                    evMsg.PlayTimeNotice.PlayDateTime = System.DateTime.Now;
                }
            }
            else
            {
                evMsg.PlayTimeNotice.PlayMode = (int)PlayTimeNotice.PlayMode.PLAYING;
                evMsg.PlayTimeNotice.PlayDateTime = System.DateTime.Now;
            }
            evMsg.PlayTimeNotice.SyncMode = SyncMode;
            evMsg.PlayTimeNotice.chNo = viewNum;
            if (mc != null)
            {
                evMsg.MonitorWindowNumber = MonitorWindowNumber;
                mc.sendmessage(evMsg);
            }
            evMsg.PlayTimeNotice = null;
            evMsg = null;
        }

        /// <summary>
        /// Returns 0 and sets lTime when the view's time text parses exactly against its own date
        /// and time format. Otherwise it returns -1. If the text is empty, lTime is left untouched;
        /// if parsing fails, TryParseExact sets lTime to DateTime's default value.
        /// </summary>
        private int opeGetPlayTimeInView(int viewNum, ref DateTime lTime)
        {
            OutputLog.OutputLog("[Call]opeGetPlayTimeInView viewNum[" + viewNum + "]", LogLevel.DEBUG);

            int ret = -1; // 異常扱い(時刻表示スキップ)
            string playTime = UserViewCtrls[viewNum].getNowTime;
            if (!string.IsNullOrEmpty(playTime))
            {
                // ***部分を削る
                if (playTime.Contains("*"))
                {
                    // Every '*' is removed before parsing, so masked characters do not break the
                    // exact match.
                    playTime = playTime.Replace("*", "");
                }

                //DateFormatを設定
                string lfmtD = null;//日付フォーマット
                // A day format outside these five leaves lfmtD null, and string concatenation
                // treats null as empty.
                switch (UserViewCtrls[viewNum].m_DayFormat)
                {
                    case (int)TimeController.TIME_FORMAT.dd_MM_yyyy:
                        lfmtD = "dd/MM/yyyy";
                        break;

                    case (int)TimeController.TIME_FORMAT.dd_MMM_yyyy:
                        lfmtD = "dd/MMM/yyyy";
                        break;

                    case (int)TimeController.TIME_FORMAT.MM_dd_yyyy:
                        lfmtD = "MM/dd/yyyy";
                        break;

                    case (int)TimeController.TIME_FORMAT.MMM_dd_yyyy:
                        lfmtD = "MMM/dd/yyyy";
                        break;

                    case (int)TimeController.TIME_FORMAT.yyyy_MM_dd:
                        lfmtD = "yyyy/MM/dd";
                        break;
                }

                //時刻表示設定
                string lfmtT = null;
                // The leading space joins the time part to the date part. For example, yyyy_MM_dd
                // with 24H gives "yyyy/MM/dd HH:mm:ss". An unknown time format leaves only the
                // date pattern, so text that also holds a time will not parse.
                switch (UserViewCtrls[viewNum].m_TimeFormat)
                {
                    case (int)TimeController.STS_CLOCK_TIMEFORMAT.STSTM_24H:
                        lfmtT = " HH:mm:ss";
                        break;

                    case (int)TimeController.STS_CLOCK_TIMEFORMAT.STSTM_12H:
                        lfmtT = " hh:mm:ss tt";
                        break;
                }

                try
                {
                    string lfmt = lfmtD + lfmtT;

                    // A null provider makes parsing use the current culture, which governs MMM
                    // month names and the tt AM/PM designator.
                    bool boolResult = DateTime.TryParseExact(playTime, lfmt, null, System.Globalization.DateTimeStyles.None, out lTime);

                    if (boolResult)
                    {
                        ret = 0;
                    }
                }
                catch (ArgumentException e)
                {
                    // An ArgumentException is logged and ret stays -1.
                    OutputLog.OutputLog("[Error]opeGetPlayTimeInView " + e.Message, LogLevel.ERROR);
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns beforeViewNum unless both sync lists exist. In the CON or HDR states it picks
        /// the first view already in sync play, otherwise the first ready view. In any other state
        /// it picks the first sync-play view whose DeviceType is 1 or DeviceType_ASR500.
        /// </summary>
        private int opeGetViewNumOnSyncPlay(int beforeViewNum)
        {
            OutputLog.OutputLog("[Call]opeGetViewNumOnSyncPlay beforeViewNum[" + beforeViewNum + "]", LogLevel.DEBUG);

            int viewNum = beforeViewNum;

            if (OnSyncPlayViewList != null && SyncPlayReadyViewList != null)
            {
                if (nSyncConnectState == SyncConnectState.CON
                    || nSyncConnectState == SyncConnectState.HDR)
                {
                    // If both lists are empty, beforeViewNum is returned unchanged.
                    if (OnSyncPlayViewList.Count > 0)
                    {
                        viewNum = OnSyncPlayViewList[0];
                    }
                    else if (SyncPlayReadyViewList.Count > 0)
                    {
                        viewNum = SyncPlayReadyViewList[0];
                    }
                }
                else
                {
                    // 同期再生中
                    int selectViewNum = -1;

                    if (OnSyncPlayViewList.Count > 0)
                    {
                        for (int i = 0; i < OnSyncPlayViewList.Count; i++)
                        {
                            selectViewNum = OnSyncPlayViewList[i];
                            if (UserViewCtrls[selectViewNum].DeviceType == 1 
                                || UserViewCtrls[selectViewNum].DeviceType == DeviceType_ASR500 )
                            {
                                viewNum = selectViewNum;
                                break;
                            }
                        }

                        // The fallback to the first entry applies only when beforeViewNum was -1.
                        // For example, with list [2, 7] and no matching device, beforeViewNum 5
                        // returns 5 while -1 returns 2.
                        if (viewNum == -1)
                        {
                            viewNum = OnSyncPlayViewList[0];
                        }
                    }
                }
            }

            return viewNum;
        }
        #endregion

        /// <summary>
        /// Stopping processTimer first makes the shutdown run once. RetryTimer and
        /// chkMonStatusTimer are stopped, detached and released, RecRddControlTimer is stopped, and
        /// every owned msgDialog is closed before Application.Current.Shutdown. Detaching works
        /// with a newly made EventHandler because delegate equality compares target and method.
        /// </summary>
        private void processTimer_Tick(object sender, EventArgs e)
        {
            OutputLog.OutputLog("[EVENT]processTimer_Elapsed", LogLevel.DEBUG);

            //モニタのオブジェクト開放
            processTimer.Stop();
            // RetryTimer and chkMonStatusTimer must be non-null here, since they are stopped
            // without a check.
            RetryTimer.Stop();
            RetryTimer.Tick -= new EventHandler(RetryTimer_Tick);
            RetryTimer = null;
            chkMonStatusTimer.Stop();
            chkMonStatusTimer.Tick -= new EventHandler(chkMonTimer_Tick);
            chkMonStatusTimer = null;

            RecRddControlTimer.Stop();

            if (this.OwnedWindows.Count > 0)
            {
                for (int i = 0; i < this.OwnedWindows.Count; i++)
                {
                    // Only owned windows of type msgDialog are closed; other owned windows are
                    // left for the shutdown.
                    msgDialog dialog = this.OwnedWindows[i] as msgDialog;
                    if (dialog != null)
                    {
                        dialog.Close();
                    }
                }
            }

            Application.Current.Shutdown();
        }

    }
}
