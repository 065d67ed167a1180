/*
 * Runs synchronized playback of recorded video across several views of the monitor window. A
 * one-shot DispatcherTimer triggers it, and its Tag carries either a list of sync-play settings or
 * a single play command. For a settings list, each listed channel's current playback is stopped
 * and the view is reconfigured from the settings. opeConnectSyncPlay then opens one connection per
 * IP address and attaches further views on that address to it, and opePlaySyncPlay starts playback
 * at the requested time. OnSyncPlayViewList holds channels playing in sync and
 * SyncPlayReadyViewList holds channels waiting to join; a play command pauses every view, sends
 * one common restart time, moves waiting channels into the playing list and then issues the new
 * play mode.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using ASM970;
using ASM970.eventHandle;
using ASM970.Lib.Common;
using ASM970.Lib.RemoteTransObject;
using ASM970.Lib.WriteLog;

namespace ASM970.monitor
{
    /// <summary>
    /// FrmMonitor.xaml の相互作用ロジック
    /// </summary>
    public partial class FrmMonitor : Window
    {
        /// <summary>
        /// Handles the sync-play timer. The Tag type decides the work: a settings list starts a new
        /// sync session and a command object drives the running session. A null Tag or any other
        /// type does nothing beyond stopping the timer.
        /// </summary>
        private void SyncPlayTimer_Tick(object sender, EventArgs e)
        {
            OutputLog.OutputLog("[EVENT]SyncPlayTimer_Tick", LogLevel.DEBUG);
            var timer = sender as DispatcherTimer;
            if (timer != null)
            {
                // Stopping first makes the timer fire once per arming. Without it, the same Tag
                // would be processed again on every interval.
                timer.Stop();

                if (timer.Tag != null)
                {
                    if (timer.Tag is List<clsSyncPlaySetNotification>)
                    {
                        OutputLog.OutputLog("[Call]SyncPlayStart", LogLevel.DEBUG);
                        // Both membership lists are emptied before a new session is built, so
                        // channels from an earlier session no longer receive sync commands.
                        // opePlaySyncPlay refills OnSyncPlayViewList with each channel whose Play
                        // call succeeds.
                        OnSyncPlayViewList.Clear();
                        SyncPlayReadyViewList.Clear();
                        // The Tag is read again with a cast and not just type-tested, because the
                        // loop needs the typed list.
                        var SyncPlaySetList = timer.Tag as List<clsSyncPlaySetNotification>;
                        if (SyncPlaySetList != null)
                        {
                            // The list is passed by ref, so this call may replace or change it.
                            // Everything below, including opePlaySyncPlay, uses the list as it
                            // stands after this call.
                            RecRdd_SetRedundant(ref SyncPlaySetList);
                            // Collects the channels that get through the stop step and are handed
                            // to opeConnectSyncPlay. The settings count is only an upper bound on
                            // its size, because channels that are skipped with continue are never
                            // added.
                            List<int> viewList = new List<int>(SyncPlaySetList.Count);
                            int ret;
                            //映像表示のある全てのViewに対して以下の処理をする
                            for (int viewNum = 0; viewNum < SyncPlaySetList.Count; ++viewNum)
                            {
                                // ChNo indexes UserViewCtrls, while viewNum only indexes the
                                // settings list. For example, settings entry 0 may target channel
                                // 3, so every control access below uses chNo.
                                int chNo = SyncPlaySetList[viewNum].ChNo;
                                //1.再生状態確認
                                //2.再生状態によって停止命令か再生開始命令か判定
                                //3.停止：撮影中の場合、停止命令を送らず再接続へ、撮影中でない場合、停止命令　再接続へ
                                //4.再生開始
                                //5.映像カットの有無
                                //6.Start時にTableに列挙されているViewに対して処理を行う
                                if (this.UserViewCtrls[chNo].getPlayIconState == (int)ClsCGIDecode.CGIPLAY.CGI_PLAY_CONFIRMSTOP)
                                {
                                    // The view already shows confirmed-stop. If it is still
                                    // connected, audio is stopped and CGI_PLAY_PLAY is sent with
                                    // step 1. On a zero return the PSAPI settings are saved and
                                    // the HDR link is dropped; on failure only the settings are
                                    // saved. An unconnected view goes straight on to
                                    // reconfiguration.
                                    if (UserViewCtrls[chNo].ConnectFlg == true)
                                    {
                                        opeAudioStop(chNo);
                                        ret = UserViewCtrls[chNo].PlayControl((int)ClsCGIDecode.CGIPLAY.CGI_PLAY_PLAY, 1, 0);
                                        if (ret == 0)
                                        {
                                            UserViewCtrls[chNo].savePSAPISettingData();
                                            OutputLog.OutputLog("SyncPlayTimer_Tick:viewNum[" + viewNum + "] DisConnectHDR()", LogLevel.DEBUG);
                                            DisConnectHDR(chNo);
                                            // Clearing ConnectFlg marks the view as needing a new
                                            // connection in opeConnectSyncPlay.
                                            UserViewCtrls[chNo].ConnectFlg = false;
                                        }
                                        else
                                        {
                                            UserViewCtrls[chNo].savePSAPISettingData();
                                        }
                                    }
                                }
                                else
                                {
                                    // In any other play state a confirm-stop is sent first. A
                                    // non-zero return skips the channel: it is not reconfigured
                                    // and not added to viewList, so it is not connected. It stays
                                    // in SyncPlaySetList, and opePlaySyncPlay plays it only if its
                                    // SyncConnect flag is set.
                                    ret = UserViewCtrls[chNo].PlayControl((int)ClsCGIDecode.CGIPLAY.CGI_PLAY_CONFIRMSTOP, 1, 0);

                                    if (ret == 0)
                                    {
                                        // On success the view is closed and marked unconnected, so
                                        // the connect step below opens it afresh.
                                        UserViewCtrls[chNo].Close();
                                        UserViewCtrls[chNo].ConnectFlg = false;
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }

                                // The log text labels chNo as viewNum; the value printed is the
                                // channel number.
                                OutputLog.OutputLog("SyncPlayTimer_Tick:viewNum[" + chNo + "] opeAudioSendBtnHidden()", LogLevel.DEBUG);
                                opeAudioSendBtnHidden(chNo);
                                // This test reads the view's DeviceType before it is overwritten
                                // from the settings further down, so the receive button follows
                                // the previous device, not the one being set up.
                                if (UserViewCtrls[chNo].DeviceType != 0)
                                {
                                    opeAudioRcvBtnVisible(chNo);
                                }
                                
                                //マスク
                                if (!blnPrivacyMaskOnPlay)
                                {
                                    // blnPrivacyMaskOnPlay decides whether the privacy mask is
                                    // cleared or applied for playback on this view.
                                    UserViewCtrls[chNo].OpeClearPrivacyMask();
                                }
                                else
                                {
                                    UserViewCtrls[chNo].opeSetPrivacyMaskOnPlay();
                                }

                                //ドラッグズーム解除
                                UserViewCtrls[chNo].opeClearDragzoom();

                                // The connection parameters come from the settings entry. They
                                // must be in place before opeConnectSyncPlay, which groups views
                                // by IPAddr and builds channel masks from DispCH, and before
                                // opeSetImageInfo below, which reads IPAddr and DispCH back.
                                UserViewCtrls[chNo].IPAddr = SyncPlaySetList[viewNum].IPAddress;
                                UserViewCtrls[chNo].DeviceType = SyncPlaySetList[viewNum].DeviceType;
                                UserViewCtrls[chNo].HttpPort = SyncPlaySetList[viewNum].PortNum;
                                UserViewCtrls[chNo].DispCH = SyncPlaySetList[viewNum].DispCH;
                                UserViewCtrls[chNo].UserName = SyncPlaySetList[viewNum].UserName;
                                UserViewCtrls[chNo].Password = SyncPlaySetList[viewNum].PassWD;

                                //MulticastAutoConf Set
                                if ((chNo >= 0) && (chNo < MAX_COUNT_VIEW))
                                {
                                    // MulticastAutoConf is set to 1 only when the channel number
                                    // lies in 0 to MAX_COUNT_VIEW-1.
                                    UserViewCtrls[chNo].MulticastAutoConf = 1;
                                }

                                // The HLS state is looked up in the record-status list by the new
                                // address and port.
                                UserViewCtrls[chNo].HlsState = GetHlsStsFromRecStatusList(SyncPlaySetList[viewNum].IPAddress, SyncPlaySetList[viewNum].PortNum);
                                // Default settings for the connection attempt are timeout 1,
                                // SkipRecordGap 0 and OnRecordStatusEnable 1. The failure branch
                                // below replaces them with 5, 1 and 0.
                                UserViewCtrls[chNo].HttpTimeout = 1;
                                UserViewCtrls[chNo].SkipRecordGap = 0;
                                UserViewCtrls[chNo].OnRecordStatusEnable = 1;

                                // ASR500 devices get a 5 timeout even on a first attempt. The type
                                // compared is the one from the settings entry, not the view's
                                // previous type.
                                if (SyncPlaySetList[viewNum].DeviceType == DeviceType_ASR500)
                                {
                                    UserViewCtrls[chNo].HttpTimeout = 5;
                                }

                                // Only channels that reach this line are passed to the connect
                                // step.
                                viewList.Add(chNo);

                                //プレーヤーエリアのマークよりSyncPlayのマークの方が優先
                                UserViewCtrls[chNo].setSyncMarkVisible(Visibility.Visible);

                                //魚眼_画角切り替え（共通画角表示状態解除）
                                setFisheyeCropStyle(chNo, null, false);
                                // Together with the call above, this clears the shared fisheye
                                // crop display for this channel before playback starts.
                                setFisheyeCropSizePos(chNo, false, null);
                                UserViewCtrls[chNo].QuadPTZSelectAreaVisible = false;

                                // opeSetImageInfo receives the address and display channel that
                                // were just assigned.
                                UserViewCtrls[chNo].opeSetImageInfo(UserViewCtrls[chNo].IPAddr, UserViewCtrls[chNo].DispCH);

                                //MaxChannel Set
                                UserViewCtrls[chNo].SetDevMaxChannel();

                                //MonitorMenu_ッファクリア
                                UserViewCtrls[chNo].FCropZoomClear();

                                // Clears any quick-sync video state left on this channel before
                                // the session starts.
                                clearQuickSyncVideo(chNo);
                            }

                            //Connect
                            //MyConnectはkcgi_initializeやcgi_deinitializeが使|っているので変なことは出来ない。
                            //Connect/Playを分離しないと。
                            bool connectFlag = opeConnectSyncPlay(viewList);
                            // connectFlag is true when at least one view connected. It is set only
                            // after a successful Open, and a shared Connect can only happen after
                            // one of those, so a false value means no view connected at all.
                            if (connectFlag == true)
                            {
                                //Play
                                //ここから直接Stop/Pauseなどの処理はしない。
                                opePlaySyncPlay(SyncPlaySetList);
                            }
                            else
                            {
                                //画像が取得できない場合の再生再開はここ
                                for (int viewNum = 0; viewNum < SyncPlaySetList.Count; ++viewNum)
                                {
                                    // Every listed channel, including any skipped with continue,
                                    // gets the retry settings and has its sync mark hidden again,
                                    // undoing the Visible set in the setup loop.
                                    int chNo = SyncPlaySetList[viewNum].ChNo;
                                    // HlsHttpRequestTimer_Tickでのhttpリクエストが16001で応答がないとすぐにタイムアウトしていたのを5に修正 
                                    // また1920×1080のような大サイズの画像取得に失敗するようになった（なることがある）ので
                                    // SkipRecordGap = 1, OnRecordStatusEnable = 0を付けた

                                    UserViewCtrls[chNo].HttpTimeout = 5;
                                    UserViewCtrls[chNo].SkipRecordGap = 1;
                                    UserViewCtrls[chNo].OnRecordStatusEnable = 0;
                                    UserViewCtrls[chNo].setSyncMarkVisible(Visibility.Hidden);
                                }
                                //デスポと再接続中が被らないようにする。
                                EventObj EventOBJ = new EventObj();
                                // A DESYNCPLAYRECONNECTREQUEST event with OnOff true and this
                                // window's number is sent through mc, so reconnection is requested
                                // outside this method. Both sync lists stay empty in this case.
                                EventOBJ.FunctionNo = (int)EVENT_CODE.DESYNCPLAYRECONNECTREQUEST;
                                EventOBJ.OnOff = true;
                                EventOBJ.MonitorWindowNumber = MonitorWindowNumber;
                                mc.sendmessage(EventOBJ);

                            }
                        }

                        //RecordStatus取得するIPアドレスを再設定する
                        UpdateIPAforHlsCheck();
                    }
                    else if (timer.Tag is clsSyncPlayCmdNotification)
                    {
                        // The command path does not rebuild the lists; it works on the channels
                        // already in the session.
                        var playCmd = timer.Tag as clsSyncPlayCmdNotification;
                        if (playCmd != null)
                        {
                            OutputLog.OutputLog("[Call]SyncPlay-SpecilicePlay Cmd:[" + playCmd.PlayCmd + "]", LogLevel.DEBUG);
                            // All command handling, including pause and frame step, is done in
                            // this call.
                            opeSyncSpecilicePlayinSyncPlay(playCmd);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sync操作を行います
        /// </summary>
        /// <param name="lPlayCmd"></param>
        private void opeSyncSpecilicePlayinSyncPlay(clsSyncPlayCmdNotification lPlayCmd)
        {
            // Works in two phases. The switch either handles the command completely (pause, frame
            // step, unknown, no session) or picks a representative channel. Play-mode commands
            // then fall through to a common restart-time sync and send the new mode to every
            // playing view.
            OutputLog.OutputLog("[Call]opeSyncSpecilicePlayinSyncPlay", LogLevel.DEBUG);
            int chNo;
            int playState;

            // PlayCmd is matched against the string constants STR_PAUSE, STR_PLAY and so on; no
            // matching value leads to default and nothing happens.
            switch (lPlayCmd.PlayCmd)
            {
                case STR_PAUSE:
                    //HDR、PBのどちらのPauseかは、OnSyncPlayViewList使用して、SyncPause()で見分けているのでここ関係ない。
                    List<int> OnSyncPlayCopyList = new List<int>(this.OnSyncPlayViewList);
                    // Both loops run over copies taken here, so if the shared lists change while
                    // pausing, the index-based loops are not affected.
                    List<int> ReadyCopyList = new List<int>(this.SyncPlayReadyViewList);
                    for (int viewNum = 0; viewNum < OnSyncPlayCopyList.Count; viewNum++)
                    {
                        chNo = OnSyncPlayCopyList[viewNum];
                        // On the playing list, PAUSE is sent only to visible grid cells, but the
                        // icon and decoder state are set to pause for every member, so hidden
                        // views also show paused.
                        if (MonitorGrid.Children[chNo].Visibility == Visibility.Visible)
                        {
                            UserViewCtrls[chNo].PlayControl((int)ClsCGIDecode.CGIPLAY.CGI_PLAY_PAUSE, 1, 0);
                        }
                        UserViewCtrls[chNo].setPlayIconState((int)ClsCGIDecode.CGIPLAY.CGI_PLAY_PAUSE, 0);
                        CgiDecoder.setPlayState(chNo, CgiDecoder.CGIPLAYStatus[(int)ClsCGIDecode.CGIPLAY.CGI_PLAY_PAUSE]);
                    }
                    for (int viewNum = 0; viewNum < ReadyCopyList.Count; viewNum++)
                    {
                        chNo = ReadyCopyList[viewNum];
                        // Channels on the ready list get PAUSE whatever their visibility.
                        UserViewCtrls[chNo].PlayControl((int)ClsCGIDecode.CGIPLAY.CGI_PLAY_PAUSE, 1, 0);
                        UserViewCtrls[chNo].setPlayIconState((int)ClsCGIDecode.CGIPLAY.CGI_PLAY_PAUSE, 0);
                        CgiDecoder.setPlayState(chNo, CgiDecoder.CGIPLAYStatus[(int)ClsCGIDecode.CGIPLAY.CGI_PLAY_PAUSE]);
                    }
                    // Pause ends here and does not take part in the restart-time sync below.
                    return;
                case STR_PLAY:
                case STR_BPLAY:
                case STR_FF:
                case STR_REW:
                case STR_GOTODATE:
                    // For play modes, the first playing channel, or else the first ready channel,
                    // is the representative. Its icon state stands for the whole group in the
                    // checks after the switch. With both lists empty the command is only logged.
                    if (OnSyncPlayViewList.Count > 0)
                    {
                        chNo = OnSyncPlayViewList[0];
                    }
                    else if (SyncPlayReadyViewList.Count > 0)
                    {
                        chNo = SyncPlayReadyViewList[0];
                    }
                    else
                    {
                        OutputLog.OutputLog("[Error]opeSyncSpecilicePlayinSyncPlay Not SyncPlay", LogLevel.DEBUG);
                        return;
                    }

                    break;
                case STR_NEXTFRAME:
                case STR_PREVFRAME:
                    {
                        // すべてかたまってないと、「見送り、戻り」できない（個別操作されたとき）
                        bool allPaused = true;
                        // A frame step needs every playing channel paused; a single non-paused one
                        // logs an error and cancels the step. Ready channels are not checked, and
                        // an empty playing list passes.
                        foreach (var one in OnSyncPlayViewList)
                        {
                            playState = this.UserViewCtrls[one].getPlayIconState;
                            if (playState != (int)ClsCGIDecode.CGIPLAY.CGI_PLAY_PAUSE)
                            {
                                OutputLog.OutputLog("[Error]opeSyncSpecilicePlayinSyncPlay PlayCommand[" + lPlayCmd.PlayCmd + "] does not work in this playstate.", LogLevel.DEBUG);
                                allPaused = false;
                                break;
                            }
                        }

                        if (allPaused)
                        {
                            if (lPlayCmd.PlayCmd.Equals(STR_NEXTFRAME))
                            {
                                // Returns -1 when no view in either list reported a usable frame
                                // time. In that case only a log line is written and no step is
                                // sent.
                                int viewNum = opeGetTimeinSyncPlay(0);
                                if (viewNum != -1)
                                {
                                    //１フレーム送りは、OnSyncPlayViewListとReadyViewListをまとめて一番、時刻が最初(最も古い)のViewを指定している。
                                    this.UserViewCtrls[viewNum].PlayControl((int)ClsCGIDecode.CGIPLAY.CGI_PLAY_NEXT, 1, 0);
                                }
                                else
                                {
                                    OutputLog.OutputLog("[Error]opeSyncSpecilicePlayinSyncPlay[It does not get oldest time in SyncPlayView for NextFrame.]", LogLevel.DEBUG);
                                }
                                return;
                            }
                            else
                            {
                                int viewNum = opeGetTimeinSyncPlay(1);
                                if (viewNum != -1)
                                {
                                    //１フレーム戻りは、OnSyncPlayViewListとReadyViewListをまとめて一番、時刻が最後(最も新しい)のViewを指定している。
                                    this.UserViewCtrls[viewNum].PlayControl((int)ClsCGIDecode.CGIPLAY.CGI_PLAY_PREV, 1, 0);
                                }
                                else
                                {
                                    OutputLog.OutputLog("[Error]opeSyncSpecilicePlayinSyncPlay[It does not get Newest time in SyncPlayView for PrevFrame.]", LogLevel.DEBUG);
                                }
                                return;
                            }

                        }
                        else
                        {
                            return;
                        }
                    }
                // Any command string not listed above is ignored.
                default:
                    return;
            }

            //SyncPlayに含んでいるViewのPlayStatusを取得
            playState = UserViewCtrls[chNo].getPlayIconState;
            // A repeated PLAY while the representative already shows PLAY, or BPLAY while it shows
            // BPLAY, returns without a re-sync. PLAY during PAUSE or FF goes on to the sync below.
            if (lPlayCmd.PlayCmd.Equals(STR_PLAY) && playState == (int)ClsCGIDecode.CGIPLAY.CGI_PLAY_PLAY)
            {
                return;
            }
            else if (lPlayCmd.PlayCmd.Equals(STR_BPLAY) && playState == (int)ClsCGIDecode.CGIPLAY.CGI_PLAY_BPLAY)
            {
                return;
            }
            else
            {
                // BPLAY and REW use direction 1, so playback restarts from the newest displayed
                // time. Forward modes use 0, the oldest. For example, with views at 10:00:05 and
                // 10:00:02, forward play restarts both at 10:00:02.
                int direction = 0;
                if (lPlayCmd.PlayCmd.Equals(STR_BPLAY) || lPlayCmd.PlayCmd.Equals(STR_REW))
                {
                    direction = 1;
                }
                // Pauses every view in both lists, sends one common time, and moves ready channels
                // into OnSyncPlayViewList. The loops below therefore also reach channels that were
                // only waiting. The returned time string is not used here.
                opeGetRestartTime(playState, direction);
                if (lPlayCmd.PlayCmd.Equals(STR_PLAY))
                {
                    // Normal forward play is sent as CGI_PLAY_FF with step 1 to visible views,
                    // while the icon and decoder state record PLAY for every member.
                    foreach (var one in OnSyncPlayViewList)
                    {
                        if (this.UserViewCtrls[one].IsVisible)
                        {
                            UserViewCtrls[one].PlayControl((int)ClsCGIDecode.CGIPLAY.CGI_PLAY_FF, 1, 0);
                        }
                        UserViewCtrls[one].setPlayIconState((int)ClsCGIDecode.CGIPLAY.CGI_PLAY_PLAY, 0);
                        CgiDecoder.setPlayState(one, CgiDecoder.CGIPLAYStatus[(int)ClsCGIDecode.CGIPLAY.CGI_PLAY_PLAY]);
                        // setPlayConfirmStart is called for every member, visible or not, after
                        // the play state is recorded.
                        UserViewCtrls[one].setPlayConfirmStart();
                    }
                }
                else if (lPlayCmd.PlayCmd.Equals(STR_BPLAY))
                {
                    // Reverse play mirrors forward play: CGI_PLAY_REW with step 1 is sent to
                    // visible views, and BPLAY is recorded as the state.
                    foreach (var one in OnSyncPlayViewList)
                    {
                        if (this.UserViewCtrls[one].IsVisible)
                        {
                            UserViewCtrls[one].PlayControl((int)ClsCGIDecode.CGIPLAY.CGI_PLAY_REW, 1, 0);
                        }
                        UserViewCtrls[one].setPlayIconState((int)ClsCGIDecode.CGIPLAY.CGI_PLAY_BPLAY, 0);
                        CgiDecoder.setPlayState(one, CgiDecoder.CGIPLAYStatus[(int)ClsCGIDecode.CGIPLAY.CGI_PLAY_BPLAY]);
                        UserViewCtrls[one].setPlayConfirmStart();
                    }
                }
                else if (lPlayCmd.PlayCmd.Equals(STR_FF))
                {

                    foreach (var one in OnSyncPlayViewList)
                    {
                        if (this.UserViewCtrls[one].IsVisible)
                        {
                            // Fast forward sends the requested STEP. The icon then shows the speed
                            // read back from the view with GetPlaySpeed, not STEP itself.
                            UserViewCtrls[one].PlayControl((int)ClsCGIDecode.CGIPLAY.CGI_PLAY_FF, lPlayCmd.STEP, 0);
                        }
                        int speed = UserViewCtrls[one].GetPlaySpeed;
                        UserViewCtrls[one].setPlayIconState((int)ClsCGIDecode.CGIPLAY.CGI_PLAY_FF, speed);
                        CgiDecoder.setPlayState(one, CgiDecoder.CGIPLAYStatus[(int)ClsCGIDecode.CGIPLAY.CGI_PLAY_FF]);
                        UserViewCtrls[one].setPlayConfirmStart();
                    }
                }
                else if (lPlayCmd.PlayCmd.Equals(STR_REW))
                {

                    foreach (var one in OnSyncPlayViewList)
                    {
                        if (this.UserViewCtrls[one].IsVisible)
                        {
                            // Rewind sends the requested STEP and, like fast forward, shows the
                            // speed the view reports.
                            UserViewCtrls[one].PlayControl((int)ClsCGIDecode.CGIPLAY.CGI_PLAY_REW, lPlayCmd.STEP, 0);
                        }
                        int speed = UserViewCtrls[one].GetPlaySpeed;
                        UserViewCtrls[one].setPlayIconState((int)ClsCGIDecode.CGIPLAY.CGI_PLAY_REW, speed);
                        CgiDecoder.setPlayState(one, CgiDecoder.CGIPLAYStatus[(int)ClsCGIDecode.CGIPLAY.CGI_PLAY_REW]);
                        UserViewCtrls[one].setPlayConfirmStart();
                    }

                }
                else if (lPlayCmd.PlayCmd.Equals(STR_GOTODATE))
                {
                    //指定された日時で再生を行う。

                    for (int i = 0; i < OnSyncPlayViewList.Count; i++)
                    {
                        // chNo is reused as the loop channel here; the representative chosen
                        // earlier is no longer needed at this point.
                        chNo = OnSyncPlayViewList[i];
                        if (this.UserViewCtrls[chNo].Visibility == Visibility.Visible)
                        {
                            // Visible views restart at the requested date and time on their
                            // display channel. Every member, visible or not, is then marked as
                            // playing.
                            UserViewCtrls[chNo].Play(UserViewCtrls[chNo].DispCH, lPlayCmd.PlayDateTime, 0);
                        }

                        UserViewCtrls[chNo].setPlayIconState((int)ClsCGIDecode.CGIPLAY.CGI_PLAY_PLAY, 0);
                        CgiDecoder.setPlayState(chNo, CgiDecoder.CGIPLAYStatus[(int)ClsCGIDecode.CGIPLAY.CGI_PLAY_PLAY]);
                    }
                }
            }
        }

        /// <summary>
        /// SyncPlay時に指定方向もっとも古い/新しい日時のViewを取得します
        /// </summary>
        /// <param name="direction">0:by the oldest 1:by the newest</param>
        /// <returns>指定直後の該当ViewのChNo(失敗:-1)</returns>
        private int opeGetTimeinSyncPlay(int direction)
        {
            // Finds the channel whose current frame time is oldest (direction 0) or newest
            // (direction 1) across both sync lists. Playing channels are scanned before ready
            // ones, and a later channel replaces the current pick only on a strictly earlier or
            // later time, so ties keep the first one found.
            OutputLog.OutputLog("[Call]opeGetTimeinSyncPlay", LogLevel.DEBUG);
            int chNo;
            int retChNo = -1;
            // This fixed date works as an "unset" marker: the first usable frame time replaces it
            // whatever the direction. For example, with direction 0 and times 10:00:05 on channel
            // 2 and 10:00:02 on channel 4, channel 2 is taken first and then replaced by channel
            // 4.
            DateTime targetTime = new DateTime(1999, 12, 31, 23, 59, 59);
            DateTime defaultTime = new DateTime(1999, 12, 31, 23, 59, 59);
            bool blnBackUpFlg = false; 

            if (OnSyncPlayViewList.Count > 0)
            {
                for (int viewNum = 0; viewNum < OnSyncPlayViewList.Count; viewNum++)
                {
                    chNo = OnSyncPlayViewList[viewNum];

                    // Views whose GetFrameTimeForSync sets the out flag are left out of the
                    // comparison altogether.
                    DateTime t = UserViewCtrls[chNo].GetFrameTimeForSync(out blnBackUpFlg);
                    if (!blnBackUpFlg)
                    {
                        if (targetTime.Equals(defaultTime))
                        {
                            targetTime = t;
                            retChNo = chNo;
                        }
                        else
                        {
                            // With a direction other than 0 or 1, only the first usable view is
                            // ever chosen.
                            if (direction == 0)
                            {
                                if (targetTime > t)
                                {
                                    targetTime = t;
                                    retChNo = chNo;
                                }
                            }
                            else if (direction == 1)
                            {
                                if (targetTime < t)
                                {
                                    targetTime = t;
                                    retChNo = chNo;
                                }
                            }
                        }
                    }
                }
            }

            // The ready list continues the same comparison with the current pick, so the result
            // covers both lists together.
            if (SyncPlayReadyViewList.Count > 0)
            {
                for (int viewNum = 0; viewNum < SyncPlayReadyViewList.Count; viewNum++)
                {
                    chNo = SyncPlayReadyViewList[viewNum];

                    DateTime t = UserViewCtrls[chNo].GetFrameTimeForSync(out blnBackUpFlg);
                    if (!blnBackUpFlg)
                    {
                        if (targetTime.Equals(defaultTime))
                        {
                            targetTime = t;
                            retChNo = chNo;
                        }
                        else
                        {
                            if (direction == 0)
                            {
                                if (targetTime > t)
                                {
                                    targetTime = t;
                                    retChNo = chNo;
                                }
                            }
                            else if (direction == 1)
                            {
                                if (targetTime < t)
                                {
                                    targetTime = t;
                                    retChNo = chNo;
                                }
                            }
                        }
                    }
                }
            }
            // Returns -1 only when no view in either list gave a usable time.
            return retChNo;
        }

        /// <summary>
        /// SyncPlay時に再生を再開する時刻を取得します
        /// </summary>
        /// <param name="direction">通常再生:0、逆転再生:1、Viewのレート情報は使用しない</param>
        /// <returns></returns>
        private string opeGetRestartTime(int PlayState, int direction)
        {
            // Builds the display format from m_DayFormat (0 to 4) and m_TimeFormat (0 or 1); it
            // must match the text getNowTime returns, since that text is parsed with it. For
            // example, 4 and 0 give "yyyy/MM/dd HH:mm:ss". An unmatched setting leaves its part
            // null, which adds nothing when the strings are joined.
            OutputLog.OutputLog("[Call]opeGetRestartTime playState[" + PlayState + "]　direction[" + direction + "]", LogLevel.DEBUG);
            string dayFormat = null;
            switch (this.m_DayFormat)
            {
                case 0:
                    dayFormat = "dd/MM/yyyy";
                    break;
                case 1:
                    dayFormat = "dd/MMM/yyyy";
                    break;
                case 2:
                    dayFormat = "MM/dd/yyyy";
                    break;
                case 3:
                    dayFormat = "MMM/dd/yyyy";
                    break;
                case 4:
                    dayFormat = "yyyy/MM/dd";
                    break;
            }
            string timeFormat = null;
            switch (this.m_TimeFormat)
            {
                case 0:
                    // Each time format starts with a space, so joining it directly to the day
                    // format gives a date and time separated by a space.
                    timeFormat = " HH:mm:ss";
                    break;
                case 1:
                    timeFormat = " hh:mm:ss tt";
                    break;
            }


            // Every view in both lists is put into sync pause before the common time is read and
            // sent.
            foreach (var one in OnSyncPlayViewList)
            {
                UserViewCtrls[one].MultiSyncPause();
            }
            foreach (var one in SyncPlayReadyViewList)
            {
                UserViewCtrls[one].MultiSyncPause();
            }
            // The time chosen is the oldest or newest displayed time, as a display string.
            string syncFrameTime = opeGetSyncFrameTime(direction, dayFormat + timeFormat);
            string afterSendTime = null;
            // If no view shows a parseable time, nothing is sent, ready channels stay on the ready
            // list, and null is returned.
            if (!String.IsNullOrEmpty(syncFrameTime))
            {
                afterSendTime = opeMultiSyncTime(syncFrameTime, dayFormat + timeFormat ,PlayState);
            }
            return afterSendTime;
        }

        /// <summary>
        /// SyncPlay時に再生を再開する指定した時刻でSyncPlayを行います
        /// </summary>
        /// <param name="frameTime">Syncする時刻</param>
        /// <param name="DateTimeFormat">時刻のフォーマット</param>
        /// <returns></returns>
        private string opeMultiSyncTime(string frameTime, string DateTimeFormat ,int playState)
        {
            // Turns a displayed local time into the form sent to the views: the date in
            // yyyy/MM/dd, the letter "U", and the 24-hour time, in UTC. It then sends this to
            // every playing view and drains the ready list into the playing list.
            OutputLog.OutputLog("[Call]opeMultiSyncTime frameTime[" + frameTime + "] DateTimeFormat[" + DateTimeFormat + "] playState[" + playState + "]", LogLevel.DEBUG);
            DateTime ConvertDateTime;
            // The format passed in is the one built in opeGetRestartTime, so frameTime must have
            // been read using the same m_DayFormat and m_TimeFormat.
            DateTime.TryParseExact(frameTime, DateTimeFormat, null, System.Globalization.DateTimeStyles.None, out ConvertDateTime);
            // The parsed value has no time-zone kind, so ToUniversalTime treats it as local time.
            // In a custom .NET format, "/" and ":" become the current culture's separators, which
            // is why they are normalized below.
            string SendTime = ConvertDateTime.ToUniversalTime().ToString("yyyy/MM/dd HH:mm:ss");//HH:mm:ss 24H式

            // The fixed format has exactly one space, so index 0 is the date and index 1 is the
            // time.
            string[] arrStr = SendTime.Split(' ');//sendTimeには,yyyy/MM/dd HH:mm:ss(24h式)の形式が入ってくるのでここで分割します。
            System.Globalization.DateTimeFormatInfo LocalTimeInfo = System.Globalization.DateTimeFormatInfo.CurrentInfo;
            if (LocalTimeInfo.DateSeparator != System.Globalization.DateTimeFormatInfo.InvariantInfo.DateSeparator)
            {
                arrStr[0] = arrStr[0].Replace(LocalTimeInfo.DateSeparator, System.Globalization.DateTimeFormatInfo.InvariantInfo.DateSeparator);
            }
            if (LocalTimeInfo.TimeSeparator != System.Globalization.DateTimeFormatInfo.InvariantInfo.TimeSeparator)
            {
                arrStr[1] = arrStr[1].Replace(LocalTimeInfo.TimeSeparator, System.Globalization.DateTimeFormatInfo.InvariantInfo.TimeSeparator);
            }
            // The date and time are joined with "U" in place of the space.
            SendTime = arrStr[0] + "U" + arrStr[1];
            arrStr = null;

            // Each playing view receives the time, and any entry for it in nextDateDic is dropped.
            foreach (var one in OnSyncPlayViewList)
            {
                UserViewCtrls[one].MultiSyncTime(SendTime, 0);

                if (nextDateDic.ContainsKey(one))
                {
                    nextDateDic.Remove(one);
                }
            }
            // Drains the ready list from the front. Each channel receives the time, is removed,
            // and joins OnSyncPlayViewList unless it is already there. Each pass removes one
            // entry, so the loop ends with the ready list empty.
            while (SyncPlayReadyViewList.Count > 0)
            {

                int viewNum = SyncPlayReadyViewList[0];
                UserViewCtrls[viewNum].MultiSyncTime(SendTime, 0);
                SyncPlayReadyViewList.Remove(viewNum);
                OutputLog.OutputLog("Remove viewNum[" + viewNum + "] From SyncPlayReadyViewList", LogLevel.DEBUG);
                if (!(OnSyncPlayViewList.Contains(viewNum)))
                {
                    OnSyncPlayViewList.Add(viewNum);
                    OutputLog.OutputLog("Add viewNum[" + viewNum + "] To OnSyncPlayList", LogLevel.DEBUG);
                }
                if (nextDateDic.ContainsKey(viewNum))
                {
                    nextDateDic.Remove(viewNum);
                }
            }
            // Returns the converted string that was sent, not the displayed time.
            return SendTime;
        }

        /// <summary>
        /// SyncPlay時に再生を再開する時刻を取得します
        /// </summary>
        /// <param name="direction">通常再生:0、逆転再生:1、Viewのレート情報は使用しない</param>
        /// <param name="DateTimeFormat">時刻のフォーマット</param>
        /// <returns></returns>
        private string opeGetSyncFrameTime(int direction, string DateTimeFormat)
        {
            // Picks the earliest (direction 0) or latest (direction 1) displayed time among
            // playing views. Ready views are consulted only when no playing view gives one. The
            // result is the displayed string with "*" removed, not reformatted.
            OutputLog.OutputLog("[Call]opeGetSyncFrameTime direction[" + direction + "] DateTimeFormat[" + DateTimeFormat + "]", LogLevel.DEBUG);
            string targetTime = null;
            string nowTime;
            DateTime targetDateTime, nowDateTime;
            foreach (var one in OnSyncPlayViewList)
            {
                nowTime = UserViewCtrls[one].getNowTime;
                if (!String.IsNullOrEmpty(nowTime))
                {

                    // Any "*" characters are stripped from the displayed time before it is
                    // compared or returned.
                    if (nowTime.Contains("*"))
                    {
                        nowTime = nowTime.Replace("*", "");
                    }

                    // The first non-empty time is taken without parsing. Whether it parses is
                    // checked only when the next one is compared with it.
                    if (String.IsNullOrEmpty(targetTime))
                    {
                        targetTime = nowTime;
                    }
                    else if (DateTime.TryParseExact(targetTime, DateTimeFormat, null, System.Globalization.DateTimeStyles.None, out targetDateTime))
                    {
                        if (DateTime.TryParseExact(nowTime, DateTimeFormat, null, System.Globalization.DateTimeStyles.None, out nowDateTime))
                        {
                            if (direction == 0)
                            {
                                if (targetDateTime > nowDateTime)
                                {
                                    targetTime = nowTime;
                                }
                            }
                            else if (direction == 1)
                            {
                                if (targetDateTime < nowDateTime)
                                {
                                    targetTime = nowTime;
                                }
                            }
                        }
                    }
                    else if (DateTime.TryParseExact(nowTime, DateTimeFormat, null, System.Globalization.DateTimeStyles.None, out nowDateTime))
                    {
                        targetTime = nowTime;
                    }
                    else
                    {
                        // If neither parses, the pick is reset to null, so the next non-empty time
                        // becomes the new starting point.
                        targetTime = null;
                    }
                }
            }
            // Ready views are used only as a fallback when the playing views gave nothing, and
            // they follow the same comparison rules.
            if (String.IsNullOrEmpty(targetTime))
            {
                foreach (var one in SyncPlayReadyViewList)
                {
                    nowTime = UserViewCtrls[one].getNowTime;
                    if (!String.IsNullOrEmpty(nowTime))
                    {
                        if (nowTime.Contains("*"))
                        {
                            nowTime = nowTime.Replace("*", "");
                        }
                        if (String.IsNullOrEmpty(targetTime))
                        {
                            targetTime = nowTime;
                        }
                        else if (DateTime.TryParseExact(targetTime, DateTimeFormat, null, System.Globalization.DateTimeStyles.None, out targetDateTime))
                        {
                            if (DateTime.TryParseExact(nowTime, DateTimeFormat, null, System.Globalization.DateTimeStyles.None, out nowDateTime))
                            {
                                if (direction == 0)
                                {
                                    if (targetDateTime > nowDateTime)
                                    {
                                        targetTime = nowTime;
                                    }
                                }
                                else if (direction == 1)
                                {
                                    if (targetDateTime < nowDateTime)
                                    {
                                        targetTime = nowTime;
                                    }
                                }
                            }
                        }
                        else if (DateTime.TryParseExact(nowTime, DateTimeFormat, null, System.Globalization.DateTimeStyles.None, out nowDateTime))
                        {
                            targetTime = nowTime;
                        }
                        else
                        {
                            targetTime = null;
                        }
                    }
                }
            }
            // Returns null when no usable time was found, which opeGetRestartTime checks before
            // sending.
            return targetTime;
        }

        /// <summary>
        /// 各ViewをSyncPlay用の接続を行います
        /// </summary>
        /// <param name="viewList"></param>
        /// <returns></returns>
        private bool opeConnectSyncPlay(List<int> viewList)
        {
            // Connects the given channels, sharing one connection per IP address. The first
            // visible view with an address calls Open. Later visible views with the same address
            // call Connect with that connection number. Afterwards it records whether the
            // connected devices are all NDR-type, mixed, or none, in nSyncConnectState.
            OutputLog.OutputLog("[Call]opeConnectSyncPlay", LogLevel.DEBUG);
            bool connectFlag = false;
            int connectNum = 0;
            int ndrCount = 0;
            // A fresh map on each call, so connection numbers are shared only among views in this
            // call.
            Dictionary<string, int> connectNoByIPAddr = new Dictionary<string, int>();

            for (int i = 0; i < viewList.Count; i++)
            {
                int viewNum = viewList[i];
                // Hidden views are skipped completely: they are not opened and their SyncConnect
                // flag is not set here.
                if (this.UserViewCtrls[viewNum].Visibility == Visibility.Visible)
                {
                    string ipAddrKey = UserViewCtrls[viewNum].IPAddr;

                    if (!String.IsNullOrEmpty(ipAddrKey))
                    {
                        if (!connectNoByIPAddr.ContainsKey(ipAddrKey))
                        {
                            opeSetSmoothFastPlay(viewNum);

                            int connectNo = UserViewCtrls[viewNum].Open();
                            // The Open result is stored even when it is negative. Later views on
                            // the same address then see the failure and are skipped without
                            // another Open attempt.
                            connectNoByIPAddr[ipAddrKey] = connectNo;
                            if (connectNo > -1)
                            {
                                if (this.UserViewCtrls[viewNum].ErrorMarkVisible == Visibility.Visible)
                                {
                                    UserViewCtrls[viewNum].ErrorMarkVisible = Visibility.Hidden;
                                }
                                // Set to 0 on open and increased for each view that shares the
                                // connection, so it counts the extra views per address. For
                                // example, three views on one address leave 2.
                                this.SyncPlayManageIPAddr[ipAddrKey] = 0;
                                // The mask starts from STR_SYNC_PLAYMASK, and the byte at DispCH-1
                                // is set to ASCII '1'. Shared views set their own positions in the
                                // same MaskTable entry, so display channels 1 and 3 on one address
                                // set positions 0 and 2.
                                string channelMask = STR_SYNC_PLAYMASK;
                                byte[] bytes = System.Text.Encoding.ASCII.GetBytes(channelMask);
                                if (UserViewCtrls[viewNum].DispCH - 1 < bytes.Length)
                                {
                                    bytes[UserViewCtrls[viewNum].DispCH - 1] = 0x31;
                                }
                                channelMask = System.Text.Encoding.ASCII.GetString(bytes);
                                MaskTable[ipAddrKey] = channelMask;

                                UserViewCtrls[viewNum].ConnectFlg = true;
                                UserViewCtrls[viewNum].SyncConnect = true;
                                // Each connected view gets its play rate, MPEG-4/H.264 port and
                                // recorder time set right after connecting.
                                setPlayRate(viewNum);
                                setMpeg4H264Port(viewNum);
                                UserViewCtrls[viewNum].GetRecorderTime();
                                connectNum++;

                                // ndrCount counts connected views that are ASM570CC or ASR500
                                // devices.
                                if (UserViewCtrls[viewNum].DeviceType == (int)ClsCtrl0.DeviceTypes.ASM570CC || UserViewCtrls[viewNum].DeviceType == DeviceType_ASR500)
                                {
                                    ndrCount++;
                                }
                                connectFlag = true;
                            }
                        }
                        else
                        {
                            // This branch runs only for an address already opened in this call.
                            int connectNo = connectNoByIPAddr[ipAddrKey];
                            if (connectNo > -1)
                            {
                                opeSetSmoothFastPlay(viewNum);

                                // A negative result leaves the view unconnected, and it is not
                                // counted.
                                int result = UserViewCtrls[viewNum].Connect(connectNo);
                                if (result > -1)
                                {
                                    if (this.UserViewCtrls[viewNum].ErrorMarkVisible == Visibility.Visible)
                                    {
                                        UserViewCtrls[viewNum].ErrorMarkVisible = Visibility.Hidden;
                                    }
                                    // The entry exists, because the open branch for this address
                                    // set it to 0.
                                    this.SyncPlayManageIPAddr[ipAddrKey]++;

                                    // MaskTable is read by IPAddr, which equals ipAddrKey here.
                                    // The open branch wrote this entry, and the view's channel is
                                    // added to it.
                                    string channelMask = MaskTable[UserViewCtrls[viewNum].IPAddr];
                                    byte[] bytes = System.Text.Encoding.ASCII.GetBytes(channelMask);
                                    if (UserViewCtrls[viewNum].DispCH - 1 < bytes.Length)
                                    {
                                        bytes[UserViewCtrls[viewNum].DispCH - 1] = 0x31;
                                    }
                                    channelMask = System.Text.Encoding.ASCII.GetString(bytes);
                                    MaskTable[ipAddrKey] = channelMask;

                                    UserViewCtrls[viewNum].ConnectFlg = true;
                                    UserViewCtrls[viewNum].SyncConnect = true;
                                    setPlayRate(viewNum);
                                    setMpeg4H264Port(viewNum);
                                    UserViewCtrls[viewNum].GetRecorderTime();
                                    connectNum++;

                                    if (UserViewCtrls[viewNum].DeviceType == (int)ClsCtrl0.DeviceTypes.ASM570CC || UserViewCtrls[viewNum].DeviceType == DeviceType_ASR500)
                                    {
                                        ndrCount++;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            connectNoByIPAddr.Clear();
            connectNoByIPAddr = null;

            // All connected views NDR-type gives NDR, a mix gives NDRHDR, and no NDR-type views
            // gives HDR. For example, 3 connected with 1 ASR500 gives NDRHDR. With nothing
            // connected both counts are 0, which takes the NDR branch.
            if (connectNum == ndrCount)
            {
                nSyncConnectState = SyncConnectState.NDR;
            }
            else if (ndrCount > 0)
            {
                nSyncConnectState = SyncConnectState.NDRHDR;
            }
            else
            {
                nSyncConnectState = SyncConnectState.HDR;
            }
            return connectFlag;
        }

        /// <summary>
        /// Starts playback for each settings entry whose view was connected by opeConnectSyncPlay.
        /// It also hands each address's accumulated channel mask to a view, and registers
        /// successful views in OnSyncPlayViewList.
        /// </summary>
        private void opePlaySyncPlay(List<clsSyncPlaySetNotification> SyncPlaySetList)
        {
            OutputLog.OutputLog("[Call]opePlaySyncPlay", LogLevel.DEBUG);
            for (int i = 0; i < SyncPlaySetList.Count; i++)
            {
                int viewNum = SyncPlaySetList[i].ChNo;
                string ipAddrKey = UserViewCtrls[viewNum].IPAddr;
                if (!String.IsNullOrEmpty(ipAddrKey))
                {
                    // The mask entry is removed as soon as it is handed over, so only the first
                    // entry per address in list order receives MultiScreenChannel. For example, if
                    // channels 0 and 1 share an address, channel 0 gets the mask and channel 1
                    // finds no entry.
                    if (MaskTable.ContainsKey(ipAddrKey))
                    {
                        UserViewCtrls[viewNum].MultiScreenChannel = MaskTable[ipAddrKey];
                        MaskTable.Remove(ipAddrKey);
                    }
                }
                // Only views flagged by opeConnectSyncPlay are played; views that were skipped or
                // failed to connect are passed over.
                if (UserViewCtrls[viewNum].SyncConnect == true)
                {
                    //Playが初回再生のときは、Play中にする。
                    //Playに戻る、押下、戻る処理も流れてくる。
                    int ret = UserViewCtrls[viewNum].Play(UserViewCtrls[viewNum].DispCH, SyncPlaySetList[i].PlayDateTime, 0);
                    // The flag is cleared whether or not Play succeeded, so a later pass does not
                    // play the view again.
                    UserViewCtrls[viewNum].SyncConnect = false;
                    if (ret == 0)
                    {
                        UserViewCtrls[viewNum].setPlayIconState((int)ClsCGIDecode.CGIPLAY.CGI_PLAY_PLAY, 0);
                        UserViewCtrls[viewNum].playTimerEnabled(true);
                        CgiDecoder.setPlayState(viewNum, CgiDecoder.CGIPLAYStatus[(int)ClsCGIDecode.CGIPLAY.CGI_PLAY_PLAY]);
                        // Only views whose Play returned 0 join the playing list. Failed views are
                        // not put on the ready list.
                        OnSyncPlayViewList.Add(viewNum);
                        OutputLog.OutputLog("Add viewNum[" + viewNum + "] to OnSyncPlayList", LogLevel.DEBUG);

                        // Each successful view is reported with a MONITORSTATENOTICE carrying its
                        // channel and the state "SYNC".
                        EventObj EventOBJ = new EventObj();
                        EventOBJ.FunctionNo = (int)EVENT_CODE.MONITORSTATENOTICE;
                        EventOBJ.MonitorStateNotice = new clsMonitorStateNotification();
                        EventOBJ.MonitorStateNotice.chNo = viewNum;
                        EventOBJ.MonitorStateNotice.MonitorState = "SYNC";

                        // The notice is sent only when mc is set; otherwise it is dropped.
                        if (mc != null)
                        {
                            EventOBJ.MonitorWindowNumber = MonitorWindowNumber;
                            mc.sendmessage(EventOBJ);
                        }

                        EventOBJ = null;

                    }
                }
            }
        }
    }

}
