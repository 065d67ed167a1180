/*
 * Applies notifications from the CGI decoder to the window's video views: on-screen titles and
 * alarm borders, screen division changes, synchronized playback start and stop, motion-detection
 * overlays, monitor-off requests, audio on/off, and forwarded error messages. Handlers that can be
 * raised off the UI thread run their work through the window's Dispatcher, some only after
 * CheckAccess reports a foreign thread. A division change ends in opeStartDispView, which
 * reconnects each visible view whose BeforeConnectFlg is set, the flag opeStopDispView raises
 * after tearing a view down, so a stop must come before a start for a view to reconnect.
 * Synchronized playback shares SyncPlayManageIPAddr (per-address count of extra views attached to
 * one connection), MaskTable (per-address channel mask string) and the OnSyncPlayViewList and
 * SyncPlayReadyViewList lists. Outgoing notices go through mc.sendmessage, stamped with
 * MonitorWindowNumber.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Windows.Markup;
using System.Data;
using System.Net;
using System.Xml.Linq;
using System.Text;
using System.Net.NetworkInformation;
using System.Windows.Controls.Primitives;
using ASM970.monitor;
using ASM970.monitor.ImageWindow;
using System.Windows.Forms;
using ASM970.monitor.WriteLog;
using ASM970.Lib.WriteLog;
using Timer = System.Threading.Timer;
using ASM970.monitor.RemoteTransObject;
using ASM970.Lib.CmdCodeSpec;

namespace ASM970.monitor
{
    /// <summary>
    /// FrmMonitor.xaml の相互作用ロジック
    /// </summary>
    public partial class FrmMonitor : Window
    {
        /// <summary>
        /// Updates the three OSD text slots and the alarm border of every monitor named in
        /// MonDispList. Slot 1 takes TITLE, slot 2 ScreenID and slot 3 CameraTitle. A non-empty
        /// incoming value is drawn. An empty one clears the slot only when the view still shows
        /// text.
        /// </summary>
        private void CgiDecoder_MonInfoEvent( object sender, Dictionary<int, clsMonDisp> MonDispList )
        {
            OutputLog.OutputLog( "[EVENT]CgiDecoder_MonInfoEvent", LogLevel.Console );

            Action action = () =>
            {
                foreach ( int monId in MonDispList.Keys )
                {
                    // break rather than continue: once flgUseMonToCon is false the whole loop
                    // stops. The flag is not changed inside the loop, so in that case no monitor
                    // in the event is updated.
                    if ( !flgUseMonToCon )
                    {
                        break;
                    }
                    // Each monitor has its own try, so an exception for one monId, for example a
                    // key with no matching view, is logged and the remaining monitors are still
                    // processed.
                    try
                    {
                        if ( !string.IsNullOrEmpty( MonDispList[monId].TITLE ) )
                        {
                            this.UserViewCtrls[monId].setOSDonView( 1, MonDispList[monId].TITLE );
                        }
                        else
                        {
                            // The current text is read first so that TitleOperation is called only
                            // when there is something to clear. The clearing call passes empty
                            // text, the font name "Arial" and the view's own osdFontSize.
                            string currentTitle = this.UserViewCtrls[monId].GetTitle( 1 );

                            if ( !string.IsNullOrEmpty( currentTitle ) )
                            {
                                this.UserViewCtrls[monId].TitleOperation( 1, 0, "", 0, 0, 0, "Arial", this.UserViewCtrls[monId].osdFontSize, 0, 0, 0 );
                            }
                        }

                        // Same show-or-clear pattern as the title, applied to slot 2 with the
                        // screen ID.
                        if ( !string.IsNullOrEmpty( MonDispList[monId].ScreenID ) )
                        {
                            this.UserViewCtrls[monId].setOSDonView( 2, MonDispList[monId].ScreenID );
                        }
                        else
                        {
                            string currentScreenID = this.UserViewCtrls[monId].GetTitle( 2 );

                            if ( !string.IsNullOrEmpty( currentScreenID ) )
                            {
                                this.UserViewCtrls[monId].TitleOperation( 2, 0, "", 0, 0, 0, "Arial", this.UserViewCtrls[monId].osdFontSize, 0, 0, 0 );
                            }
                        }

                        // Same show-or-clear pattern applied to slot 3 with the camera title.
                        if ( !string.IsNullOrEmpty( MonDispList[monId].CameraTitle ) )
                        {
                            this.UserViewCtrls[monId].setOSDonView( 3, MonDispList[monId].CameraTitle );
                        }
                        else
                        {
                            string currentCameraTitle = this.UserViewCtrls[monId].GetTitle( 3 );

                            if ( !string.IsNullOrEmpty( currentCameraTitle ) )
                            {
                                this.UserViewCtrls[monId].TitleOperation( 3, 0, "", 0, 0, 0, "Arial", this.UserViewCtrls[monId].osdFontSize, 0, 0, 0 );
                            }
                        }
                        // An empty ALARM leaves the current border as it is. Only a non-empty
                        // value is passed on to setAlarmBorder.
                        if ( !string.IsNullOrEmpty( MonDispList[monId].ALARM ) )
                        {
                            this.setAlarmBorder( monId, MonDispList[monId].ALARM );
                        }
                    }
                    catch ( Exception e )
                    {
                        OutputLog.OutputLog( "[Error]CgiDecoder_MonInfoEvent occured Exception" + e.Message, LogLevel.Console );
                    }
                }
            };
            
            // Dispatcher.Invoke is synchronous, so the thread that raised the event waits until
            // every monitor in the list has been updated.
            this.Dispatcher.Invoke( action );
        }

        /// <summary>
        /// Switches the screen division and display pattern, reapplies fisheye and division setup,
        /// then reconnects the views that the new layout makes visible. Everything before
        /// opeStartDispView runs on the thread that raised the event. Only the final start call is
        /// moved onto the UI thread.
        /// </summary>
        private void CgiDecoder_MonDivEvent( object sender, clsCGIParts MonDivState )
        {
            OutputLog.OutputLog( "[EVENT]CgiDecoder_MonDivEvent", LogLevel.Console );
            bool isNeedRedraw = false;
            // Face-recognition frames are cleared only on view 0, and only when _isFace is set.
            if (_isFace)
            {
                // 顔認識枠クリア
                UserViewCtrls[0].ClearAllFaceFrame();
            }
            int screenIndex;
            // A SCREEN value that does not parse as an integer skips the division change, but
            // pattern, fisheye and setup still run. For example, "4" is mapped by chgDIVID(4), and
            // Div_Show runs only when the result differs from Now_Div_Id.
            if ( int.TryParse( MonDivState.SCREEN, out screenIndex ) )
            {
                DIV newDivValue = this.chgDIVID( screenIndex );
                if ( this.Now_Div_Id != newDivValue )
                {
                    isNeedRedraw = true;
                    this.Div_Show( newDivValue );
                }
            }
            if ( !string.IsNullOrEmpty( MonDivState.PATTERN ) )
            {
                // isNeedRedraw tells Chg_DispPattern whether Div_Show already ran for this event.
                this.Chg_DispPattern( MonDivState.PATTERN, isNeedRedraw );
            }
            // Both calls run on every division event, even when neither the division nor the
            // pattern changed.
            this.DivChangeFisheye();
            this.DivChangedSetup();

            // CheckAccess avoids a redundant Invoke when the event already arrives on the UI
            // thread.
            if ( this.Dispatcher.CheckAccess() )
            {
                this.opeStartDispView();
            }
            else
            {
                this.Dispatcher.Invoke( (Action)(() =>
                {
                    this.opeStartDispView();
                }) );
            }
        }

        /// <summary>
        /// Tears down one view based on its play icon state. Only a visible view with ConnectFlg
        /// set is touched. After teardown, ConnectFlg is cleared and BeforeConnectFlg is set, so
        /// the next opeStartDispView reconnects the view.
        /// </summary>
        private void opeStopDispView( int viewNum )
        {
            OutputLog.OutputLog( "[Call]opeStopDispView", LogLevel.Console );
            ImageWindow.UserView setView = this.UserViewCtrls[viewNum];

            if ( setView.IsVisible )
            {
                int playState = setView.getPlayIconState;
                // State 0 is live viewing. Audio is stopped, PlayControl(1, 1, 0) is sent, and
                // then the HDR connection is dropped before the image is cleared.
                if ( playState == 0 ) // 停止時
                {
                    if ( setView.ConnectFlg )
                    {
                        this.opeAudioStop( setView.viewNum );
                        setView.PlayControl( 1, 1, 0 );

                        OutputLog.OutputLog( "opeStopDispView:viewNum[" + viewNum.ToString() + "] DisConnectHDR()", LogLevel.Console );
                        // ここから切断処理
                        DisConnectHDR( viewNum );
                        setView.ClearImage();
                        setView.ConnectFlg = false;
                        setView.BeforeConnectFlg = true;
                    }
                }
                else
                {
                    // Playback branch. When flgUseMonToCon is set, the current frame time is saved
                    // first so that opeStartDispView can resume playback at the same position.
                    if ( setView.ConnectFlg ) // 再生時(スプリットしてる場合は再生予約状態)
                    {
                        setView.playTimerEnabled( false );

                        if ( this.flgUseMonToCon )
                        {
                            string playTime = setView.GetFrameTime;
                            // The frame time is cut to the length of TIME_FORMAT_TEXT. A shorter
                            // string sets SpecialPlayTime to null, and opeStartDispView then skips
                            // the timed-playback path for this view. When flgUseMonToCon is false,
                            // SpecialPlayTime keeps whatever value it had.
                            if ( playTime.Length >= TIME_FORMAT_TEXT.Length )
                            {
                                setView.SpecialPlayTime = playTime.Substring( 0, TIME_FORMAT_TEXT.Length );

                                // For ASR500 devices, every space in the truncated timestamp is
                                // replaced by 'U'.
                                if ( setView.DeviceType == DeviceType_ASR500 )
                                {
                                    setView.SpecialPlayTime = setView.SpecialPlayTime.Replace( ' ', 'U' );
                                    OutputLog.OutputLog( "### ASR500: SpecialPlayTime" + setView.SpecialPlayTime, LogLevel.Console );
                                }
                            }
                            else
                            {
                                setView.SpecialPlayTime = null;
                            }
                        }
                        // A visible sync mark means the view shares a per-address connection.
                        // SyncPlayManageIPAddr counts the views attached beyond the one that
                        // opened it. A count above 0 detaches this view and decrements; a count of
                        // 0 means the view is the last one, so it closes the connection and
                        // removes the entry. Example: three views on one address reach a count of
                        // 2 and stop as DisConnect, DisConnect, then Close.
                        if ( setView.getSyncMarkVisible == Visibility.Visible )         // 再生予約状態なら平滑化
                        {
                            setView.PlayControl( (int)VideoStatus.PREVIEW, VideoSpeedDef.SPEED_NORMAL, 0 );
                            setView.ClearImage();
                            String strIPAddr = setView.IPAddr;

                            if ( SyncPlayManageIPAddr.ContainsKey( strIPAddr ) )
                            {
                                if ( SyncPlayManageIPAddr[strIPAddr] > 0 )
                                {
                                    setView.DisConnect();
                                    SyncPlayManageIPAddr[strIPAddr]--;
                                }
                                else
                                {
                                    setView.Close();
                                    SyncPlayManageIPAddr.Remove( strIPAddr );
                                }
                            }
                            else
                            {
                                // An address with no count entry is closed directly.
                                setView.Close();
                            }
                        }
                        else                                                            // 再生中だったら切断
                        {
                            // Non-synchronized playback returns to preview at normal speed, then
                            // the view's own connection is closed.
                            setView.PlayControl( (int)VideoStatus.PREVIEW, VideoSpeedDef.SPEED_NORMAL, 0 );
                            setView.ClearImage();
                            setView.Close();
                        }
                        setView.BeforeConnectFlg = true;
                        setView.ConnectFlg = false; // 1 : 切断, 2 : 平滑化
                    }
                }
            }
        }

        /// <summary>
        /// Walks every view and restarts each visible one flagged BeforeConnectFlg, exactly once.
        /// Live views are configured and opened through opeLiveLocal. Playback views with a
        /// SpecialPlayTime are opened and played from that time. Sync-marked views sharing an
        /// IPAddr open one connection: the first view opens it and the rest attach to it. A second
        /// pass then starts the sync views together and restores their shared play state.
        /// </summary>
        private void opeStartDispView()
        {
            // status > -1 means Open or Connect succeeded. -1 is the initial no-connection value.
            int status = -1;
            bool isNeedResetData = false;
            OutputLog.OutputLog( "[Call]opeStartDispView", LogLevel.Console );
            // Maps each IPAddr opened in this pass to its Open result, so later sync views on that
            // address attach instead of opening again. A failed Open is recorded too, and then the
            // other views on that address do not try to connect.
            Dictionary<string, int> connectedList = new Dictionary<string, int>();

            foreach ( ImageWindow.UserView setView in this.UserViewCtrls )
            {
                // Layout is updated before IsVisible is read so the visibility test follows the
                // current layout.
                setView.UpdateLayout();
                if ( setView.IsVisible && setView.BeforeConnectFlg )
                {
                    // The flag is cleared at once, so each stop triggers only one restart of the
                    // view.
                    setView.BeforeConnectFlg = false;

                    int playState = setView.getPlayIconState;

                    // Live setup is applied in order: resolution, live rate, stream port,
                    // multicast mode, privacy mask, and finally opeLiveLocal with false.
                    if ( playState == 0 ) // 停止時
                    {
                        // 前処理
                        this.setResolutionALL( setView.viewNum );
                        this.setLiveRate( setView.viewNum );
                        this.setMpeg4H264Port( setView.viewNum );
                        setView.setMulticastAutoStartAndInetMode();
                        // プライバシーマスク送信
                        usrViewWrap_opeSetPrivacyMask( setView, setView.IPAddr, setView.DispCH );
                        this.opeLiveLocal( setView.viewNum, false );
                    }
                    else // 再生時
                    {
                        // A playback view with an empty SpecialPlayTime is not restarted in this
                        // pass.
                        if ( !string.IsNullOrEmpty( setView.SpecialPlayTime ) ) // 指定タイムスタンプラインのある再生
                        {
                            // A view without the sync mark opens its own connection. When
                            // blnPrivacyMaskOnPlay is set, the privacy mask is applied before
                            // opening.
                            if ( setView.getSyncMarkVisible != Visibility.Visible)
                            {
                                if (blnPrivacyMaskOnPlay)
                                {
                                    setView.opeSetPrivacyMaskOnPlay();
                                }
                                
                                this.opeSetSmoothFastPlay( setView.viewNum );
                                status = setView.Open();
                            }
                            else
                            {
                                // Any sync-marked view makes the second pass below run.
                                isNeedResetData = true;
                                // The first view for an address opens the connection and starts
                                // its count at 0. Its channel bit is written into a copy of
                                // STR_SYNC_PLAYMASK at index DispCH - 1. For example, DispCH 3
                                // sets character 2 to '1'. A DispCH past the end of the mask
                                // leaves the mask unchanged.
                                if ( !connectedList.ContainsKey( setView.IPAddr ) )
                                {
                                    this.opeSetSmoothFastPlay( setView.viewNum );
                                    status = setView.Open();
                                    connectedList[setView.IPAddr] = status;

                                    if ( status > -1 )
                                    {
                                        SyncPlayManageIPAddr[setView.IPAddr] = 0;
                                        setView.ConnectFlg = true;

                                        string chParam = STR_SYNC_PLAYMASK;
                                        Byte[] arrByte_Tmp = Encoding.ASCII.GetBytes( chParam );
                                        if ( (setView.DispCH - 1) < arrByte_Tmp.Length )
                                        {
                                            arrByte_Tmp[setView.DispCH - 1] = (byte)'1';
                                        }
                                        chParam = Encoding.ASCII.GetString( arrByte_Tmp );

                                        this.MaskTable[setView.IPAddr] = chParam;
                                    }
                                }
                                else
                                {
                                    // Later views on the same address attach to the parent's
                                    // status through Connect, and only when the parent opened
                                    // successfully.
                                    int parentStatus = connectedList[setView.IPAddr];

                                    if ( parentStatus > -1 )
                                    {
                                        this.opeSetSmoothFastPlay( setView.viewNum );
                                        status = setView.Connect( parentStatus );
                                        
                                        // On success the count rises by one and this view's
                                        // channel bit is added to the stored mask. Example: views
                                        // on channels 1 and 3 leave '1' at positions 0 and 2.
                                        if ( status > -1 )
                                        {
                                            SyncPlayManageIPAddr[setView.IPAddr]++;
                                            setView.ConnectFlg = true;

                                            string chParam = this.MaskTable[setView.IPAddr];
                                            Byte[] arrByte_Tmp = Encoding.ASCII.GetBytes( chParam );
                                            if ( (setView.DispCH - 1) < arrByte_Tmp.Length )
                                            {
                                                arrByte_Tmp[setView.DispCH - 1] = (byte)'1';
                                            }
                                            chParam = Encoding.ASCII.GetString( arrByte_Tmp );

                                            this.MaskTable[setView.IPAddr] = chParam;
                                        }
                                    }
                                }
                            }
                            // Playback settings are applied after a successful open. Non-sync
                            // views start playing at once; sync views wait for the second pass.
                            if ( status > -1 )
                            {
                                this.setResolutionALL( setView.viewNum );
                                this.setPlayRate( setView.viewNum );
                                this.setMpeg4H264Port( setView.viewNum );
                                if ( setView.getSyncMarkVisible != Visibility.Visible )
                                {
                                    setView.Play( setView.DispCH, setView.SpecialPlayTime, 0 );

                                    // For DeviceType 0, the PLAY icon is set and PLAY is reported
                                    // to the decoder. Other devices re-send the saved play state.
                                    // PLAY and any other unlisted state send nothing further.
                                    if ( setView.DeviceType == 0 )
                                    {
                                        UserViewCtrls[setView.viewNum].setPlayIconState( (int)VideoStatus.PLAY, 0 );
                                        this.CgiDecoder.setPlayState( setView.viewNum, this.CgiDecoder.CGIPLAYStatus[(int)VideoStatus.PLAY] );
                                    }
                                    else
                                    {
                                        switch ( playState )
                                        {
                                            case (int)VideoStatus.REWSTEP:
                                                setView.PlayControl( (int)VideoStatus.REW, VideoSpeedDef.SPEED_NORMAL, 0 );     // Reverse Play
                                                break;
                                            case (int)VideoStatus.HOLD:
                                                setView.PlayControl( (int)VideoStatus.HOLD, VideoSpeedDef.SPEED_NORMAL, 0 );     // Pause
                                                break;
                                            case (int)VideoStatus.FF:
                                                setView.PlayControl( (int)VideoStatus.FF, setView.getPlayStep, 0 ); // Fast Play
                                                break;
                                            case (int)VideoStatus.REW:
                                                setView.PlayControl( (int)VideoStatus.REW, setView.getPlayStep, 0 ); // Rewind
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                    // SpecialPlayTime is cleared after use so a later restart does
                                    // not seek again. Sync views keep theirs because the second
                                    // pass depends on it.
                                    setView.SpecialPlayTime = null;
                                    setView.playTimerEnabled( true );
                                    // 予約状態だったものが再生開始できたらISなフラグをONにする
                                    setView.ConnectFlg = true;
                                }
                            }
                            else
                            {
                                // Reached when opening for playback did not give status > -1. If
                                // stored live settings exist, the view falls back to a live stream
                                // using them.
                                if ( !String.IsNullOrEmpty( setView.ViewPSAPISet.IPAddress ) ) 	// Live用の情報がある
                                {
                                    this.setStreamNum( this.Now_Div_Id, setView.viewNum, setView.ViewPSAPISet.StreamFormat, setView.ViewPSAPISet.IPAddress, setView.ViewPSAPISet.CHNo );
                                    this.setQuickSyncVideo( setView.viewNum );
                                    this.setDispMode( setView.viewNum );
                                    this.setH264ColorRangeMode( setView.viewNum );
                                    setView.setPSAPI( setView.ViewPSAPISet );
                                    this.setDecResolutionMode( setView.viewNum );
                                    this.opeLiveLocal( setView.viewNum );
                                }
                            }
                        }
                    }
                }
            }
            // Second pass, run only if a sync-marked view was met. Each connected view that still
            // has a SpecialPlayTime is played. The combined mask for an address goes to the first
            // such view in UserViewCtrls order, because its MaskTable entry is removed once it is
            // taken.
            if ( isNeedResetData )
            {
                foreach ( ImageWindow.UserView setView in this.UserViewCtrls )
                {
                    if ( setView.ConnectFlg && !string.IsNullOrEmpty( setView.SpecialPlayTime ) ) // 指定タイムスタンプラインのある再生
                    {
                        if ( this.MaskTable.ContainsKey( setView.IPAddr ) )
                        {
                            string chParam = this.MaskTable[setView.IPAddr];
                            setView.MultiScreenChannel = chParam;
                            this.MaskTable.Remove( setView.IPAddr );
                        }

                        setView.Play( setView.DispCH, setView.SpecialPlayTime, 0 );
                        setView.playTimerEnabled( true );
                    }
                }
                
                // The reference view for the restart time is the first running sync view, or else
                // the first ready one. If there is neither, the shared play state is not restored.
                int timeCalibrationViewNum = -1;

                if ( this.OnSyncPlayViewList.Count > 0 )
                {
                    timeCalibrationViewNum = this.OnSyncPlayViewList[0];
                }
                else if ( this.SyncPlayReadyViewList.Count > 0 )
                {
                    timeCalibrationViewNum = this.SyncPlayReadyViewList[0];
                }
                else
                {
                    OutputLog.OutputLog( "[Error]opeSyncSpecilicePlayinSyncPlay Not SyncPlay", LogLevel.Console );
                    return;
                }

                int currentPlayState = this.UserViewCtrls[timeCalibrationViewNum].getPlayIconState;
                int playDirection = 0;

                // The reverse states REWSTEP and REW restart in direction 1; all other
                // states restart in direction 0.
                if ( (currentPlayState == (int)VideoStatus.REWSTEP) || (currentPlayState == (int)VideoStatus.REW) )
                {
                    playDirection = 1;
                }

                opeGetRestartTime( currentPlayState, playDirection );
                // Every running sync view gets the same command and the same decoder state. PLAY
                // is sent as FF at normal speed, and REWSTEP is sent as REW at normal speed while
                // REWSTEP is still reported to the decoder.
                this.OnSyncPlayViewList.ForEach( viewNum =>
                {
                    switch ( currentPlayState )
                    {
                        case (int)VideoStatus.PLAY:
                            this.UserViewCtrls[viewNum].PlayControl( (int)VideoStatus.FF, VideoSpeedDef.SPEED_NORMAL, 0 );     // Normal Play
                            this.CgiDecoder.setPlayState( viewNum, this.CgiDecoder.CGIPLAYStatus[(int)VideoStatus.PLAY] );
                            break;
                        case (int)VideoStatus.REWSTEP:
                            this.UserViewCtrls[viewNum].PlayControl( (int)VideoStatus.REW, VideoSpeedDef.SPEED_NORMAL, 0 );     // Reverse Play
                            this.CgiDecoder.setPlayState( viewNum, this.CgiDecoder.CGIPLAYStatus[(int)VideoStatus.REWSTEP] );
                            break;
                        case (int)VideoStatus.HOLD:
                            this.UserViewCtrls[viewNum].PlayControl( (int)VideoStatus.HOLD, VideoSpeedDef.SPEED_NORMAL, 0 );     // Pause
                            this.CgiDecoder.setPlayState( viewNum, this.CgiDecoder.CGIPLAYStatus[(int)VideoStatus.HOLD] );
                            break;
                        case (int)VideoStatus.FF:
                            this.UserViewCtrls[viewNum].PlayControl( (int)VideoStatus.FF, this.UserViewCtrls[viewNum].getPlayStep, 0 ); // Fast Play
                            this.CgiDecoder.setPlayState( viewNum, this.CgiDecoder.CGIPLAYStatus[(int)VideoStatus.FF] );
                            break;
                        case (int)VideoStatus.REW:
                            this.UserViewCtrls[viewNum].PlayControl( (int)VideoStatus.REW, this.UserViewCtrls[viewNum].getPlayStep, 0 ); // Rewind
                            this.CgiDecoder.setPlayState( viewNum, this.CgiDecoder.CGIPLAYStatus[(int)VideoStatus.REW] );
                            break;
                        default:
                            break;
                    }
                } );
            }
        }

        /// <summary>
        /// Handles a synchronized-playback request. With no targetMon string, a stop request ends
        /// sync play and a start request sends ChgPlayBackSync with OnOff false. With a target
        /// string, character i equal to '1' selects monitor i; for example "0101" selects monitors
        /// 1 and 3.
        /// </summary>
        private void CgiDecoder_SyncPlayInfoEvent( object sender, clsSyncPlayInfo SyncPlayInfo )
        {
            OutputLog.OutputLog( "[EVENT]CgiDecoder_SyncPlayInfoEvent", LogLevel.Console );
            ASM970.Lib.RemoteTransObject.EventObj sendMes = new ASM970.Lib.RemoteTransObject.EventObj();
            if ( String.IsNullOrEmpty( SyncPlayInfo.targetMon ) )
            {
                if ( SyncPlayInfo.SYNCPLAY.Equals( this.STR_SYNC_STOP ) ) // 同期オフ
                {
                    this.opeSyncPlayStop();
                    return;
                }
                else if ( SyncPlayInfo.SYNCPLAY.Equals( this.STR_SYNC_START ) ) // 通常動作へ切り替え
                {
                    sendMes.FunctionNo = ASM970.Lib.RemoteTransObject.FunctionNumber.ChgPlayBackSync;
                    sendMes.OnOff = false;
                    sendMes.MonitorWindowNumber = this.MonitorWindowNumber;
                    this.mc.sendmessage( sendMes );
                    sendMes = null;
                    return;
                }
                else // パラメータがおかしい
                {
                    OutputLog.OutputLog( "[Error]SyncPlay:Invalid Param", LogLevel.Error );
                    return;
                }
            }

            // The target list is created only on this path; the earlier branches send messages
            // without one.
            sendMes.SyncTargetMonList = new List<int>();
            if ( SyncPlayInfo.SYNCPLAY.Equals( this.STR_SYNC_STOP ) ) // 同期オフ
            {
                this.opeSyncPlayStop();
            }
            else if ( SyncPlayInfo.SYNCPLAY.Equals( this.STR_SYNC_START ) ) // 特定のViewを使って同期再生される
            {
                for ( int i = 0; i < SyncPlayInfo.targetMon.Length; i++ )
                {
                    if ( SyncPlayInfo.targetMon[i].Equals( '1' ) )
                    {
                        sendMes.SyncTargetMonList.Add( i );
                    }
                }
                // A start request that selects no monitor sends the same ChgPlayBackSync with
                // OnOff false as the untargeted start.
                if ( sendMes.SyncTargetMonList.Count > 0 )
                {
                    sendMes.FunctionNo = ASM970.Lib.RemoteTransObject.FunctionNumber.SyncPlayTarget;
                    sendMes.MonitorWindowNumber = this.MonitorWindowNumber;
                    this.mc.sendmessage( sendMes );
                    sendMes = null;
                }
                else
                {
                    sendMes.FunctionNo = ASM970.Lib.RemoteTransObject.FunctionNumber.ChgPlayBackSync;
                    sendMes.OnOff = false;
                    sendMes.MonitorWindowNumber = this.MonitorWindowNumber;
                    this.mc.sendmessage( sendMes );
                    sendMes = null;
                }
            }
            else // パラメータがおかしい
            {
                OutputLog.OutputLog( "[Error]SyncPlay:Invalid Param", LogLevel.Error );
                return;
            }
        }

        /// <summary>
        /// Sets OnRecordStatusEnable to 0 on every view in both sync lists. The lists are read
        /// before they are cleared because they are the only record of which views to stop. The
        /// sync connection state is then reset to NDR.
        /// </summary>
        private void opeSyncPlayStop()
        {
            OutputLog.OutputLog( "[CALL]opeSyncPlayStop", LogLevel.Console );
            int targetView;
            for ( int i = 0; i < this.OnSyncPlayViewList.Count; i++ )
            {
                targetView = this.OnSyncPlayViewList[i];
                this.UserViewCtrls[targetView].OnRecordStatusEnable = 0;    // データ取得を停止
            }
            for ( int i = 0; i < this.SyncPlayReadyViewList.Count; i++ )
            {
                targetView = this.SyncPlayReadyViewList[i];
                this.UserViewCtrls[targetView].OnRecordStatusEnable = 0;    // データ取得を停止
            }
            this.nextDateDic.Clear();
            this.OnSyncPlayViewList.Clear();
            this.SyncPlayReadyViewList.Clear();

            nSyncConnectState = SyncConnectState.NDR;
        }

        /// <summary>
        /// Shows motion-detection results. Only channel 0 is handled. Each det entry is one
        /// detection area: "TRUE" raises area alarmNo + 1, and any other value cancels it. For
        /// example, {"FALSE","TRUE"} cancels area 1 and raises area 2.
        /// </summary>
        private void CgiDecoder_AVMDInfoEvent( object sender, clsAVMDInfo AVMDInfo )
        {
            OutputLog.OutputLog( "[EVENT]CgiDecoder_AVMDInfoEvent", LogLevel.Console );
            if ( AVMDInfo.chnl == 0 ) // チャンネルが違う場合は無視
            {
                for ( int alarmNo = 0; alarmNo < AVMDInfo.det.Length; alarmNo++ )
                {
                    Action dispatcherAction = null;
                    OperationCode operation = OperationCode.Cancel;
                    if ( AVMDInfo.det[alarmNo].Equals( "TRUE" ) )
                    {
                        operation = OperationCode.Alarm;
                    }
                    if ( this.UserViewCtrls[AVMDInfo.chnl].Dispatcher.CheckAccess() )
                    {
                        this.UserViewCtrls[AVMDInfo.chnl].SetIntelligentView( alarmNo + 1, operation );
                    }
                    else
                    {
                        if ( dispatcherAction == null )
                        {
                            // The lambda captures the shared loop variable alarmNo. Invoke is
                            // synchronous, so the lambda reads alarmNo before the loop advances
                            // it.
                            dispatcherAction = () =>
                            {
                                this.UserViewCtrls[AVMDInfo.chnl].SetIntelligentView( alarmNo + 1, operation );
                            };
                        }
                        this.UserViewCtrls[AVMDInfo.chnl].Dispatcher.Invoke( dispatcherAction );
                    }
                }
            }
        }

        /// <summary>
        /// Runs MonitorOff on the UI thread, calling it directly when already there.
        /// </summary>
        private void CgiDecoder_MonitorOffEvent( object sender, List<int> OffMonList )
        {
            OutputLog.OutputLog( "[EVENT]CgiDecoder_MonitorOffEvent", LogLevel.Console );
            if ( this.Dispatcher.CheckAccess() )
            {
                MonitorOff( OffMonList );
            }
            else
            {
                Action MonitorOffAction = () =>
                {
                    MonitorOff( OffMonList );
                };
                this.Dispatcher.Invoke( MonitorOffAction );
            }
        }

        /// <summary>
        /// Blanks each listed monitor. A connected live view is stopped and its HDR connection
        /// dropped. A connected playback view returns to preview and closes or detaches its
        /// connection. Every listed monitor, connected or not, ends with a cleared image and
        /// blackPicture set.
        /// </summary>
        private void MonitorOff( List<int> OffMonList )
        {
            OutputLog.OutputLog( "[Call]MonitorOff", LogLevel.Console );
            int Status = 0;
            foreach ( int monId in OffMonList )
            {
                if ( this.UserViewCtrls[monId].ConnectFlg )
                {
                    if ( this.UserViewCtrls[monId].getPlayIconState == (int)VideoStatus.PREVIEW ) // 停止時
                    {
                        this.opeAudioStop( monId );
                        // ConnectFlg is cleared only when PlayControl returns 0. A non-zero status
                        // leaves the view marked as connected.
                        Status = this.UserViewCtrls[monId].PlayControl( 1, 1, 0 );
                        if ( Status == 0 )
                        {
                            OutputLog.OutputLog( "MonitorOff:viewNum[" + monId.ToString() + "] DisConnectHDR()", LogLevel.Console );
                            DisConnectHDR( monId );
                            this.UserViewCtrls[monId].ConnectFlg = false;
                        }
                        else
                        {
                            // The error code is built by integer arithmetic on Status. Example:
                            // 20000123 gives 2 * 1000 + 123 = 2123.
                            Int64 result = Status / 10000000 * 1000 + Status % 1000;
                            OutputLog.OutputLog( "MonitorOff:viewNum[" + monId.ToString() + "] PlayControl Error err=" + result.ToString(), LogLevel.Console );
                            // On PARAMETER_ERROR the view is prepared for a retry. The background
                            // worker is started only if it is not already running.
                            if ( result == (Int64)MpegDll.PARAMETER_ERROR )
                            {
                                // WindowToに失敗しないように ViewPSAPISet.IPAddressをクリアする
                                this.UserViewCtrls[monId].ViewPSAPISet.IPAddress = null;
                                // Authエラー時は、絶対にリトライする
                                if ( !this.UserViewCtrls[monId].bgwIsBusy )
                                {
                                    this.UserViewCtrls[monId].bgw_start();
                                }
                                this.UserViewCtrls[monId].NowSetting = false;
                                OutputLog.OutputLog( "MonitorOff:viewNum[" + monId.ToString() + "] ForceBlack Video. bgw_start()", LogLevel.Console );
                            }
                        }
                    }
                    else // 再生時
                    {
                        // The playback view returns to preview and its icon is reset, whether or
                        // not PlayControl succeeds.
                        Status = this.UserViewCtrls[monId].PlayControl( (int)VideoStatus.PREVIEW, VideoSpeedDef.SPEED_NORMAL, 0 );
                        this.UserViewCtrls[monId].setPlayIconState( (int)VideoStatus.PREVIEW, 0 );

                        if ( Status == 0 )
                        {
                            this.UserViewCtrls[monId].ConnectFlg = false;

                            this.UserViewCtrls[monId].playTimerEnabled( false );
                            // The sync-mark branch uses the same shared-connection counting as
                            // opeStopDispView. It also hides the mark and resets HttpTimeout,
                            // SkipRecordGap and OnRecordStatusEnable, which the other branch
                            // leaves alone.
                            if ( this.UserViewCtrls[monId].getSyncMarkVisible == Visibility.Visible )         // 再生予約状態なら切断
                            {
                                this.UserViewCtrls[monId].setSyncMarkVisible( Visibility.Hidden );
                                String strIPAddr = this.UserViewCtrls[monId].IPAddr;

                                if ( SyncPlayManageIPAddr.ContainsKey( strIPAddr ) )
                                {
                                    if ( SyncPlayManageIPAddr[strIPAddr] > 0 )
                                    {
                                        this.UserViewCtrls[monId].DisConnect();
                                        SyncPlayManageIPAddr[strIPAddr]--;
                                    }
                                    else
                                    {
                                        this.UserViewCtrls[monId].Close();
                                        SyncPlayManageIPAddr.Remove( strIPAddr );
                                    }
                                }
                                else
                                {
                                    this.UserViewCtrls[monId].Close();
                                }
                                this.UserViewCtrls[monId].HttpTimeout = 5;
                                this.UserViewCtrls[monId].SkipRecordGap = 1;
                                this.UserViewCtrls[monId].OnRecordStatusEnable = 0;
                            }
                            else                                                                        // それ以外なら切断
                            {
                                this.UserViewCtrls[monId].Close();
                            }
                        }
                    }
                }
                this.UserViewCtrls[monId].ClearImage();
                this.UserViewCtrls[monId].blackPicture = true;
            }
        }

        /// <summary>
        /// Runs opeAudio on the UI thread, calling it directly when already there.
        /// </summary>
        private void CgiDecoder_AudioEvent( object sender, clsAudio AudioInfo )
        {
            OutputLog.OutputLog( "[EVENT]CgiDecoder_AudioEvent", LogLevel.Console );
            if ( this.Dispatcher.CheckAccess() )
            {
                this.opeAudio( AudioInfo );
            }
            else
            {
                Action audioAction = () =>
                {
                    this.opeAudio( AudioInfo );
                };
                this.Dispatcher.Invoke( audioAction );
            }
        }

        /// <summary>
        /// Handles audio receive for channel 0 only. "start" affects only a visible view: it hides
        /// the error icon, and when the audio button mark is shown it also unmutes and shows the
        /// overlay icon. "stop" mutes and hides the icon only if the button mark is shown and the
        /// view is not already muted. The error icon is hidden in every "stop" case.
        /// </summary>
        private void opeAudio( clsAudio AudioInfo )
        {
            OutputLog.OutputLog( "[Call]opeAudio", LogLevel.Console );
            if ( AudioInfo.chnl == 0 )
            {
                if ( AudioInfo.AudioOnOff.Equals( "start" ) ) // 音声受信開始
                {
                    if ( this.UserViewCtrls[AudioInfo.chnl].IsVisible )
                    {
                        // エラーアイコン非表示
                        if ( this.UserViewCtrls[AudioInfo.chnl].AudioRcvErrorMarkVisible == Visibility.Visible )
                        {
                            this.UserViewCtrls[AudioInfo.chnl].AudioRcvErrorMarkVisible = Visibility.Hidden;
                        }

                        if ( this.Btn_AudioRcvMarkVisible == Visibility.Visible )
                        {
                            // 音声も聞く
                            this.UserViewCtrls[AudioInfo.chnl].AudioRcvMute = 0;
                            // オーバーレイにアイコン表示
                            this.UserViewCtrls[AudioInfo.chnl].AudioRcvMarkVisible = Visibility.Visible;
                            return;
                        }
                    }
                }
                else if ( AudioInfo.AudioOnOff.Equals( "stop" ) ) // 音声受信停止
                {
                    if ( this.Btn_AudioRcvMarkVisible == Visibility.Visible )
                    {
                        if ( this.UserViewCtrls[AudioInfo.chnl].AudioRcvMute != 1 )
                        {
                            // 音声をミュート
                            this.UserViewCtrls[AudioInfo.chnl].AudioRcvMute = 1;
                            // オーバーレイにアイコン非表示
                            this.UserViewCtrls[AudioInfo.chnl].AudioRcvMarkVisible = Visibility.Hidden;
                        }
                    }
                    // エラーアイコン非表示
                    if ( this.UserViewCtrls[AudioInfo.chnl].AudioRcvErrorMarkVisible == Visibility.Visible )
                    {
                        this.UserViewCtrls[AudioInfo.chnl].AudioRcvErrorMarkVisible = Visibility.Hidden;
                    }
                }
                else
                {
                    OutputLog.OutputLog( "[Error]Recieved command is Undefine.", LogLevel.Console );
                    return;
                }
            }
            else
            {
                OutputLog.OutputLog( "[Error]The channel outside the range is specified. ", LogLevel.Console );
                return;
            }
        }

        /// <summary>
        /// Forwards an error message from the CGI side, stamped with this window's
        /// MonitorWindowNumber. Setting sendMes to null only clears the local parameter.
        /// </summary>
        private void CGI_ErrorEvent( object sender, ASM970.Lib.RemoteTransObject.EventObj sendMes )
        {
            OutputLog.OutputLog( "[EVENT]CGI_ErrorEvent", LogLevel.Console );
            sendMes.MonitorWindowNumber = this.MonitorWindowNumber;
            this.mc.sendmessage( sendMes );
            sendMes = null;
        }
    }
}
