/*
 * Tears down the monitor window when it closes and turns mouse and key input on its video panes
 * into notices for the connected client. Window_Closing either cancels the close and asks the
 * client to log out, or it unhooks the message server, stops the CGI receiver through
 * opeStopServer, disconnects and disposes every pane, and stores the window position.
 * Window_Closed then sends a final layout notice and releases the client, timers and cached
 * tables. The click, right-click, info-bar, wheel, drag-zoom and double-click handlers build
 * EventObj messages and send them through mc, or act on the pane directly when it shows a fisheye
 * crop. The selection notices share flgNoticeMonSelect with NoticeMonitorTimer, which throttles
 * them, and SaveVisible and LoadVisible pair up over the UsrViewVisible and UsrViewConnecting
 * arrays.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Management;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Threading;
using ASM970.Lib.Common;
using ASM970.Lib.ipropsapi;
using ASM970.Lib.OperationLog;
using ASM970.Lib.RemoteTransObject;
using ASM970.Lib.WriteLog;
using ASM970.Lib.EvApi;
using ASM970.Lib.XML;
using ASM970.Lib.RegistryAccess;
using ASM970.monitor.ImageWindow;
using ASM970.monitor.WriteLog;

namespace ASM970.monitor
{
    /// <summary>
    /// FrmMonitor.xaml の相互作用ロジック
    /// </summary>
    public partial class FrmMonitor : Window
    {
        #region イベント
        /// <summary>
        /// Windowが閉じる時に発生
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            OutputLog.OutputLog("[EVENT]Window_Closing", LogLevel.Verbose);

            // 遠隔操作の場合
            if (this._flgUseMonToCon)
            {
                // Cancelling keeps the window open. In this mode the close is reported to the
                // client as a logout with the closing-form reason, and none of the teardown below
                // runs.
                e.Cancel = true;
                // 安全対策
                if (this.mc != null)
                {
                    var evdata = new EventObj();
                    evdata.FunctionNo = (int)DelegateType.Logout;
                    evdata.EndFromMonitor = EndReason.CLOSINGFORM;
                    evdata.MonitorWindowNumber = this.MonitorWindowNumber;
                    this.mc.sendmessage(evdata);
                    evdata = null;
                }
                // This return is reached whether or not mc exists, so with a null client the close
                // request is refused and nothing is sent.
                return;
            }
            try
            {
                // The handler is removed before the server is deleted, so a message received
                // during teardown no longer reaches ms_MyProcRecved.
                this.ms.SendReceiveMessage -= new CallEventHandler(ms_MyProcRecved);
                ms.Delete_server();
                ms = null;

                // The window is hidden before the pane teardown, so it is no longer shown while
                // the disconnect loop below waits.
                this.Hide();

                // This stops the CGI receiver and nulls CgiDecoder. opeStopServer dereferences
                // CgiDecoder without a null check, so it must run only once per form.
                opeStopServer();

                //プロセス監視タイマ処理
                processTimer.Stop();
                // The tick handler is unhooked and the field is nulled, so processTimer_Tick
                // cannot fire again once the close has begun.
                processTimer.Tick -= new EventHandler(processTimer_Tick);
                processTimer = null;

                // This is the first pass over the panes. Each non-null pane loses its handlers and
                // has its error, play-status and mouse-up enable values set to 0. It is
                // disconnected if still connected, and the loop waits for it to go idle before
                // touching the next pane.
                for (int ctrlCnt = 0; ctrlCnt < this.UserViewCtrls.Count; ctrlCnt++)
                {
                    if ( this.UserViewCtrls[ctrlCnt] == null )
                        continue;
                    // カメラと接続中のエリアは切断処理を行う
                    this.UserViewCtrls[ctrlCnt].MyUserViewClicked -= new EventHandler<OnMouseArgs>(FrmMonitor_MyUserViewClicked);
                    this.UserViewCtrls[ctrlCnt].MyUserViewRButtonClicked -= new EventHandler<OnMouseArgs>(FrmMonitor_MyUserViewRButtonClicked);
                    this.UserViewCtrls[ctrlCnt].MyUserDblClicked -= new EventHandler<OnMouseArgs>(FrmMonitor_MyUserViewDblClicked);
                    this.UserViewCtrls[ctrlCnt].OnInforBarClick -= new EventHandler<RoutedEventArgs>(FrmMonitor_OnInforBarClick);
                    this.UserViewCtrls[ctrlCnt].MyOnError -= new MyRecvHandler(FrmMonitor_MyOnError);
                    this.UserViewCtrls[ctrlCnt].MyUserViewPlayStatus -= new EventHandler<OnStatusArgs>(View_MyUserViewPlayStatus);
                    this.UserViewCtrls[ctrlCnt].MyUserRecordStates -= new EventHandler<OnRecordStatusArg>(View_MyUserRecordStates);
                    this.UserViewCtrls[ctrlCnt].MyPlayStatusConfirm -= new MyPlayStatusConfirmHandler(View_MyPlayStatusConfirm);
                    this.UserViewCtrls[ctrlCnt].MyUserViewMouseWheel -= new EventHandler<OnMouseWArgs>(FrmMonitor_MyUserViewMouseWheel);

                    // ASR500 MultiLive用
                    this.UserViewCtrls[ctrlCnt].evPlayLive -= new EventHandler<EventArgs>(ASR500_PlayLive);
                    this.UserViewCtrls[ctrlCnt].evPlayControl -= new EventHandler<PlayControlArgs>(ASR500_PlayControl);
                    this.UserViewCtrls[ctrlCnt].evMonitorInfoUpdate -= new EventHandler<EventArgs>(ASR500_MonitorInfoUpdate);
                    this.UserViewCtrls[ctrlCnt].evGetPicturePosition -= new EventHandler<EventArgs>(ASR500_GetPicturePosition);
                    this.UserViewCtrls[ctrlCnt].evSaveImage -= new EventHandler<EventArgsString>(ASR500_SaveImage);
                    this.UserViewCtrls[ctrlCnt].evClearImage -= new EventHandler<EventArgs>(ASR500_ClearImage);
                    this.UserViewCtrls[ctrlCnt].evCheckMonitorInfoRegistered -= new EventHandler<EventArgs>(ASR500_CheckMonitorInfoRegistered);
                    this.UserViewCtrls[ctrlCnt].evMute -= new EventHandler<EventArgs>(ASR500_Mute);

                    // The enable values are zeroed before DisConnect, so the disconnect step
                    // already runs with them at 0.
                    this.UserViewCtrls[ctrlCnt].OnErrorEnable = 0;
                    this.UserViewCtrls[ctrlCnt].OnPlayStatusEnable = 0;
                    this.UserViewCtrls[ctrlCnt].MouseUpEnable = 0;

                    // Only panes marked connected go through DisConnect. The busy-wait that
                    // follows pumps Windows Forms messages with DoEvents so the pane's background
                    // worker can finish, and it blocks this handler until bgwIsBusy becomes false.
                    if (this.UserViewCtrls[ctrlCnt].ConnectFlg)
                    {
                        // 画面の切断制御
                        DisConnect(ctrlCnt);
                    }

                    //切断処理が終わるのを待つ
                    while (this.UserViewCtrls[ctrlCnt].bgwIsBusy)
                    {
                        // 切断完了待ち
                        System.Windows.Forms.Application.DoEvents();
                    }
                }

                // In this second pass, OnStopLive is unhooked only after every pane has finished
                // disconnecting. Any OnStopLive raised during the first pass therefore still
                // reaches FrmMonitor_OnStopLive.
                for (int ctrlCnt = 0; ctrlCnt < this.UserViewCtrls.Count; ctrlCnt++)
                {
                    if ( this.UserViewCtrls[ctrlCnt] == null )
                        continue;

                    this.UserViewCtrls[ctrlCnt].OnStopLive -= new EventHandler(FrmMonitor_OnStopLive);
                }
                // WinFormコントロールの削除
                for (int i = 0; i < this.MonitorGrid.Children.Count; i++)
                {
                    if (this.MonitorGrid.Children[i] == null)
                        continue;
                    
                    // The exact-type test matches WindowsFormsHost itself and not subclasses.
                    // Setting Child to null detaches the hosted Windows Forms control before the
                    // host leaves the grid.
                    if (this.MonitorGrid.Children[i].GetType() == typeof(WindowsFormsHost))
                    {
                        WindowsFormsHost host = (WindowsFormsHost) this.MonitorGrid.Children[i];
                        host.Child = null;
                        this.MonitorGrid.Children.Remove(host);
                        // Removal shifts the later children down by one, so the index steps back
                        // to revisit the same slot. Without this step, the child right after each
                        // removed host would be skipped.
                        i--;
                    }
                }

                // ASR500 MultiLive用
                if (null != this.ASR500MultiLiveCtrls)
                {
                    // Each multi-live control loses its error and play-status handlers and has
                    // those enable values zeroed. It is closed only if it reports being open.
                    foreach (var key in this.ASR500MultiLiveCtrls.Keys)
                    {
                        this.ASR500MultiLiveCtrls[key].evError -= new EventHandler<ErrorArgs>(ASR500_OnError);
                        this.ASR500MultiLiveCtrls[key].evPSAPIPlayStatus -= new EventHandler<PSAPIPlayStatusArgs>(ASR500_OnPSAPIPlayStatus);
                        this.ASR500MultiLiveCtrls[key].ErrorEnable = 0;
                        this.ASR500MultiLiveCtrls[key].PSAPIPlayStatusEnable = 0;
                        if (this.ASR500MultiLiveCtrls[key].IsOpened())
                        {
                            this.ASR500MultiLiveCtrls[key].Close();
                        }
                    }
                    // The dictionary is cleared and then dropped, so later code sees null and
                    // skips this block.
                    this.ASR500MultiLiveCtrls.Clear();
                    this.ASR500MultiLiveCtrls = null;
                }
                // ASR500 MultiLive用　ココまで

                int childIndex = 0;
                // The third pass removes every UserView from both UserViewCtrls and the grid and
                // disposes it. The earlier passes index into UserViewCtrls, so this pass has to
                // come after them.
                for (childIndex = 0; childIndex < this.MonitorGrid.Children.Count; childIndex++)
                {
                    if (this.MonitorGrid.Children[childIndex] == null)
                        continue;

                    UserView view = this.MonitorGrid.Children[childIndex] as UserView;
                    if (view != null)
                    {
                        // Removing the pane from UserViewCtrls shrinks that list, so after this
                        // loop the list holds no disposed panes.
                        this.UserViewCtrls.Remove(view);
                        this.MonitorGrid.Children.Remove(view);
                        view.Dispose();
                        view = null;
                        // This is the same index step-back as in the host loop, because each
                        // removal shifts the remaining children left by one.
                        childIndex--;
                    }
                }


                //MonitorWindowの位置を保持しておく。
                int iTop = (int)this.Top;
                int iLeft = (int)this.Left;

                // A position further off-screen than one recommended screen size is reset to 0.
                // For example, with a recommended width of 1920, a Left of -2000 is stored as 0
                // while -1500 is kept.
                if (iTop < Recommended_Res_Height * -1)
                {
                    iTop = 0;
                }
                if (iLeft < Recommended_Res_Width * -1)
                {
                    iLeft = 0;
                }

                ClsRegAccess reg = new ClsRegAccess();
                int iMax = 0;
                // Maximize is stored as 1 for a maximized window and as 0 for a normal or
                // minimized one.
                if (this.WindowState == WindowState.Maximized)
                {
                    iMax = 1;
                }
                // Windows 2, 3 and 4 write value names with a matching suffix. Every other window
                // number, including 1, writes the unsuffixed Top, Left and Maximize names, so all
                // such windows share one set of values.
                switch (this.MonitorWindowNumber)
                {
                    case 2:
                        reg.setRegData("SOFTWARE\\Lorvolin\\ASM970\\Monitor\\Disp", "Top_2", iTop);
                        reg.setRegData("SOFTWARE\\Lorvolin\\ASM970\\Monitor\\Disp", "Left_2", iLeft);
                        reg.setRegData("SOFTWARE\\Lorvolin\\ASM970\\Monitor\\Disp", "Maximize_2", iMax);
                        break;

                    case 3:
                        reg.setRegData("SOFTWARE\\Lorvolin\\ASM970\\Monitor\\Disp", "Top_3", iTop);
                        reg.setRegData("SOFTWARE\\Lorvolin\\ASM970\\Monitor\\Disp", "Left_3", iLeft);
                        reg.setRegData("SOFTWARE\\Lorvolin\\ASM970\\Monitor\\Disp", "Maximize_3", iMax);
                        break;

                    case 4:
                        reg.setRegData("SOFTWARE\\Lorvolin\\ASM970\\Monitor\\Disp", "Top_4", iTop);
                        reg.setRegData("SOFTWARE\\Lorvolin\\ASM970\\Monitor\\Disp", "Left_4", iLeft);
                        reg.setRegData("SOFTWARE\\Lorvolin\\ASM970\\Monitor\\Disp", "Maximize_4", iMax);
                        break;                       

                    default:
                        reg.setRegData("SOFTWARE\\Lorvolin\\ASM970\\Monitor\\Disp", "Top", iTop);
                        reg.setRegData("SOFTWARE\\Lorvolin\\ASM970\\Monitor\\Disp", "Left", iLeft);
                        reg.setRegData("SOFTWARE\\Lorvolin\\ASM970\\Monitor\\Disp", "Maximize", iMax);
                        break;                        
                }
                reg = null;

                // The fisheye control, if one exists, is closed last.
                if (this.fisheyeControl != null)
                    this.fisheyeControl.Close();

            }
            catch (Exception ex)
            {
                // An exception ends the teardown at the failing step and is only logged. e.Cancel
                // is left as it was on this path, so the window still closes with the remaining
                // steps skipped.
                OutputLog.OutputLog("[Error]Window_Closing Exception[" + ex.Message + "]", LogLevel.Verbose);
            }
        }

        /// <summary> Windowが閉じられた後に発生 </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closed(object sender, EventArgs e)
        {
            OutputLog.OutputLog("[EVENT]Window_Closed", LogLevel.Verbose);
            // All the work here, including the release of the tables and timers, runs only when a
            // client exists. With mc null, every field is left as it is.
            if (this.mc != null)
            {
                // The notice carries the layout the window closed with: Now_Div_Id narrowed to
                // Int16 and Now_Disp_Pattern, tagged with this window's number.
                EventObj evdata = new EventObj();
                evdata.EventNo = 0;
                evdata.FunctionNo = 1;
                evdata.MonDivNotice = new clsMonitorDivNotification();
                evdata.MonDivNotice.MonitorDivID = (Int16)Now_Div_Id;
                evdata.MonDivNotice.MonitorDispPattern = Now_Disp_Pattern;
                evdata.MonitorWindowNumber = this.MonitorWindowNumber;
                this.mc.sendmessage(evdata);
                evdata = null;

                // The client is deleted only after the notice above, because sendmessage needs it
                // alive.
                this.mc.Delete_Client();
                this.mc = null;
                // OutputLog is dropped here as well, so nothing after this point can log through
                // it.
                OutputLog = null;
                UsrViewVisible = null;
                UsrViewConnecting = null;
                UsrViewSync = null;
                UsrViewPlayState = null;
                UserViewPlayStep = null;
                _mpeg4PortNumber = null;
                m_JpegResolution = null;
                m_Mpeg4Resolution = null;
                m_H264Resolution = null;
                _playRateArray = null;
                _cameraLiveRateArray = null;

                // Each check list and table is cleared before its field is nulled.
                this._HlsChkIPAPortList.Clear();
                this._HlsChkIPAPortList = null;

                this._HlsChkRecStatusList.Clear();
                this._HlsChkRecStatusList = null;

                // RecRddControlTimer is stopped and unhooked before the tables below are cleared,
                // so RecRddControlTimer_Tick cannot run against the emptied tables.
                this.RecRddControlTimer.Stop();
                this.RecRddControlTimer.Tick -= new EventHandler(RecRddControlTimer_Tick);
                this.RecRddControlTimer = null;

                this._MainRecorderList.Clear();
                this._MainRecorderList = null;

                this._RecRddHistoryTable.Clear();
                this._RecRddHistoryTable = null;

                this._RecRddStatusTable.Clear();
                this._RecRddStatusTable = null;

                // Each playback entry is set to null before the list is cleared and dropped.
                for (int index = 0; index < this._RecRddPlaybackList.Count; index++)
                {
                    if (this._RecRddPlaybackList[index] != null)
                        this._RecRddPlaybackList[index] = null;
                }
                this._RecRddPlaybackList.Clear();
                this._RecRddPlaybackList = null;
            }
        }
        #endregion

        #region メソッド
        /// <summary> サーバーへのCGI受付停止 </summary>
        private void opeStopServer()
        {
            OutputLog.OutputLog("[CALL]opeStopServer", LogLevel.Timeserver);

            // All eight decoder handlers are removed before CGIServerStop, so no CGI event raised
            // during the stop reaches this form.
            this.CgiDecoder.CGIErrorEvent -= new MyErrorHandler(CGI_ErrorEvent);
            this.CgiDecoder.MonDivEvent -= new MyMonitorSetHandler(CgiDecoder_MonDivEvent);
            this.CgiDecoder.MonInfoEvent -= new MyMonitorInfoHandler(CgiDecoder_MonInfoEvent);
            this.CgiDecoder.PSAPISettingEvent -= new MyPSAPISetHandler(CgiDecoder_PSAPISettingEvent);
            this.CgiDecoder.SyncPlayInfoEvent -= new MySyncPlayInfoHandler(CgiDecoder_SyncPlayInfoEvent);
            this.CgiDecoder.AVMDInfoEvent -= new MyAVMDInfoHandler(CgiDecoder_AVMDInfoEvent);
            this.CgiDecoder.MonitorOffEvent -= new MyMonitorOffHandler(CgiDecoder_MonitorOffEvent);
            this.CgiDecoder.AudioEvent -= new MyAudioHandler(CgiDecoder_AudioEvent);

            this.CgiDecoder.CGIServerStop();
            // CgiDecoder is nulled after the stop, so any later use of it fails instead of
            // reaching a stopped server.
            CgiDecoder = null;
        }

        /// <summary>
        /// Visibleプロパティを保存する
        /// </summary>
        private void SaveVisible()
        {
            OutputLog.OutputLog("[CALL]SaveVisible", LogLevel.Timeserver);
            if (this.UserViewCtrls != null)
            {
                // The loop walks exactly MAX_COUNT_VIEW panes, so UserViewCtrls must hold at least
                // that many non-null entries. Each pane's IsVisible and ConnectFlg are stored as 1
                // or 0 at the same index in UsrViewVisible and UsrViewConnecting.
                for (int userViewCnt = 0; userViewCnt < MAX_COUNT_VIEW; userViewCnt++)
                {
                    if (this.UserViewCtrls[userViewCnt].IsVisible)
                    {
                        UsrViewVisible[userViewCnt] = 1;
                    }
                    else
                    {
                        UsrViewVisible[userViewCnt] = 0;
                    }

                    if (this.UserViewCtrls[userViewCnt].ConnectFlg)
                    {
                        UsrViewConnecting[userViewCnt] = 1;
                    }
                    else
                    {
                        UsrViewConnecting[userViewCnt] = 0;
                    }
                }
            }

        }

        /// <summary>
        /// Visibleプロパティを復元する
        /// </summary>
        private void LoadVisible()
        {
            OutputLog.OutputLog("[CALL]LoadVisible", LogLevel.Timeserver);

            if (this.UserViewCtrls != null)
            {
                // This restores from the arrays SaveVisible filled. A value of 1 shows the pane,
                // and any other value hides it with Hidden, which in WPF keeps its layout slot.
                // The saved connecting flag is restored through SettingDisp, not ConnectFlg.
                for (int userViewCnt = 0; userViewCnt < MAX_COUNT_VIEW; userViewCnt++)
                {
                    if (UsrViewVisible[userViewCnt] == 1)
                    {
                        this.UserViewCtrls[userViewCnt].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.UserViewCtrls[userViewCnt].Visibility = Visibility.Hidden;
                    }

                    if (UsrViewConnecting[userViewCnt] == 1)
                    {
                        this.UserViewCtrls[userViewCnt].SettingDisp = true;
                    }
                    else
                    {
                        this.UserViewCtrls[userViewCnt].SettingDisp = false;
                    }
                }
            }
        }
        #endregion

        #region  Private メソッド

        /// <summary>
        /// Windowのkeydownより呼ばれるイベント関数
        /// F11を押した時の動作を制御
        /// </summary>
        /// <param name="sender">イベント発生クラス</param>
        /// <param name="e">イベント引数</param>
        void userViewCtrls_MyKeyDown(object sender, KeyEventArgs e)
        {
            OutputLog.OutputLog("[EVENT]userViewCtrls_MyKeyDown Key [" + e.Key + "]", LogLevel.Timeserver);
            // Only F11 is acted on, by calling chgFormSize. Every other key is just logged.
            if (e.Key == Key.F11)
            {
                chgFormSize();
            }
        }

        /// <summary>
        /// 再生対象の切替え通知でUDPを受信しない場合に通知抑止を解除するタイマーイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NoticeMonitorTimer_Tick(object sender, EventArgs e)
        {
            OutputLog.OutputLog("[EVENT]NoticeMonitorTimer_Tick", LogLevel.Timeserver);
            // The sender is the timer itself, so stopping it makes each start fire once. Clearing
            // flgNoticeMonSelect lets the next pane selection send its notice again.
            DispatcherTimer dTimer = sender as DispatcherTimer;
            if (dTimer != null)
            {
                dTimer.Stop();

                flgNoticeMonSelect = false;
            }
        }

        /// <summary>
        /// 画面エリアクリック後に上げられる
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="data"></param>
        private void FrmMonitor_MyUserViewClicked(object sender, OnMouseArgs data)
        {
            OutputLog.OutputLog("[EVENT]FrmMonitor_MyUserViewClicked", LogLevel.Timeserver);

            UserView view = sender as UserView;
            if (view != null)
            {
                // SelectState 1 or 3 takes the in-picture path: quadrant choice, digital-zoom move
                // or position notice. Any other state sends a throttled pane-selection notice
                // instead.
                if (view.SelectState == 1 ||
                    view.SelectState == 3)
                {
                    // fPrev is read before SelectAreaFrameDispCheck. The later comparison runs the
                    // position handling only when QuadPTZSelectAreaVisible is the same afterwards
                    // as before.
                    Boolean fPrev = view.QuadPTZSelectAreaVisible;
                    SelectAreaFrameDispCheck();

                    var point = view.GetPicturePosition;
                    int iHeight = (int)view.ImageHeight;
                    int iWidth = (int)view.ImageWidth;

                    // Clicks outside the picture rectangle do nothing further. Points on its edges
                    // count as inside.
                    if (view.PicturePosTopX <= data.x && data.x <= view.PicturePosBottomX && view.PicturePosTopY <= data.y && data.y <= view.PicturePosBottomY)
                    {
                        Int32 quadOnSelPane = -1;
                        // With the quad frame visible and a quadrant already chosen, the click is
                        // mapped to quadrant 0 to 3 (upper left, upper right, lower left, lower
                        // right) around the midpoint. For example, with the picture at 0,0 to
                        // 200,100 the midpoint is 100,50, so a click at 150,20 gives 1. A click
                        // exactly on the right or bottom edge matches no quadrant and leaves -1.
                        if (view.QuadPTZSelectAreaVisible && 0 <= view.QuadPTZSelectArea)
                        {

                            Int32 lenX = view.PicturePosBottomX - view.PicturePosTopX;
                            Int32 lenY = view.PicturePosBottomY - view.PicturePosTopY;

                            Int32 centerX = view.PicturePosTopX + (lenX / 2);
                            Int32 centerY = view.PicturePosTopY + (lenY / 2);

                            Int32 posBaseX = view.PicturePosTopX;
                            Int32 posBaseY = view.PicturePosTopY;
                            Int32 posMaxX = view.PicturePosTopX + lenX;
                            Int32 posMaxY = view.PicturePosTopY + lenY;

                            if (posBaseX <= data.x && data.x < centerX && posBaseY <= data.y && data.y < centerY)
                            {
                                quadOnSelPane = 0;
                            }
                            else if (centerX <= data.x && data.x < posMaxX && posBaseY <= data.y && data.y < centerY)
                            {
                                quadOnSelPane = 1;
                            }
                            else if (posBaseX <= data.x && data.x < centerX && centerY <= data.y && data.y < posMaxY)
                            {
                                quadOnSelPane = 2;
                            }
                            else if (centerX <= data.x && data.x < posMaxX && centerY <= data.y && data.y < posMaxY)
                            {
                                quadOnSelPane = 3;
                            }

                        }

                        // A different quadrant updates the view and is announced through
                        // ScreenPositionNotice. The visibility property is assigned its own value,
                        // so the write goes through its setter. Clicking the quadrant that is
                        // already selected falls through to the next test.
                        if (0 <= quadOnSelPane && view.QuadPTZSelectArea != quadOnSelPane)
                        {
                            view.QuadPTZSelectArea = quadOnSelPane;
                            view.QuadPTZSelectAreaVisible = view.QuadPTZSelectAreaVisible;
                            ScreenPositionNotice(view.QuadPTZSelectAreaVisible, view.QuadPTZSelectArea);
                        }
                        else if (fPrev == view.QuadPTZSelectAreaVisible)
                        {
                            //クリック位置情報の設定
                            if (view.DigitalZoom != 10)
                            {//画像サイズの半分を引く
                                // When DigitalZoom is not 10, the move is relative to the image
                                // centre. With ImageWidth 640 and ImageHeight 480, a click at
                                // 400,300 becomes 80,60.
                                int x = data.x - iWidth / 2;
                                int y = data.y - iHeight / 2;

                                view.DigitalZoomMove(x, y);
                            }
                            else
                            {
                                // Otherwise the click is rescaled from the picture's top-left
                                // corner to a grid 640 wide and 480 high, or UserView.StdResYWide
                                // high for a 16:9 source. The picture rectangle's size replaces
                                // ImageWidth and ImageHeight when it is positive.
                                int iResH = 480;
                                Point pos_data = new Point(data.x, data.y);
                                pos_data.X -= view.PicturePosTopX;
                                pos_data.Y -= view.PicturePosTopY;

                                int width = view.PicturePosBottomX - view.PicturePosTopX;
                                int height = view.PicturePosBottomY - view.PicturePosTopY;

                                if (width > 0)
                                    iWidth = width;
                                if (height > 0)
                                    iHeight = height;
                                //画像アスペクト対応
                                var imageResolution = view.GetImageResolution;
                                // The 16:9 test uses integer division. A source of 1920 by 1080
                                // gives 120 and 120 and counts as wide, while 640 by 480 gives 40
                                // and 53 and does not.
                                if ((view.ImageResolutionWidth / 16) == (view.ImageResolutionHeight / 9))
                                {
                                    iResH = UserView.StdResYWide;
                                }

                                // For a picture spanning x 100 to 420 (width 320), a click at x
                                // 260 is 160 from the left edge and maps to 160 * 640 / 320 = 320.
                                // Results at or past the grid edge are clamped to the last column
                                // or row.
                                Int16 PosX = (Int16)((pos_data.X * 640) / iWidth);
                                Int16 PosY = (Int16)((pos_data.Y * iResH) / iHeight);

                                if (PosX >= 640)
                                    PosX = 639;

                                if (PosY >= iResH)
                                    PosY = Convert.ToInt16(iResH - 1);

                                // A fisheye crop view is recentred locally and its crop info is
                                // refreshed. Any other view sends the grid position to the client
                                // with FunctionNo 9, or sends nothing when mc is null.
                                if (this.IsFisheyeCropImageDisplay(view))
                                {
                                    view.FCropClickCentering(PosX, PosY, 640, iResH);
                                    FisheyeCropInfoUpdateAfterPanTilt( view );
                                }
                                else
                                {
                                    EventObj evdata = new EventObj();
                                    evdata.FunctionNo = 9;
                                    evdata.SelectPosNotice = new clsSelectPosNotification();
                                    evdata.SelectPosNotice.PosX = PosX;
                                    evdata.SelectPosNotice.PosY = PosY;

                                    if (null != this.mc)
                                    {
                                        OutputLog.OutputLog("[post]mc.sendMes FuncNo.9", LogLevel.Timeserver);
                                        evdata.MonitorWindowNumber = this.MonitorWindowNumber;
                                        this.mc.sendmessage(evdata);
                                    }

                                    evdata.SelectPosNotice = null;
                                    evdata = null;
                                }
                            }
                        }
                    }
                }
                else
                {
                    //チャンネル選択されているかされていないか
                    if (!flgNoticeMonSelect)
                    {
                        // The flag stays set until NoticeMonitorTimer ticks, so further selection
                        // clicks before then send nothing. The pane's viewNum travels as
                        // MonitorCh.
                        flgNoticeMonSelect = true;
                        //新クラスを渡す
                        EventObj evdata = new EventObj();
                        evdata.FunctionNo = FuncNo.ClientViewSelect;
                        evdata.MonSelectNotice = new clsMonSelectNotification();
                        evdata.MonSelectNotice.MonitorCh = view.viewNum;

                        if (null != this.mc)
                        {
                            OutputLog.OutputLog("[post]mc.sendMes FuncNo.7", LogLevel.Timeserver);
                            evdata.MonitorWindowNumber = this.MonitorWindowNumber;
                            this.mc.sendmessage(evdata);
                        }

                        evdata.MonSelectNotice = null;
                        evdata = null;
                        // Starting the timer here is what later clears flgNoticeMonSelect through
                        // NoticeMonitorTimer_Tick.
                        NoticeMonitorTimer.Start();

                    }
                }
                data = null;
            }
        }

        /// <summary>
        /// 画面右クリック時に上げられるイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="data"></param>
        private void FrmMonitor_MyUserViewRButtonClicked(object sender, OnMouseArgs data)
        {
            OutputLog.OutputLog("[EVENT]FrmMonitor_MyUserViewRButtonClicked", LogLevel.Timeserver);

            UserView view = sender as UserView;
            if (view != null)
            {
                // This runs the same quadrant selection as a left click. A right click that leaves
                // the quadrant unchanged does no zoom or position work.
                if (view.SelectState == 1 ||
                    view.SelectState == 3)
                {
                    Boolean fPrev = view.QuadPTZSelectAreaVisible;
                    SelectAreaFrameDispCheck();
                    var point = view.GetPicturePosition;
                    int iHeight = (int)view.ImageHeight;
                    int iWidth = (int)view.ImageWidth;
                    if (view.PicturePosTopX <= data.x && data.x <= view.PicturePosBottomX && view.PicturePosTopY <= data.y && data.y <= view.PicturePosBottomY)
                    {
                        Int32 quadOnSelPane = -1;
                        if (view.QuadPTZSelectAreaVisible && 0 <= view.QuadPTZSelectArea)
                        {

                            Int32 lenX = view.PicturePosBottomX - view.PicturePosTopX;
                            Int32 lenY = view.PicturePosBottomY - view.PicturePosTopY;

                            Int32 centerX = view.PicturePosTopX + (lenX / 2);
                            Int32 centerY = view.PicturePosTopY + (lenY / 2);

                            Int32 posBaseX = view.PicturePosTopX;
                            Int32 posBaseY = view.PicturePosTopY;
                            Int32 posMaxX = view.PicturePosTopX + lenX;
                            Int32 posMaxY = view.PicturePosTopY + lenY;

                            if (posBaseX <= data.x && data.x < centerX && posBaseY <= data.y && data.y < centerY)
                            {
                                quadOnSelPane = 0;
                            }
                            else if (centerX <= data.x && data.x < posMaxX && posBaseY <= data.y && data.y < centerY)
                            {
                                quadOnSelPane = 1;
                            }
                            else if (posBaseX <= data.x && data.x < centerX && centerY <= data.y && data.y < posMaxY)
                            {
                                quadOnSelPane = 2;
                            }
                            else if (centerX <= data.x && data.x < posMaxX && centerY <= data.y && data.y < posMaxY)
                            {
                                quadOnSelPane = 3;
                            }

                        }

                        if (0 <= quadOnSelPane && view.QuadPTZSelectArea != quadOnSelPane)
                        {
                            view.QuadPTZSelectArea = quadOnSelPane;
                            view.QuadPTZSelectAreaVisible = view.QuadPTZSelectAreaVisible;
                            ScreenPositionNotice(view.QuadPTZSelectAreaVisible, view.QuadPTZSelectArea);
                        }
                    }
                }
                else
                {
                    //チャンネル選択されているかされていないか
                    if (!flgNoticeMonSelect)
                    {
                        // Outside states 1 and 3, a right click sends the same throttled selection
                        // notice as a left click and starts the same timer.
                        flgNoticeMonSelect = true;

                            //新クラスを渡す
                        EventObj evdata = new EventObj();
                        evdata.FunctionNo = FuncNo.ClientViewSelect;
                        evdata.MonSelectNotice = new clsMonSelectNotification();
                        evdata.MonSelectNotice.MonitorCh = view.viewNum;

                        if (null != this.mc)
                        {
                            OutputLog.OutputLog("[post]mc.sendMes FuncNo.7", LogLevel.Timeserver);
                            evdata.MonitorWindowNumber = this.MonitorWindowNumber;
                            this.mc.sendmessage(evdata);
                        }
                        evdata.MonSelectNotice = null;
                        evdata = null;
                        NoticeMonitorTimer.Start();
                    }
                }
                data = null;
            }
        }

        /// <summary>
        /// 画面ダブルクリック時に上げられるイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="data"></param>
        private void FrmMonitor_MyUserViewDblClicked(object sender, OnMouseArgs data)
        {
            OutputLog.OutputLog("[EVENT]FrmMonitor_MyUserViewDblClicked", LogLevel.Timeserver);
            UserView myview = sender as UserView;
            Int16 Now_Value = 0;                //現在の画面分割値

            // The current layout is mapped to its pane count. DIV_16 uses MAX_COUNT_VIEW, and an
            // unknown id counts as 1, the single-pane value.
            switch( this.Now_Div_Id )
            {
                case DIV.DIV_1:
                    Now_Value = 1;
                    break;
                case DIV.DIV_4:
                    Now_Value = 4;
                    break;
                case DIV.DIV_7:
                    Now_Value = 7;
                    break;
                case DIV.DIV_9:
                    Now_Value = 9;
                    break;
                case DIV.DIV_10:
                    Now_Value = 10;
                    break;
                case DIV.DIV_13:
                    Now_Value = 13;
                    break;
                case DIV.DIV_16:
                    Now_Value = MAX_COUNT_VIEW;
                    break;
                default:
                    Now_Value = 1;
                    break;
            }

            Int16 Old_Value = 0;     //前回の画面分割値
            // The previous layout is mapped the same way, except that an unknown or unset id gives
            // 0, which the restore branch below treats as nothing to restore.
            switch (this.Old_Div_id)
            {
                case DIV.DIV_1:
                    Old_Value = 1;
                    break;
                case DIV.DIV_4:
                    Old_Value = 4;
                    break;
                case DIV.DIV_7:
                    Old_Value = 7;
                    break;
                case DIV.DIV_9:
                    Old_Value = 9;
                    break;
                case DIV.DIV_10:
                    Old_Value = 10;
                    break;
                case DIV.DIV_13:
                    Old_Value = 13;
                    break;
                case DIV.DIV_16:
                    Old_Value = MAX_COUNT_VIEW;
                    break;
                default:
                    Old_Value = 0;
                    break;
            }

            // From any multi-pane layout, a double-click asks for division 1 with the clicked
            // pane's viewNum as the display pattern. For example, in a 4-pane layout, clicking
            // pane 3 requests division 1, pattern 3.
            if (Now_Value != 1)
            {
                EventObj evdata = new EventObj();
                if ((evdata != null) && (myview != null) && (this.mc != null))
                {
                    evdata.FunctionNo = (int)DelegateType.MonitorDivNotice;
                    evdata.MonDivNotice = new clsMonitorDivNotification();
                    evdata.MonDivNotice.MonitorDivID = 1;
                    evdata.MonDivNotice.MonitorDispPattern = (Int16)myview.viewNum;
                    evdata.MonitorWindowNumber = this.MonitorWindowNumber;
                    this.mc.sendmessage(evdata);
                }
                evdata = null;
            }
            else if (Old_Value != 0)
            {
                EventObj evdata = new EventObj();
                if ((evdata != null) && (this.mc != null))
                {
                    evdata.FunctionNo = (int)DelegateType.MonitorDivNotice;
                    evdata.MonDivNotice = new clsMonitorDivNotification();
                    evdata.MonDivNotice.MonitorDivID = Old_Value;
                    evdata.MonDivNotice.MonitorDispPattern = this.Old_Disp_Pattern;
                    evdata.MonitorWindowNumber = this.MonitorWindowNumber;
                    this.mc.sendmessage(evdata);
                }
                evdata = null;
            }

            // The current layout is remembered on every path, even when no message was sent
            // because mc or the sender was null.
            this.Old_Disp_Pattern = this.Now_Disp_Pattern;
            this.Old_Div_id = this.Now_Div_Id;
        }

        /// <summary>
        /// 画面上でMouseWheel回転時に上げられるイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="data"></param>
        private void FrmMonitor_MyUserViewMouseWheel(object sender, OnMouseWArgs data)
        {
            OutputLog.OutputLog("[EVENT]FrmMonitor_MyUserViewMouseWheel", LogLevel.Timeserver);

            // The direct cast requires the sender to be a UserView and throws otherwise.
            UserView view = (UserView)sender;
            if (this.IsFisheyeCropImageDisplay(view))
            {
                // A fisheye crop zoom gets only the direction: a wheel value of 120 becomes 1,
                // -240 becomes -1, and 0 stays 0.
                int sign = data.wheel;
                if (sign > 0) sign = 1;
                else if (sign < 0) sign = -1;
                view.FCropZoom(sign);

                return;
            }

            // Any other view forwards the raw wheel value to the client with FunctionNo 20. The
            // value is dropped when mc is null.
            EventObj evdata = new EventObj();
            if (evdata != null && mc != null)
            {
                evdata.FunctionNo = 20;
                evdata.Zoom = data.wheel;
                evdata.MonitorWindowNumber = this.MonitorWindowNumber;
                mc.sendmessage(evdata);
            }
            evdata = null;
        }

        /// <summary>
        /// 画面エリア下部の情報バークリック後に上げられるイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FrmMonitor_OnInforBarClick(object sender, RoutedEventArgs e)
        {
            OutputLog.OutputLog("[EVENT]FrmMonitor_OnInforBarClick", LogLevel.Timeserver);

            UserView view = sender as UserView;
            if (view != null)
            {
                // The info bar sends the selection notice whatever the pane's SelectState is,
                // under the same flgNoticeMonSelect throttle and timer as pane clicks.
                if (!flgNoticeMonSelect)
                {
                    flgNoticeMonSelect = true;
                    EventObj evdata = new EventObj();
                    evdata.FunctionNo = FuncNo.ClientViewSelect;
                    evdata.MonSelectNotice = new clsMonSelectNotification();
                    evdata.MonSelectNotice.MonitorCh = view.viewNum;

                    if (null != this.mc)
                    {
                        OutputLog.OutputLog("[post]mc.sendMes FuncNo.7", LogLevel.Timeserver);
                        evdata.MonitorWindowNumber = this.MonitorWindowNumber;
                        this.mc.sendmessage(evdata);
                    }
                    evdata = null;
                    NoticeMonitorTimer.Start();
                }
                e = null;
            }
        }

        /// <summary>
        /// Handles a drag-zoom rectangle from a pane, whose sender must be a UserView. A fisheye
        /// crop view zooms locally and refreshes its crop info, and any other view forwards the
        /// ClsDragZoom data to the client with FunctionNo 21.
        /// </summary>
        private void View_MyDragZoom(object sender, ClsDragZoom e)
        {
            OutputLog.OutputLog("[EVENT]View_MyDragZoom", LogLevel.Timeserver);

            UserView view = (UserView)sender;
            if (this.IsFisheyeCropImageDisplay(view))
            {
                view.FCropDragZoom(e);
                FisheyeCropInfoUpdateAfterPanTilt( view );

                return;
            }

            EventObj evdata = new EventObj();
            evdata.FunctionNo = 21;
            evdata.DragZoomData = e;
            if (null != mc)
            {
                evdata.MonitorWindowNumber = this.MonitorWindowNumber;
                mc.sendmessage(evdata);
            }
            evdata = null;
        }
        #endregion
    }
}
