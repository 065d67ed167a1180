/*
 * Applies one playback command (play, jump to a date, jump to latest, pause, fast forward, rewind,
 * frame step, stop) to one tile of the multi-view grid, and picks its steps from the tile's
 * current state. A hidden tile only gets the new stream settings and the icon state to show. A
 * visible tile in live preview or synced live is closed, reconfigured from the command's
 * ClsPSAPISetting, opened with OpenAny and started with Play. A tile already in playback gets the
 * matching PlayControl call, or a full reconnect when EqualParamPlay does not match. When a new
 * stream fails to open or start, the tile is closed and rebuilt from ViewPSAPISet back to live.
 * The tile's NowSetting flag keeps calls from overlapping, and a tile that began in live preview
 * is added to the playback list at the end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using ASM970.Lib.Common;
using ASM970.Lib.CmdCodeSpec;
using ASM970.Lib.RemoteTransObject;
using ASM970.Lib.WriteLog;
using ASM970.Lib.XML;
using ASM970.monitor.ImageWindow;
using ASM970.monitor.WriteLog;
using ASM970.Lib.OperationLog;
using System.Management;
using System.Net.Configuration;
using System.Security.Principal;
using System.IO.Pipes;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using System.Windows.Interop;
using System.Windows.Media.Animation;

namespace ASM970.monitor
{
    /// <summary>
    /// FrmMonitor.xaml の相互作用ロジック
    /// </summary>
    ///
    public partial class FrmMonitor : System.Windows.Window
    {
        #region メソッド

        #region 画面制御系
        /// <summary>
        /// 複数再生画面の制御を行う
        /// </summary>
        /// <param name="viewNum">複数ビュー上の表示位置</param>
        /// <param name="PSAPISet">表示CHの設定情報</param>
        private
        void opeInsMultiPlay(int viewNum, ClsPSAPISetting PSAPISet)
        {
            // Every early return below writes a matching "[EXIT]" trace line, as the normal end
            // does. A maintainer adding a new return should write it too, so that TRACE logs keep
            // entry and exit paired for each viewNum.
            OutputLog.OutputLog("[call]opeInsMultiPlay:viewNum[" + viewNum.ToString() + "]", LogLevel.TRACE);
            //RD メソッド跨ぎ回避
            bool wasPlayback = false;

            /* 設定値がそろっていて、UserViewCtrl上で操作可能であれば実行する */
            if (!UserViewCtrls[viewNum].NowSetting)
            {
                // NowSetting is the per-tile reentrancy flag: a second call for the same viewNum
                // while it is true skips straight to the exit log and does nothing. Each early
                // return resets it to false, as does the normal end of this block, so any new
                // return path must reset it too, or the tile will ignore every later command.
                UserViewCtrls[viewNum].NowSetting = true;

                //  ライブ状態、再生状態を判別し、ライブ→再生処理はUserViewの再生メソッド、再生→ライブ処理はUserViewのライブメソッドを使う
                //プレビューアイコンで判別するとiPROで戻るとき不具合が起こるのでUserViewの判別を使用する

                if (UserViewCtrls[viewNum].getPlayIconState == (byte)VideoStatus.PREVIEW)
                {
                    // wasPlayback is fixed from the icon state at entry and is not changed by the
                    // icon updates made later in this call. So the playback-list registration at
                    // the end depends on whether the tile was in live preview before the command,
                    // not on where the command left it.
                    wasPlayback = false;
                }
                else
                {
                    wasPlayback = true;
                }

                // ret is reused for several calls that report success differently: PlayControl
                // succeeds only when it returns 0, while OpenAny and Play are treated as
                // successful for any value above -1. The checks below follow that split, except
                // the same-parameter GOTODATE/GOTOLAST paths, which test Play against 0.
                int ret;
                // Only a visible tile touches the stream. A hidden tile falls to the final else
                // branch, which stores the settings and the icon state and never calls OpenAny,
                // Play or PlayControl.
                if (UserViewCtrls[viewNum].IsVisible)
                {
                    // Three-way split on the tile's state: PREVIEW icon means plain live, a
                    // visible sync mark means synced live, and anything else means the tile is
                    // already playing back recorded video. Each state needs its own teardown
                    // before the command can be applied.
                    if (UserViewCtrls[viewNum].getPlayIconState == (byte)VideoStatus.PREVIEW)
                    {//プレビュー

                        // From live preview only the three commands that start playback do
                        // anything. PAUSE, FF, REW, frame steps and STOP go to the default branch,
                        // which resets NowSetting and returns at once, so they also skip the
                        // playback-list registration at the end.
                        switch (PSAPISet.PLAYCMD)
                        {
                            case STR_PLAY:
                            case STR_GOTODATE:
                            case STR_GOTOLAST:
                            // ライブ→再生
                                OutputLog.OutputLog("### Live→再生", LogLevel.TRACE);


                                // While the tile's background worker is busy, the request is only
                                // stored in ViewPSAPISet and the method returns, with NowSetting
                                // released. No stream is touched and nothing is added to the
                                // playback list on this path.
                                if (UserViewCtrls[viewNum].bgwIsBusy)
                                {
                                    UserViewCtrls[viewNum].ViewPSAPISet = PSAPISet;
                                    UserViewCtrls[viewNum].NowSetting = false;
                                    OutputLog.OutputLog("[EXIT]opeInsMultiPlay:viewNum[" + viewNum.ToString() + "]", LogLevel.TRACE);
                                    return;
                                }
                                // The live stream is stopped and the HDR connection dropped only
                                // when no error mark is shown. With the error mark visible, the
                                // code goes straight to the playback setup below, with no stop or
                                // disconnect call.
                                if (UserViewCtrls[viewNum].ErrorMarkVisible != Visibility.Visible)
                                {
                                    // Audio for this tile is stopped before the live stream is
                                    // stopped by PlayControl on the next lines.
                                    opeAudioStop(viewNum);

                                    OutputLog.OutputLog("###Live Stop PlayControl(1,1,0)", LogLevel.TRACE);
                                    // A return of 0 means the live stop succeeded. Only then are
                                    // the current settings saved, the HDR connection dropped and
                                    // the black-screen flag raised. A nonzero value is inspected
                                    // below to decide whether to defer.
                                    ret = UserViewCtrls[viewNum].PlayControl(1, 1, 0);

                                    if (ret == 0)
                                    {
                                        //RD ADD busy
                                        UserViewCtrls[viewNum].savePSAPISettingData();
                                        OutputLog.OutputLog("opeInsMultiPlay:viewNum[" + viewNum.ToString() + "] DisConnectHDR()", LogLevel.TRACE);
                                        // コネクションを切る
                                        DisConnectHDR(viewNum);
                                        // SettingBlackDisp is raised only after a successful stop
                                        // and disconnect. Error codes other than PARAMETER_ERROR
                                        // fall through and playback setup continues without this
                                        // flag.
                                        UserViewCtrls[viewNum].SettingBlackDisp = true;
                                    }
                                    else
                                    {
                                        //エラーを見て次の行動を決定
                                        long errorCode = ret / 10000000 * 1000 + ret % 1000;
                                        // The error code keeps the digits from the ten-millions
                                        // place up and the last three digits, and drops the four
                                        // in between. For example ret = 123450678 gives 123450678
                                        // / 10000000 = 12, times 1000 = 12000, plus 123450678 %
                                        // 1000 = 678, so errorCode = 12678, which is then compared
                                        // with MpegDll.PARAMETER_ERROR.
                                        if (errorCode == (Int64)MpegDll.PARAMETER_ERROR)
                                        {
                                            // On PARAMETER_ERROR the request is stored in
                                            // ViewPSAPISet and bgw_start is called unless the
                                            // worker is already running. The method then returns
                                            // with NowSetting released, so playback is not started
                                            // here.
                                            UserViewCtrls[viewNum].ViewPSAPISet = PSAPISet;
                                            if (!UserViewCtrls[viewNum].bgwIsBusy)
                                            {
                                                UserViewCtrls[viewNum].bgw_start();
                                            }
                                            UserViewCtrls[viewNum].NowSetting = false;
                                            OutputLog.OutputLog("[EXIT]opeInsMultiPlay:viewNum[" + viewNum.ToString() + "]", LogLevel.TRACE);
                                            return;
                                        }
                                    }
                                }

                                OutputLog.OutputLog("opeInsMultiPlay:viewNum[" + viewNum.ToString() + "] opeAudioSendBtnHidden()", LogLevel.TRACE);
                                // For playback the audio send button is hidden. The receive button
                                // is shown only when DeviceType is nonzero, so a tile with
                                // DeviceType 0 gets neither button from this path.
                                opeAudioSendBtnHidden(viewNum);
                                if (UserViewCtrls[viewNum].DeviceType != 0)
                                {
                                    opeAudioRcvBtnVisible(viewNum);
                                }

                                // RD ADD busy
                                //プライバシーマスク
                                if (!blnPrivacyMaskOnPlay)
                                {
                                    // blnPrivacyMaskOnPlay chooses between clearing the privacy
                                    // mask and applying the playback-specific mask before the new
                                    // stream is configured. The mask state must be settled before
                                    // OpenAny builds the stream.
                                    UserViewCtrls[viewNum].OpeClearPrivacyMask();
                                }
                                else
                                {
                                    UserViewCtrls[viewNum].opeSetPrivacyMaskOnPlay();
                                }

                                // This starts the stream configuration sequence that every start
                                // and restore path in this method repeats in the same order:
                                // stream number, quick-sync video, display mode, H.264 color
                                // range, setPSAPI, decoder resolution. Playback paths clear
                                // quick-sync video and restore paths set it, so keep that pairing
                                // when editing any of the copies.
                                setStreamNum(Now_Div_Id, viewNum, PSAPISet.StreamFormat, PSAPISet.IPAddress, PSAPISet.CHNo);

                                clearQuickSyncVideo(viewNum);

                                setDispMode(viewNum);

                                setH264ColorRangeMode(viewNum);

                                UserViewCtrls[viewNum].setPSAPI(PSAPISet);

                                setDecResolutionMode(viewNum);

                                //RD SmoothFastPlay
                                opeSetSmoothFastPlay(viewNum);

                                // ストリーム情報の作成
                                ret = UserViewCtrls[viewNum].OpenAny();

                                //魚眼画像の切り出し
                                setFisheyeCropStyle(viewNum, PSAPISet, true);
                                // The fisheye crop style and size/position are applied right after
                                // OpenAny, whatever it returned, so they run even when the stream
                                // could not be opened.
                                setFisheyeCropSizePos(viewNum, false, PSAPISet);

                                // setPlayRate and setMpeg4H264Port run only once OpenAny has
                                // succeeded and before Play, so they act on an opened stream that
                                // has not started yet.
                                if (ret > -1)
                                {
                                    // 再生レートの設定
                                    setPlayRate(viewNum);

                                    // RD MPEG4/H264 TCP、UDP
                                    setMpeg4H264Port(viewNum);

                                    if (PSAPISet.PLAYCMD.Equals(STR_GOTODATE))
                                    {
                                        // PSAPISet.TIME is rewritten in place by prefixing
                                        // m_str_21st, so the caller's object keeps the prefixed
                                        // value after this call. The joined string must match
                                        // "yyyyMMddHHmmss" exactly, fourteen digits and no
                                        // separators, or ParseExact throws a FormatException,
                                        // which this method does not catch.
                                        PSAPISet.TIME = m_str_21st + PSAPISet.TIME;
                                        DateTime d = DateTime.ParseExact(PSAPISet.TIME, "yyyyMMddHHmmss", null);

                                        // In a custom .NET date format, "/" and ":" are replaced
                                        // by the current culture's date and time separators. If
                                        // the culture uses "." for dates, for example, the first
                                        // part comes out as "yyyy.MM.dd", and the Replace calls
                                        // below turn it back into "yyyy/MM/dd" so the device
                                        // always gets "/" and ":". Split on the single space gives
                                        // exactly two parts, date and time.
                                        String[] date = d.ToString("yyyy/MM/dd HH:mm:ss").Split(' ');
                                        DateTimeFormatInfo dt = DateTimeFormatInfo.CurrentInfo;
                                        if (dt.DateSeparator != DateTimeFormatInfo.InvariantInfo.DateSeparator)
                                        {
                                            date[0] = date[0].Replace(dt.DateSeparator, DateTimeFormatInfo.InvariantInfo.DateSeparator);
                                        }
                                        if (dt.TimeSeparator != DateTimeFormatInfo.InvariantInfo.TimeSeparator)
                                        {
                                            date[1] = date[1].Replace(dt.TimeSeparator, DateTimeFormatInfo.InvariantInfo.TimeSeparator);
                                        }
                                        // The start time sent to the device is the date part, the
                                        // letter "U", then the time part, for example "yyyy/MM/dd"
                                        // + "U" + "HH:mm:ss" with the digits filled in.
                                        String startTime = date[0] + "U" + date[1];

                                        ret = UserViewCtrls[viewNum].Play(PSAPISet.CHNo, startTime, 0);

                                        date = null;
                                    }
                                    else
                                    {
                                        // PLAY and GOTOLAST pass a null start time to Play. Only
                                        // GOTODATE gives an explicit position.
                                        ret = UserViewCtrls[viewNum].Play(PSAPISet.CHNo, null, 0);
                                    }

                                    // When Play succeeds, the icon changes to PLAY, the recorder
                                    // time is read before the play timer starts, the CGI play
                                    // state is mirrored, and ConnectFlg marks the tile as
                                    // connected. Only this live-to-playback path also sends a
                                    // monitor state notice.
                                    if (ret > -1)
                                    {
                                        // RD ADD busy
                                        //再生状態を保存
                                        UserViewCtrls[viewNum].setPlayIconState((byte)VideoStatus.PLAY);
                                        // 再生タイマースタート
                                        UserViewCtrls[viewNum].GetRecorderTime();
                                        UserViewCtrls[viewNum].playTimerEnabled(true);
                                        // CgiDecoder keeps its own per-view play state, indexed
                                        // from CGIPLAYStatus by the VideoStatus value. Every icon
                                        // change in this method is matched by a setPlayState call
                                        // with the same status.
                                        CgiDecoder.setPlayState(viewNum, CgiDecoder.CGIPLAYStatus[(int)VideoStatus.PLAY]);

                                        //RD ADD busy
                                        UserViewCtrls[viewNum].ConnectFlg = true;
                                        //イベント情報を送る
                                        EventObj evt = new EventObj();
                                        // The notice carries viewNum as chNo, STR_PLAY as the
                                        // state and this window's MonitorWindowNumber. It is built
                                        // and handed to mc.sendmessage, then the references are
                                        // dropped.
                                        evt.FunctionNo = (int)MonitorFunction.MonitorStateNotice;
                                        evt.MonitorStateNotice = new clsMonitorStateNotification();
                                        evt.MonitorStateNotice.chNo = viewNum;
                                        evt.MonitorStateNotice.MonitorState = STR_PLAY;
                                        evt.MonitorWindowNumber = MonitorWindowNumber;
                                        mc.sendmessage(evt);
                                        evt.MonitorStateNotice = null;
                                        evt = null;
                                    }
                                    else
                                    {
                                        // 復帰処理
                                        UserViewCtrls[viewNum].Close();
                                        // Restore path after Play failed: the stream is already
                                        // closed. If ViewPSAPISet still holds an address, the
                                        // saved settings are reapplied in the standard order and
                                        // the tile returns to live through opeLiveLocal.
                                        // opeAudioCheck runs only for view 0.
                                        if (!String.IsNullOrEmpty(UserViewCtrls[viewNum].ViewPSAPISet.IPAddress))
                                        {
                                            setStreamNum(Now_Div_Id, viewNum, UserViewCtrls[viewNum].ViewPSAPISet.StreamFormat, UserViewCtrls[viewNum].ViewPSAPISet.IPAddress, UserViewCtrls[viewNum].ViewPSAPISet.CHNo);

                                            //クイックシンクビデオの設定
                                            setQuickSyncVideo(viewNum);

                                            setDispMode(viewNum);

                                            setH264ColorRangeMode(viewNum);

                                            UserViewCtrls[viewNum].setPSAPI(UserViewCtrls[viewNum].ViewPSAPISet);

                                            setDecResolutionMode(viewNum);

                                            //RD ADD autodata
                                            if(viewNum == 0)
                                                opeAudioCheck(viewNum);
                                            // プライバシーマスクの設定
                                            usrViewWrap_opeSetPrivacyMask(UserViewCtrls[viewNum], UserViewCtrls[viewNum].IPAddr, UserViewCtrls[viewNum].DispCH);
                                            //RD ADD
                                            opeLiveLocal(viewNum);

                                            // Clearing the saved address after a restore makes
                                            // later IsNullOrEmpty and null checks on ViewPSAPISet
                                            // skip a second restore from the same data.
                                            UserViewCtrls[viewNum].ViewPSAPISet.IPAddress = null;
                                        }

                                    }

                                }
                                else
                                {
                                    // OpenAny failed: this path makes no Close call and does not
                                    // clear ViewPSAPISet.IPAddress afterward. It only rebuilds the
                                    // saved live configuration, and the address check is against
                                    // null rather than empty.
                                    if (UserViewCtrls[viewNum].ViewPSAPISet.IPAddress != null)
                                    {
                                        setStreamNum(Now_Div_Id, viewNum, UserViewCtrls[viewNum].ViewPSAPISet.StreamFormat, UserViewCtrls[viewNum].ViewPSAPISet.IPAddress, UserViewCtrls[viewNum].ViewPSAPISet.CHNo);

                                        //クイックシンクビデオの設定
                                        setQuickSyncVideo(viewNum);

                                        setDispMode(viewNum);

                                        setH264ColorRangeMode(viewNum);

                                        UserViewCtrls[viewNum].setPSAPI(UserViewCtrls[viewNum].ViewPSAPISet);

                                        setDecResolutionMode(viewNum);

                                        //RD ADD autodata
                                        if (viewNum == 0)
                                            opeAudioCheck(viewNum);
                                        // プライバシーマスクの設定
                                        usrViewWrap_opeSetPrivacyMask(UserViewCtrls[viewNum], UserViewCtrls[viewNum].IPAddr, UserViewCtrls[viewNum].DispCH);
                                        //RD ADD
                                        opeLiveLocal(viewNum);
                                    }
                                }
                                break;
                            // Commands that do not start playback are ignored from live preview,
                            // with NowSetting released before the return.
                            default:
                                UserViewCtrls[viewNum].NowSetting = false;
                                OutputLog.OutputLog("[EXIT]opeInsMultiPlay:viewNum[" + viewNum.ToString() + "]", LogLevel.TRACE);
                                return;
                        }
                    }
                    else if (UserViewCtrls[viewNum].getSyncMarkVisible == Visibility.Visible)
                    {//通常ライブ
                        //-- ライブ画像になったらはこうマーク非表示---
                        UserViewCtrls[viewNum].setSyncMarkVisible(Visibility.Hidden);
                        //-- 再生コントロールで停止 --
                        UserViewCtrls[viewNum].PlayControl((int)VideoStatus.PREVIEW, VideoSpeedDef.SPEED_NORMAL, 0);
                        // Synced live: the sync mark is hidden and the stream is stopped back to
                        // preview at normal speed, and this stop result is not checked. The play
                        // timer is turned off before the connection is released below.
                        UserViewCtrls[viewNum].playTimerEnabled(false);
                        string tempIP = UserViewCtrls[viewNum].IPAddr;
                        // SyncPlayManageIPAddr counts how many more tiles share a synced
                        // connection to one address. A count above zero only disconnects this tile
                        // and decrements; zero closes it and removes the key. For example, a count
                        // of 2 goes 2→1 (DisConnect), 1→0 (DisConnect), then Close and Remove on
                        // the third tile.
                        if (SyncPlayManageIPAddr.ContainsKey(tempIP))
                        {
                            if (SyncPlayManageIPAddr[tempIP] > 0)
                            {
                                UserViewCtrls[viewNum].DisConnect();
                                SyncPlayManageIPAddr[tempIP] --;
                            }
                            else
                            {
                                UserViewCtrls[viewNum].Close();
                                SyncPlayManageIPAddr.Remove(tempIP);
                            }
                        }
                        else
                        {
                            // An address not tracked in the sync table is not shared, so the tile
                            // is closed outright.
                            UserViewCtrls[viewNum].Close();
                        }
                        // These three connection properties are set after the old connection is
                        // released and before any new stream is opened below, so they apply to the
                        // playback stream. They are set even when the command turns out not to
                        // start playback.
                        UserViewCtrls[viewNum].HttpTimeout = 5;
                        UserViewCtrls[viewNum].SkipRecordGap = 1;
                        UserViewCtrls[viewNum].OnRecordStatusEnable = 0;

                        // This switch has no default branch: a command other than PLAY, GOTODATE
                        // or GOTOLAST leaves the tile closed with its sync mark hidden and no
                        // stream reopened.
                        switch (PSAPISet.PLAYCMD)
                        {
                            case STR_PLAY:
                            case STR_GOTODATE:
                            case STR_GOTOLAST:
                                // Same configuration order as the live-preview path, but no audio
                                // stop, audio button changes or privacy mask handling are done
                                // beforehand on this synced path.
                                setStreamNum(Now_Div_Id, viewNum, PSAPISet.StreamFormat, PSAPISet.IPAddress, PSAPISet.CHNo);

                                clearQuickSyncVideo(viewNum);

                                setDispMode(viewNum);

                                setH264ColorRangeMode(viewNum);

                                UserViewCtrls[viewNum].setPSAPI(PSAPISet);

                                setDecResolutionMode(viewNum);

                                //RD SmoothFastPlay
                                opeSetSmoothFastPlay(viewNum);

                                // ストリーム情報の作成
                                ret = UserViewCtrls[viewNum].OpenAny();

                                //魚眼画像の切り出し
                                setFisheyeCropStyle(viewNum, PSAPISet, true);

                                setFisheyeCropSizePos(viewNum, false, PSAPISet);


                                // As in the live path, play rate and MPEG-4/H.264 port settings
                                // apply only after OpenAny succeeds and before Play.
                                if (ret > -1)
                                {
                                    // 再生レートの設定
                                    setPlayRate(viewNum);

                                    // RD MPEG4/H264 TCP、UDP
                                    setMpeg4H264Port(viewNum);

                                    if (PSAPISet.PLAYCMD.Equals(STR_GOTODATE))
                                    {
                                        PSAPISet.TIME = m_str_21st + PSAPISet.TIME;
                                        // Same in-place TIME prefix, exact 14-digit parse and
                                        // separator normalization as in the live-preview path.
                                        DateTime d = DateTime.ParseExact(PSAPISet.TIME, "yyyyMMddHHmmss", null);

                                        String[] date = d.ToString("yyyy/MM/dd HH:mm:ss").Split(' ');
                                        DateTimeFormatInfo dt = DateTimeFormatInfo.CurrentInfo;
                                        if (dt.DateSeparator != DateTimeFormatInfo.InvariantInfo.DateSeparator)
                                        {
                                            date[0] = date[0].Replace(dt.DateSeparator, DateTimeFormatInfo.InvariantInfo.DateSeparator);
                                        }
                                        if (dt.TimeSeparator != DateTimeFormatInfo.InvariantInfo.TimeSeparator)
                                        {
                                            date[1] = date[1].Replace(dt.TimeSeparator, DateTimeFormatInfo.InvariantInfo.TimeSeparator);
                                        }
                                        String startTime = date[0] + "U" + date[1];

                                        ret = UserViewCtrls[viewNum].Play(PSAPISet.CHNo, startTime, 0);

                                        date = null;
                                    }
                                    else
                                    {
                                        ret = UserViewCtrls[viewNum].Play(PSAPISet.CHNo, null, 0);
                                    }

                                    // On success this path sets the icon, recorder time, timer,
                                    // CGI state and ConnectFlg, but sends no monitor state notice.
                                    if (ret > -1)
                                    {
                                        // RD ADD busy
                                        //再生状態を保存
                                        UserViewCtrls[viewNum].setPlayIconState((byte)VideoStatus.PLAY);

                                        // 再生タイマースタート
                                        UserViewCtrls[viewNum].GetRecorderTime();
                                        UserViewCtrls[viewNum].playTimerEnabled(true);
                                        CgiDecoder.setPlayState(viewNum, CgiDecoder.CGIPLAYStatus[(int)VideoStatus.PLAY]);

                                        //RD ADD busy
                                        UserViewCtrls[viewNum].ConnectFlg = true;
                                    }
                                    else
                                    {
                                        // 復帰処理
                                        UserViewCtrls[viewNum].Close();
                                        // Restore after Play failed. Unlike the live-preview path,
                                        // ViewPSAPISet.IPAddress is not cleared after the live
                                        // restore here.
                                        if (UserViewCtrls[viewNum].ViewPSAPISet.IPAddress != null)
                                        {
                                            setStreamNum(Now_Div_Id, viewNum, UserViewCtrls[viewNum].ViewPSAPISet.StreamFormat, UserViewCtrls[viewNum].ViewPSAPISet.IPAddress, UserViewCtrls[viewNum].ViewPSAPISet.CHNo);

                                            //クイックシンクビデオの設定
                                            setQuickSyncVideo(viewNum);

                                            setDispMode(viewNum);

                                            setH264ColorRangeMode(viewNum);

                                            //RD ADD recoovery
                                            UserViewCtrls[viewNum].setPSAPI(UserViewCtrls[viewNum].ViewPSAPISet);

                                            setDecResolutionMode(viewNum);

                                            //RD ADD autodata
                                            if(viewNum == 0)
                                                opeAudioCheck(viewNum);
                                            // プライバシーマスクの設定
                                            usrViewWrap_opeSetPrivacyMask(UserViewCtrls[viewNum], UserViewCtrls[viewNum].IPAddr, UserViewCtrls[viewNum].DispCH);
                                            //RD ADD
                                            opeLiveLocal(viewNum);
                                        }
                                    }

                                }
                                else
                                {
                                    // OpenAny failed on the synced path: the saved live
                                    // configuration is reapplied when an address is saved, with no
                                    // Close call before it.
                                    if (UserViewCtrls[viewNum].ViewPSAPISet.IPAddress != null)
                                    {
                                        setStreamNum(Now_Div_Id, viewNum, UserViewCtrls[viewNum].ViewPSAPISet.StreamFormat, UserViewCtrls[viewNum].ViewPSAPISet.IPAddress, UserViewCtrls[viewNum].ViewPSAPISet.CHNo);

                                        //クイックシンクビデオの設定
                                        setQuickSyncVideo(viewNum);

                                        setDispMode(viewNum);

                                        setH264ColorRangeMode(viewNum);

                                        UserViewCtrls[viewNum].setPSAPI(UserViewCtrls[viewNum].ViewPSAPISet);

                                        setDecResolutionMode(viewNum);

                                        //RD ADD autodata
                                        if (viewNum == 0)
                                            opeAudioCheck(viewNum);

                                        // プライバシーマスクの設定
                                        usrViewWrap_opeSetPrivacyMask(UserViewCtrls[viewNum], UserViewCtrls[viewNum].IPAddr, UserViewCtrls[viewNum].DispCH);
                                        //RD ADD
                                        opeLiveLocal(viewNum);
                                    }
                                }
                                break;
                        }
                    }
                    else
                    {//再生状態からの遷移
                        // playSpeed carries the speed the device reports back, so the fast icon shows
                        // the speed actually set.
                        int playSpeed = 0;
                        // Face frames on view 0 are cleared before any playback command, but only
                        // when face mode is on, the device type is not DeviceType_ASR500 and no
                        // mask is shown. A failure here is logged at TRACE and swallowed, so the
                        // command below still runs.
                        try
                        {
                            if (_isFace && (viewNum == 0 && UserViewCtrls[viewNum].DeviceType != DeviceType_ASR500) && UserViewCtrls[viewNum].MaskShow == false) UserViewCtrls[viewNum].ClearAllFaceFrame();
                        }
                        catch (Exception ex)
                        {
                            OutputLog.OutputLog("[Error]opeInsMultiPlay:[" + ex.ToString() + "]", LogLevel.TRACE);
                        }
                        // The tile is already in playback, so each command maps to a PlayControl
                        // or Play call on the open stream. A full reconnect happens only for PLAY,
                        // GOTODATE and GOTOLAST when EqualParamPlay does not match.
                        switch (PSAPISet.PLAYCMD)
                        {
                            case (STR_PLAY):
                                // When EqualParamPlay reports a match, the existing stream is
                                // kept. PLAY is then a resume, and it is sent only if the icon is
                                // not already PLAY, so a repeated PLAY does nothing.
                                if (PSAPISet.EqualParamPlay(UserViewCtrls[viewNum]))
                                {
                                    // Resume uses PlayControl with FF at normal speed. On success
                                    // the icon and CGI state become PLAY and setPlayConfirmStart
                                    // is called, and the play timer is left as it was.
                                    if (UserViewCtrls[viewNum].getPlayIconState != (byte)VideoStatus.PLAY)
                                    {
                                        //-- 再生コントロールで再生 --
                                        ret = UserViewCtrls[viewNum].PlayControl((byte)VideoStatus.FF, VideoSpeedDef.SPEED_NORMAL, 0);
                                        if (ret == 0)
                                        {
                                            //再生状態を保存
                                            UserViewCtrls[viewNum].setPlayIconState((byte)VideoStatus.PLAY);
                                            CgiDecoder.setPlayState(viewNum, CgiDecoder.CGIPLAYStatus[(int)VideoStatus.PLAY]);


                                            // 再生開始
                                            UserViewCtrls[viewNum].setPlayConfirmStart();
                                        }

                                    }

                                }
                                else
                                {
                                    // Different parameters: the timer is stopped first, then the
                                    // stream is stopped to preview. Only if that stop returns 0 is
                                    // the tile closed, ConnectFlg cleared and the new stream
                                    // built, so a failed stop leaves the current playback running.
                                    UserViewCtrls[viewNum].playTimerEnabled(false);
                                    ret = UserViewCtrls[viewNum].PlayControl((byte)VideoStatus.PREVIEW, VideoSpeedDef.SPEED_NORMAL, 0);
                                    if (ret == 0)
                                    {
                                        //  RD ADD busy
                                        // 状態監視
                                        UserViewCtrls[viewNum].Close();
                                        UserViewCtrls[viewNum].ConnectFlg = false;

                                        // The new stream is built from the command's settings with
                                        // quick-sync video cleared, following the same order as
                                        // the other playback starts.
                                        setStreamNum(Now_Div_Id, viewNum, PSAPISet.StreamFormat, PSAPISet.IPAddress, PSAPISet.CHNo);

                                        //クイックシンクビデオの設定
                                        clearQuickSyncVideo(viewNum);

                                        setDispMode(viewNum);

                                        setH264ColorRangeMode(viewNum);

                                        UserViewCtrls[viewNum].setPSAPI(PSAPISet);

                                        setDecResolutionMode(viewNum);

                                        //RD SmoothFastPlay
                                        opeSetSmoothFastPlay(viewNum);

                                        // ストリーム情報の作成
                                        ret = UserViewCtrls[viewNum].OpenAny();

                                        //魚眼画像の切り出し
                                        setFisheyeCropStyle(viewNum, PSAPISet, true);

                                        setFisheyeCropSizePos(viewNum, false, PSAPISet);

                                        if (ret > -1)
                                        {
                                            // Play starts with a null start time. This reconnect
                                            // path calls the fisheye crop setters but not
                                            // setPlayRate or setMpeg4H264Port.
                                            ret = UserViewCtrls[viewNum].Play(PSAPISet.CHNo, null, 0);
                                            if (ret > -1)
                                            {
                                                //再生状態を保存
                                                UserViewCtrls[viewNum].setPlayIconState((byte)VideoStatus.PLAY);

                                                UserViewCtrls[viewNum].GetRecorderTime();
                                                // 再生タイマースタート
                                                UserViewCtrls[viewNum].playTimerEnabled(true);
                                                CgiDecoder.setPlayState(viewNum, CgiDecoder.CGIPLAYStatus[(int)VideoStatus.PLAY]);

                                                //RD ADD busy
                                                UserViewCtrls[viewNum].ConnectFlg = true;
                                            }
                                            else
                                            {
                                                // 復帰処理
                                                UserViewCtrls[viewNum].Close();
                                                // Restore after Play failed on reconnect: with a
                                                // saved address, the live configuration is rebuilt,
                                                // view 0 gets opeAudioCheck, the privacy mask is
                                                // reapplied, live resumes through opeLiveLocal, and
                                                // the saved address is cleared.
                                                if (!String.IsNullOrEmpty(UserViewCtrls[viewNum].ViewPSAPISet.IPAddress))
                                                {
                                                    setStreamNum(Now_Div_Id, viewNum, UserViewCtrls[viewNum].ViewPSAPISet.StreamFormat, UserViewCtrls[viewNum].ViewPSAPISet.IPAddress, UserViewCtrls[viewNum].ViewPSAPISet.CHNo);

                                                    //クイックシンクビデオの設定
                                                    setQuickSyncVideo(viewNum);

                                                    setDispMode(viewNum);

                                                    setH264ColorRangeMode(viewNum);

                                                    UserViewCtrls[viewNum].setPSAPI(UserViewCtrls[viewNum].ViewPSAPISet);

                                                    setDecResolutionMode(viewNum);

                                                    //RD ADD autodata
                                                    if (viewNum == 0)
                                                        opeAudioCheck(viewNum);

                                                    // プライバシーマスクの設定
                                                    usrViewWrap_opeSetPrivacyMask(UserViewCtrls[viewNum], UserViewCtrls[viewNum].IPAddr, UserViewCtrls[viewNum].DispCH);
                                                    //RD ADD
                                                    opeLiveLocal(viewNum);

                                                    UserViewCtrls[viewNum].ViewPSAPISet.IPAddress = null;
                                                }

                                            }

                                        }
                                        else
                                        {
                                            if (UserViewCtrls[viewNum].ViewPSAPISet.IPAddress != null)
                                            {
                                                setStreamNum(Now_Div_Id, viewNum, UserViewCtrls[viewNum].ViewPSAPISet.StreamFormat, UserViewCtrls[viewNum].ViewPSAPISet.IPAddress, UserViewCtrls[viewNum].ViewPSAPISet.CHNo);

                                                //クイックシンクビデオの設定
                                                setQuickSyncVideo(viewNum);

                                                setDispMode(viewNum);

                                                setH264ColorRangeMode(viewNum);

                                                UserViewCtrls[viewNum].setPSAPI(UserViewCtrls[viewNum].ViewPSAPISet);

                                                setDecResolutionMode(viewNum);

                                                //RD ADD autodata
                                                if (viewNum == 0)
                                                    opeAudioCheck(viewNum);
                                                // プライバシーマスクの設定
                                                usrViewWrap_opeSetPrivacyMask(UserViewCtrls[viewNum], UserViewCtrls[viewNum].IPAddr, UserViewCtrls[viewNum].DispCH);
                                                //RD ADD
                                                opeLiveLocal(viewNum);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The stop to preview failed, so nothing was closed or
                                        // reconnected. Only this error log records it, and the
                                        // icon keeps its previous state.
                                        OutputLog.OutputLog("[Error]opeInsMultiPlay[Failed on PlayStop]", LogLevel.ERROR);
                                    }
                                }
                                break;
                            case (STR_GOTODATE):
                                // The target time is converted before the parameter check so that
                                // both the same-stream jump and the reconnect use the same
                                // timeStr. TIME is prefixed in place as in the other GOTODATE
                                // paths.
                                PSAPISet.TIME = m_str_21st + PSAPISet.TIME;
                                DateTime date = DateTime.ParseExact(PSAPISet.TIME, "yyyyMMddHHmmss", null);
                                String[] text = date.ToString("yyyy/MM/dd HH:mm:ss").Split(' ');
                                DateTimeFormatInfo dtinfo = DateTimeFormatInfo.CurrentInfo;
                                if (dtinfo.DateSeparator != DateTimeFormatInfo.InvariantInfo.DateSeparator)
                                {
                                    text[0] = text[0].Replace(dtinfo.DateSeparator, DateTimeFormatInfo.InvariantInfo.DateSeparator);
                                }
                                if (dtinfo.TimeSeparator != DateTimeFormatInfo.InvariantInfo.TimeSeparator)
                                {
                                    text[1] = text[1].Replace(dtinfo.TimeSeparator, DateTimeFormatInfo.InvariantInfo.TimeSeparator);
                                }
                                String timeStr = text[0] + "U" + text[1];

                                text = null;

                                if (PSAPISet.EqualParamPlay(UserViewCtrls[viewNum]))
                                {
                                    // Same stream: Play is called on DispCH with the new time.
                                    // Success here means exactly 0, not just above -1, and the
                                    // play timer is not restarted on this path.
                                    ret = UserViewCtrls[viewNum].Play(UserViewCtrls[viewNum].DispCH, timeStr, 0);
                                    if (ret == 0)
                                    {
                                        //再生状態を保存
                                        UserViewCtrls[viewNum].setPlayIconState((byte)VideoStatus.PLAY);
                                        CgiDecoder.setPlayState(viewNum, CgiDecoder.CGIPLAYStatus[(int)VideoStatus.PLAY]);


                                        // 再生開始
                                        UserViewCtrls[viewNum].setPlayConfirmStart();
                                    }
                                }
                                else
                                {
                                    // Different stream: stop, close and rebuild as in the PLAY
                                    // reconnect. After OpenAny this path calls neither the fisheye
                                    // crop setters nor setPlayRate and setMpeg4H264Port before
                                    // Play.
                                    UserViewCtrls[viewNum].playTimerEnabled(false);
                                    ret = UserViewCtrls[viewNum].PlayControl((byte)VideoStatus.PREVIEW, VideoSpeedDef.SPEED_NORMAL, 0);
                                    if (ret == 0)
                                    {
                                        //  RD ADD busy
                                        // 状態監視
                                        UserViewCtrls[viewNum].Close();
                                        UserViewCtrls[viewNum].ConnectFlg = false;

                                        setStreamNum(Now_Div_Id, viewNum, PSAPISet.StreamFormat, PSAPISet.IPAddress, PSAPISet.CHNo);

                                        //クイックシンクビデオの設定
                                        clearQuickSyncVideo(viewNum);

                                        setDispMode(viewNum);

                                        setH264ColorRangeMode(viewNum);

                                        UserViewCtrls[viewNum].setPSAPI(PSAPISet);

                                        setDecResolutionMode(viewNum);

                                        //RD SmoothFastPlay
                                        opeSetSmoothFastPlay(viewNum);

                                        // ストリーム情報の作成
                                        ret = UserViewCtrls[viewNum].OpenAny();

                                        if (ret > -1)
                                        {
                                            // Play starts the new stream at timeStr. Success,
                                            // restore and error handling match the PLAY reconnect
                                            // path.
                                            ret = UserViewCtrls[viewNum].Play(PSAPISet.CHNo, timeStr, 0);
                                            if (ret > -1)
                                            {
                                                //再生状態を保存
                                                UserViewCtrls[viewNum].setPlayIconState((byte)VideoStatus.PLAY);

                                                UserViewCtrls[viewNum].GetRecorderTime();
                                                // 再生タイマースタート
                                                UserViewCtrls[viewNum].playTimerEnabled(true);
                                                CgiDecoder.setPlayState(viewNum, CgiDecoder.CGIPLAYStatus[(int)VideoStatus.PLAY]);

                                                //RD ADD busy
                                                UserViewCtrls[viewNum].ConnectFlg = true;
                                            }
                                            else
                                            {
                                                // 復帰処理
                                                UserViewCtrls[viewNum].Close();
                                                if (!String.IsNullOrEmpty(UserViewCtrls[viewNum].ViewPSAPISet.IPAddress))
                                                {
                                                    setStreamNum(Now_Div_Id, viewNum, UserViewCtrls[viewNum].ViewPSAPISet.StreamFormat, UserViewCtrls[viewNum].ViewPSAPISet.IPAddress, UserViewCtrls[viewNum].ViewPSAPISet.CHNo);

                                                    //クイックシンクビデオの設定
                                                    setQuickSyncVideo(viewNum);

                                                    setDispMode(viewNum);

                                                    setH264ColorRangeMode(viewNum);

                                                    UserViewCtrls[viewNum].setPSAPI(UserViewCtrls[viewNum].ViewPSAPISet);

                                                    setDecResolutionMode(viewNum);

                                                    //RD ADD autodata
                                                    if (viewNum == 0)
                                                        opeAudioCheck(viewNum);

                                                    // プライバシーマスクの設定
                                                    usrViewWrap_opeSetPrivacyMask(UserViewCtrls[viewNum], UserViewCtrls[viewNum].IPAddr, UserViewCtrls[viewNum].DispCH);
                                                    //RD ADD
                                                    opeLiveLocal(viewNum);

                                                    UserViewCtrls[viewNum].ViewPSAPISet.IPAddress = null;
                                                }

                                            }

                                        }
                                        else
                                        {
                                            if (UserViewCtrls[viewNum].ViewPSAPISet.IPAddress != null)
                                            {
                                                setStreamNum(Now_Div_Id, viewNum, UserViewCtrls[viewNum].ViewPSAPISet.StreamFormat, UserViewCtrls[viewNum].ViewPSAPISet.IPAddress, UserViewCtrls[viewNum].ViewPSAPISet.CHNo);

                                                //クイックシンクビデオの設定
                                                setQuickSyncVideo(viewNum);

                                                setDispMode(viewNum);

                                                setH264ColorRangeMode(viewNum);

                                                UserViewCtrls[viewNum].setPSAPI(UserViewCtrls[viewNum].ViewPSAPISet);

                                                setDecResolutionMode(viewNum);

                                                //RD ADD autodata
                                                if (viewNum == 0)
                                                    opeAudioCheck(viewNum);

                                                // プライバシーマスクの設定
                                                usrViewWrap_opeSetPrivacyMask(UserViewCtrls[viewNum], UserViewCtrls[viewNum].IPAddr, UserViewCtrls[viewNum].DispCH);
                                                //RD ADD
                                                opeLiveLocal(viewNum);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        OutputLog.OutputLog("[Error]opeInsMultiPlay[Failed on PlayStop]", LogLevel.ERROR);
                                    }
                                }
                                break;
                            case (STR_GOTOLAST):
                                if (PSAPISet.EqualParamPlay(UserViewCtrls[viewNum]))
                                {
                                    // Same stream: a null start time is passed to Play on DispCH,
                                    // and success is tested against 0.
                                    ret = UserViewCtrls[viewNum].Play(UserViewCtrls[viewNum].DispCH, null, 0);
                                    if (ret == 0)
                                    {
                                        //再生状態を保存
                                        UserViewCtrls[viewNum].setPlayIconState((byte)VideoStatus.PLAY);
                                        CgiDecoder.setPlayState(viewNum, CgiDecoder.CGIPLAYStatus[(int)VideoStatus.PLAY]);

                                        // 再生開始
                                        UserViewCtrls[viewNum].setPlayConfirmStart();
                                    }
                                }
                                else
                                {
                                    UserViewCtrls[viewNum].playTimerEnabled(false);
                                    // Different stream: stop to preview, close and rebuild with
                                    // the command's settings. As with GOTODATE, neither fisheye
                                    // crop nor play rate and port settings are applied before
                                    // Play.
                                    ret = UserViewCtrls[viewNum].PlayControl((byte)VideoStatus.PREVIEW, VideoSpeedDef.SPEED_NORMAL, 0);
                                    if (ret == 0)
                                    {
                                        //  RD ADD busy
                                        // 状態監視
                                        UserViewCtrls[viewNum].Close();
                                        UserViewCtrls[viewNum].ConnectFlg = false;

                                        setStreamNum(Now_Div_Id, viewNum, PSAPISet.StreamFormat, PSAPISet.IPAddress, PSAPISet.CHNo);

                                        //クイックシンクビデオの設定
                                        clearQuickSyncVideo(viewNum);

                                        setDispMode(viewNum);

                                        setH264ColorRangeMode(viewNum);

                                        UserViewCtrls[viewNum].setPSAPI(PSAPISet);

                                        setDecResolutionMode(viewNum);

                                        //RD SmoothFastPlay
                                        opeSetSmoothFastPlay(viewNum);

                                        // ストリーム情報の作成
                                        ret = UserViewCtrls[viewNum].OpenAny();

                                        if (ret > -1)
                                        {
                                            // Play with a null start time on the new stream, with
                                            // the usual success handling and the restore-to-live
                                            // fallback.
                                            ret = UserViewCtrls[viewNum].Play(PSAPISet.CHNo, null, 0);
                                            if (ret > -1)
                                            {
                                                //再生状態を保存
                                                UserViewCtrls[viewNum].setPlayIconState((byte)VideoStatus.PLAY);

                                                UserViewCtrls[viewNum].GetRecorderTime();
                                                // 再生タイマースタート
                                                UserViewCtrls[viewNum].playTimerEnabled(true);
                                                CgiDecoder.setPlayState(viewNum, CgiDecoder.CGIPLAYStatus[(int)VideoStatus.PLAY]);

                                                //RD ADD busy
                                                UserViewCtrls[viewNum].ConnectFlg = true;
                                            }
                                            else
                                            {
                                                // 復帰処理
                                                UserViewCtrls[viewNum].Close();
                                                if (!String.IsNullOrEmpty(UserViewCtrls[viewNum].ViewPSAPISet.IPAddress))
                                                {
                                                    setStreamNum(Now_Div_Id, viewNum, UserViewCtrls[viewNum].ViewPSAPISet.StreamFormat, UserViewCtrls[viewNum].ViewPSAPISet.IPAddress, UserViewCtrls[viewNum].ViewPSAPISet.CHNo);

                                                    //クイックシンクビデオの設定
                                                    setQuickSyncVideo(viewNum);

                                                    setDispMode(viewNum);

                                                    setH264ColorRangeMode(viewNum);

                                                    UserViewCtrls[viewNum].setPSAPI(UserViewCtrls[viewNum].ViewPSAPISet);

                                                    setDecResolutionMode(viewNum);

                                                    //RD ADD autodata
                                                    if (viewNum == 0)
                                                        opeAudioCheck(viewNum);

                                                    // プライバシーマスクの設定
                                                    usrViewWrap_opeSetPrivacyMask(UserViewCtrls[viewNum], UserViewCtrls[viewNum].IPAddr, UserViewCtrls[viewNum].DispCH);
                                                    //RD ADD
                                                    opeLiveLocal(viewNum);

                                                    UserViewCtrls[viewNum].ViewPSAPISet.IPAddress = null;
                                                }

                                            }

                                        }
                                        else
                                        {
                                            if (UserViewCtrls[viewNum].ViewPSAPISet.IPAddress != null)
                                            {
                                                setStreamNum(Now_Div_Id, viewNum, UserViewCtrls[viewNum].ViewPSAPISet.StreamFormat, UserViewCtrls[viewNum].ViewPSAPISet.IPAddress, UserViewCtrls[viewNum].ViewPSAPISet.CHNo);

                                                //クイックシンクビデオの設定
                                                setQuickSyncVideo(viewNum);

                                                setDispMode(viewNum);

                                                setH264ColorRangeMode(viewNum);

                                                UserViewCtrls[viewNum].setPSAPI(UserViewCtrls[viewNum].ViewPSAPISet);

                                                setDecResolutionMode(viewNum);

                                                //RD ADD autodata
                                                if (viewNum == 0)
                                                    opeAudioCheck(viewNum);

                                                // プライバシーマスクの設定
                                                usrViewWrap_opeSetPrivacyMask(UserViewCtrls[viewNum], UserViewCtrls[viewNum].IPAddr, UserViewCtrls[viewNum].DispCH);
                                                //RD ADD
                                                opeLiveLocal(viewNum);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        OutputLog.OutputLog("[Error]opeInsMultiPlay[Failed on PlayStop]", LogLevel.ERROR);
                                    }
                                }
                                break;
                            case (STR_PAUSE):
                                //-- 再生コントロールで一時停止 --
                                ret = UserViewCtrls[viewNum].PlayControl((byte)VideoStatus.HOLD, VideoSpeedDef.SPEED_NORMAL, 0);
                                // Pause puts the tile in HOLD. For view 0 in face mode on a
                                // non-ASR500 device with no mask shown, intelligent views 1 to 5
                                // are cancelled and FaceDetect is called on the paused frame.
                                if (ret == 0)
                                {
                                    //再生状態を保存
                                    UserViewCtrls[viewNum].setPlayIconState((byte)VideoStatus.HOLD);
                                    CgiDecoder.setPlayState(viewNum, CgiDecoder.CGIPLAYStatus[(int)VideoStatus.HOLD]);
                                    #region 1470506_顔枠バグ修正_User3
                                    if (_isFace && (viewNum == 0 && UserViewCtrls[viewNum].DeviceType != DeviceType_ASR500) && UserViewCtrls[viewNum].MaskShow == false)
                                    {
                                        // The loop covers indices 1 through 5 inclusive, so each
                                        // of the five intelligent views is cancelled before
                                        // detection runs.
                                        for (int i = 1; i <= 5; i++)
                                        {
                                            UserViewCtrls[viewNum].SetIntelligentView(i, OperationCode.Cancel);
                                        }
                                        UserViewCtrls[viewNum].FaceDetect();
                                    }
                                    #endregion
                                }
                                break;
                            case (STR_FF):
                                // A fast step on a device with DeviceType 0 uses FF_FAST. Any
                                // other device, or normal speed, uses FF, with STEP passed as the
                                // speed in both cases.
                                if (UserViewCtrls[viewNum].DeviceType == 0 && PSAPISet.STEP != VideoSpeedDef.SPEED_NORMAL)
                                {
                                    ret = UserViewCtrls[viewNum].PlayControl((byte)VideoStatus.FF_FAST, (byte)PSAPISet.STEP, 0);
                                }
                                else
                                {
                                    ret = UserViewCtrls[viewNum].PlayControl((byte)VideoStatus.FF, (byte)PSAPISet.STEP, 0);
                                }
                                if (ret == 0)
                                {
                                    // For a non-normal step the icon shows FF with the speed read
                                    // back from GetPlaySpeed. At normal step FF means plain
                                    // forward playback, so the icon becomes PLAY. Both cases call
                                    // setPlayConfirmStart.
                                    if (PSAPISet.STEP != VideoSpeedDef.SPEED_NORMAL)
                                    {
                                        playSpeed = UserViewCtrls[viewNum].GetPlaySpeed;
                                        //RD ADD busy
                                        UserViewCtrls[viewNum].setPlayIconState((byte)VideoStatus.FF, playSpeed);
                                        CgiDecoder.setPlayState(viewNum, CgiDecoder.CGIPLAYStatus[(int)VideoStatus.FF]);
                                        UserViewCtrls[viewNum].setPlayConfirmStart();
                                    }
                                    else
                                    {
                                        UserViewCtrls[viewNum].setPlayIconState((byte)VideoStatus.PLAY);
                                        CgiDecoder.setPlayState(viewNum, CgiDecoder.CGIPLAYStatus[(int)VideoStatus.PLAY]);
                                        UserViewCtrls[viewNum].setPlayConfirmStart();
                                    }
                                }
                                break;
                            case (STR_REW):
                                // Rewind picks REW_FAST or REW on the same DeviceType-0 and step
                                // rule as fast forward.
                                if (UserViewCtrls[viewNum].DeviceType == 0 && PSAPISet.STEP != VideoSpeedDef.SPEED_NORMAL)
                                {
                                    ret = UserViewCtrls[viewNum].PlayControl((byte)VideoStatus.REW_FAST, (byte)PSAPISet.STEP, 0);
                                }
                                else
                                {
                                    ret = UserViewCtrls[viewNum].PlayControl((byte)VideoStatus.REW, (byte)PSAPISet.STEP, 0);
                                }
                                if (ret == 0)
                                {
                                    if (PSAPISet.STEP != VideoSpeedDef.SPEED_NORMAL)
                                    {
                                        playSpeed = UserViewCtrls[viewNum].GetPlaySpeed;
                                        //RD ADD busy
                                        UserViewCtrls[viewNum].setPlayIconState((byte)VideoStatus.REW, playSpeed);
                                        CgiDecoder.setPlayState(viewNum, CgiDecoder.CGIPLAYStatus[(int)VideoStatus.REW]);
                                        UserViewCtrls[viewNum].setPlayConfirmStart();
                                    }
                                    else
                                    {
                                        // Rewind at normal step is shown as REWSTEP and, unlike
                                        // the fast case, does not call setPlayConfirmStart.
                                        UserViewCtrls[viewNum].setPlayIconState((byte)VideoStatus.REWSTEP);
                                        CgiDecoder.setPlayState(viewNum, CgiDecoder.CGIPLAYStatus[(int)VideoStatus.REWSTEP]);
                                    }
                                }
                                break;
                            case (STR_NEXTFRAME):
                                //-- 再生コントロールで1コマ送り --
                                ret = UserViewCtrls[viewNum].PlayControl((byte)VideoStatus.NEXTFRAME, VideoSpeedDef.SPEED_NORMAL, 0);
                                // A frame advance leaves playback paused, so the icon becomes
                                // HOLD. Face detection is rerun on the new frame under the same
                                // view-0 face conditions as pause, without cancelling the
                                // intelligent views first.
                                if (ret == 0)
                                {
                                    //再生状態を保存
                                    UserViewCtrls[viewNum].setPlayIconState((byte)VideoStatus.HOLD);
                                    CgiDecoder.setPlayState(viewNum, CgiDecoder.CGIPLAYStatus[(int)VideoStatus.HOLD]);

                                    if (_isFace && (viewNum == 0 && UserViewCtrls[viewNum].DeviceType != DeviceType_ASR500) && UserViewCtrls[viewNum].MaskShow == false)
                                    {
                                        UserViewCtrls[viewNum].FaceDetect();
                                    }
                                }
                                break;
                            case (STR_PREVFRAME):
                                //-- 再生コントロールで1コマ戻し --
                                ret = UserViewCtrls[viewNum].PlayControl((byte)VideoStatus.PREVFRAME, VideoSpeedDef.SPEED_NORMAL, 0);
                                // A frame step back also ends in HOLD, with the same face
                                // detection rule as the frame advance.
                                if (ret == 0)
                                {
                                    //再生状態を保存
                                    UserViewCtrls[viewNum].setPlayIconState((byte)VideoStatus.HOLD);
                                    CgiDecoder.setPlayState(viewNum, CgiDecoder.CGIPLAYStatus[(int)VideoStatus.HOLD]);

                                    if (_isFace && (viewNum == 0 && UserViewCtrls[viewNum].DeviceType != DeviceType_ASR500) && UserViewCtrls[viewNum].MaskShow == false)
                                    {
                                        UserViewCtrls[viewNum].FaceDetect();
                                    }
                                }
                                break;
                            case (STR_STOP):
                                //-- 再生コントロールで停止 --
                                ret = UserViewCtrls[viewNum].PlayControl((byte)VideoStatus.PREVIEW, VideoSpeedDef.SPEED_NORMAL, 0);

                                // STOP returns the tile to live only after the stop to preview
                                // succeeds: the timer is stopped and the stream closed. Live is
                                // rebuilt only when ViewPSAPISet holds an address, and only then
                                // are the icon and CGI state set back to PREVIEW.
                                if (ret == 0)
                                {
                                    // 非再生状態
                                    UserViewCtrls[viewNum].playTimerEnabled(false);
                                    UserViewCtrls[viewNum].Close();

                                    // 保存した設定でライブに戻す
                                    if (!String.IsNullOrEmpty(UserViewCtrls[viewNum].ViewPSAPISet.IPAddress))
                                    {
                                        setStreamNum(Now_Div_Id, viewNum, UserViewCtrls[viewNum].ViewPSAPISet.StreamFormat, UserViewCtrls[viewNum].ViewPSAPISet.IPAddress, UserViewCtrls[viewNum].ViewPSAPISet.CHNo);

                                        //クイックシンクビデオの設定
                                        setQuickSyncVideo(viewNum);

                                        setDispMode(viewNum);

                                        setH264ColorRangeMode(viewNum);

                                        UserViewCtrls[viewNum].setPSAPI(UserViewCtrls[viewNum].ViewPSAPISet);

                                        setDecResolutionMode(viewNum);

                                        //RD ADD autodata
                                        if (viewNum == 0)
                                            opeAudioCheck(viewNum);

                                        // プライバシーマスクの設定
                                        usrViewWrap_opeSetPrivacyMask(UserViewCtrls[viewNum], UserViewCtrls[viewNum].IPAddr, UserViewCtrls[viewNum].DispCH);

                                        // ライブ開始
                                        opeSetSmoothLive(viewNum);
                                        // Unlike the other restore paths, which use opeLiveLocal,
                                        // STOP starts live through opeSetSmoothLive followed by
                                        // PlayLive on DispCH.
                                        UserViewCtrls[viewNum].PlayLive(UserViewCtrls[viewNum].DispCH, 1);

                                        // The saved address is cleared once live is running again,
                                        // so the saved settings are used only once.
                                        UserViewCtrls[viewNum].ViewPSAPISet.IPAddress = null;

                                        //再生状態を保存
                                        UserViewCtrls[viewNum].setPlayIconState((byte)VideoStatus.PREVIEW);
                                        CgiDecoder.setPlayState(viewNum, CgiDecoder.CGIPLAYStatus[(int)VideoStatus.PREVIEW]);
                                    }
                                }
                                break;
                            default:
                                // Any unrecognized command leaves a playing tile untouched.
                                break;
                        }
                    }
                }
                else
                {
                    // Hidden tile: the stream settings are applied with quick-sync video set, not
                    // cleared, and no stream is opened. Only the pending state is recorded,
                    // through BeforeConnectFlg, SpecialPlayTime and the icon.
                    setStreamNum(Now_Div_Id, viewNum, PSAPISet.StreamFormat, PSAPISet.IPAddress, PSAPISet.CHNo);

                    //クイックシンクビデオの設定
                    setQuickSyncVideo(viewNum);

                    setDispMode(viewNum);

                    setH264ColorRangeMode(viewNum);

                    UserViewCtrls[viewNum].setPSAPI(PSAPISet);

                    setDecResolutionMode(viewNum);

                    // BeforeConnectFlg is raised, and SpecialPlayTime is reset to null so a time
                    // from an earlier GOTODATE is not reused. Only GOTODATE below sets it again.
                    UserViewCtrls[viewNum].BeforeConnectFlg = true;
                    UserViewCtrls[viewNum].SpecialPlayTime = null;
                    switch (PSAPISet.PLAYCMD)
                    {
                        case (STR_PLAY):
                        case (STR_GOTOLAST):
                            UserViewCtrls[viewNum].setPlayIconState((byte)VideoStatus.PLAY);
                            break;
                         case (STR_GOTODATE):
                            // The target time goes through the same prefix, exact parse and
                            // separator normalization, and is stored in SpecialPlayTime with the
                            // icon set to PLAY, since there is no connection to send it to now.
                            PSAPISet.TIME = m_str_21st + PSAPISet.TIME;
                            DateTime date = DateTime.ParseExact(PSAPISet.TIME, "yyyyMMddHHmmss", null);
                            String[] text = date.ToString("yyyy/MM/dd HH:mm:ss").Split(' ');
                            DateTimeFormatInfo dtinfo = DateTimeFormatInfo.CurrentInfo;
                            if (dtinfo.DateSeparator != DateTimeFormatInfo.InvariantInfo.DateSeparator)
                            {
                                text[0] = text[0].Replace(dtinfo.DateSeparator, DateTimeFormatInfo.InvariantInfo.DateSeparator);
                            }
                            if (dtinfo.TimeSeparator != DateTimeFormatInfo.InvariantInfo.TimeSeparator)
                            {
                                text[1] = text[1].Replace(dtinfo.TimeSeparator, DateTimeFormatInfo.InvariantInfo.TimeSeparator);
                            }
                            UserViewCtrls[viewNum].SpecialPlayTime = text[0] + "U" + text[1];
                            UserViewCtrls[viewNum].setPlayIconState((byte)VideoStatus.PLAY);
                            text = null;
                            break;
                        case (STR_FF):
                            if (PSAPISet.STEP == VideoSpeedDef.SPEED_NORMAL)
                            {
                                UserViewCtrls[viewNum].setPlayIconState((byte)VideoStatus.PLAY);
                            }
                            else
                            {
                                // With no connection there is no device-reported speed, so the
                                // icon shows the requested STEP for both FF and REW, while
                                // normal-speed FF shows PLAY and normal-speed REW shows REWSTEP.
                                UserViewCtrls[viewNum].setPlayIconState((byte)VideoStatus.FF, PSAPISet.STEP);
                            }
                            break;
                        case (STR_REW):
                            if (PSAPISet.STEP == VideoSpeedDef.SPEED_NORMAL)
                            {
                                UserViewCtrls[viewNum].setPlayIconState((byte)VideoStatus.REWSTEP);
                            }
                            else
                            {
                                UserViewCtrls[viewNum].setPlayIconState((byte)VideoStatus.REW, PSAPISet.STEP);
                            }
                            break;
                        case (STR_NEXTFRAME):
                        case (STR_PREVFRAME):
                        case (STR_PAUSE):
                            // Frame steps and pause are recorded as HOLD. An unrecognized command
                            // leaves the icon unchanged.
                            UserViewCtrls[viewNum].setPlayIconState((byte)VideoStatus.HOLD);
                            break;
                        default:
                            break;
                    }
                }
                // 再生ボタンから強引に転換
                if (!wasPlayback)
                {
                    // NDより再生リストに登録
                    RecRdd_SetPlaybackListWhenInsMultiPlay(viewNum, PSAPISet);
                }
                /* UserView処理終了 */
                UserViewCtrls[viewNum].NowSetting = false;
            }
            // This line is reached after a command was processed, and also directly when
            // NowSetting was already set on entry. In the first case the tile was added to the
            // playback list through RecRdd_SetPlaybackListWhenInsMultiPlay just before if it began
            // in live preview.
            OutputLog.OutputLog("[EXIT]opeInsMultiPlay:viewNum[" + viewNum.ToString() + "]", LogLevel.TRACE);
        }
        #endregion
        #endregion
    }
}
