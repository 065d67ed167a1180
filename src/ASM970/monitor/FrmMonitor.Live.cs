/*
 * Starts, stops and configures live video in the panes of a multi-pane monitor window, and keeps
 * recorder connections shared among panes that show the same address. opeLive is the main path: it
 * stops whatever the pane is doing and applies resolution, stream, mask and display settings, then
 * calls opeLiveLocal, which opens or joins the shared connection and calls PlayLive.
 * LiveHDRManageUID holds the shared connection id for each IP address, and LiveHDRManageIPA counts
 * the extra panes using it; opeLiveLocal raises that count and opeDisConnectHDR lowers it. The
 * smoothing, buffer and resolution helpers work out their values from the current screen division
 * (Now_Div_Id) and the pane index. UpdateIPAforHlsCheck sends a health request through the message
 * channel whenever a pane's address or port changes. Every method indexes UserViewCtrls by viewNum
 * with no range check, so callers must pass a valid pane index.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms.Integration;
using ASM970.Lib.RemoteTransObject;
using ASM970.monitor.ImageWindow;
using ASM970.monitor.RemoteTransObject;
using ASM970.monitor.WriteLog;

namespace ASM970.monitor
{
    /// <summary>
    /// 画像Window制御クラス
    /// </summary>
    public partial class FrmMonitor : System.Windows.Window
    {
        /// <summary>
        /// Keeps _HlsChkIPAPortList as a map from pane index to "address:port" and sends the whole
        /// list when any entry is added or changed. A pane with address A and HttpPort 80 gives
        /// "A:80". Entries are never removed: a pane whose IPAddr turns empty is skipped but keeps
        /// its old entry, and that entry is still sent the next time the list changes.
        /// </summary>
        private void UpdateIPAforHlsCheck()
        {
            var listChanged = false;
            for (int i = 0; i < UserViewCtrls.Count; i++)
            {
                // Panes with a null or empty address get no entry and do not set listChanged.
                string ipaPort = UserViewCtrls[i].IPAddr;
                if (!string.IsNullOrEmpty(ipaPort))
                {
                    ipaPort = ipaPort + ":" + UserViewCtrls[i].HttpPort.ToString();
                    if (!_HlsChkIPAPortList.ContainsKey(i))
                    {
                        _HlsChkIPAPortList.Add(i, ipaPort);
                        listChanged = true;
                    }
                    else
                    {
                        // When the string is unchanged, listChanged stays false, so repeated calls
                        // with the same addresses send nothing.
                        if (_HlsChkIPAPortList[i] != ipaPort)
                        {
                            _HlsChkIPAPortList[i] = ipaPort;
                            listChanged = true;
                        }
                    }
                    ipaPort = null;
                }
            }
            // The request carries every known address:port, not just the new one, so the receiver
            // gets the full set each time.
            if (listChanged)
            {//Check対象のIPAが追加されたので、送信する
                var evt = new EventObj();
                evt.EventNo = 0;
                evt.FunctionNo = (int)MINTEvent.GETHEALTH_INFO;//Health
                evt.GetHealthStatusReq = new ClsGetHealthStatus();
                evt.GetHealthStatusReq.IPAPortList = new List<string>();
                try
                {
                    // Lookup failures are swallowed so that one bad key does not stop the rest of
                    // the list from being built.
                    foreach (var key in _HlsChkIPAPortList.Keys)
                    {
                        var v = "";
                        try
                        {
                            v = _HlsChkIPAPortList[key];
                        }
                        catch (Exception)
                        {
                        }
                        // Two panes showing the same address and port add a single entry, because
                        // duplicates are skipped here.
                        if (!string.IsNullOrEmpty(v) && !evt.GetHealthStatusReq.IPAPortList.Contains(v))
                        {
                            evt.GetHealthStatusReq.IPAPortList.Add(v);
                        }
                        v = null;
                    }
                }
                catch (Exception)
                {                    
                }                
                // The request goes out only when at least one non-empty entry was collected; it
                // carries this window's MonitorWindowNumber so the receiver can tell which window
                // asked.
                if(evt.GetHealthStatusReq.IPAPortList.Count > 0)
                {
                    evt.MonitorWindowNumber = MonitorWindowNumber;
                    mc.sendmessage(evt);
                }
                // The list and request object are cleared and dropped only after sendmessage has
                // returned.
                evt.GetHealthStatusReq.IPAPortList.Clear();
                evt.GetHealthStatusReq.IPAPortList = null;
                evt.GetHealthStatusReq = null;
                evt = null;
            }
        }

        /// <summary>
        /// Stops live video in a pane and releases its share of the recorder connection, but only
        /// when the pane is connected, showing live, and has one of the four recorder device types.
        /// In every other case it only writes trace logs and changes nothing.
        /// </summary>
        private void opeChkCGI(int viewNum, ClsPSAPISetting lPSAPISet)
        {
            int ret;

            OutputLog.OutputLog("[call]opeChkCGI:viewNum[" + viewNum + "]", ASM970.Lib.WriteLog.LogLevel.TRACE);

            if (UserViewCtrls[viewNum].ConnectFlg)
            {
                OutputLog.OutputLog("opeChkCGI:viewNum[" + viewNum + "] connectFlg[" + UserViewCtrls[viewNum].ConnectFlg + ":true ]", ASM970.Lib.WriteLog.LogLevel.TRACE);
                // The STOP icon state is the one opeLiveLocal sets after PlayLive succeeds, so
                // this branch is the live-running case.
                if (UserViewCtrls[viewNum].getPlayIconState == (int)PAUSE_PLAY_IMAGE.STOP)
                {
                    OutputLog.OutputLog("opeChkCGI:viewNum[" + viewNum + "] PlayIconState[" + UserViewCtrls[viewNum].getPlayIconState + "]", ASM970.Lib.WriteLog.LogLevel.TRACE);
                    // Panes with any other device type fall through with no stop and no release.
                    if ((UserViewCtrls[viewNum].DeviceType == DeviceType_ASR500) ||
                        (UserViewCtrls[viewNum].DeviceType == (int)MINTDeviceType1.TYPE_NO) ||
                        (UserViewCtrls[viewNum].DeviceType == (int)MINTDeviceType1.NS202) ||
                        (UserViewCtrls[viewNum].DeviceType == (int)MINTDeviceType1.Other))
                    {
                        OutputLog.OutputLog("opeChkCGI:viewNum[" + viewNum + "] DeviceType[" + UserViewCtrls[viewNum].DeviceType + "]", ASM970.Lib.WriteLog.LogLevel.TRACE);
                        // Audio send is stopped first. opeAudioStop acts only on pane 0 when its
                        // send mark is showing.
                        opeAudioStop(viewNum);
                        // The arguments (1, PAUSE_LIVE, 0) are the same stop request that opeLive
                        // uses for a running live pane.
                        ret = UserViewCtrls[viewNum].PlayControl(1, (int)PAUSE_PLAY_IMAGE.PAUSE_LIVE, 0);
                        OutputLog.OutputLog("opeChkCGI:viewNum[" + viewNum + "] PlayControl(1,1,0) ret[" + ret + "]", ASM970.Lib.WriteLog.LogLevel.TRACE);
                        // The recorder share is released either way, and ConnectFlg is cleared, so
                        // the next start treats the view as disconnected. Only a successful stop
                        // blanks the view.
                        if (ret == (int)MpegDll.MPEG_ERR_OK)
                        {
                            opeDisConnectHDR(viewNum);
                            UserViewCtrls[viewNum].ConnectFlg = false;
                            UserViewCtrls[viewNum].SettingBlackDisp = true;
                        }
                        else
                        {
                            OutputLog.OutputLog("opeChkCGI:viewNum[" + viewNum + "]Live Stop Failed", ASM970.Lib.WriteLog.LogLevel.TRACE);
                            opeDisConnectHDR(viewNum);
                            UserViewCtrls[viewNum].ConnectFlg = false;
                        }
                        return;
                    }
                }
                else
                {
                    OutputLog.OutputLog("opeChkCGI:viewNum[" + viewNum + "] PlayIconState[" + UserViewCtrls[viewNum].getPlayIconState + "]", ASM970.Lib.WriteLog.LogLevel.TRACE);
                    // A connected pane in any other icon state is left untouched.
                    return;
                }
            }
            else
            {
                OutputLog.OutputLog("opeChkCGI:viewNum[" + viewNum + "] connectFlg[" + UserViewCtrls[viewNum].ConnectFlg + ":false]", ASM970.Lib.WriteLog.LogLevel.TRACE);
            }
        }

        /// <summary>
        /// Reconfigures one pane for live with the given settings and then starts it through
        /// opeLiveLocal. NowSetting guards against re-entry: while it is true, a second call does
        /// nothing at all. Each early return below clears it again before leaving.
        /// </summary>
        private void opeLive(int viewNum, ClsPSAPISetting lPSAPISet)
        {

            OutputLog.OutputLog("[call]opeLive:viewNum[" + viewNum + "]", ASM970.Lib.WriteLog.LogLevel.TRACE);
            // ret starts at OK, so a pane that was not connected goes straight to applying
            // settings. Only a failed stop changes ret and skips the settings block further down.
            int ret = (int)MpegDll.MPEG_ERR_OK;
            // send becomes true only when the pane is switched from a non-live state, so the LIVE
            // view notice in opeLiveLocal is sent only in that case.
            bool send = false;

            try
            {
                // Face frames are cleared only on pane 0, only when face mode is on, the device is
                // not ASR500 and no mask is showing. Errors here are logged and do not stop the
                // switch.
                if (_isFace && viewNum == 0 && UserViewCtrls[viewNum].DeviceType != DeviceType_ASR500 && !UserViewCtrls[viewNum].MaskShow)
                {                    
                    UserViewCtrls[viewNum].ClearAllFaceFrame();
                }
            }
            catch (Exception ex)
            {
                OutputLog.OutputLog("[Error]opeInsMultiPlay:[" + ex.ToString() + "]", ASM970.Lib.WriteLog.LogLevel.TRACE);
            }

            if (UserViewCtrls[viewNum].NowSetting == false)
            {
                UserViewCtrls[viewNum].NowSetting = true;

                if (UserViewCtrls[viewNum].ConnectFlg)
                {
                    if (UserViewCtrls[viewNum].getPlayIconState == (int)PAUSE_PLAY_IMAGE.STOP)
                    {
                        // If the requested settings already match what the pane is showing live,
                        // the restart is skipped entirely.
                        if (lPSAPISet.EqualParamLive(UserViewCtrls[viewNum]))
                        {
                            UserViewCtrls[viewNum].NowSetting = false;
                            return;
                        }

                        // While the pane's background worker is busy, the settings are only stored
                        // in ViewPSAPISet (see the else branch) and the method returns without
                        // stopping the stream.
                        if (!UserViewCtrls[viewNum].bgwIsBusy)
                        {
                            opeAudioStop(viewNum);
                            // On a successful stop, the shared connection is released through
                            // DisConnectHDR, which does nothing for other device types, and the
                            // pane is blanked until the new stream starts.
                            ret = UserViewCtrls[viewNum].PlayControl(1, (int)PAUSE_PLAY_IMAGE.PAUSE_LIVE, 0);
                            if (ret == (int)MpegDll.MPEG_ERR_OK)
                            {
                                OutputLog.OutputLog("opeLive:viewNum[" + viewNum + "] DisConnectHDR()", ASM970.Lib.WriteLog.LogLevel.TRACE);
                                DisConnectHDR(viewNum);
                                UserViewCtrls[viewNum].ConnectFlg = false;
                                UserViewCtrls[viewNum].SettingBlackDisp = true;
                            }
                            else
                            {
                                // BUG124332040
                                Int64 methodNo = ret / (Int64)10000000;
                                // The error code is rebuilt from the upper digits and the last
                                // three digits. For example, ret 120000005 gives methodNo 12 and errorNo
                                // 5, so errorCode is 12005. Because of C# truncating division, a
                                // negative ret keeps its sign in both parts: -120000005 gives
                                // -12005.
                                Int64 errorNo = ret % 1000;
                                Int64 errorCode = (methodNo * 1000) + errorNo;
                                // On a parameter error, the settings are handed to the background
                                // worker instead and the method returns. Any other error falls
                                // through with ret not OK, so the settings block below is skipped.
                                if(errorCode == (Int64)MpegDll.PARAMETER_ERROR)
                                {
                                    UserViewCtrls[viewNum].ViewPSAPISet = lPSAPISet;
                                    if (!UserViewCtrls[viewNum].bgwIsBusy)
                                    {
                                        UserViewCtrls[viewNum].bgw_start();
                                    }
                                    UserViewCtrls[viewNum].NowSetting = false;
                                    return;
                                }
                            }
                        }
                        else
                        {
                            UserViewCtrls[viewNum].ViewPSAPISet = lPSAPISet;
                            UserViewCtrls[viewNum].NowSetting = false;
                            return;
                        }
                    }
                    else
                    {
                        // The pane is connected but not in live state, for example in playback.
                        // Its play timer is stopped and PlayControl(0, PAUSE_LIVE, 0) ends that
                        // mode before live starts.
                        UserViewCtrls[viewNum].playTimerEnabled(false);
                        ret = UserViewCtrls[viewNum].PlayControl(0, (int)PAUSE_PLAY_IMAGE.PAUSE_LIVE, 0);
                        if (ret == (int)MpegDll.MPEG_ERR_OK)
                        {
                            send = true;
                            UserViewCtrls[viewNum].ConnectFlg = false;

                            // A visible sync mark means the pane was part of synchronized
                            // playback. SyncPlayManageIPAddr counts extra sharers per address, the
                            // same way as LiveHDRManageIPA: with a count above 0 the pane only
                            // disconnects and the count drops, at 0 it closes and the entry is
                            // removed, and with no entry it just closes.
                            if (UserViewCtrls[viewNum].getSyncMarkVisible == Visibility.Visible)
                            {
                                UserViewCtrls[viewNum].setSyncMarkVisible(System.Windows.Visibility.Hidden);

                                string ipAddress = UserViewCtrls[viewNum].IPAddr;

                                // 重複番整理
                                if (SyncPlayManageIPAddr.ContainsKey(ipAddress))
                                {
                                    if (SyncPlayManageIPAddr[ipAddress] > 0)
                                    {
                                        UserViewCtrls[viewNum].DisConnect();
                                        SyncPlayManageIPAddr[ipAddress]--;
                                    }
                                    else
                                    {
                                        UserViewCtrls[viewNum].Close();
                                        SyncPlayManageIPAddr.Remove(ipAddress);
                                    }
                                }
                                else
                                {
                                    UserViewCtrls[viewNum].Close();
                                }
                                // HttpTimeout and SkipRecordGap are reset only on this
                                // synchronized-playback path.
                                UserViewCtrls[viewNum].HttpTimeout = 5;
                                UserViewCtrls[viewNum].SkipRecordGap = 1;
                            }
                            else
                            {
                                UserViewCtrls[viewNum].Close();
                            }
                        }
                    }
                }
                else
                {
                    // A pane that was never connected only has its sync mark hidden before the
                    // settings are applied.
                    if (UserViewCtrls[viewNum].getSyncMarkVisible == Visibility.Visible)
                    {
                        UserViewCtrls[viewNum].setSyncMarkVisible(System.Windows.Visibility.Hidden);
                    }
                }

                // Fisheye crop style and position are applied on every path that gets this far,
                // even when ret is an error.
                setFisheyeCropStyle(viewNum, lPSAPISet, true);
                setFisheyeCropSizePos(viewNum, false, lPSAPISet);

                // Only a successful stop, or no stop at all, leads to applying the new settings
                // and starting live.
                if (ret == (int)MpegDll.MPEG_ERR_OK)
                {
                    // setResolutionALL also calls setDecResolutionMode, and it runs before
                    // setPSAPI.
                    setResolutionALL(viewNum);

                    // OBJECTIVE09342740no6_CgiDocoder対応変更 Start 2014.01.29
                    UserViewCtrls[viewNum].MouseMoveEnable = 0;
                    // MouseMoveEnable was set to 0 just above and is set back to 1 only at the end
                    // of this success branch.
                    setStreamNum(Now_Div_Id, viewNum, lPSAPISet.StreamFormat, lPSAPISet.IPAddress, lPSAPISet.CHNo);
                    // OBJECTIVE09342740no6_CgiDocoder対応変更 End 2014.01.29


                    setDispMode(viewNum);

                    setH264ColorRangeMode(viewNum);

                    UserViewCtrls[viewNum].setPSAPI(lPSAPISet);



                    // setDecResolutionMode runs again after setPSAPI, so it reads the pane's
                    // StreamFormat as it is once the new settings are in place.
                    setDecResolutionMode(viewNum);
                    UserViewCtrls[viewNum].opeClearDragzoom();


                    // The privacy mask is looked up by the new settings' address and channel, not
                    // by the pane's previous ones.
                    usrViewWrap_opeSetPrivacyMask(UserViewCtrls[viewNum], lPSAPISet.IPAddress, lPSAPISet.CHNo);

                    // Only a visible pane is started. A hidden pane is marked with
                    // BeforeConnectFlg and the live icon state so that it can be started later.
                    if (UserViewCtrls[viewNum].IsVisible)
                    {
                        setLiveRate(viewNum);
                        setMpeg4H264Port(viewNum);        // 124332985

                        if (0 == viewNum)
                        {
                            // Audio buttons and marks are refreshed only for pane 0.
                            opeAudioCheck(viewNum);
                        }
                        Trace.WriteLine("nesSendCGI[" + send + "]");
                        opeLiveLocal(viewNum, send);
                    }
                    else
                    {
                        UserViewCtrls[viewNum].BeforeConnectFlg = true;
                        UserViewCtrls[viewNum].setPlayIconState((int)VideoStatus.PREVIEW, (int)PAUSE_PLAY_IMAGE.STOP);
                    }
                    UserViewCtrls[viewNum].MouseMoveEnable = 1;
                }
                else
                {
                    //BUG124332040
                    Int64 methodNo = ret / (Int64)1e7;
                    // This rebuilds the same error code as the earlier branch; (Int64)1e7 is the
                    // same 10000000 divisor. It is reached when the stop from a non-live state
                    // failed.
                    Int64 errorNo = ret % 1000;
                    Int64 errorCode = (methodNo * 1000) + errorNo;
                    if (errorCode == (Int64)MpegDll.PARAMETER_ERROR)
                    {
                        UserViewCtrls[viewNum].ViewPSAPISet = lPSAPISet;
                        if (!UserViewCtrls[viewNum].bgwIsBusy)
                        {
                            UserViewCtrls[viewNum].bgw_start();
                        }
                    }
                }
                // Cleared on every path that gets past the early returns, including failed stops.
                UserViewCtrls[viewNum].NowSetting = false;
            }
        }

        // AudioCheck
        private void opeAudioCheck(int viewNum)
        {
            // Refreshes pane 0's audio state after live starts. Both error marks are hidden first.
            // If the pane can receive audio, the window's receive button is shown, receive is
            // enabled, and the pane's receive mark is shown only when not muted. Otherwise the
            // button and mark are hidden and receive is disabled. For sending, only the window
            // button follows checkAudioTrans, and the pane's send mark is hidden when sending is
            // not available.
            OutputLog.OutputLog("[call]opeAudioCheck:viewNum[" + viewNum + "]", ASM970.Lib.WriteLog.LogLevel.TRACE);
            if (UserViewCtrls[viewNum].AudioRcvErrorMarkVisible == System.Windows.Visibility.Visible)
            {
                UserViewCtrls[viewNum].AudioRcvErrorMarkVisible = System.Windows.Visibility.Hidden;
            }
            if (UserViewCtrls[viewNum].AudioSndErrorMarkVisible == System.Windows.Visibility.Visible)
            {
                UserViewCtrls[viewNum].AudioSndErrorMarkVisible = System.Windows.Visibility.Hidden;
            }

            if (UserViewCtrls[viewNum].checkAudioRecep())
            {
                if (Btn_AudioRcvMarkVisible == System.Windows.Visibility.Hidden)
                {
                    Btn_AudioRcvMarkVisible = System.Windows.Visibility.Visible;
                }
                UserViewCtrls[viewNum].AudioRcvEnable = 1;
                // An AudioRcvMute of 0 means not muted, so only that case shows the receive mark.
                if (UserViewCtrls[viewNum].AudioRcvMute == 0)
                {
                    UserViewCtrls[viewNum].AudioRcvMarkVisible = System.Windows.Visibility.Visible;
                }
                else if (UserViewCtrls[viewNum].AudioRcvMarkVisible == System.Windows.Visibility.Visible)
                {
                    UserViewCtrls[viewNum].AudioRcvMarkVisible = System.Windows.Visibility.Hidden;
                }
            }
            else
            {
                if (Btn_AudioRcvMarkVisible != System.Windows.Visibility.Hidden)
                {
                    Btn_AudioRcvMarkVisible = System.Windows.Visibility.Hidden;
                }

                UserViewCtrls[viewNum].AudioRcvEnable = 0;
                UserViewCtrls[viewNum].AudioRcvMarkVisible = System.Windows.Visibility.Hidden;
            }


            if (UserViewCtrls[viewNum].checkAudioTrans())
            {

                if (Btn_AudioSndMarkVisible == System.Windows.Visibility.Hidden)
                {
                    Btn_AudioSndMarkVisible = System.Windows.Visibility.Visible;
                }
            }
            else
            {
                if (Btn_AudioSndMarkVisible != System.Windows.Visibility.Hidden)
                {
                    Btn_AudioSndMarkVisible = System.Windows.Visibility.Hidden;
                }
                if (UserViewCtrls[viewNum].AudioSndMarkVisible == System.Windows.Visibility.Visible)
                {
                    UserViewCtrls[viewNum].AudioSndMarkVisible = System.Windows.Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Releases the pane's share of the recorder connection, but only for the same four device
        /// types that opeLiveLocal connects through LiveHDRManageUID. Other devices are left alone,
        /// so their counters are never touched.
        /// </summary>
        private void DisConnectHDR(int viewNum)
        {
            OutputLog.OutputLog("[Call]DisConnectHDR viewNum[" + viewNum + "]", ASM970.Lib.WriteLog.LogLevel.TRACE);
            if ((UserViewCtrls[viewNum].DeviceType == (int)MINTDeviceType1.TYPE_NO) ||
                (UserViewCtrls[viewNum].DeviceType == (int)MINTDeviceType1.NS202) ||
                (UserViewCtrls[viewNum].DeviceType == (int)MINTDeviceType1.Other) ||
                (UserViewCtrls[viewNum].DeviceType == DeviceType_ASR500))
            {
                opeDisConnectHDR(viewNum);
            }
        }

        /// <summary>
        /// Turns off audio sending only for pane 0, and only if its send mark is showing.
        /// AudioSend(0) and hiding the mark keep the mark in step with the send state.
        /// </summary>
        private void opeAudioStop(int viewNum)
        {
            OutputLog.OutputLog("[Call]opeAudioStop viewNum[" + viewNum + "]", ASM970.Lib.WriteLog.LogLevel.TRACE);
            if (UserViewCtrls[viewNum].AudioSndMarkVisible == System.Windows.Visibility.Visible && viewNum == 0)
            {
                UserViewCtrls[viewNum].AudioSend(0);
                UserViewCtrls[viewNum].AudioSndMarkVisible = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Hides the window's audio send button only when pane 0 is visible and the button is
        /// currently shown.
        /// </summary>
        private void opeAudioSendBtnHidden(int viewNum)
        {
            OutputLog.OutputLog("[Call]opeAudioSendBtnHidden viewNum[" + viewNum + "]", ASM970.Lib.WriteLog.LogLevel.TRACE);
            if (Btn_AudioSndMarkVisible == System.Windows.Visibility.Visible
                && viewNum == 0 && UserViewCtrls[viewNum].IsVisible)
            {
                Btn_AudioSndMarkVisible = System.Windows.Visibility.Hidden;
            }
        }

        /// <summary>
        /// Shows the window's audio receive button for a visible pane 0; other panes leave it
        /// unchanged.
        /// </summary>
        private void opeAudioRcvBtnVisible(int viewNum)
        {
            OutputLog.OutputLog("[Call]opeAudioRcvBtnVisible viewNum[" + viewNum + "]", ASM970.Lib.WriteLog.LogLevel.TRACE);
            if (viewNum == 0 && UserViewCtrls[viewNum].IsVisible)
            {
                Btn_AudioRcvMarkVisible = System.Windows.Visibility.Visible;
            }
        }


        #region ライブ受信データ量軽減 - CGI create

        /// <summary>
        /// 各Viewのライブ受信データ量軽減の設定値（Live）
        /// </summary>
        /// <param name="viewNum">element No</param>
        private void opeSetSmoothLive(int viewNum)
        {
            OutputLog.OutputLog("[Call]opeSetSmoothLive viewNum[" + viewNum + "]", ASM970.Lib.WriteLog.LogLevel.TRACE);
            // MaxView is the number of panes in the current division. DIV_16 uses MAX_COUNT_VIEW,
            // and any division not listed counts as 1.
            short MaxView = 0;
            switch (Now_Div_Id)
            {
                case DIV.DIV_1:
                    MaxView = 1;
                    break;
                case DIV.DIV_4:
                    MaxView = 4;
                    break;
                case DIV.DIV_7:
                    MaxView = 7;
                    break;
                case DIV.DIV_9:
                    MaxView = 9;
                    break;
                case DIV.DIV_10:
                    MaxView = 10;
                    break;
                case DIV.DIV_13:
                    MaxView = 13;
                    break;
                case DIV.DIV_16:
                    MaxView = MAX_COUNT_VIEW;
                    break;
                default:
                    MaxView = 1;
                    break;
            }

            // mSmoothFastLive is a threshold: fast-live mode is on only when the pane count is at
            // or below it. For example, a threshold of 9 turns it on in DIV_4 (4 <= 9) and off in
            // DIV_10 (10 > 9). Zero and any value not listed, such as 5, turn it off.
            switch (mSmoothFastLive)
            {
                case 0:
                    UserViewCtrls[viewNum].FastLiveMode = (int)FastLiveMode.OFF;
                    break;

                case 1:     //1以下のとき有効
                case 4:     //4以下のとき有効
                case 7:     //7以下のとき有効
                case 9:     //9以下のとき有効
                case 10:    //10以下のとき有効
                case 13:    //13以下のとき有効
                case 16:    //16以下のとき有効
                    if (MaxView <= mSmoothFastLive)
                    {
                        UserViewCtrls[viewNum].FastLiveMode = (int)FastLiveMode.ON;
                    }
                    else
                    {
                        UserViewCtrls[viewNum].FastLiveMode = (int)FastLiveMode.OFF;
                    }
                    break;
                default:    //設定なし
                            //すべて無効
                    UserViewCtrls[viewNum].FastLiveMode = (int)FastLiveMode.OFF;
                    break;
            }
        }

        /// <summary>
        /// 各Viewのライブ受信データ量軽減の設定値（DecBufferNum）
        /// </summary>
        /// <param name="viewNum">element No</param>
        private void opeSetDecBufferNum(int viewNum)
        {
            // Applies the decoder buffer count only for monitor window 1, with a nonzero
            // mDecBufferNum, in 1- or 4-pane division. Those cases set TransIntervalMode 1, and
            // every other case sets TransIntervalMode 0 and leaves DecBufferNum unchanged.
            OutputLog.OutputLog("[Call]opeSetDecBufferNum viewNum[" + viewNum + "]", ASM970.Lib.WriteLog.LogLevel.TRACE);
            OutputLog.OutputLog("[mDecBufferNum-Before]" + mDecBufferNum, ASM970.Lib.WriteLog.LogLevel.TRACE);
            OutputLog.OutputLog("[Now_Disp_Pattern]" + Now_Disp_Pattern, ASM970.Lib.WriteLog.LogLevel.TRACE);
            OutputLog.OutputLog("[MonitorWindowNumber]" + MonitorWindowNumber, ASM970.Lib.WriteLog.LogLevel.TRACE);

            if (mDecBufferNum != 0 && MonitorWindowNumber == 1)
            {
                if (Now_Div_Id == DIV.DIV_1 || Now_Div_Id == DIV.DIV_4)
                {
                    OutputLog.OutputLog("Set TransIntervalMode = 1", ASM970.Lib.WriteLog.LogLevel.TRACE);
                    UserViewCtrls[viewNum].TransIntervalMode = 1;
                    // Values 1 to 4 are raised to 5; for example 3 becomes 5 and 8 stays 8. The
                    // change is written back to the mDecBufferNum field, so later calls and other
                    // panes see 5.
                    if (mDecBufferNum >= 1 && mDecBufferNum <= 4)
                    {
                        mDecBufferNum = 5;
                    }
                    OutputLog.OutputLog("[mDecBufferNum-After]" + mDecBufferNum, ASM970.Lib.WriteLog.LogLevel.TRACE);
                    UserViewCtrls[viewNum].DecBufferNum = mDecBufferNum;
                    return;
                }
            }
            OutputLog.OutputLog("Set TransIntervalMode = 0", ASM970.Lib.WriteLog.LogLevel.TRACE);
            UserViewCtrls[viewNum].TransIntervalMode = 0;
        }
        #endregion

        #region 再生軽減データ量
        /// <summary>
        /// 各Viewのライブ受信データ量軽減の設定値（再生時）
        /// </summary>
        /// <param name="viewNum">element No</param>
        private void opeSetSmoothFastPlay(int viewNum)
        {
            // Sets playback-side options for a pane from the current division. FastPlayMode uses
            // the same threshold rule as opeSetSmoothFastPlay's live counterpart, but reads
            // mSmoothFastPlay. The sleep time and auto low-rate time are then read from the
            // registry on each call.
            OutputLog.OutputLog("[Call]opeSetSmoothFastPlay viewNum[" + viewNum + "]", ASM970.Lib.WriteLog.LogLevel.TRACE);
            ASM970.Lib.RegistryAccess.ClsRegAccess cls = new ASM970.Lib.RegistryAccess.ClsRegAccess();
            short MaxView = 0;
            int sleep4OrLess;
            int sleepOther;


            switch (Now_Div_Id)
            {
                case DIV.DIV_1:
                    MaxView = 1;
                    break;
                case DIV.DIV_4:
                    MaxView = 4;
                    break;
                case DIV.DIV_7:
                    MaxView = 7;
                    break;
                case DIV.DIV_9:
                    MaxView = 9;
                    break;
                case DIV.DIV_10:
                    MaxView = 10;
                    break;
                case DIV.DIV_13:
                    MaxView = 13;
                    break;
                case DIV.DIV_16:
                    MaxView = MAX_COUNT_VIEW;
                    break;
                default:
                    MaxView = 1;
                    break;
            }


            // As with live: a threshold of 4 in DIV_9 gives 9 > 4, so FastPlayMode is off. Zero
            // and unlisted values also turn it off.
            switch (mSmoothFastPlay)
            {
                case 0:
                    UserViewCtrls[viewNum].FastPlayMode = (int)FastLiveMode.OFF;
                    break;

                case 1:     //1以下のとき有効
                case 4:     //4以下のとき有効
                case 7:     //7以下のとき有効
                case 9:     //9以下のとき有効
                case 10:    //10以下のとき有効
                case 13:    //13以下のとき有効
                case 16:    //16以下のとき有効
                    if (MaxView <= mSmoothFastPlay)
                    {
                        //有効
                        UserViewCtrls[viewNum].FastPlayMode = (int)FastLiveMode.ON;
                    }
                    else
                    {
                        //無効
                        UserViewCtrls[viewNum].FastPlayMode = (int)FastLiveMode.OFF;
                    }
                    break;
                default:    //設定なし
                    UserViewCtrls[viewNum].FastPlayMode = (int)FastLiveMode.OFF;
                    break;
            }

            // Both sleep values are read each call, but only one is applied to the pane.
            sleep4OrLess = cls.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Monitor\\Play", "StoredSleep4OrLess", 0, 0, int.MaxValue);
            sleepOther = cls.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Monitor\\Play", "StoredSleepOther", 0, 0, int.MaxValue);

            // Divisions of 1 or 4 panes use the small-layout sleep value. For example, DIV_9 gives
            // MaxView 9, so sleepOther is used.
            if (MaxView <= 4)
            {
                UserViewCtrls[viewNum].SleepMilliseconds = sleep4OrLess;
            }
            else
            {
                UserViewCtrls[viewNum].SleepMilliseconds = sleepOther;
            }

            //PTZ bug-124331877 S
            UserViewCtrls[viewNum].AutoLowRateModeTime = cls.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Monitor\\Play", "AutoLowRateModeTime", 10000, 0, int.MaxValue);
            //PTZ bug-124331877 E
        }
        #endregion

        /// <summary>
        /// Counts down the shared connection for the pane's address. A count of 1 or more means
        /// other panes still use it, so only this pane disconnects and the count drops. A count of
        /// 0 means this pane is the last user, so the connection is closed and both the count and
        /// the stored UID are removed. Three sharing panes go 2 to 1, 1 to 0, then close.
        /// </summary>
        private void opeDisConnectHDR(int viewNum)
        {

            OutputLog.OutputLog("###[Call]opeDisConnectHDR viewNum[" + viewNum + "]", ASM970.Lib.WriteLog.LogLevel.TRACE);
            /*    Bug.No 124332025(ASM97024-104) Start 2014.03.31 */
            string ipAddress = UserViewCtrls[viewNum].IPAddr;
            /*    Bug.No 124332025(ASM97024-104) End  2014.03.31 */
            // 重複番整理
            if (LiveHDRManageIPA.ContainsKey(ipAddress))
            {
                int nConnect = LiveHDRManageIPA[ipAddress];
                if (nConnect >= 1)
                {
                    UserViewCtrls[viewNum].DisConnect();
                    LiveHDRManageIPA[ipAddress] = nConnect - 1;
                }
                else
                {
                    UserViewCtrls[viewNum].Close();
                    LiveHDRManageIPA.Remove(ipAddress);
                    //124332474 2014/02/28 add
                    if (LiveHDRManageUID.ContainsKey(ipAddress))
                    {
                        LiveHDRManageUID.Remove(ipAddress);
                    }
                }
            }
            else
            {
                // With no count recorded, the pane is closed directly, and any stored UID for the
                // address is dropped so that the next opeLiveLocal opens a fresh connection.
                UserViewCtrls[viewNum].Close();
                //124332474 2014/02/28 add
                if (LiveHDRManageUID.ContainsKey(ipAddress))
                {
                    LiveHDRManageUID.Remove(ipAddress);
                }
            }
        }

        /// <summary>
        /// Chooses the pane's resolution set from the division and the pane's index, then pushes
        /// JPEG, MPEG-4, H.264 resolution, stream number and decoder mode to the pane. Index 0 is
        /// single-pane, 1 is 4-pane, 2 is 9-pane and 3 is 16-pane. In mixed layouts the large panes
        /// (0 to 2 in DIV_7, 0 to 1 in DIV_10, 0 in DIV_13) use 1 and the rest use 3.
        /// </summary>
        private void setResolutionALL(int viewNum)
        {
            int disp_pattern_num = 0;       //表示パターン用(下へ記述）

            OutputLog.OutputLog("[Call]setResolutionALL", ASM970.Lib.WriteLog.LogLevel.TRACE);

            switch (Now_Div_Id)
            {
                case DIV.DIV_4:
                    disp_pattern_num = 1;
                    break;

                case DIV.DIV_9:
                    disp_pattern_num = 2;
                    break;

                case DIV.DIV_16:
                    disp_pattern_num = 3;
                    break;

                case DIV.DIV_7:
                    //7分割時は・・・
                    if (viewNum > 2)
                    {
                        disp_pattern_num = 3;
                    }
                    else
                    {
                        disp_pattern_num = 1;
                    }
                    break;

                case DIV.DIV_10:
                    //10分割時は・・・
                    if (viewNum > 1)
                    {
                        disp_pattern_num = 3;
                    }
                    else
                    {
                        disp_pattern_num = 1;
                    }
                    break;

                case DIV.DIV_13:
                    //13分割時は・・・
                    if (viewNum > 0)
                    {
                        disp_pattern_num = 3;
                    }
                    else
                    {
                        disp_pattern_num = 1;
                    }
                    break;

                // DIV_1 and any division not listed keep index 0.
                case DIV.DIV_1:
                    //そのまま
                    break;
            }

            // The quick sync video setting is cleared before the resolution changes and set again
            // after them, so the changes happen while it is off.
            clearQuickSyncVideo(viewNum);

            setResolutionNum(viewNum, m_JpegResolution[disp_pattern_num]);

            setMpeg4ResolutionNum(viewNum, m_Mpeg4Resolution[disp_pattern_num]);

            //　ストリーム2・3設定
            setH264ResolutionNum(viewNum, m_H264Resolution[disp_pattern_num]);
            setH264StreamNum(viewNum, m_H264StreamNo[disp_pattern_num]);
            setDecResolutionMode(viewNum);

            setQuickSyncVideo(viewNum);
        }

        #region setDecResolutionMode（デコーダ出力解像度モード設定）
        /// <summary>
        /// デコーダ出力解像度モード設定
        /// </summary>
        /// <param name="viewNum"></param>
        private void setDecResolutionMode(int viewNum)
        {
            // Uses the same division and pane mapping as setResolutionALL. The decoder goes to
            // LIVE output mode only when the pane streams H.264 and the H.264 resolution for that
            // pattern is nonzero; otherwise the mode is 0. For example, DIV_9 pane 4 uses
            // m_H264Resolution[2], and if that is 0 the mode is 0.
            OutputLog.OutputLog("[Call]setDecResolutionMode(viewNum : " + viewNum + ")", ASM970.Lib.WriteLog.LogLevel.TRACE);

            int disp_pattern_num = 0;       //表示パターン用
            int nowResolution = 0;


            switch (Now_Div_Id)
            {
                case DIV.DIV_4:
                    disp_pattern_num = 1;
                    break;

                case DIV.DIV_9:
                    disp_pattern_num = 2;
                    break;

                case DIV.DIV_16:
                    disp_pattern_num = 3;
                    break;

                case DIV.DIV_7:
                    //7分割時は・・・
                    if (viewNum > 2)
                    {
                        disp_pattern_num = 3;
                    }
                    else
                    {
                        disp_pattern_num = 1;
                    }
                    break;

                case DIV.DIV_10:
                    //10分割時は・・・
                    if (viewNum > 1)
                    {
                        disp_pattern_num = 3;
                    }
                    else
                    {
                        disp_pattern_num = 1;
                    }
                    break;

                case DIV.DIV_13:
                    //13分割時は・・・
                    if (viewNum > 0)
                    {
                        disp_pattern_num = 3;
                    }
                    else
                    {
                        disp_pattern_num = 1;
                    }
                    break;

                case DIV.DIV_1:
                    //そのまま
                    break;
            }

            nowResolution = 0;
            if (UserViewCtrls[viewNum].StreamFormat == (int)streamformat.H264 && m_H264Resolution[disp_pattern_num] != 0)
            {
                nowResolution = (int)Mpeg4DecResolution.MPEG4_RESOLUTION_LIVE;      //HD表示
            }

            // The mode is written only when it changes. Both outcomes are logged at ERROR level.
            if (UserViewCtrls[viewNum].DecResolutionMode != nowResolution)
            {
                UserViewCtrls[viewNum].DecResolutionMode = nowResolution;
                OutputLog.OutputLog("PS-API No" + viewNum + " setDecResolutionMode:" + nowResolution, ASM970.Lib.WriteLog.LogLevel.ERROR);
            }
            else
            {
                OutputLog.OutputLog("PS-API No" + viewNum + " setDecResolutionMode:not set(" + nowResolution + ")", ASM970.Lib.WriteLog.LogLevel.ERROR);
            }
        }
        #endregion setDecResolutionMode（デコーダ出力解像度モード設定）

        /// <summary>
        /// Starts live with the LIVE view notice turned on.
        /// </summary>
        private void opeLiveLocal(int viewNum)
        {
            opeLiveLocal(viewNum, true);
        }

        /// <summary>
        /// Starts live in a visible pane. For recorder device types it first opens or joins the
        /// shared connection for the pane's address, then applies the smoothing and buffer settings
        /// and calls PlayLive on the pane's display channel. A hidden pane gets only blackPicture
        /// cleared and the face-frame step. Exceptions are logged and not passed on.
        /// </summary>
        private void opeLiveLocal(int viewNum, bool sendViewNotice)
        {
            //ライブ表示設定

            try
            {
                OutputLog.OutputLog("[call]opeLiveLocal:viewNum[" + viewNum + "]sendViewNotice[" + sendViewNotice + "]", ASM970.Lib.WriteLog.LogLevel.TRACE);

                // blackPicture is cleared even if the pane turns out to be hidden.
                UserViewCtrls[viewNum].blackPicture = false;

                int ret = 0;
                try
                {
                    if (_isFace && viewNum == 0 && UserViewCtrls[viewNum].DeviceType != DeviceType_ASR500 && !UserViewCtrls[viewNum].MaskShow)
                    {                        
                        UserViewCtrls[viewNum].ClearAllFaceFrame();
                    }
                }
                catch (Exception ex)
                {
                    OutputLog.OutputLog("[Error]opeInsMultiPlay:[" + ex.ToString() + "]", ASM970.Lib.WriteLog.LogLevel.TRACE);
                }

                if (UserViewCtrls[viewNum].IsVisible)// ix900 open bug 124332476
                {
                    // The pane's current settings are saved before any connection change.
                    UserViewCtrls[viewNum].savePSAPISettingData();

                    // A visible ASR500 pane is closed before it reconnects.
                    if ((UserViewCtrls[viewNum].DeviceType == DeviceType_ASR500) && (UserViewCtrls[viewNum].IsASR500Visible()))
                    {
                        UserViewCtrls[viewNum].Close();
                    }
                    if ((UserViewCtrls[viewNum].DeviceType == (int)MINTDeviceType1.TYPE_NO) ||
                        (UserViewCtrls[viewNum].DeviceType == (int)MINTDeviceType1.NS202) ||
                        (UserViewCtrls[viewNum].DeviceType == (int)MINTDeviceType1.Other) ||
                        (UserViewCtrls[viewNum].DeviceType == DeviceType_ASR500))
                    {
                        //HDRと接続
                        string ipAddress = UserViewCtrls[viewNum].IPAddr;
                        // The first view for an address opens the connection and stores its UID
                        // with a sharer count of 0. Later views reuse the UID through Connect and
                        // increment the count, which opeDisConnectHDR then counts down.
                        if (!LiveHDRManageUID.ContainsKey(ipAddress))
                        {
                            // ASR500 panes do not call Open; 0 stands in as the result.
                            int HDRUID;
                            //124332474 2014/03/10 Mod DeviceType=500の場合は固定でOKを返す
                            if (UserViewCtrls[viewNum].DeviceType == DeviceType_ASR500)
                            {
                                HDRUID = 0;
                            }
                            else
                            {
                                HDRUID = UserViewCtrls[viewNum].Open();
                            }
                            ret = HDRUID;
                            // Only results above MPEG_ERR_OK are stored. If nothing is stored, the
                            // next pane for the same address will call Open again instead of
                            // joining.
                            if (HDRUID > (int)MpegDll.MPEG_ERR_OK)
                            {
                                LiveHDRManageUID[ipAddress] = HDRUID;
                                LiveHDRManageIPA[ipAddress] = 0;
                                OutputLog.OutputLog("###opeLiveLocal viewNum[" + viewNum + "] IPAddress[" + ipAddress + "] nConnect[" + LiveHDRManageIPA[ipAddress] + "]", ASM970.Lib.WriteLog.LogLevel.TRACE);
                            }
                        }
                        else
                        {
                            var sharedUid = LiveHDRManageUID[ipAddress];
                            ret = UserViewCtrls[viewNum].Connect(sharedUid);

                            // If the count is missing while a UID exists, it restarts at 1 for
                            // this pane.
                            if (LiveHDRManageIPA.ContainsKey(ipAddress))
                            {
                                LiveHDRManageIPA[ipAddress] = LiveHDRManageIPA[ipAddress] + 1;
                                OutputLog.OutputLog("opeLiveLocal viewNum[" + viewNum + "] IPAddress[" + ipAddress + "] nConnect[" + LiveHDRManageIPA[ipAddress] + "]", ASM970.Lib.WriteLog.LogLevel.TRACE);
                            }
                            else
                            {
                                OutputLog.OutputLog("[call]opeLiveLocal Add時,Keyなし", ASM970.Lib.WriteLog.LogLevel.TRACE);
                                LiveHDRManageIPA[ipAddress] = 1;
                            }
                        }
                        // A negative result from Open or Connect is reported through
                        // opePlayLiveFailed, and PlayLive is never called.
                        if (ret < 0)
                        {
                            // 124333247 Start 設定取得中のエラー表示をクリアする
                            opePlayLiveFailed(viewNum, ret);
                            return;
                        }
                        ipAddress = null;
                    }

                    //ライブ受信データ量軽減（デコーダ出力枚数）
                    //ImageWindowに保存
                    opeSetSmoothLive(viewNum);
                    // The smoothing and buffer settings are set before PlayLive so that the stream
                    // starts with them.
                    opeSetDecBufferNum(viewNum);
                    ret = UserViewCtrls[viewNum].PlayLive(UserViewCtrls[viewNum].DispCH, 1);
                    // On success the pane is marked connected with the live icon state; opeChkCGI
                    // and opeLive both check that state. The error mark is cleared and the CGI
                    // decoder state is set to preview.
                    if (ret == (int)MpegDll.MPEG_ERR_OK)
                    {
                        UserViewCtrls[viewNum].setPlayIconState((int)VideoStatus.PREVIEW, (int)PAUSE_PLAY_IMAGE.STOP);
                        UserViewCtrls[viewNum].ConnectFlg = true;

                        if (UserViewCtrls[viewNum].ErrorMarkVisible == System.Windows.Visibility.Visible)
                        {
                            UserViewCtrls[viewNum].ErrorMarkVisible = System.Windows.Visibility.Hidden;
                        }
                        CgiDecoder.setPlayState(viewNum, CgiDecoder.CGIPLAYStatus[(int)VideoStatus.PREVIEW]);
                        UserViewCtrls[viewNum].SettingBlackDisp = false;

                        // The LIVE view notice tells other parts of the system, through the
                        // message channel, which pane of this window is now live.
                        if (sendViewNotice)
                        {
                            //カメラオペレート権統合
                            EventObj evt = new EventObj();
                            evt.FunctionNo = (int)MINTEvent.REQUEST_VIEW_NOTICE;
                            evt.MonitorStateNotice = new clsMonitorStateNotification();
                            evt.MonitorStateNotice.chNo = viewNum;
                            evt.MonitorStateNotice.MonitorState = "LIVE";
                            evt.MonitorWindowNumber = MonitorWindowNumber;
                            mc.sendmessage(evt);
                            evt.MonitorStateNotice = null;
                            evt = null;
                        }
                        // Snapshot is enabled only after a successful live start.
                        Btn_SnapshotIsEnable = true;
                    }
                    else
                    {
                        // 124333247 Start 設定取得中のエラー表示をクリアする
                        opePlayLiveFailed(viewNum, ret);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in the start sequence is logged with its stack trace and not
                // passed on, so the pane may be left part-way configured.
                OutputLog.OutputLog("opeLiveLocal viewNum[" + viewNum + "] occered exception Message[" + ex.Message + "] staceTrace [" + ex.StackTrace + "]", ASM970.Lib.WriteLog.LogLevel.ERROR);
            }
        }
    }
}
