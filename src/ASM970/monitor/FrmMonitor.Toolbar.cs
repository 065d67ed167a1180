/*
 * Handles the monitor window's view events and toolbar buttons. Record status events from the
 * views sort view numbers into two lists and keep a next date per view; once no view is left in
 * the on-sync list, every ready view is sent to one shared start time. Selection notices recolor
 * the views and set NowSelectViewNum, which the zoom, audio send and snapshot handlers then act
 * on. Most other buttons only build an EventObj and hand it to mc.sendmessage. Recorder XML
 * strings are parsed into the main-recorder map and the redundancy status table, keyed by address
 * and port or by unit.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

using ASM970.Lib.Common;
using ASM970.Lib.ipropsapi;
using ASM970.Lib.RemoteTransObject;
using ASM970.Lib.WriteLog;
using Microsoft.Win32;
using ASM970.monitor.ImageWindow;
using System.Xml.Linq;

namespace ASM970.monitor
{
    public partial class FrmMonitor : System.Windows.Window
    {
        /// <summary>
        /// Keeps each reporting view in one of two lists: OnSyncPlayViewList for views with no
        /// recording or already started, and SyncPlayReadyViewList for views reporting real-time
        /// recording that wait for the shared start. A synchronized start happens only in the
        /// real-time branch and only while OnSyncPlayViewList is empty. So a single view reporting
        /// no recording holds back every other view until it, too, reports real-time recording.
        /// </summary>
        private void View_MyUserRecordStates( object sender , OnRecordStatusArg data )
        {
            // Events from a sender that is not a UserView are ignored without logging.
            UserView view = sender as UserView;
            if ( view != null )
            {
                OutputLog.OutputLog( "[Call]View_MyUserRecordStates viewNum[" + view.viewNum.ToString() + "] data.recType[" + data.recType.ToString() + "] data.timeDate[" + data.timeDate + "] data.nextRecTime[" + data.nextRecTime + "]", LogLevel.DEBUG );
                switch ( data.recType )
                {
                    // A view without recording is counted as on-sync and its next date is dropped.
                    // It takes no part in picking the start date but keeps OnSyncPlayViewList
                    // non-empty.
                    case PlayBackControl.REC_MODE_NO_REC: //録画なし
                        if ( SyncPlayReadyViewList.Contains( view.viewNum ) )
                        {
                            SyncPlayReadyViewList.Remove( view.viewNum );
                            OutputLog.OutputLog( "Remove viewNum[" + view.viewNum.ToString() + "] from SyncPlayReadyViewList", LogLevel.DEBUG );
                        }

                        if ( !OnSyncPlayViewList.Contains( view.viewNum ) )
                        {
                            OnSyncPlayViewList.Add( view.viewNum );
                            OutputLog.OutputLog( "Add viewNum[" + view.viewNum.ToString() + "] to OnSyncPlayViewList", LogLevel.DEBUG );
                        }

                        if ( nextDateDic.ContainsKey( view.viewNum ) )
                        {
                            nextDateDic.Remove( view.viewNum );
                        }
                        break;
                    case PlayBackControl.REC_MODE_REALTIME: //リアルタイム
                        int playIconState = view.getPlayIconState;
                        //次のレコーディング開始日時次のレコーディング開始時刻をセット
                        if ( nextDateDic.ContainsKey( view.viewNum ) )
                        {
                            // A stored entry is kept only while the recorder keeps sending a
                            // non-empty date. An empty date (the else branch below) removes it,
                            // and a stored value that no longer parses is removed as well.
                            string storedDate = nextDateDic[view.viewNum];
                            if (!string.IsNullOrEmpty(data.nextRecTime))
                            {
#region [Debug]
OutputLog.OutputLog("###nextRecTime: exist", LogLevel.DEBUG);
#endregion
                                DateTime storedTime;
                                DateTime receivedTime;
                                if ( DateTime.TryParse( storedDate, out storedTime ) )
                                {
#region [Debug]
OutputLog.OutputLog("###DateTime.TryParse(RegistDate, out dtRegist) TRUE", LogLevel.DEBUG);
#endregion
                                    // The date from the recorder only replaces the stored one when
                                    // it is earlier for the forward states PLAY or FF, or later for
                                    // the reverse states REWSTEP or REW; any other state leaves the
                                    // stored date as it is.
                                    if ( DateTime.TryParse( data.nextRecTime, out receivedTime ) )
                                    {
                                        // The play state is read from the view that raised the event
                                        // and is used for every comparison, including the pick
                                        // across all views below.
                                        if ( playIconState == (int)VideoStatus.PLAY || playIconState == (int)VideoStatus.FF )
                                        {
                                            // With a stored 10:05 and a received 10:00, PLAY or FF
                                            // stores 10:00. With REW or REWSTEP the received date
                                            // must be later, so 10:05 stays.
                                            if ( storedTime > receivedTime )
                                            {
                                                nextDateDic[view.viewNum] = data.nextRecTime;
                                                OutputLog.OutputLog("[View_MyUserRecordStaes]viewNum:" + view.viewNum.ToString() + " Update NextDate:" + data.nextRecTime, LogLevel.DEBUG);
                                            }
                                        }
                                        else if ( playIconState == (int)VideoStatus.REWSTEP || playIconState == (int)VideoStatus.REW )
                                        {
                                            if ( receivedTime > storedTime )
                                            {
                                                nextDateDic[view.viewNum] = data.nextRecTime;
                                                OutputLog.OutputLog("[View_MyUserRecordStaes]viewNum:" + view.viewNum.ToString() + " Update NextDate:" + data.nextRecTime, LogLevel.DEBUG);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // After removal, the next event with a date for this view
                                    // takes the no-entry branch and stores that date without
                                    // comparison.
                                    OutputLog.OutputLog("[Error View_MyUserRecordStaes]viewNum:" + view.viewNum.ToString() + " RegistDate is not DateTime!!", LogLevel.ERROR);
                                    nextDateDic.Remove(view.viewNum);
                                    OutputLog.OutputLog("[View_MyUserRecordStaes]viewNum:" + view.viewNum.ToString() + " Remove RegistDate", LogLevel.DEBUG);
                                }
                            }
                            else
                            {
                                nextDateDic.Remove(view.viewNum);
                                OutputLog.OutputLog("[View_MyUserRecordStaes]viewNum:" + view.viewNum.ToString() + " Remove RegistDate", LogLevel.DEBUG);
                            }
                        }
                        else
                        {
                            // With no entry yet, the first non-empty date is stored as received,
                            // without checking that it parses; the pick below copes with
                            // unparseable values.
                            if ( !string.IsNullOrEmpty( data.nextRecTime ) )
                            {
                                nextDateDic[view.viewNum] = data.nextRecTime;
                                OutputLog.OutputLog("[View_MyUserRecordStaes]viewNum:" + view.viewNum.ToString() + " Add NextDate:" + data.nextRecTime, LogLevel.DEBUG);
                            }
                        }

                        // Moves the view from on-sync to ready. The Contains checks keep each
                        // number at most once in each list when the same status repeats.
                        if ( OnSyncPlayViewList.Contains( view.viewNum ) )
                        {
                            OnSyncPlayViewList.Remove( view.viewNum );
                            OutputLog.OutputLog( "Remove viewNum[" + view.viewNum.ToString() + "] from OnSyncPlayList", LogLevel.DEBUG );
                        }
                        if ( !SyncPlayReadyViewList.Contains( view.viewNum ) )
                        {
                            SyncPlayReadyViewList.Add( view.viewNum );
                            OutputLog.OutputLog( "Add viewNum[" + view.viewNum.ToString() + "] to SyncPlayReadyList", LogLevel.DEBUG );
                        }

                        // The start runs only once every view in OnSyncPlayViewList has moved to
                        // ready, and the event just handled may have been the last one to move.
                        if ( OnSyncPlayViewList.Count == 0 )
                        {
                            string startDate = null;
                            DateTime candidateTime;
                            DateTime startTime;

                            // Picks one start date from every stored next date: the earliest for
                            // the forward states PLAY or FF, the latest for the reverse states
                            // REWSTEP or REW. With stored dates 10:00 and 10:05 the result is
                            // 10:00 in PLAY, and 10:05 in REWSTEP.
                            foreach ( string candidateDate in nextDateDic.Values )
                            {
                                // The first value becomes the pick without parsing. A later
                                // parseable value replaces an unparseable pick, and two
                                // unparseable values in a row reset the pick to null so the next
                                // value starts over. With "x" then "10:00", the pick is "x" until
                                // "10:00" parses and takes its place. In a play state other than
                                // the four named ones, the pick stays at the first parseable
                                // value.
                                if ( string.IsNullOrEmpty( startDate ) )
                                {
                                    startDate = candidateDate;
                                }
                                else if ( DateTime.TryParse( candidateDate, out candidateTime ) )
                                {
                                    if ( DateTime.TryParse( startDate, out startTime ) )
                                    {
                                        if ( playIconState == (int)VideoStatus.PLAY || playIconState == (int)VideoStatus.FF )
                                        {
                                            if ( startTime > candidateTime )
                                            {
                                                startDate = candidateDate;
                                            }
                                        }
                                        else if ( playIconState == (int)VideoStatus.REWSTEP || playIconState == (int)VideoStatus.REW )
                                        {
                                            if ( candidateTime > startTime )
                                            {
                                                startDate = candidateDate;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        startDate = candidateDate;
                                    }
                                }
                                else if ( !DateTime.TryParse( startDate, out startTime ) )
                                {
                                    startDate = null;
                                }
                            }

                            // If no value survived, the ready views stay in SyncPlayReadyViewList
                            // and wait for a later event.
                            if ( !string.IsNullOrEmpty( startDate ) )
                            {
                                // Each ready view is sent to the picked time with REC_SPEED_STOP
                                // and moved to OnSyncPlayViewList. Taking index 0 and removing it
                                // drains the list. Each ready number is used directly as an index
                                // into UserViewCtrls. Afterwards OnSyncPlayViewList holds exactly
                                // the views just started, so the next start waits until all of
                                // them report real-time recording again.
                                while ( SyncPlayReadyViewList.Count > 0 )
                                {
                                    int tmpViewNum = SyncPlayReadyViewList[0];
                                    UserViewCtrls[tmpViewNum].PlayControlByTime( startDate, PlayBackControl.REC_SPEED_STOP );
                                    SyncPlayReadyViewList.Remove( tmpViewNum );
                                    OutputLog.OutputLog( "Remove viewNum[" + tmpViewNum.ToString() + "] from SyncPlayReadyList", LogLevel.DEBUG );
                                    OnSyncPlayViewList.Add( tmpViewNum );
                                    OutputLog.OutputLog( "Add viewNum[" + tmpViewNum.ToString() + "] to OnSyncPlayList", LogLevel.DEBUG );
                                }

                            }
                        }
                        break;
                    // Unknown record types only log an error; the lists and stored dates stay
                    // unchanged.
                    default:
                        OutputLog.OutputLog( "[Error]data.recType-Undefined!!", LogLevel.ERROR );
                        break;
                }
            }
        }
        /// <summary>
        /// Applies one select or normal notice to the view grid. SelectState 0 and 1 are the plain
        /// unselected and selected states, shown by a gray or an orange information bar. States 2
        /// and 3 are the unselected and selected PTZ close states, which change only the state
        /// value and never the bar colors. A view index at or beyond MAX_COUNT_VIEW clears every
        /// selection instead.
        /// </summary>
        private void opeMonitorSelectAction(int nMonitorSelectNo, int nMonitorSelectSta )
        {
            // A pending notice timer is stopped first, even when the arguments below turn out to
            // be -1.
            if ( flgNoticeMonSelect == true )
            {
                flgNoticeMonSelect = false;
                NoticeMonitorTimer.Stop();
            }

            // A -1 in either argument leaves every view and NowSelectViewNum unchanged.
            if ((nMonitorSelectNo != -1) && (nMonitorSelectSta != -1))
            {
                //サイズ変更していない場合
                if ( nMonitorSelectNo < MAX_COUNT_VIEW ) //フェイスの場合でも個別のViewを選択する動作
                {
                    for ( int i = 0; i < MAX_COUNT_VIEW; i++ )
                    {
                        if ( i == nMonitorSelectNo )
                        {
                            // Selecting the target: state 0 or 1 becomes 1 with the orange bar and
                            // highlighted font, and state 2 or 3 becomes 3.
                            if ( nMonitorSelectSta == CommonTransObject.MONITOR_SELECT )
                            {
                                switch ( UserViewCtrls[i].SelectState )
                                {
                                    case 0: //通常
                                        UserViewCtrls[i].InformationBarColorChange( "#FFFF7C00" );
                                        UserViewCtrls[i].InformationFontColorChange( true );
                                        UserViewCtrls[i].SelectState = 1;
                                        break;
                                    case 1: //通常選択
                                        UserViewCtrls[i].InformationBarColorChange( "#FFFF7C00" );
                                        UserViewCtrls[i].InformationFontColorChange( true );
                                        UserViewCtrls[i].SelectState = 1;
                                        break;
                                    case 2: //PTZクロース通常
                                        UserViewCtrls[i].SelectState = 3;
                                        break;
                                    case 3: //PTZクロース通常選択
                                        UserViewCtrls[i].SelectState = 3;
                                        break;
                                    default:
                                        break;
                                }
                                // The snapshot button follows the connection state of the newly
                                // selected view.
                                if ( UserViewCtrls[nMonitorSelectNo].ConnectFlg==true )
                                {
                                    Btn_SnapshotIsEnable = true;
                                }
                                else
                                {
                                    Btn_SnapshotIsEnable = false;
                                }
                                // An open fisheye window is closed on every new selection.
                                // SelectAreaFrameDispCheck and NotifyFisheyeCropState run only
                                // after NowSelectViewNum already holds the new view.
                                NowSelectViewNum = nMonitorSelectNo;
                                if (fisheyeControl != null && fisheyeControl.Visible)
                                {
                                    fisheyeControl.Close();
                                }
                                SelectAreaFrameDispCheck();
                                NotifyFisheyeCropState();
                            }
                            else if ( nMonitorSelectSta == CommonTransObject.MONITOR_NORMAL )
                            {
                                switch ( UserViewCtrls[i].SelectState )
                                {
                                    case 0: //通常
                                        UserViewCtrls[i].InformationBarColorChange( "#FF808080" );
                                        UserViewCtrls[i].InformationFontColorChange( false );
                                        UserViewCtrls[i].SelectState = 0;
                                        break;
                                    case 1: //通常選択
                                        UserViewCtrls[i].InformationBarColorChange( "#FF808080" );
                                        UserViewCtrls[i].InformationFontColorChange( false );
                                        UserViewCtrls[i].SelectState = 0;
                                        break;
                                    case 2: //PTZクロース通常
                                        UserViewCtrls[i].SelectState = 2;
                                        break;
                                    case 3: //PTZクロース通常選択
                                        UserViewCtrls[i].SelectState = 2;
                                        break;
                                    default:
                                        break;
                                }
                                UserViewCtrls[i].QuadPTZSelectAreaVisible = false;
                            }
                        }
                        else
                        {
                            // When another view is being selected, every non-target view drops to
                            // its unselected state (1 to 0 with the gray bar, 3 to 2). This keeps
                            // at most one view selected among the first MAX_COUNT_VIEW.
                            if ( nMonitorSelectSta == CommonTransObject.MONITOR_SELECT )
                            {
                                switch ( UserViewCtrls[i].SelectState )
                                {
                                    case 0: //通常
                                        UserViewCtrls[i].SelectState = 0;
                                        break;
                                    case 1: //通常選択
                                        UserViewCtrls[i].InformationBarColorChange( "#FF808080" );
                                        UserViewCtrls[i].InformationFontColorChange( false );
                                        UserViewCtrls[i].SelectState = 0;
                                        break;
                                    case 2: //PTZクロース通常
                                        UserViewCtrls[i].SelectState = 2;
                                        break;
                                    case 3: //PTZクロース通常選択
                                        UserViewCtrls[i].SelectState = 2;
                                        break;
                                    default:
                                        break;
                                }
                                UserViewCtrls[i].QuadPTZSelectAreaVisible = false;
                            }
                            else if ( nMonitorSelectSta == CommonTransObject.MONITOR_NORMAL )
                            {

                                // A normal notice for the target leaves the other views' states as
                                // they are and only hides their select areas.
                                switch ( UserViewCtrls[i].SelectState )
                                {
                                    case 0: //通常
                                        UserViewCtrls[i].SelectState = 0;
                                        break;
                                    case 1: //通常選択
                                        UserViewCtrls[i].SelectState = 1;
                                        break;
                                    case 2: //PTZクロース通常
                                        UserViewCtrls[i].SelectState = 2;
                                        break;
                                    case 3: //PTZクロース通常選択
                                        UserViewCtrls[i].SelectState = 3;
                                        break;
                                    default:
                                        break;
                                }
                                UserViewCtrls[i].QuadPTZSelectAreaVisible = false;
                            }
                        }
                    }
                    nMonitorSelectNo = -1;
                    nMonitorSelectSta = -1;
                    flgNoticeMonSelect = false;

                }
                //サイズ変更している場合
                else
                {
                    // An index at or beyond MAX_COUNT_VIEW deselects all views the same way,
                    // whatever the select or normal value. It also sets NowSelectViewNum to -1, so
                    // the toolbar zoom and snapshot handlers do nothing until a new selection
                    // arrives.
                    for ( int i = 0; i < MAX_COUNT_VIEW; i++ )
                    {
                        switch ( UserViewCtrls[i].SelectState )
                        {
                            case 0: //通常
                                break;
                            case 1: //通常選択
                                UserViewCtrls[i].InformationBarColorChange( "#FF808080" );
                                UserViewCtrls[i].InformationFontColorChange( false );
                                UserViewCtrls[i].SelectState = 0;
                                break;
                            case 2: //PTZクロース通常
                                break;
                            case 3: //PTZクロース通常選択
                                UserViewCtrls[i].SelectState = 2;
                                break;
                            default:
                                break;
                        }
                    }
                    NowSelectViewNum = -1;
                    nMonitorSelectNo = -1;
                    nMonitorSelectSta = -1;
                    flgNoticeMonSelect = false;
                }
            }
        }

        /// <summary>
        /// Unsubscribes both handlers that SplitScreen_Click attached, so a closed style window no
        /// longer calls into this form.
        /// </summary>
        private void msw_onCloseWindow( object sender, EventArgs e )
        {

            ASM970.control.GUI.LPanel.MonitorStyleWindow mWindow = sender as ASM970.control.GUI.LPanel.MonitorStyleWindow;
            if ( mWindow != null )
            {
                mWindow.onMonitorDivided -= msw_onMonitorDivided;
                mWindow.onCloseWindow -= msw_onCloseWindow;
                mWindow = null;
            }
            e = null;
        }
        /// <summary>
        /// Records the division choice in the operation log, then sends mc a MonitorDivNotice
        /// carrying the window's monitor number and style. A failure while logging is swallowed, so
        /// the notice is still sent. Divisions on device types other than MONITOR are not logged
        /// but are still sent.
        /// </summary>
        private void msw_onMonitorDivided( object sender, RoutedEventArgs e )
        {
            ASM970.control.GUI.LPanel.MonitorStyleWindow mWindow = sender as ASM970.control.GUI.LPanel.MonitorStyleWindow;
            if ( mWindow != null )
            {
                //operetionLog
                try
                {
                    if ( mWindow.GetDeviceType() == ASM970.control.GUI.LPanel.MonDevice.MONITOR )
                    {
                        string tmpParam = mWindow.MonitorNumber.ToString();
                        // Monitor 4 gets a letter for its style: style 0 gives "4A" and style 2
                        // gives "4C". A style outside 0 to 3, or any other monitor, logs only the
                        // number.
                        if ( mWindow.MonitorNumber == 4 )
                        {
                            switch ( mWindow.MonitorStyle )
                            {
                                case 0:
                                    tmpParam += "A";
                                    break;
                                case 1:
                                    tmpParam += "B";
                                    break;
                                case 2:
                                    tmpParam += "C";
                                    break;
                                case 3:
                                    tmpParam += "D";
                                    break;
                                default:
                                    break;
                            }
                        }
                        ASM970.Lib.OperationLog.clsMonOpeLog.Mon.Menu.Write( ASM970.Lib.OperationLog.clsMonOpeLog.Mon.Menu.OpeType.DIVIDED, false, tmpParam );
                    }
                }
                catch
                {
                }

                EventObj tmpEvt;
                tmpEvt = new EventObj();
                tmpEvt.FunctionNo = (int)DelegateType.MonitorDivNotice;
                tmpEvt.MonDivNotice = new clsMonitorDivNotification();
                tmpEvt.MonDivNotice.MonitorDivID = mWindow.MonitorNumber;
                tmpEvt.MonDivNotice.MonitorDispPattern = mWindow.MonitorStyle;
                tmpEvt.MonitorWindowNumber = this.MonitorWindowNumber;
                mc.sendmessage( tmpEvt );
                tmpEvt = null;
            }
        }
        /// <summary>
        /// Each click opens a new style window at this window's top-left corner, with the divide
        /// and close handlers attached; msw_onCloseWindow detaches them again.
        /// </summary>
        private void SplitScreen_Click( object sender, RoutedEventArgs e )
        {
            ASM970.control.GUI.LPanel.MonitorStyleWindow mWindow = new ASM970.control.GUI.LPanel.MonitorStyleWindow();
            mWindow.onMonitorDivided += new RoutedEventHandler( msw_onMonitorDivided );
            mWindow.onCloseWindow += new EventHandler( msw_onCloseWindow );
            Point mWindowPoint = new Point();
            mWindowPoint = Mouse.GetPosition( this );
            mWindowPoint = this.PointToScreen( mWindowPoint );
            mWindow.SelectMonitorID( ASM970.control.GUI.LPanel.MonDevice.MONITOR );
            mWindow.Top = this.Top;
            mWindow.Left = this.Left;
            mWindow.Show();
        }
        private void MaxScreen_Click( object sender, RoutedEventArgs e )
        {
            chgFormSize();
        }
        /// <summary>
        /// Switches size in one direction only. Type 0 acts only while the window is Normal, and
        /// any other type only while it is not, so two calls with the same type switch once. Plain
        /// MaxScreen_Click toggles without this check.
        /// </summary>
        private void MaxScreen_Click_Pre( object sender, RoutedEventArgs e, int type )
        {
            //ウィンドウ表示中に画面サイズ切り替え操作を無視
            if ( type == 0 )
            {
                if ( WindowState == WindowState.Normal )
                {
                    chgFormSize();
                }
            }
            else
            {
                if ( WindowState != WindowState.Normal )
                {
                    chgFormSize();
                }
            }

        }
        /// <summary>
        /// Lock and unlock send the same MonitorLock message to mc and differ only in OnOff. The
        /// OSD and Avmd pairs below follow the same pattern with OsdDispSwitching and
        /// OutputSwitching.
        /// </summary>
        private void MonitorLock_Click( object sender, RoutedEventArgs e )
        {
            EventObj tmpEvt;
            tmpEvt = new EventObj();
            tmpEvt.FunctionNo = (int)DelegateType.MonitorLock;
            tmpEvt.OnOff = true;
            tmpEvt.MonitorWindowNumber = MonitorWindowNumber;
            mc.sendmessage( tmpEvt );
            tmpEvt = null;
        }
        private void MonitorUnLock_Click( object sender, RoutedEventArgs e )
        {
            EventObj tmpEvt;
            tmpEvt = new EventObj();
            tmpEvt.FunctionNo = (int)DelegateType.MonitorLock;
            tmpEvt.OnOff = false;
            tmpEvt.MonitorWindowNumber = MonitorWindowNumber;
            mc.sendmessage( tmpEvt );
            tmpEvt = null;
        }
        private void Osd_on_Click( object sender, RoutedEventArgs e )
        {
            EventObj tmpEvt;
            tmpEvt = new EventObj();
            tmpEvt.FunctionNo = (int)DelegateType.OsdDispSwitching;
            tmpEvt.OnOff = true;
            tmpEvt.MonitorWindowNumber = MonitorWindowNumber;
            mc.sendmessage( tmpEvt );
            tmpEvt = null;
        }
        private void Osd_off_Click( object sender, RoutedEventArgs e )
        {
            EventObj tmpEvt;
            tmpEvt = new EventObj();
            tmpEvt.FunctionNo = (int)DelegateType.OsdDispSwitching;
            tmpEvt.OnOff = false;
            tmpEvt.MonitorWindowNumber = MonitorWindowNumber;
            mc.sendmessage( tmpEvt );
            tmpEvt = null;
        }
        private void Avmd_on_Click( object sender, RoutedEventArgs e )
        {
            EventObj tmpEvt;
            tmpEvt = new EventObj();
            tmpEvt.FunctionNo = (int)DelegateType.OutputSwitching;
            tmpEvt.OnOff = true;
            tmpEvt.MonitorWindowNumber = MonitorWindowNumber;
            mc.sendmessage( tmpEvt );
            tmpEvt = null;
        }
        private void Avmd_off_Click( object sender, RoutedEventArgs e )
        {
            EventObj tmpEvt;
            tmpEvt = new EventObj();
            tmpEvt.FunctionNo = (int)DelegateType.OutputSwitching;
            tmpEvt.OnOff = false;
            tmpEvt.MonitorWindowNumber = MonitorWindowNumber;
            mc.sendmessage( tmpEvt );
            tmpEvt = null;
        }
        /// <summary>
        /// デジタルズームON/OFF
        /// </summary>
        /// <param name="x">1:OFF,2～4:ON</param>
        /// <param name="viewNum">対象カメラ番号</param>
        private void zoom( int x, int viewNum )
        {
            if ( viewNum != -1 )
            {
                if ( UserViewCtrls[viewNum].ConnectFlg == true )
                {
                    if ( UserViewCtrls[viewNum].MaskShow ){
                        return;
                    }
                    // The face-mode check compares NowSelectViewNum, not viewNum, so it depends on
                    // the current selection even when another view index is passed.
                    if ( _isFace && NowSelectViewNum == (int)FaceQuadLocation.Left_Up )
                    {
                        if ( UserViewCtrls[viewNum].IsFaceWorking == false )
                        {
                            UserViewCtrls[viewNum].ClearAllFaceFrame(); //顔枠を解除
                            zoom_sub( x, viewNum );
                        }    
                    }
                    else
                    {
                        zoom_sub( x, viewNum );
                    }
                }
            }
        }
        /// <summary>
        /// The zoom factor is stored times ten, so x = 1 gives 10. While the view's QuadPTZ select
        /// area is shown, only x = 1 is applied and other factors are dropped.
        /// </summary>
        private void zoom_sub( int x, int viewNum ){
            if ( x == 1 || UserViewCtrls[viewNum].QuadPTZSelectAreaVisible == false )
            {
                UserViewCtrls[viewNum].DigitalZoom = x * 10;   //ズーム率
            }
        }
        /// <summary>
        /// Toolbar zoom acts on NowSelectViewNum, so with no selection (-1) nothing happens.
        /// </summary>
        private void zoom( int x )
        {
            zoom( x, NowSelectViewNum );
        }
        private void Zoom_1_Click( object sender, RoutedEventArgs e )
        {
            zoom( (int)ZoomScale.ORIGINAL );
        }
        private void Zoom_2_Click( object sender, RoutedEventArgs e )
        {
            zoom( (int)ZoomScale.DOUBLE );
        }
        private void Zoom_4_Click( object sender, RoutedEventArgs e )
        {
            zoom( (int)ZoomScale.FOURTIMES );
        }
        private void Zoom_8_Click( object sender, RoutedEventArgs e )
        {
            zoom( (int)ZoomScale.EIGHTTIMES );
        }
        /// <summary>
        /// Acts only when view 0 is in a selected state (1 or 3), whatever NowSelectViewNum is. It
        /// then sends AudioOutputMute with OnOff true to mc, and the off handler below sends false
        /// under the same check.
        /// </summary>
        private void Btn_AudioRecive_On_Click( object sender, RoutedEventArgs e )
        {
            if ( ( UserViewCtrls[0].SelectState == 3 ) || ( UserViewCtrls[0].SelectState == 1 ) )
            {
                EventObj tmpEvt;
                tmpEvt = new EventObj();
                tmpEvt.FunctionNo = (int)DelegateType.AudioOutputMute;
                tmpEvt.OnOff = true;
                tmpEvt.MonitorWindowNumber = MonitorWindowNumber;
                mc.sendmessage( tmpEvt );
                tmpEvt = null;
            }
        }
        private void Btn_AudioRecive_Off_Click( object sender, RoutedEventArgs e )
        {
            if ( ( UserViewCtrls[0].SelectState == 3 ) || ( UserViewCtrls[0].SelectState == 1 ) )
            {
                EventObj tmpEvt;
                tmpEvt = new EventObj();
                tmpEvt.FunctionNo = (int)DelegateType.AudioOutputMute;
                tmpEvt.OnOff = false;
                tmpEvt.MonitorWindowNumber = MonitorWindowNumber;
                mc.sendmessage( tmpEvt );
                tmpEvt = null;
            }
        }
        /// <summary>
        /// Audio send starts only when the Left_Up position is selected, its grid cell is visible,
        /// and the device type is DT_PoECAMERA or DT_P1BOX. A shown error mark is hidden before
        /// trying. The send mark appears only when AudioSend returns 0; any other code leaves the
        /// marks unchanged here.
        /// </summary>
        private void Btn_AudioSend_On_Click( object sender, RoutedEventArgs e )
        {
            if ( ( NowSelectViewNum == (int)FaceQuadLocation.Left_Up )
                && ( MonitorGrid.Children[NowSelectViewNum].IsVisible ) )
            {
                //エラーアイコン非表示
                if ( UserViewCtrls[NowSelectViewNum].AudioSndErrorMarkVisible == Visibility.Visible )
                {
                    UserViewCtrls[NowSelectViewNum].AudioSndErrorMarkVisible = Visibility.Hidden;
                }
                if ( UserViewCtrls[NowSelectViewNum].DeviceType == CommonTransObject.DT_PoECAMERA || UserViewCtrls[NowSelectViewNum].DeviceType == CommonTransObject.DT_P1BOX )
                {
                    //音声送信実施
                    int ErrCode = UserViewCtrls[NowSelectViewNum].AudioSend( TransmitState.On );
                    if ( ErrCode == 0 )
                    {
                        UserViewCtrls[NowSelectViewNum].AudioSndMarkVisible = Visibility.Visible;
                    }
                }
            }
        }
        /// <summary>
        /// Mirrors the on handler but checks the view control's own visibility instead of the grid
        /// child's. It hides the send mark only when AudioSend returns 0.
        /// </summary>
        private void Btn_AudioSend_Off_Click( object sender, RoutedEventArgs e )
        {
            if ( ( NowSelectViewNum == (int)FaceQuadLocation.Left_Up ) && ( UserViewCtrls[NowSelectViewNum].IsVisible ) )
            {
                //エラーアイコン非表示
                if ( UserViewCtrls[NowSelectViewNum].AudioSndErrorMarkVisible == Visibility.Visible )
                {
                    UserViewCtrls[NowSelectViewNum].AudioSndErrorMarkVisible = Visibility.Hidden;
                }
                if ( UserViewCtrls[NowSelectViewNum].DeviceType == CommonTransObject.DT_PoECAMERA || UserViewCtrls[NowSelectViewNum].DeviceType == CommonTransObject.DT_P1BOX )
                {
                    //音声送信実施
                    int ErrCode = UserViewCtrls[NowSelectViewNum].AudioSend( TransmitState.Off );
                    if ( ErrCode == 0 )
                    {
                        UserViewCtrls[NowSelectViewNum].AudioSndMarkVisible = Visibility.Hidden;
                    }
                }
            }
        }
        /// <summary>
        /// Nothing is sent while mc is null; otherwise the logout request carries EndReason.LOGOUT.
        /// </summary>
        private void BtnLogout_Click(object sender, RoutedEventArgs e)
        {
            if (mc != null)
            {
                EventObj tmpEvt = new EventObj();
                tmpEvt.FunctionNo = (int)DelegateType.Logout;
                tmpEvt.MonitorWindowNumber = MonitorWindowNumber;
                tmpEvt.EndFromMonitor = EndReason.LOGOUT;
                mc.sendmessage( tmpEvt );
                tmpEvt = null;
            }
        }

        /// <summary>
        /// Saves the selected view's current image; without a selection (-1) no dialog opens. The
        /// suggested name is the local time as a 14-digit invariant-culture stamp followed by .jpg.
        /// </summary>
        private void BtnSnapShot_Click( object sender, RoutedEventArgs e )
        {
            if ( NowSelectViewNum != -1 )
            {
                System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                // The filter order fixes FilterIndex, which is 1-based: JPEG is 1 and bitmap is 2.
                saveFileDialog.Filter = "JPEG (*.JPG,*.JPEG,*.JPE,*.JFIF)|*.JPG;*.JPEG;*.JPE;*.JFIF|Bitmap Image(*.BMP)|*.BMP";
                saveFileDialog.FileName = DateTime.Now.ToString("yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture) + ".jpg";
                // With AddExtension off, the dialog returns the name as typed, and the extension
                // is fitted to the chosen filter below.
                saveFileDialog.AddExtension = false;

                if ( saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK )
                {
                    string tmpFileName = saveFileDialog.FileName;
                    string tmpExt = Path.GetExtension( tmpFileName );
                    // Any index other than 1 is treated as bitmap.
                    int tmpIdx = saveFileDialog.FilterIndex;

                    if ( tmpIdx == 1 ) //JPEG
                    {
                        // With no extension, .jpg is appended. Any listed JPEG spelling is kept,
                        // and anything else is replaced, so "shot.png" becomes "shot.jpg". The
                        // match is case-sensitive and lists only all-upper and all-lower forms, so
                        // "shot.Jpg" also becomes "shot.jpg".
                        if ( string.IsNullOrEmpty( tmpExt ) )
                        {
                            //拡張子を付加
                            tmpFileName += ".jpg";
                        }
                        else
                        {
                            switch ( tmpExt ) //拡張子
                            {
                                case ".JPG":
                                case ".JPEG":
                                case ".JPE":
                                case ".JFIF":
                                case ".jpg":
                                case ".jpeg":
                                case ".jpe":
                                case ".jfif":
                                    break; //デフォルトのフィルタリングとのこと
                                default: //拡張子が違う場合
                                    tmpFileName = Path.ChangeExtension( tmpFileName, ".jpg" );
                                    break;
                            }
                        }

                        UserViewCtrls[NowSelectViewNum].SaveJpegImage( tmpFileName );
                        OutputLog.OutputLog( "MonitorWindow SaveJpegImage fileName[" + tmpFileName + "]", LogLevel.DEBUG );
                    }
                    else //BMP
                    {
                        // The same rule applies for bitmap: "shot" becomes "shot.bmp" and
                        // "shot.jpg" becomes "shot.bmp".
                        if ( string.IsNullOrEmpty( tmpExt ) )
                        {
                            //拡張子を付加
                            tmpFileName += ".bmp";
                        }
                        else
                        {
                            switch ( tmpExt ) //拡張子
                            {
                                case ".BMP":
                                case ".bmp":
                                    break; //デフォルトのフィルタリングとのこと
                                default: //拡張子が違う場合
                                    tmpFileName = Path.ChangeExtension( tmpFileName, ".bmp" );
                                    break;
                            }
                        }

                        UserViewCtrls[NowSelectViewNum].SaveBitmapImage( tmpFileName );
                        OutputLog.OutputLog( "MonitorWindow SaveBitmapImage fileName[" + tmpFileName + "]", LogLevel.DEBUG );
                    }
                    //operationLog
                    try
                    {
                        ASM970.Lib.OperationLog.clsMonOpeLog.Mon.Menu.Write( ASM970.Lib.OperationLog.clsMonOpeLog.Mon.Menu.OpeType.CAPTURE );
                    }
                    catch
                    {
                    }
                }
                // The dialog is disposed whether the user confirmed or cancelled.
                saveFileDialog.Dispose();
                saveFileDialog = null;
            }
        }

        /// <summary>
        /// Updates every view whose IPAddr and HttpPort, joined as address colon port, match
        /// IPAPort exactly. Views with no address are skipped, several views on the same device are
        /// all updated, and a log line is written only when the state actually changes.
        /// </summary>
        private void UpdateHlsStatus( string IPAPort, int HlsState )
        {
            for ( int i = 0; i < UserViewCtrls.Count; i++ )
            {
                string tmpIPAPort = UserViewCtrls[i].IPAddr;
                if ( !string.IsNullOrEmpty( tmpIPAPort ) )
                {
                    tmpIPAPort = tmpIPAPort + ":" + UserViewCtrls[i].HttpPort.ToString();
                    if ( tmpIPAPort == IPAPort )
                    {
                        if ( UserViewCtrls[i].HlsState != HlsState )
                        {
                            UserViewCtrls[i].HlsState = HlsState;
                            OutputLog.OutputLog( "MonitorWindow UpdateHlsStatus UserViewIDX=" + i.ToString() + " IPAPort=" + tmpIPAPort + " HlsSts=" + HlsState.ToString(), LogLevel.DEBUG );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the state stored under the same address colon port key; an unknown device gives
        /// 0.
        /// </summary>
        private int GetHlsStsFromRecStatusList( string IPAddr, int PortNum )
        {
            string tmpIPAPort = IPAddr + ":" + PortNum.ToString();
            int tmpHlsSts = 0;
            if ( _HlsChkRecStatusList.ContainsKey( tmpIPAPort ) )
            {
                tmpHlsSts = _HlsChkRecStatusList[tmpIPAPort];
            }
            return tmpHlsSts;
        }

        //----------------------------------------------------------------------------------
        /// <summary>
        /// 取得済みのレコーディング情報で、情報を更新する
        /// </summary>
        /// <param name="unitId">拠点ID</param>
        /// <param name="xmlStr_MainRecorder">状態不明</param>
        /// <param name="xmlStr_RecRddStatus">状態不明</param>
        /// <param name="xmlStr_RecRddHistory">状態不明</param>
        /// <param name="xmlStr_BackupRecorder">状態不明</param>
        //----------------------------------------------------------------------------------
        private void RecRdd_UpdateInfo( short unitId, string xmlStr_MainRecorder, string xmlStr_RecRddStatus, string xmlStr_RecRddHistory, string xmlStr_BackupRecorder )
        {
            OutputLog.OutputLog( "### [Call]RecRdd_UpdateInfo Start", LogLevel.DEBUG );

            //メインレコーダ一覧を作成
            RecRdd_UpdateInfo_MainRec( unitId, xmlStr_MainRecorder );

            //レコーディンググループ情報を作成
            RecRdd_UpdateInfo_RecRddStatus( unitId, xmlStr_RecRddStatus );

            RecRdd_UpdateInfo_RecRddHistory( unitId, xmlStr_RecRddHistory );

            OutputLog.OutputLog( "### [Call]RecRdd_UpdateInfo End", LogLevel.DEBUG );
        }

        //----------------------------------------------------------------------------------
        /// <summary>
        /// メインレコーダ経由で取得した情報をキーに、レコーダ一覧を更新する
        /// </summary>
        /// <param name="unitId">拠点ID</param>
        /// <param name="xmlStr">レコーダグループ格納済みのXML情報</param>
        //----------------------------------------------------------------------------------
        private void RecRdd_UpdateInfo_MainRec( short unitId, string xmlStr )
        {
            try
            {
                //nd4のlogicalIDを取得
                XElement xe = XElement.Parse( xmlStr );
                // A Recorder without a Model attribute is passed over.
                IEnumerable<XElement> q = xe.Descendants( "Recorder" )
                                            .Where( n => ( (string)n.Attribute( "Model" ) ?? "" ).Contains( "ND4" ) );
                foreach ( var n in q )
                {
                    try
                    {
                        string nd4IPA = "";
                        string nd4Port = "";
                        int nd4logicalID = 0;

                        try { nd4IPA = (string)n.Attribute( "IPA" ); }
                        catch ( Exception ) { }
                        // A recorder with no IPA or no Port is skipped, since the key needs both.
                        if ( string.IsNullOrEmpty( nd4IPA ) ) continue;

                        try { nd4Port = (string)n.Attribute( "Port" ); }
                        catch ( Exception ) { }
                        if ( string.IsNullOrEmpty( nd4Port ) ) continue;
                        nd4IPA = nd4IPA + ":" + nd4Port;

                        // A missing or non-integer LogicalID throws on the cast, and the ID stays
                        // 0.
                        try { nd4logicalID = (int)n.Attribute( "LogicalID" ); }
                        catch ( Exception ) { }
                        // Logical IDs carry the unit number in the digits above 100000. With
                        // unitId 3, a LogicalID of 12 gives 12 / 100000 = 0, which differs from 3,
                        // so it becomes 300012. A LogicalID of 300012 already yields 3 and is
                        // kept, and a missing ID becomes 300000.
                        if ( ( nd4logicalID / 100000 ) != unitId )
                        {
                            nd4logicalID = unitId * 100000 + nd4logicalID;
                        }

                        try
                        {
                            // Add or overwrite, so the latest XML wins for a repeated address and
                            // port.
                            if ( !_MainRecorderList.ContainsKey( nd4IPA ) ) { _MainRecorderList.Add( nd4IPA, nd4logicalID ); }
                            else { _MainRecorderList[nd4IPA] = nd4logicalID; }
                        }
                        catch ( Exception ) { }
                    }
                    catch ( Exception ) { }
                }

                xe = null; q = null;
            }
            catch ( Exception )
            {
            }
        }

        //----------------------------------------------------------------------------------
        /// <summary>
        /// レコーディンググループ情報を解析して、メインの情報テーブルを更新する
        /// </summary>
        /// <param name="unitId">拠点ID</param>
        /// <param name="xmlStr">レコーダグループ格納済みのXML情報</param>
        //----------------------------------------------------------------------------------
        private void RecRdd_UpdateInfo_RecRddStatus( short unitId, string xmlStr )
        {
            try
            {
                //指定したUnitIDで、既存のレコーディンググループ情報を削除する
                DataRow[] deleteTargets = _RecRddStatusTable.Select( "UnitID = '" + unitId.ToString() + "'" );
                foreach ( var target in deleteTargets )
                {
                    _RecRddStatusTable.Rows.Remove( target );
                }

                //レコーディンググループ情報をテーブルに格納する
                XElement xe = XElement.Parse( xmlStr );
                IEnumerable<XElement> q = from n in xe.Descendants( "MainRecorder" ) select n;

                foreach ( var n in q )
                {
                    try
                    {
                        string mID = "";
                        short mStatus = 0;
                        string mIPA = "";
                        string mPort = "";
                        string bID = "";
                        string bIPA = "";
                        string bPort = "";

                        // A MainRecorder without a numeric RedundantStatus throws on the cast and
                        // is skipped. Missing string attributes just become null.
                        try
                        {
                            mID = (string)n.Attribute( "LogicalID" );
                            // RedundantStatus is read as int and narrowed to short for the column.
                            mStatus = (short)(int)n.Attribute( "RedundantStatus" );
                            mIPA = (string)n.Attribute( "MainIPA" );
                            mPort = (string)n.Attribute( "MainPort" );
                            bID = (string)n.Attribute( "BackupID" );
                            bIPA = (string)n.Attribute( "BackupIPA" );
                            bPort = (string)n.Attribute( "BackupPort" );
                        }
                        catch ( Exception )
                        {
                            continue;
                        }

                        try
                        {
                            DataRow newRow = _RecRddStatusTable.NewRow();
                            // UnitID comes from the argument, not the XML, so the delete filter
                            // above finds these rows on the next call for the same unit.
                            newRow["UnitID"] = unitId;
                            newRow["LogicalID"] = mID;
                            newRow["RedundantStatus"] = mStatus;
                            newRow["MainIPA"] = mIPA;
                            newRow["MainPort"] = mPort;
                            newRow["BackupID"] = bID;
                            newRow["BackupIPA"] = bIPA;
                            newRow["BackupPort"] = bPort;
                            _RecRddStatusTable.Rows.Add( newRow );
                        }
                        catch ( Exception )
                        {
                        }
                    }
                    catch ( Exception )
                    {
                    }
                }

                xe = null; q = null;
            }
            catch ( Exception )
            {
            }
        }
    }
}
