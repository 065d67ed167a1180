/*
 * Lays out the monitor window's camera views in split-screen grids and keeps each view's stream
 * settings in step with the chosen layout. Div_Show picks one of two placement routines: an equal
 * grid for 1, 4, 9 and 16 splits, or a mix of large and small tiles for 7, 10 and 13 splits. It
 * records the result in Now_Div_Id, which setStreamNum, setLiveRate and setPlayRate later read.
 * Chg_DispPattern chooses which views are visible when the 1- or 4-split layout pages through more
 * views than fit on screen. The stop-live handler tears a view down and may restart it from
 * pending PS API settings. The resolution, stream-number and port setters disconnect a connected
 * view before they store a changed value.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Timers;
using System.Threading;
using System.Windows.Resources;
using System.Windows.Forms.Integration;
using System.Resources;
using System.Xml.Linq;
using System.Management;
using System.Security.Principal;
using ASM970.monitor.ImageWindow;
using ASM970.monitor.WriteLog;
using ASM970.Lib.WriteLog;


using ASM970.Lib.XML;

namespace ASM970.monitor
{
    /// <summary>
    /// monitor.xaml の相互作用ロジック
    /// </summary>
    public partial class FrmMonitor : Window
    {
        #region "privateイベント"

        /// <summary>
        /// 分割数をDIV_IDに変換する
        /// </summary>
        /// <param name="divNum">分割数</param>
        /// <returns>DIV_ID</returns>
        private DIV chgDIVID(int divNum)
        {
            // Starts at DIV.None, so any count other than the seven handled below (for example 2
            // or 8) comes back as None, which Div_Show and opeDispChange treat as no layout and
            // skip.
            DIV divId = DIV.None;
            OutputLog.OutputLog("[CALL]chgDIVID DIVID[" + divNum.ToString() + "]", LogLevel.DEBUG);

            switch (divNum)
            {
                case 1:
                    divId = DIV.DIV_1;
                    break;
                case 4:
                    divId = DIV.DIV_4;
                    break;
                case 9:
                    divId = DIV.DIV_9;
                    break;
                case 16:
                    divId = DIV.DIV_16;
                    break;
                case 7:
                    divId = DIV.DIV_7;
                    break;
                case 10:
                    divId = DIV.DIV_10;
                    break;
                case 13:
                    divId = DIV.DIV_13;
                    break;
            }
            return divId;
        }

        /// <summary>
        /// コントロールの配置をサイズ変更
        /// </summary>
        void chgFormSize()
        {
            // Toggles between a borderless maximized window and a normal tool window, then lays
            // the views out again. It does nothing while any view is in sync playback or waiting
            // to start it.
            OutputLog.OutputLog("[CALL]chgFormSize", LogLevel.DEBUG);

            //2011/04/05 SyncPlayモード時は、コントロールの配置をサイズ変更出来ない様にする。 同期再生中分
            if (0 < OnSyncPlayViewList.Count)
            {
                return;
            }

            //2011/04/05 SyncPlayモード時は、コントロールの配置をサイズ変更出来ない様にする。 同期再生準備中分
            if (0 < SyncPlayReadyViewList.Count)
            {
                return;
            }

            // Normal goes to Maximized; any other state, including Minimized, goes back to Normal
            // with the ToolWindow frame.
            if (this.WindowState == System.Windows.WindowState.Normal)
            {
                // The style is set to None before maximizing, so the maximized window shows no
                // title bar and the grid gets the whole area.
                this.WindowStyle = WindowStyle.None;
                this.WindowState = System.Windows.WindowState.Maximized;

                // The max and restore icons swap, so the button always shows the action that the
                // next click performs.
                this.imageMax.Visibility = Visibility.Hidden;
                this.imageRestore.Visibility = Visibility.Visible;
                this.enlarge.ToolTip = ASM970.monitor.Properties.Resources.msg2002;      //"縮小"

            }
            else
            {
                this.WindowStyle = WindowStyle.ToolWindow;
                this.WindowState = System.Windows.WindowState.Normal;

                this.imageMax.Visibility = Visibility.Visible;
                this.imageRestore.Visibility = Visibility.Hidden;
                this.enlarge.ToolTip = ASM970.monitor.Properties.Resources.msg2001;       //"拡大"
            }
            // The grid size changes with the window state, so the tile positions computed from
            // MonitorGrid's size are recomputed for the current split.
            opeDispChange();
        }

        /// <summary>
        /// 現在の分割モードで画面を再配置する
        /// </summary>
        private void opeDispChange()
        {
            // DIV.None has the numeric value 0 here, meaning no layout has been chosen yet, so
            // there is nothing to rearrange.
            if ((Int16)Now_Div_Id == 0)
            {
                return;
            }
            OutputLog.OutputLog("[CALL]opeDispChange Now_Div_ID[" + Now_Div_Id.ToString() + "]", LogLevel.DEBUG);

            // In the 1- and 4-split layouts, Div_Show leaves every view hidden and shows none
            // again. The paged visibility is captured before the call so that LoadVisible can
            // reapply it afterwards.
            if (Now_Div_Id == DIV.DIV_1 || Now_Div_Id == DIV.DIV_4)
            {
                SaveVisible();
            }
            Div_Show(Now_Div_Id);
            if (Now_Div_Id == DIV.DIV_1 || Now_Div_Id == DIV.DIV_4)
            {
                LoadVisible();
            }
            // Div_Show stops display on every view, so display is started again once the new
            // layout is in place.
            opeStartDispView();

            // Face frames drawn on view 0 were placed for the old tile size, so they are cleared
            // after the relayout.
            if (_isFace)
            {
                UserViewCtrls[0].ClearAllFaceFrame();
            }
        }

        #region "ライブ開始イベント"
        /// <summary>
        /// 画面で選択されたネットワークアドレス、及びチャンネル番号より、配信ストリーム番号を求め、セットする。
        /// </summary>
        /// <param name="div_id"></param>
        /// <param name="viewNum"></param>
        /// <param name="StreamFormat"></param>
        /// <param name="IPA"></param>
        /// <param name="CH"></param>
        private void setStreamNum(DIV div_id, int viewNum, int StreamFormat, string IPA, int CH)
        {
            OutputLog.OutputLog("[CALL]setStreamNum"
                                           + "  div_id:[" + div_id
                                           +"], viewNum:[" + viewNum
                                           +"], StreamFormat:[" + StreamFormat 
                                           + "], IPA:[" + IPA 
                                           + "], CH:[" + CH + "]"
                                           , LogLevel.DEBUG);

            // Index into m_H264StreamNo, so that each tile size uses its own configured stream
            // number. 0 is the full-screen size, 1 the 4-split size, 2 the 9-split size and 3 the
            // 16-split size.
            int SelectedDivKND = 0;

            switch (div_id)
            {
                case DIV.DIV_4:
                    SelectedDivKND = 1;
                    break;

                case DIV.DIV_9:
                    SelectedDivKND = 2;
                    break;

                case DIV.DIV_16:
                    SelectedDivKND = 3;
                    break;

                case DIV.DIV_7:
                    // In the 7-split layout, views 0 to 2 are half-width tiles, the same size as a
                    // 4-split tile. Views 3 and up are quarter-width tiles, the same size as a
                    // 16-split tile. The 10-split case uses views 0 to 1 and the 13-split case
                    // uses view 0 in the same way, matching NEql_Div_Show.
                    if (viewNum > 2)
                    {
                        SelectedDivKND = 3;
                    }
                    else
                    {
                        SelectedDivKND = 1;
                    }
                    break;

                case DIV.DIV_10:
                    if (viewNum > 1)
                    {
                        SelectedDivKND = 3;
                    }
                    else
                    {
                        SelectedDivKND = 1;
                    }
                    break;

                case DIV.DIV_13:
                    if (viewNum > 0)
                    {
                        SelectedDivKND = 3;
                    }
                    else
                    {
                        SelectedDivKND = 1;
                    }
                    break;

                case DIV.DIV_1:			// 1分割選択中 (SelectedDivKND = 0)
                default:
                    break;
            }

            // The chosen stream number is still capped by setH264StreamNum_sub against what the
            // device at IPA and CH reports.
            this.setH264StreamNum_sub(viewNum, m_H264StreamNo[SelectedDivKND], StreamFormat, IPA, CH);

        }

        /// <summary>
        /// MPEG4/H.264の受信ポートを初期化する。　当日の秒数から求める。
        /// </summary>
        private void initializeMpeg4H264Port()
        {
            // Gives every view the same starting port offset, taken from the clock, so that
            // restarts at different times tend to use different receive ports.
            OutputLog.OutputLog("[CALL]initializeMpeg4H264Port"
                                , LogLevel.INFO);

            //分＊60秒と秒の和の下３桁を2で割って切り抜け分を+1にしたものを基準ポートとする
            int port;
            int i;
            DateTime d = DateTime.Now;
            // The offset is always even and below MPEG4_PORT_RANGE. For example, at minute 12 and
            // second 35, 12*60+35 = 755. With a range above 756, the odd 755 is bumped to 756.
            port = (d.Minute * 60 + DateTime.Now.Second) % MPEG4_PORT_RANGE;
            if (port % 2 != 0)
            {
                port++;
            }
            // Bumping an odd value can reach the range itself (range-1 becomes range), so that
            // case wraps to 0.
            if (port >= MPEG4_PORT_RANGE)
            {
                port = 0;
            }

            // All views share one offset value here. setMpeg4H264Port keeps them apart by giving
            // each view its own block of MPEG4_PORT_RANGE ports.
            for (i = 0; i < _mpeg4PortNumber.Length; i++)
            {
                _mpeg4PortNumber[i] = port;
                OutputLog.OutputLog("[CALL]initializeMpeg4H264Port[" + i + "]="+_mpeg4PortNumber[i]
                                , LogLevel.INFO);
            }
        }

        #endregion

        #region "ライブ停止イベント"
        /// <summary>
        /// ライブ停止する場合
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FrmMonitor_OnStopLive(object sender, System.EventArgs e)
		{
            OutputLog.OutputLog("[EVENT]FrmMonitor_OnStopLive", LogLevel.DEBUG);
            // Events from any sender that is not a UserView are ignored. Nothing happens either
            // unless the monitor owns the connection (_flgUseMonToCon).
            UserView uv = sender as UserView;
            if( uv != null )
            {
                if (_flgUseMonToCon)        //Monitorが通信を上げている場合のみ
                {
                    int playRet = 0;
                    // A view whose icon state is not PREVIEW is playing a recording and is
                    // returned to PREVIEW at normal speed. A live view has its audio stopped first
                    // and then gets the same stop call that setLiveRate uses.
                    if (uv.getPlayIconState != (int)VideoStatus.PREVIEW)
                    {
                        //録画再生
                        playRet = uv.PlayControl((int)VideoStatus.PREVIEW, VideoSpeedDef.SPEED_NORMAL, 0);             //停止操作
                    }
                    else
                    {
                        //ライブ
                        //音声再生を停止
                        opeAudioStop(uv.viewNum);
                        // The result is 0 on success. Any other value goes to the error branch
                        // below, where it is reduced to an error code.
                        playRet = uv.PlayControl(1, 1, 0);
                    }

                    OutputLog.OutputLog("FrmMonitor_OnStopLive playControl result[" + playRet.ToString() + "]"
                                        , LogLevel.DEBUG);

                    // 正常応答
                    if( playRet == 0 )
                    {
                        // NWDisconnect中にフラグをOFFする。
                        uv.ConnectFlg = false;
                        // The icon state is read again after the stop call and decides between
                        // closing the playback view and disconnecting the live one.
                        if (uv.getPlayIconState != (int)VideoStatus.PREVIEW)
                        {
                            //録画再生
                            UserViewCtrls[uv.viewNum].Close();
                        }
                        else
                        {
                            //ライブ
                            OutputLog.OutputLog("FrmMonitor_OnStopLive:viewNum[" + uv.viewNum.ToString() + "] DisConnectHDR()"
                                                , LogLevel.DEBUG);
                            DisConnectHDR(uv.viewNum);
                        }

                        // A non-empty IPAddress in ViewPSAPISet means settings from the PS API are
                        // waiting for this view. They are applied now, after the old connection
                        // has been released.
                        if (!String.IsNullOrEmpty(uv.ViewPSAPISet.IPAddress))        // IPAddressが空以外
                        {
                            // PSから取得したノードの設定情報を画面に描画する
                            // H.264配信ストリーム番号を求める
                            this.setStreamNum(Now_Div_Id, uv.viewNum, uv.ViewPSAPISet.StreamFormat, uv.ViewPSAPISet.IPAddress, uv.ViewPSAPISet.CHNo);
                            setQuickSyncVideo(uv.viewNum);
                            // 画像表示モード
                            setDispMode(uv.viewNum);
                            setH264ColorRangeMode(uv.viewNum);

                            uv.setPSAPI(uv.ViewPSAPISet);

                            // 解像度指定モードの設定
                            setDecResolutionMode(uv.viewNum);

                            // PLAYCMD decides what restarts. If it is empty, a live view is
                            // started. If it is set, recorded playback starts and PLAYCMD is
                            // cleared so that the next stop does not replay it.
                            if (String.IsNullOrEmpty(uv.ViewPSAPISet.PLAYCMD))	// 録画API/イベント再生API以外
                            {
                                // 接続開始
                                this.opeLive(uv.viewNum, uv.ViewPSAPISet);	// ライブ開始
                            }
                            else
                            {											// Monitor-PS間データ通信
                                clearQuickSyncVideo(uv.viewNum);
                                // 録画再生開始
                                this.opeInsMultiPlay(uv.viewNum, uv.ViewPSAPISet);		// 録画再生開始
                                uv.ViewPSAPISet.PLAYCMD = null;		// 予約再生フラグをクリア
                            }
                            // 取得ノードの設定情報を消す
                            uv.ViewPSAPISet.IPAddress = null;
                        }
                        else
                        {
                            // 画像を消去する
                            uv.ClearImage();
                            // With no pending settings, the view is left blank.
                            uv.blackPicture = true;
                        }

                    }
                    else
                    {
                        // エラー時、エラーコードを求める
                        int errorCode = ( playRet / 10000000 * 1000 ) + ( playRet % 1000);
                        // The code is built from the digits above the ten-millionth place times
                        // 1000, plus the last three digits. For example, 20000123 gives 2*1000 +
                        // 123 = 2123. Only PARAMETER_ERROR starts the background worker, and only
                        // when that worker is not already busy.
                        if (errorCode == (int)MpegDll.PARAMETER_ERROR)
                        {
                            // エラーが呼び出し中以外の場合 bgw_startを実行
                            if (!uv.bgwIsBusy)
                            {
                                uv.bgw_start();
                            }
                        }

                    }
                }
            }
		}
        #endregion

        #region "画面制御にからむイベント処理"            

        #region "表示モード切替"
        /// <summary>
        /// 画面モード変更
        /// </summary>
        /// <param name="id"></param>
        private void Div_Show(DIV id)
        {
            OutputLog.OutputLog("[CALL]Div_Show", LogLevel.DEBUG);
            // Calls made before the view controls exist, or with DIV.None, return without changing
            // Now_Div_Id.
            if (UserViewCtrls == null)
            {
                return;
            }
            if ((Int16)id == 0)
            {
                return;
            }

            // The enum value is used as a count of views. Square counts get an even grid and the
            // rest get the mixed large and small layout.
            switch (id)
            {
                case DIV.DIV_1:
                case DIV.DIV_4:
                case DIV.DIV_9:
                case DIV.DIV_16:
                    Eql_Div_Show(id);
                    break;
                default:
                    NEql_Div_Show(id);
                    break;
            }

            // Now_Div_Id is updated only after placement, so callers that read it (setStreamNum,
            // setLiveRate) see the layout now on screen.
            Now_Div_Id = id;

            if (Now_Div_Id != DIV.DIV_1 && Now_Div_Id != DIV.DIV_4)
            {
                // Display patterns only page the 1- and 4-split layouts, so the pattern resets to
                // 0 for every other layout.
                Now_Disp_Pattern = 0;
            }
        }

        #region "delegate宣言"
        /// <summary>
        /// ID  4,9,16の場合に画面操作する場合に使用
        /// このDelegateに登録される関数はUIスレッドで実行
        /// </summary>
        private delegate void Eql_Div_Show_Delegate(DIV ID);
        #endregion

        /// <summary>
        /// 4,9,16の画面構成の場合に実行
        /// </summary>
        /// <param name="ID"></param>
        private void Eql_Div_Show(DIV ID)
        {
            // Invoke is synchronous, so a caller on a worker thread blocks until the layout has
            // been applied on the UI thread.
            if (Thread.CurrentThread != this.Dispatcher.Thread)
            {
                //UIスレッド以外からの呼び出しはUIスレッドで実行する
                this.Dispatcher.Invoke(new Eql_Div_Show_Delegate(Eql_Div_Show), new object[] { ID });
                return;
            }
            //2011.03.29 画面モード変更時にwidth,heightがずれるため変更
            int DIVNUM;
            int NUM;
            int viewNum = 0;
            double width;
            double height;
            double width1;
            double height1;
            Point UIpoint = new Point(0, 0);

            Thickness UIThickness = new Thickness(0, 0, 0, 0);
            OutputLog.OutputLog("[CALL]Eql_Div_Show", LogLevel.DEBUG);

            // The numeric value of the DIV member is taken as the number of tiles (1, 4, 9 or 16).
            NUM = (Int16)ID;                                            //ID：分割数を代入

            // The side of the square grid. For example, 16 gives 4 tiles per row and per column.
            DIVNUM = (int)Math.Sqrt(NUM);                               //1～4

            // For example, with a 1200x900 grid and DIV_9, each tile is 400x300.
            width = this.MonitorGrid.ActualWidth / DIVNUM;              //グリッド幅 ÷ (エリア数の縦サイズ)
            height = this.MonitorGrid.ActualHeight / DIVNUM;            //グリッド高 ÷ (エリア数の横サイズ)

            // A quarter-grid size, given to views beyond the 9 or 16 that are placed so that
            // hidden views still have a small size.
            width1 = this.MonitorGrid.ActualWidth / 4;
            height1 = this.MonitorGrid.ActualHeight / 4;

            // Every view up to MAX_COUNT_VIEW is stopped and hidden, not only the ones in use, so
            // nothing from the previous layout stays on screen.
            for (; viewNum < MAX_COUNT_VIEW; viewNum++)
            {
                //各ビューの初期化
                this.opeStopDispView(viewNum);                          //カメラ映像表示を停止
                this.UserViewCtrls[viewNum].Visibility = Visibility.Hidden;//カメラ映像表示用のWPFコントロールを非表示にする
                // A view still showing the sync mark is put back to plain PREVIEW state. Its
                // timeout, gap skipping, record status and CGI play state are reset, and any
                // remembered pre-connect flag is dropped.
                if (this.UserViewCtrls[viewNum].getSyncMarkVisible == Visibility.Visible)
                {
                    this.UserViewCtrls[viewNum].setSyncMarkVisible(Visibility.Hidden);
                    this.UserViewCtrls[viewNum].HttpTimeout = 5;
                    this.UserViewCtrls[viewNum].SkipRecordGap = 1;
                    this.UserViewCtrls[viewNum].OnRecordStatusEnable = 0;
                    this.UserViewCtrls[viewNum].setPlayIconState((int)VideoStatus.PREVIEW, 0);
                    this.CgiDecoder.setPlayState(viewNum, this.CgiDecoder.CGIPLAYStatus[(int)VideoStatus.PREVIEW]);
                    if (this.UserViewCtrls[viewNum].BeforeConnectFlg)
                    {
                        this.UserViewCtrls[viewNum].BeforeConnectFlg = false;
                    }
                }

                // 9- and 16-split layouts show views 0 to NUM-1 directly. 1- and 4-split layouts
                // page through the views instead.
                if (NUM > 4)
                {
                    //4画面で入らない部分
                    this.UserViewCtrls[viewNum].osdFontSize = 11;
                    // Views are placed row by row. For example, with DIV_9 and 400x300 tiles, view
                    // 5 lands at X = 400*(5%3) = 800 and Y = 300*(5/3) = 300.
                    if (viewNum < NUM)                              // Num = 9 or 16 のばあい
                    {
                        UIpoint.X = width * (viewNum % DIVNUM);     //表示位置を求める
                        UIpoint.Y = height * (viewNum / DIVNUM);

                        UIThickness.Left = UIpoint.X;
                        UIThickness.Top = UIpoint.Y;

                        this.UserViewCtrls[viewNum].Margin = UIThickness;           // Screen On view Orign pos
                        this.UserViewCtrls[viewNum].Width = width;      // width size Image
                        this.UserViewCtrls[viewNum].Height = height;    // height size image
                        this.UserViewCtrls[viewNum].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // Views past NUM keep no new margin. They only get a quarter-grid size and
                        // stay hidden.
                        this.UserViewCtrls[viewNum].Width = width1;
                        this.UserViewCtrls[viewNum].Height = height1;
                    }
                }
                else //4画面入る場合
                {
                    // Every view gets a position but stays hidden. Chg_DispPattern or LoadVisible
                    // decides which ones are shown.
                    this.UserViewCtrls[viewNum].osdFontSize = 20;
                    if (ID == DIV.DIV_1)
                    {
                        UIpoint.X = 0;
                        UIpoint.Y = 0;
                    }
                    else
                    {
                        // viewNum % NUM folds all views onto the same four slots, so each group of
                        // four can be shown as one page. For example, view 6 gives 6%4 = 2, which
                        // is column 0 and row 1, the bottom-left tile.
                        UIpoint.X = width * (viewNum % NUM % DIVNUM);
                        UIpoint.Y = height * (viewNum % NUM / DIVNUM);
                    }

                    UIThickness.Left = UIpoint.X;
                    UIThickness.Top = UIpoint.Y;

                    this.UserViewCtrls[viewNum].Margin = UIThickness;       // Screen On view Orign pos
                    this.UserViewCtrls[viewNum].Width = width;              // width size Image
                    this.UserViewCtrls[viewNum].Height = height;            // height size image
                }
            }
        }

        /// <summary>
        /// 表示パターンを切り替える
        /// </summary>
        /// <param name="Param">表示パターン番号</param>
        /// <param name="blnStopDisp">true:表示停止を行わない</param>
        private void Chg_DispPattern(string Param, bool blnStopDisp)
        {
            OutputLog.OutputLog("[CALL]Chg_DispPattern param[" + Param + "]", LogLevel.DEBUG);

            Int16 lNumPrm;
            // A pattern that is not a 16-bit number is ignored and leaves Now_Disp_Pattern
            // unchanged.
            if (!Int16.TryParse(Param, out lNumPrm))
            {
                return;
            }
            Now_Disp_Pattern = lNumPrm;

            // Only the 1- and 4-split layouts use patterns. For any other layout, only the number
            // is stored.
            switch (Now_Div_Id)
            {
                // In the 1-split layout, the pattern number is the index of the single view to
                // show.
                case DIV.DIV_1:
                    // 選択されたビューを表示する
                    if (!blnStopDisp)
                    {
                        // Each UI step runs directly when already on the UI thread and is
                        // otherwise marshalled synchronously through the window's Dispatcher.
                        if (this.Dispatcher.CheckAccess())
                        {
                            opeStopDispView(lNumPrm);
                        }
                        else
                        {
                            this.Dispatcher.Invoke(new Action(() => opeStopDispView(lNumPrm)), new object[0]);
                        }
                    }
                    if (this.Dispatcher.CheckAccess())
                    {
                        UserViewCtrls[lNumPrm].Visibility = Visibility.Visible;
                    }
                    else
                    {
                        this.Dispatcher.Invoke(new Action(() => UserViewCtrls[lNumPrm].Visibility = Visibility.Visible), new object[0]);
                    }

                    // それ以外のビューを非表示にする
                    for (Int16 i = 0; i < UserViewCtrls.Count; i++)
                    {
                        // Every other view is hidden, and its display is stopped too unless
                        // blnStopDisp is true.
                        if (i != lNumPrm)
                        {
                            Int16 viewNum = i;
                            if (!blnStopDisp)
                            {
                                if (this.Dispatcher.CheckAccess())
                                {
                                    opeStopDispView(viewNum);
                                }
                                else
                                {
                                    this.Dispatcher.Invoke(new Action(() => opeStopDispView(viewNum)), new object[0]);
                                }
                            }
                            if (UserViewCtrls[viewNum].Dispatcher.CheckAccess())
                            {
                                UserViewCtrls[viewNum].Visibility = Visibility.Hidden;
                            }
                            else
                            {
                                this.Dispatcher.Invoke(new Action(() => UserViewCtrls[viewNum].Visibility = Visibility.Hidden), new object[0]);
                            }
                        }
                    }
                    break;

                case DIV.DIV_4:
                    // Each 4-split page covers four consecutive views. For example, pattern 2
                    // shows views 8 to 11 and hides the rest.
                    Int16 startNum = (Int16)(4 * lNumPrm);

                    // 選択されたパターンの4ビューを表示する
                    for (Int16 sVisibleLoop = 0; sVisibleLoop < 4; sVisibleLoop++)
                    {
                        int viewNum = startNum + sVisibleLoop;
                        if (!blnStopDisp)
                        {
                            if (this.Dispatcher.CheckAccess())
                            {
                                opeStopDispView(viewNum);
                            }
                            else
                            {
                                this.Dispatcher.Invoke(new Action(() => opeStopDispView(viewNum)), new object[0]);
                            }
                        }
                        if (UserViewCtrls[viewNum].Dispatcher.CheckAccess())
                        {
                            UserViewCtrls[viewNum].Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.Dispatcher.Invoke(new Action(() => UserViewCtrls[viewNum].Visibility = Visibility.Visible), new object[0]);
                        }
                    }

                    // それ以外のビューを非表示にする
                    for (Int16 i = 0; i < UserViewCtrls.Count; i++)
                    {
                        // Hides exactly the views outside startNum to startNum+3.
                        if (i < startNum || i >= (Int16)(startNum + 4))
                        {
                            Int16 viewNum = i;
                            if (!blnStopDisp)
                            {
                                if (this.Dispatcher.CheckAccess())
                                {
                                    opeStopDispView(viewNum);
                                }
                                else
                                {
                                    this.Dispatcher.Invoke(new Action(() => opeStopDispView(viewNum)), new object[0]);
                                }
                            }
                            if (this.Dispatcher.CheckAccess())
                            {
                                UserViewCtrls[viewNum].Visibility = Visibility.Hidden;
                            }
                            else
                            {
                                this.Dispatcher.Invoke(new Action(() => UserViewCtrls[viewNum].Visibility = Visibility.Hidden), new object[0]);
                            }
                        }
                    }
                    break;
            }
        }

        #region "delegate宣言"
        /// <summary>
        ///  7,10,13の場合に画面操作する場合に使用
        /// </summary>
        private delegate void NEql_Div_Show_Delegate(DIV ID);
        #endregion

        /// <summary>
        /// 7,10,13の画面構成の場合に実行
        /// </summary>
        /// <param name="id"></param>
        private void NEql_Div_Show(DIV id)
        {
            if (Thread.CurrentThread != this.Dispatcher.Thread)
            {
                //UIスレッド以外からの呼び出しはUIスレッドで実行する
                this.Dispatcher.Invoke(new NEql_Div_Show_Delegate(NEql_Div_Show), new object[] { id });
                return;
            }

            int NUM = 0;
            int viewnum = 0;
            Point UIpoint = new Point(0, 0);
            OutputLog.OutputLog("[CALL]NEql_Div_Show", LogLevel.DEBUG);
            // The tile sizes are recomputed from the current grid size before any placement, so a
            // window resize is picked up.
            opeMakeNEDivArray();
            for (; viewnum < MAX_COUNT_VIEW; viewnum++)
            {
                //各ビューの初期化
                this.opeStopDispView(viewnum);
                this.UserViewCtrls[viewnum].Visibility = Visibility.Hidden;
                if (this.UserViewCtrls[viewnum].getSyncMarkVisible == Visibility.Visible)
                {
                    this.UserViewCtrls[viewnum].setSyncMarkVisible(Visibility.Hidden);
                    this.UserViewCtrls[viewnum].HttpTimeout = 5;
                    this.UserViewCtrls[viewnum].SkipRecordGap = 1;
                    this.UserViewCtrls[viewnum].OnRecordStatusEnable = 0;
                    this.UserViewCtrls[viewnum].setPlayIconState((int)VideoStatus.PREVIEW, 0);
                    this.CgiDecoder.setPlayState(viewnum, this.CgiDecoder.CGIPLAYStatus[(int)VideoStatus.PREVIEW]);
                    if (this.UserViewCtrls[viewnum].BeforeConnectFlg)
                    {
                        this.UserViewCtrls[viewnum].BeforeConnectFlg = false;
                    }
                }

                // Views below the split count are placed and shown. Any others are only sized
                // small and stay hidden.
                if (viewnum < (Int16)id)
                {
                    Thickness UIThickness = new Thickness(0, 0, 0, 0);
                    switch (id)
                    {
                        case DIV.DIV_7:
                            NUM = 3;
                            //7分割の場合viewnum=0～2に適用(410*240)
                            if (viewnum >= NUM)
                            {
                                this.UserViewCtrls[viewnum].osdFontSize = 11;
                                // The small views fill a 2x2 block in the bottom-right quadrant.
                                // For example, with 820x480 large and 410x240 small tiles, view 5
                                // gives (5-3)%2 = 0 and (5-3)/2 = 1, so it lands at X = 820 and Y
                                // = 480+240 = 720.
                                UIpoint.X = this.NE_DIV_Width_Array[1] + this.NE_DIV_Width_Array[0] * ((viewnum - NUM) % 2);
                                UIpoint.Y = this.NE_DIV_Height_Array[1] + this.NE_DIV_Height_Array[0] * ((viewnum - NUM) / 2);

                                UIThickness.Left = UIpoint.X;
                                UIThickness.Top = UIpoint.Y;

                                this.UserViewCtrls[viewnum].Margin = UIThickness;
                                this.UserViewCtrls[viewnum].Width = this.NE_DIV_Width_Array[0];
                                this.UserViewCtrls[viewnum].Height = this.NE_DIV_Height_Array[0];
                            }
                            break;
                        case DIV.DIV_10:
                            NUM = 2;
                            //10分割の場合viewnum=0～1に適用(616*360)
                            if (viewnum >= NUM)
                            {
                                this.UserViewCtrls[viewnum].osdFontSize = 11;
                                // The small views fill the bottom half, four per row. For example,
                                // view 7 gives (7-2)%4 = 1 and (7-2)/4 = 1, so it lands at X = 410
                                // and Y = 480+240 = 720.
                                UIpoint.X = this.NE_DIV_Width_Array[0] * ((viewnum - NUM) % 4);
                                UIpoint.Y = this.NE_DIV_Height_Array[1] + this.NE_DIV_Height_Array[0] * ((viewnum - NUM) / 4);

                                UIThickness.Left = UIpoint.X;
                                UIThickness.Top = UIpoint.Y;

                                this.UserViewCtrls[viewnum].Margin = UIThickness;
                                this.UserViewCtrls[viewnum].Width = this.NE_DIV_Width_Array[0];
                                this.UserViewCtrls[viewnum].Height = this.NE_DIV_Height_Array[0];
                            }
                            break;
                        case DIV.DIV_13:
                            // View 0 takes the top-left quadrant and the twelve small views fill
                            // the rest of a 4x4 grid of small tiles.
                            NUM = 1;
                            //13分割の場合viewnum=0に適用(820*480)
                            if (viewnum >= NUM)
                            {

                                this.UserViewCtrls[viewnum].osdFontSize = 11;
                                // Views 1 to 4 form a 2x2 block in the top-right quadrant. For
                                // example, view 4 gives (4-1)%2 = 1 and (4-1)/2 = 1, so it lands
                                // at X = 820+410 and Y = 240.
                                if (1 <= viewnum && viewnum < 5)
                                {
                                    UIpoint.X = this.NE_DIV_Width_Array[1] + this.NE_DIV_Width_Array[0] * ((viewnum - NUM) % 2);
                                    UIpoint.Y = this.NE_DIV_Height_Array[0] * ((viewnum - NUM) / 2);
                                }
                                else if ((5 <= viewnum && viewnum < 7) || (9 <= viewnum && viewnum < 11))
                                {
                                    // Views 5, 6, 9 and 10 fill columns 0 and 1 of the bottom
                                    // half. For example, view 9 gives (9-1)%4 = 0 and (9-5)/4 = 1,
                                    // so it lands at X = 0 and Y = 480+240 = 720.
                                    UIpoint.X = this.NE_DIV_Width_Array[0] * ((viewnum - NUM) % 4);
                                    UIpoint.Y = this.NE_DIV_Height_Array[1] + this.NE_DIV_Height_Array[0] * ((viewnum - 5) / 4);
                                }
                                else
                                {
                                    // Views 7, 8, 11 and 12 fill columns 2 and 3 of the bottom
                                    // half. For example, view 11 gives (11-1)%4 = 2 and (11-1)/4+1
                                    // = 3, so it lands at X = 820 and Y = 720.
                                    UIpoint.X = this.NE_DIV_Width_Array[0] * ((viewnum - NUM) % 4);
                                    UIpoint.Y = this.NE_DIV_Height_Array[0] * ((viewnum - NUM) / 4 + 1);
                                }

                                UIThickness.Left = UIpoint.X;
                                UIThickness.Top = UIpoint.Y;

                                this.UserViewCtrls[viewnum].Margin = UIThickness;
                                this.UserViewCtrls[viewnum].Width = this.NE_DIV_Width_Array[0];
                                this.UserViewCtrls[viewnum].Height = this.NE_DIV_Height_Array[0];
                            }
                            break;
                    }
                    // The large views run left to right and then top to bottom across the 2x2
                    // quadrants. For example, view 2 lands at X = 0 and Y = 480.
                    if (viewnum < NUM)
                    {
                        //全体に適用(820*480)
                        this.UserViewCtrls[viewnum].osdFontSize = 20;
                        UIpoint.X = this.NE_DIV_Width_Array[1] * (viewnum % 2);
                        UIpoint.Y = this.NE_DIV_Height_Array[1] * (viewnum / 2);

                        UIThickness.Left = UIpoint.X;
                        UIThickness.Top = UIpoint.Y;

                        this.UserViewCtrls[viewnum].Margin = UIThickness;
                        this.UserViewCtrls[viewnum].Width = this.NE_DIV_Width_Array[1];
                        this.UserViewCtrls[viewnum].Height = this.NE_DIV_Height_Array[1];
                    }
                    this.UserViewCtrls[viewnum].Visibility = Visibility.Visible;
                }
                else
                {
                    //上記以下のviewnumに適用(小四角)
                    this.UserViewCtrls[viewnum].osdFontSize = 11;
                    // Views beyond the split count get the small size so that any later display
                    // uses the small tile size.
                    this.UserViewCtrls[viewnum].Width = this.NE_DIV_Width_Array[0];
                    this.UserViewCtrls[viewnum].Height = this.NE_DIV_Height_Array[0];
                }
            }
        }
        #endregion

        #region "画面配置配コントロールの作成"
        /// <summary>
        /// 4,9,16画面以外の配置を作る処理
        /// </summary>
        private void opeMakeNEDivArray()
        {
            //7,10,13で使用するmake処理
            Double area_width;                                      //エリアの最大値幅
            Double area_height;                                     //エリアの最大値の高さ

            Double[] width_array = new Double[2];                     //エリア幅(小,大)
            Double[] height_array = new Double[2];                    //エリア高さ(小,大)

            OutputLog.OutputLog("[CALL]opeMakeNEDivArray", LogLevel.DEBUG);

            // The array index is the tile size: [0] is a quarter of the grid side (small) and [1]
            // is half (large). For example, a 1640x960 grid gives small 410x240 and large 820x480.
            area_width = this.MonitorGrid.ActualWidth;              //現在のエリア幅位置を保持
            area_height = this.MonitorGrid.ActualHeight;            //現在のエリア縦幅位置を保持

            width_array[0] = area_width / 4;                      //エリアの最大値幅に注し４等分する(410*240)
            width_array[1] = area_width / 2;                      //エリアの最大値幅に注し２等分する(820*480)
            height_array[0] = area_height / 4;                    //同上 高さver
            height_array[1] = area_height / 2;                    //同上

            // New arrays replace the fields on every call, so any earlier reference to the old
            // arrays keeps the old sizes.
            this.NE_DIV_Width_Array = width_array;                  //保持値を代入
            this.NE_DIV_Height_Array = height_array;                //保持値を代入

        }
        #endregion
        #endregion

        #region "データ通信、圧縮率変更、フレームレート変更、画質"

        /// <summary>
        /// ライブの場合の動画のフレームレートを指定する
        /// </summary>
        /// <param name="i"></param>
        private void setLiveRate(int i)
        {
            // The user rate is scaled up by 10 and divided across the tiles. For example,
            // m_JpegRate 8 with DIV_4 gives 80/4 = 20 before chgRate snaps it to a table value.
            int rate = this.m_JpegRate * 10 / (int)Now_Div_Id;
            int nRet = chgRate(rate, _cameraLiveRateArray);
            // A connected view is stopped and disconnected so that the new frame rate takes effect
            // on the next connection. BeforeConnectFlg records that the view was connected.
            if (UserViewCtrls[i].ConnectFlg == true)
            {
                UserViewCtrls[i].BeforeConnectFlg = UserViewCtrls[i].ConnectFlg;
                this.opeAudioStop(i);
                UserViewCtrls[i].PlayControl(1, 1, 0);
                OutputLog.OutputLog("setLiveRate:viewNum[" + i.ToString() + "] DisConnectHDR()"
                                        , LogLevel.DEBUG);
                DisConnectHDR(i);
                // NWDisconnect中にフラグをOFFする。
                UserViewCtrls[i].ConnectFlg = false;
            }

            UserViewCtrls[i].TransFrameRate = nRet;
            // m_JpegRateSetting records the user rate that was last applied.
            m_JpegRateSetting = m_JpegRate;

            OutputLog.OutputLog("[CALL]setLiveRate rate=" + nRet.ToString() + ", split=" + Now_Div_Id, LogLevel.DEBUG);
        }

        /// <summary>
        /// 再生の場合の動画のフレームレートを指定する
        /// </summary>
        /// <param name="i"></param>
        private void setPlayRate(int i)
        {
            // Same scaling as setLiveRate, but against the playback rate table and without
            // disconnecting the view.
            int rate = this.m_JpegRate * 10 / (int)Now_Div_Id;
            int nRet = chgRate(rate, _playRateArray);

            UserViewCtrls[i].TransFrameRate = nRet;
            m_JpegRateSetting = m_JpegRate;

            OutputLog.OutputLog("[CALL]setPlayRate rate=" + nRet.ToString() + ", split=" + Now_Div_Id, LogLevel.DEBUG);
        }

        /// <summary>
        /// 1~10のレート設定で入力された設定値を、1~30 の値に変換します。
        /// </summary>
        /// <param name="rate"></param>
        /// <param name="rateArray"></param>
        /// <returns></returns>
        private int chgRate(int rate, int[] rateArray)
        {
            // Takes the table entry just below the first entry that exceeds rate. With a table
            // such as {1,5,10,15,30}, a rate of 20 gives 15 and a rate of 3 gives 1. A rate at or
            // above the last entry, or a table with fewer than two entries, leaves rate unchanged.
            int nRet = rate;
            for (int j = 0; j < (rateArray.Length - 1); j++)
            {
                if (rate < rateArray[j + 1])
                {
                    nRet = rateArray[j];
                    break;
                }
            }
            OutputLog.OutputLog("[CALL]chgRate " + rate.ToString() + " => " + nRet.ToString(), LogLevel.DEBUG);

            return nRet;
        }

        /// <summary>
        /// JPEGの解像度を設定する
        /// </summary>
        /// <param name="i"></param>
        /// <param name="nRes"></param>
        private void setResolutionNum(int i, int nRes)
        {
            // A code with no case below keeps the QVGA default.
            int nResNum = RES_QVGA;
            OutputLog.OutputLog("[CALL]setResolution(" + i.ToString() + ", " + nRes.ToString() + ")", LogLevel.INFO);
            switch (nRes)
            {
                case 3:
                    nResNum = RES_QQVGA;
                    break;
                case 2:
                    nResNum = RES_QVGA;
                    break;
                case 1:
                    nResNum = RES_VGA;
                    break;
                case 0:
                    nResNum = RES_4VGA;
                    break;
                case 4:
                    nResNum = RES_2992;
                    break;
                case 5:
                    nResNum = RES_2816;
                    break;
                case 6:
                    nResNum = RES_2560;
                    break;
                case 7:
                    nResNum = RES_2048;
                    break;
                case 8:
                    nResNum = RES_1920;
                    break;
                case 9:
                    nResNum = RES_1280;
                    break;
                case 10:
                    nResNum = RES_800;
                    break;
            }
            // Nothing changes when the resolution is already set. A connected view is disconnected
            // and redrawn before the new value is stored.
            if (UserViewCtrls[i].JPEGResolution != nResNum)
            {
                if (UserViewCtrls[i].ConnectFlg)
                {
                    DisConnect(i);
                    this.SettingDisp(i);
                }
                OutputLog.OutputLog("PS-API No" + i.ToString() + " SetResolutionNum:" + nRes, LogLevel.INFO);
                UserViewCtrls[i].JPEGResolution = nResNum;
            }
        }

        /// <summary>
        /// MPEG4の解像度を設定する
        /// </summary>
        /// <param name="i"></param>
        /// <param name="nRes"></param>
        private void setMpeg4ResolutionNum(int i, int nRes)
        {
            // Only codes 1 (VGA) and 2 (QVGA) are recognized. Any other code falls back to QVGA.
            int nResNum = RES_QVGA;
            OutputLog.OutputLog("[CALL]setMpeg4ResolutionNum(" + i.ToString() + ", " + nRes.ToString() + ")", LogLevel.INFO);
            switch (nRes)
            {
                case 2:
                    nResNum = RES_QVGA;
                    break;
                case 1:
                    nResNum = RES_VGA;
                    break;
            }
            if (UserViewCtrls[i].MPEG4Resolution != nResNum)
            {
                if (UserViewCtrls[i].ConnectFlg)
                {
                    DisConnect(i);
                    this.SettingDisp(i);
                }
                OutputLog.OutputLog("PS-API No" + i.ToString() + " setMpeg4ResolutionNum:" + nRes, LogLevel.INFO);
                UserViewCtrls[i].MPEG4Resolution = nResNum;
            }
        }

        /// <summary>
        /// H.264の解像度を設定する
        /// </summary>
        /// <param name="i"></param>
        /// <param name="nRes"></param>
        private void setH264ResolutionNum(int i, int nRes)
        {
            int nResNum = RES_QVGA;
            OutputLog.OutputLog("[CALL]setH264ResolutionNum(" + i.ToString() + ", " + nRes.ToString() + ")", LogLevel.INFO);

            // The code is stored as given, not mapped through the RES_ constants as the JPEG and
            // MPEG4 setters do.
            nResNum = nRes;
            // 0が指定された場合は現在の解像度を維持する
            if (nResNum == 0)
            {
                // With 0, the value equals the current resolution, so the comparison below is
                // false and the view is left connected.
                nResNum = UserViewCtrls[i].H264Resolution;
            }

            if (UserViewCtrls[i].H264Resolution != nResNum)
            {
                if (UserViewCtrls[i].ConnectFlg)
                {
                    DisConnect(i);
                    this.SettingDisp(i);
                }
                OutputLog.OutputLog("PS-API No" + i.ToString() + " setH264ResolutionNum:" + nRes, LogLevel.INFO);
                UserViewCtrls[i].H264Resolution = nResNum;
            }
        }

        /// <summary>
        /// H.264配信ストリーム番号を設定する
        /// </summary>
        /// <param name="i"></param>
        /// <param name="nStreamNum"></param>
        private void setH264StreamNum(int i, int nStreamNum)
        {
            OutputLog.OutputLog("[CALL]setH264StreamNum ViewNum:"+ i + ", StremNo:[ " + nStreamNum + "]", LogLevel.INFO);

            this.setH264StreamNum_sub(i, nStreamNum, UserViewCtrls[i].StreamFormat, UserViewCtrls[i].IPAddr, UserViewCtrls[i].DispCH);

        }

        /// <summary>
        /// 配信ストリーム番号を最大値で補正して設定する
        /// </summary>
        /// <param name="viewNum">表示番号</param>
        /// <param name="StreamNum">ストリーム番号</param>
        /// <param name="StreamFormat">ストリーム形式</param>
        /// <param name="IPA">IPアドレス</param>
        /// <param name="CH">CH</param>
        private void setH264StreamNum_sub(int viewNum, int StreamNum, int StreamFormat, string IPA, int CH)
        {
            OutputLog.OutputLog("[CALL]setH264StreamNum_sub viewNum:[" + viewNum + "], StremNo:[" + StreamNum + "], StreamFormat:[" + StreamFormat + "], IPA:[" + IPA + "], CH:[" + CH + "]", LogLevel.DEBUG);

            // StreamNoの最大値を取得する
            int nMaxStream = this.getMaxStreamNumber(IPA, CH);
            // 取得に失敗した場合、配信ストリームを2にする
            if (nMaxStream < 0)
            {
                // If the device's maximum cannot be read (a negative result), the maximum is taken
                // as 2.
                nMaxStream = 2;
            }

            // stream数(2-3)
            if (StreamFormat == 1) //CGIの場合はデフォルトは2
            {
                // For StreamFormat 1, requests of 3 or more become 2, whatever the device maximum
                // is.
                if (StreamNum >= 3)
                {
                    StreamNum = 2;
                }
            }
            else
            {
                // For other formats, the request is clamped to the device maximum. For example, a
                // request of 4 with a maximum of 3 gives 3.
                if (nMaxStream < StreamNum)
                {
                    StreamNum = nMaxStream;
                }
            }

            // A connected view is disconnected before the number changes. An unchanged number
            // leaves it connected.
            if (UserViewCtrls[viewNum].StreamNumber != StreamNum)
            {
                if (UserViewCtrls[viewNum].ConnectFlg)
                {
                    DisConnect(viewNum);
                    this.SettingDisp(viewNum);
                }
                OutputLog.OutputLog("PS-API No" + viewNum.ToString() + " SetStreamNum:" + StreamNum, LogLevel.INFO);
                UserViewCtrls[viewNum].StreamNumber = StreamNum;
            }
        }

        /// <summary>
        /// MPEG4/H.264の受信ポートを設定する
        /// </summary>
        /// <param name="i"></param>
        private void setMpeg4H264Port(int i)
        {
            OutputLog.OutputLog("[CALL]setMpeg4H264Port(" + i.ToString() + ")", LogLevel.INFO);

            //MPEG4用の受信ポート
            int receivePort = i * MPEG4_PORT_RANGE + FrmMonitor.MPEG4_PORT_START_NUM + _mpeg4PortNumber[i];
            // The port is i*MPEG4_PORT_RANGE + MPEG4_PORT_START_NUM + offset, so each view has its
            // own block of ports. For example, view 2 with offset 756 gets 2*range + start + 756.
            // The offset then moves up by 2 so that the next call gets the next even port.
            _mpeg4PortNumber[i] += 2;
            //MPEG4の受信ポート番号が999までだった場合は０から再度始める
            if (_mpeg4PortNumber[i] >= MPEG4_PORT_RANGE)
            {
                // When the offset reaches the range it wraps to 0, so ports stay inside the view's
                // own block.
                _mpeg4PortNumber[i] = 0;
            }

            // MPEG4 and H.264 share the same receive port.
            UserViewCtrls[i].MPEG4Port = receivePort;
            UserViewCtrls[i].H264Port = receivePort;

            OutputLog.OutputLog("PS-API No" + i.ToString() + " setMpeg4H264Port:" + receivePort.ToString(), LogLevel.INFO);
        }

        #endregion

        #endregion

    }

}
