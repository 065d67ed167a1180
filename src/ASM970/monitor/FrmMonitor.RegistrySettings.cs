/*
 * Keeps the monitor window's video views in step with registry settings, retry timers and CGI
 * commands. Two timers share each view's error mark: RetryTimer_Tick raises it for a failing view
 * and, on a later tick, re-sends the privacy mask and restarts live; chkMonTimer_Tick clears it
 * once playback recovers. readRegistFirst loads the window geometry and the m_* stream fields at
 * startup, and opeReflectChgRegist and opeRegistryChgPerf refresh single values when a change is
 * reported. Work that touches views from another thread is passed to the window Dispatcher with
 * Invoke. PSAPI settings from the CGI decoder go through opePSAPISet, which checks, starts live or
 * starts playback for each view.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Forms;

using ASM970.Lib.Common;
using ASM970.Lib.RegistryAccess;
using ASM970.Lib.RemoteTransObject;
using ASM970.Lib.WriteLog;
using ASM970.monitor.ImageWindow;
using ASM970.monitor.WriteLog;
using Microsoft.Win32;
using System.Windows.Threading;
using ASM970.Lib.OperationLog;








namespace ASM970.monitor
{
    /// <summary>
    /// FrmMonitor.xaml の相互作用ロジック
    /// </summary>
    public partial class FrmMonitor : System.Windows.Window
    {



        #region " ReTry処理 "
        
        /// <summary>
        /// Acts only when the view's audio-send mark is showing. That mark is always hidden, and
        /// the error mark is shown only when error is true. A view whose audio mark is already
        /// hidden is left as it is, so no error mark appears for a view that was not sending audio.
        /// </summary>
        private void opeAudioSndErrorMark(UserView lView, bool error)
        {
            OutputLog.OutputLog("[Call]opeAudioSndErrorMark", LogLevel.DEBUG);
            if (lView.AudioSndMarkVisible == Visibility.Visible)
            {
                lView.AudioSndMarkVisible = Visibility.Hidden;
                if (error)
                {
                    lView.AudioSndErrorMarkVisible = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Checks every view on each tick, and each view takes at most one of two branches. A view
        /// that has just failed is only marked on this tick. Because of the else-if, its retry runs
        /// on a later tick, once its mark is already visible and its icon is in PREVIEW state.
        /// </summary>
        private void RetryTimer_Tick(object sender, EventArgs e)
        {


            for (int i = 0; i < UserViewCtrls.Count; i++)
            {
                // A play status of -1 counts as a failure. Views flagged blackPicture never get an
                // error mark here, so they never reach the retry branch either.
                if (UserViewCtrls[i].ErrorMarkVisible == Visibility.Hidden && UserViewCtrls[i].GetPlayStatus == -1 && !UserViewCtrls[i].blackPicture)
                {
                    UserViewCtrls[i].ErrorMarkVisible = Visibility.Visible;
                    OutputLog.OutputLog("[EVENT]RetryTimer_Tick Retry-Live SetErrorMark [ViewNum]" + i, LogLevel.INFO);
                }
                else if (UserViewCtrls[i].ErrorMarkVisible == Visibility.Visible && UserViewCtrls[i].getPlayIconState == (int)VideoStatus.PREVIEW)
                {
                    // Retry path: the privacy mask is sent again before the stream is restarted,
                    // so the restored live image comes back masked.
                    OutputLog.OutputLog("[EVENT]RetryTimer_Tick Retry-Live", LogLevel.DEBUG);
                    //プライバシーマスク再送
                    usrViewWrap_opeSetPrivacyMask(UserViewCtrls[i], UserViewCtrls[i].IPAddr, UserViewCtrls[i].DispCH);
                    // View 0 is the only one that also re-runs opeAudioCheck(0) before it
                    // restarts. The other views skip the audio check and do the same two restart
                    // steps.
                    if (i == 0)
                    {
                        opeAudioCheck(0);
                        // The multicast/auto-start and network mode is set on the view before
                        // opeLiveLocal is called with false.
                        UserViewCtrls[i].SetMultiAutoStModeAndInetModeCAM();
                        opeLiveLocal(i, false);
                    }
                    //#'Retry Live イメージ出力
                    else
                    {
                        UserViewCtrls[i].SetMultiAutoStModeAndInetModeCAM();
                        opeLiveLocal(i, false);
                    }
                }
            }
        }

        /// <summary>
        /// Counterpart to RetryTimer_Tick: it clears a visible error mark as soon as a view's play
        /// status is anything other than -1. Clearing the mark also stops RetryTimer_Tick from
        /// retrying that view.
        /// </summary>
        private void chkMonTimer_Tick(object sender, EventArgs e)
        {

            for (int i = 0; i < UserViewCtrls.Count; i++)
            {
                if (UserViewCtrls[i].ErrorMarkVisible == Visibility.Visible && UserViewCtrls[i].GetPlayStatus != -1)
                {
                    UserViewCtrls[i].ErrorMarkVisible = Visibility.Hidden;
                    OutputLog.OutputLog("[EVENT]chkMonTimer_Tick DeleteErrorMark [ViewNum]" + i, LogLevel.INFO);
                }
            }
        }

        #endregion

        #region " イベント処理 "

        /// <summary>
        /// Any exception that reaches the dispatcher is logged at INFO level and then ends the
        /// whole process with exit code -1. The window does not try to keep running after an
        /// unhandled UI exception.
        /// </summary>
        private void Dispatcher_UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {

            OutputLog.OutputLog("[EVENT]Dispatcher_UnhandledException:" + "[Message:" + e.Exception.Message + "]", LogLevel.INFO);
            System.Environment.Exit(-1);
        }

        /// <summary>
        /// Handles one changed registry value name per call by comparing it exactly with known
        /// names. A name that matches nothing is ignored. PrivacyMask is handled only when
        /// MonitorWindowNumber is 1. Each branch reads the current value again instead of relying
        /// on the caller to pass it.
        /// </summary>
        private void opeReflectChgRegist(string _RegistName)
        {
            ClsRegAccess regReader = new ClsRegAccess();
            OutputLog.OutputLog("[CALL]opeReflectChgRegist", LogLevel.DEBUG);
            // Day Format is stored in the System key, not the Monitor key, and is read with 0, 0
            // and 4 as its last arguments. The value is copied into every view, directly on the UI
            // thread or through a blocking Dispatcher.Invoke from other threads.
            if (_RegistName.Equals("Day Format"))	//P6WS対応 - 日時表示形式
            {
                m_DayFormat = regReader.getRegData("SOFTWARE\\Lorvolin\\ASM970\\System", "Day Format", 0,  0, 4);
                regReader = null;
                if (this.Dispatcher.CheckAccess())
                {
                    foreach (UserView usr in UserViewCtrls)
                    {
                        usr.m_DayFormat = m_DayFormat;
                    }
                }
                else
                {
                    // The lambda reads the m_DayFormat field when it runs. It therefore applies
                    // the value just stored above, not a captured copy.
                    Action applyDayFormat = () => 
                    {
                        foreach (UserView usr in UserViewCtrls)
                        {
                            usr.m_DayFormat = m_DayFormat;
                        }
                    };
					this.Dispatcher.Invoke(applyDayFormat);
                }
            }
            else if (_RegistName.Equals("Time Format"))	//P6WS対応 - 日時表示形式
            {
                // Same pattern as Day Format: read from the System key with 0, 0 and 1, then
                // copied to every view on the UI thread.
                m_TimeFormat = regReader.getRegData("SOFTWARE\\Lorvolin\\ASM970\\System", "Time Format", 0,  0, 1);
                regReader = null;
                if (this.Dispatcher.CheckAccess())
                {
                    foreach (UserView usr in UserViewCtrls)
                    {
                        usr.m_TimeFormat = m_TimeFormat;
                    }
                }
                else
                {
                    Action applyTimeFormat = () =>
                    {
                        foreach (UserView usr in UserViewCtrls)
                        {
                            usr.m_TimeFormat = m_TimeFormat;
                        }
                    };
                	this.Dispatcher.Invoke(applyTimeFormat);
                }
            }
            else if (_RegistName.Equals("BorderColor"))
            {
                int nBorder = 0;
                // The local nBorder starts at 0 and is passed as the default argument. Unlike the
                // format branches, this branch always goes through Dispatcher.Invoke at Normal
                // priority, whatever thread it is called on.
                nBorder = regReader.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Monitor","BorderColor",nBorder, 0, 2);
                Action dispAct = () => { ViewBorderColorChange(nBorder); };
                this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, dispAct);
                regReader = null;
            }
            else if (_RegistName.Equals("ImageSize"))	//P6WS対応 - 
            {
                // ImageSize codes as used here: 0 and 2 are fixed presets that write Width and
                // Height into the Disp key and notify, and 1 is the user setting. Any other value
                // matches no case and does nothing.
                int nChg = regReader.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Monitor", "ImageSize", 0, 0, 2);
                int width = 0, height = 0;
                switch (nChg)
                {
                    case 0:     //推奨サイズ
                    case 2:     //16:9推奨サイズ
                        // Cases 0 and 2 share one body, and this test picks the size pair. For
                        // example, nChg 2 writes Fix_16_9_Res_Width and Fix_16_9_Res_Height into
                        // Disp.
                        if (nChg == 0)
                        {
                            height = Recommended_Res_Height;
                            width = Recommended_Res_Width;
                        }
                        else
                        {
                            height = Fix_16_9_Res_Height;
                            width = Fix_16_9_Res_Width;
                        }
                        regReader.setRegData("SOFTWARE\\Lorvolin\\ASM970\\Monitor\\Disp", "Width",width);
                        regReader.setRegData("SOFTWARE\\Lorvolin\\ASM970\\Monitor\\Disp", "Height", height);

                        // After the new size is written, an EventObj with FunctionNo 4 and this
                        // window's number is sent through mc.
                        EventObj objEvent = new EventObj();
                        objEvent.FunctionNo = 4;
                        // When mc is null the registry still holds the new size, but no message is
                        // sent.
                        if (mc != null)
                        {
                            objEvent.MonitorWindowNumber = MonitorWindowNumber;
                            mc.sendmessage(objEvent);
                        }
                        objEvent = null;
                        break;
                    case 1:     //ユーザー設定
                        // For the user setting, the stored Width (default Recommended_Res_Width)
                        // decides which preset code is written back. For example, a width equal to
                        // Fix_16_9_Res_Width stores ImageSize 2, and any other width stores 0. The
                        // value 1 is therefore replaced by a preset code.
                        width = regReader.getRegDataPos("SOFTWARE\\Lorvolin\\ASM970\\Monitor\\Disp", "Width", Recommended_Res_Width);
                        if (Fix_16_9_Res_Width == width)
                        {
                            regReader.setRegData("SOFTWARE\\Lorvolin\\ASM970\\Monitor", "ImageSize", 2);
                        }
                        else
                        {
                            regReader.setRegData("SOFTWARE\\Lorvolin\\ASM970\\Monitor", "ImageSize", 0);
                        }
                        regReader = null;
                        return;
                }
            }


            //親機制御
            else if ("PrivacyMask".Equals(_RegistName) && MonitorWindowNumber == 1)
            {
                //プライバシーマスクの変更受信待ち
                int rValue = regReader.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Monitor",  "PrivacyMask", 0, 0, 1);

                // blnPrivacyMaskOnPlay records whether masking during playback is on, so a value
                // equal to the current state does nothing. When it is on, only 0 turns it off.
                // When it is off, only 1 turns it on. Views in PREVIEW state are skipped in both
                // directions.
                if (blnPrivacyMaskOnPlay)
                {
                    if (rValue == 0)
                    {
                        //コントロールパネルから実行された場合,Playの途中にマスクの解除をすると、
                        //応答が無くUIが固まるため、一時マスク解除の場合はPlayの処理から外す
                        foreach (UserView usr in UserViewCtrls)
                        {
                            if (usr.getPlayIconState != (int)VideoStatus.PREVIEW && usr.MaskShow == true)
                            {
								usr.OpeClearPrivacyMask(false);
                            }
                        }
                        blnPrivacyMaskOnPlay = false;
                    }
                }
                else if (rValue == 1)
                {
                    // Masking on play is applied only to views that are not in PREVIEW state, and
                    // the flag is set after the loop.
                    foreach (UserView usr in UserViewCtrls)
                    {
                        if (usr.getPlayIconState != (int)VideoStatus.PREVIEW)
                        {
                            usr.opeSetPrivacyMaskOnPlay();
                        }
                    }
                    blnPrivacyMaskOnPlay = true;
                }
                regReader = null;
            }
        }

        /// <summary>
        /// Takes a list of changed value names and updates the matching m_* field for each one. It
        /// then renews the streams at most once, even if several entries need a renewal. The frame
        /// rate and Quick Sync Video changes always need one. A resolution or stream-number change
        /// needs one only if its split size is used by the current layout (Now_Div_Id).
        /// </summary>
        private void opeRegistryChgPerf(List<string> chgRegList)
        {
            bool blnResRenewFlg = false;

            OutputLog.OutputLog("[CALL]opeRegistryChgPerf", LogLevel.DEBUG);

            ClsRegAccess regReader;
            regReader = new ClsRegAccess();
            for (int i = 0; i < chgRegList.Count; i++)
            {
                // Frame rate is read with 30, 5 and MAX_FRAME_RATE as its last arguments. Every
                // visible live view uses it, so it always triggers a renewal.
                if (chgRegList[i].Equals("JPEG Delivery Rate"))//P6WS対応 - JPEG形式配信フレームレート
                {
                    //CAM配信レートをセットする
                    m_JpegRate = regReader.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Performance",  "JPEG Delivery Rate", 30, 5, MAX_FRAME_RATE);
                    blnResRenewFlg = true;
                }
                else if (chgRegList[i].StartsWith("\\JPEG Resolution"))//P6WS対応 - JPEG解像度
                {
                    // Entries are matched by subkey prefix and split suffix. Array slots 0 to 3
                    // stand for split_1, split_4, split_9 and split_16, the same order used by
                    // readRegistFirst.
                    if (chgRegList[i].EndsWith("split_1"))
                    {
                        m_JpegResolution[0] = regReader.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Performance\\JPEG Resolution", "split_1", 1, 0, 10);
                        if (Now_Div_Id == DIV.DIV_1) blnResRenewFlg = true;
                    }
                    else if (chgRegList[i].EndsWith("split_4"))
                    {
                        m_JpegResolution[1] = regReader.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Performance\\JPEG Resolution", "split_4", 1, 0, 10);
                        // The mixed layouts DIV_7, DIV_10 and DIV_13 appear in both the split_4
                        // and split_16 checks, so a change to either one renews them. For example,
                        // a split_9 change while in DIV_4 updates the field without a renewal.
                        if (Now_Div_Id == DIV.DIV_4 || Now_Div_Id == DIV.DIV_10 || Now_Div_Id == DIV.DIV_13 || Now_Div_Id == DIV.DIV_7) blnResRenewFlg = true;
                    }
                    else if (chgRegList[i].EndsWith("split_9"))
                    {
                        m_JpegResolution[2] = regReader.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Performance\\JPEG Resolution", "split_9", 2, 1, 10);
                        if (Now_Div_Id == DIV.DIV_9) blnResRenewFlg = true;
                    }
                    else if (chgRegList[i].EndsWith("split_16"))
                    {
                        m_JpegResolution[3] = regReader.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Performance\\JPEG Resolution", "split_16", 2, 1, 10);
                        if (Now_Div_Id == DIV.DIV_16 || Now_Div_Id == DIV.DIV_10 || Now_Div_Id == DIV.DIV_13 || Now_Div_Id == DIV.DIV_7) blnResRenewFlg = true;
                    }
                }
                else if (chgRegList[i].StartsWith("\\MPEG4 Resolution"))//P6WS対応 - MPEG-4解像度
                {
                    if (chgRegList[i].EndsWith("split_1"))
                    {
                        // MPEG-4 values here use 0 as the lower argument for every split, while
                        // readRegistFirst uses 1.
                        m_Mpeg4Resolution[0] = regReader.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Performance\\MPEG4 Resolution", "split_1", 1,  0, 2);
                        if (Now_Div_Id == DIV.DIV_1) blnResRenewFlg = true;
                    }
                    else if (chgRegList[i].EndsWith("split_4"))
                    {
                        m_Mpeg4Resolution[1] = regReader.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Performance\\MPEG4 Resolution", "split_4", 1, 0, 2);
                        if (Now_Div_Id == DIV.DIV_4 || Now_Div_Id == DIV.DIV_10 || Now_Div_Id == DIV.DIV_13 || Now_Div_Id == DIV.DIV_7) blnResRenewFlg = true;
                    }
                    else if (chgRegList[i].EndsWith("split_9"))
                    {
                        m_Mpeg4Resolution[2] = regReader.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Performance\\MPEG4 Resolution", "split_9", 2, 0, 2);
                        if (Now_Div_Id == DIV.DIV_9) blnResRenewFlg = true;
                    }
                    else if (chgRegList[i].EndsWith("split_16"))
                    {
                        m_Mpeg4Resolution[3] = regReader.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Performance\\MPEG4 Resolution", "split_16", 2, 0, 2);
                        if (Now_Div_Id == DIV.DIV_16 || Now_Div_Id == DIV.DIV_10 || Now_Div_Id == DIV.DIV_13 || Now_Div_Id == DIV.DIV_7) blnResRenewFlg = true;
                    }
                }
                else if (chgRegList[i].StartsWith("\\H264 Resolution"))//P6WS対応 - H.264解像度
                {
                    if (chgRegList[i].EndsWith("split_1"))
                    {
                        // Passing MIN and MAX does not by itself make the value one of the entries
                        // in SupposedResolutions, so ContainsValue is checked next. Here the
                        // fallback only changes the field; it is not written back to the registry
                        // as at startup.
                        m_H264Resolution[0] = regReader.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Performance\\H264 Resolution", "split_1", 0, ClsRegAccess.SupposedResolutions["MIN"], ClsRegAccess.SupposedResolutions["MAX"]);
                        if (!ClsRegAccess.SupposedResolutions.ContainsValue(m_H264Resolution[0])) m_H264Resolution[0] = 0;
                        if (Now_Div_Id == DIV.DIV_1) blnResRenewFlg = true;
                    }
                    else if (chgRegList[i].EndsWith("split_4"))
                    {
                        m_H264Resolution[1] = regReader.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Performance\\H264 Resolution", "split_4", 0, ClsRegAccess.SupposedResolutions["MIN"], ClsRegAccess.SupposedResolutions["MAX"]);
                        if (!ClsRegAccess.SupposedResolutions.ContainsValue(m_H264Resolution[1])) m_H264Resolution[1] = 0;
                        if (Now_Div_Id == DIV.DIV_4 || Now_Div_Id == DIV.DIV_10 || Now_Div_Id == DIV.DIV_13 || Now_Div_Id == DIV.DIV_7) blnResRenewFlg = true;
                    }
                    else if (chgRegList[i].EndsWith("split_9"))
                    {
                        // split_9 and split_16 fall back to RES_VGA, while split_1 and split_4
                        // fall back to 0.
                        m_H264Resolution[2] = regReader.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Performance\\H264 Resolution", "split_9", RES_VGA, ClsRegAccess.SupposedResolutions["MIN"], ClsRegAccess.SupposedResolutions["MAX"]);
                        if (!ClsRegAccess.SupposedResolutions.ContainsValue(m_H264Resolution[2])) m_H264Resolution[2] = RES_VGA;
                        if (Now_Div_Id == DIV.DIV_9) blnResRenewFlg = true;
                    }
                    else if (chgRegList[i].EndsWith("split_16"))
                    {
                        m_H264Resolution[3] = regReader.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Performance\\H264 Resolution", "split_16", RES_VGA, ClsRegAccess.SupposedResolutions["MIN"], ClsRegAccess.SupposedResolutions["MAX"]);
                        if (!ClsRegAccess.SupposedResolutions.ContainsValue(m_H264Resolution[3])) m_H264Resolution[3] = RES_VGA;
                        if (Now_Div_Id == DIV.DIV_16 || Now_Div_Id == DIV.DIV_10 || Now_Div_Id == DIV.DIV_13 || Now_Div_Id == DIV.DIV_7) blnResRenewFlg = true;
                    }
                }
                else if (chgRegList[i].Equals("Quick Sync Video"))//P6WS対応 - Quick Sync Video
                {
                    // Quick Sync Video is read with 0, 0 and 1, and any change to it renews the
                    // streams.
                    m_QuickSyncVideo = regReader.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Performance",  "Quick Sync Video", 0, 0, 1);
                    blnResRenewFlg = true;
                }

                // This is a new if rather than part of the chain above. The H.264 stream-number
                // prefix differs from all the earlier names, though, so each entry still matches
                // at most one branch.
                if (chgRegList[i].StartsWith("\\H.264Stream number"))	// H.264 Stream number
                {
                    if (chgRegList[i].EndsWith("split_1"))
                    {
                        // Stream numbers are read with 1, 1 and 4 for every split. The renewal
                        // rules are the same as for resolutions, including the mixed layouts for
                        // split_4 and split_16.
                        m_H264StreamNo[0] = regReader.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Performance\\H.264Stream number", "split_1", 1,  1, 4);
                        if (this.Now_Div_Id == DIV.DIV_1) blnResRenewFlg = true;
                    }
                    else if (chgRegList[i].EndsWith("split_4"))
                    {
                        m_H264StreamNo[1] = regReader.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Performance\\H.264Stream number", "split_4", 1,  1, 4);
                        if (this.Now_Div_Id == DIV.DIV_4 || this.Now_Div_Id == DIV.DIV_10 || this.Now_Div_Id == DIV.DIV_13 || this.Now_Div_Id == DIV.DIV_7) blnResRenewFlg = true;
                    } 
                    else if (chgRegList[i].EndsWith("split_9") ) 
                    {
                        m_H264StreamNo[2] = regReader.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Performance\\H.264Stream number", "split_9", 1,  1, 4);
                        if (this.Now_Div_Id == DIV.DIV_9) blnResRenewFlg = true;
                    }
                    else if (chgRegList[i].EndsWith("split_16"))
                    {
                        m_H264StreamNo[3] = regReader.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Performance\\H.264Stream number", "split_16", 1,  1, 4);
                        if (this.Now_Div_Id == DIV.DIV_16 || this.Now_Div_Id == DIV.DIV_10 || this.Now_Div_Id == DIV.DIV_13 || this.Now_Div_Id == DIV.DIV_7) blnResRenewFlg = true;
                    }
                }
            }

            regReader = null;

            // Renewal runs once after the whole list has been handled, so several changes in one
            // batch cause a single re-send.
            if (blnResRenewFlg)
            {
                setRenewResStream();
            }
        }
        /// <summary>
        /// 表示画面収集画像のストリーム設定を再送信する
        /// </summary>
        private void setRenewResStream()
        {
            OutputLog.OutputLog("[CALL]setRenewResStream", LogLevel.DEBUG);
            // Renews synchronously: directly on the UI thread, or through a blocking
            // Dispatcher.Invoke, so the caller continues only after every view has been updated.
            if (this.Dispatcher.CheckAccess())
            {
                opeRenewResStream();
            }
            else
            {
                Action renewStream = () => 
                {
                    opeRenewResStream();
                };
            	this.Dispatcher.Invoke(renewStream);
            }
        }
        /// <summary>
        /// Only visible views in PREVIEW state are updated; hidden, stopped and playback views keep
        /// their current streams. Each view gets its frame rate, then its resolution, then its
        /// image-fetch mode, all looked up by its viewNum.
        /// </summary>
        private void opeRenewResStream()
        {
            OutputLog.OutputLog("[CALL]opeRenewResStream", LogLevel.DEBUG);
            foreach (UserView usr in UserViewCtrls)
            {
                if (usr.IsVisible == true)
                {
                    if (usr.getPlayIconState == (int)VideoStatus.PREVIEW)
                    {
                        // FPS設定
                        setLiveRate(usr.viewNum);
                        // 解像度設定
                        setResolutionALL(usr.viewNum);
                        //画像の取得方法を再設定
                        usr.setMulticastAutoStartAndInetMode();
                        //メディアストリーム転送方式もここで送信をしておく)
                        if (usr.BeforeConnectFlg)
                        {
                            // BeforeConnectFlg is cleared before the live restart, so the restart
                            // runs only once for each time the flag is set.
                            usr.BeforeConnectFlg = false;
                            opeLiveLocal(usr.viewNum, false);
                        }
                    }
                }
            }
        }

        #endregion
        #region " ローカル処理 "





        /// <summary>
        /// 設定値取得
        /// </summary>
        private void readRegistFirst()
        {
            // Loads all settings the window needs at startup. The fields it fills are later
            // refreshed one at a time by opeReflectChgRegist and opeRegistryChgPerf. UserViewCtrls
            // must already hold the views, because the border colour and fit mode are applied to
            // them here.
            ClsRegAccess regReader = new ClsRegAccess();
            OutputLog.OutputLog("[CALL]readRegistFirst", LogLevel.DEBUG);
            int Top=0, Left=0;
            // Windows 2, 3 and 4 read position values with a _2, _3 or _4 suffix. Window 1 and any
            // other number use the plain Top and Left values. All windows share one Width and
            // Height.
            switch (MonitorWindowNumber)
            {
                case 2:
                    Top = regReader.getRegDataPos(@"SOFTWARE\Lorvolin\ASM970\Monitor\Disp","Top_2",0);
                    Left = regReader.getRegDataPos(@"SOFTWARE\Lorvolin\ASM970\Monitor\Disp","Left_2",0);
                    break;
                case 3:
                    Top = regReader.getRegDataPos(@"SOFTWARE\Lorvolin\ASM970\Monitor\Disp","Top_3",0);
                    Left = regReader.getRegDataPos(@"SOFTWARE\Lorvolin\ASM970\Monitor\Disp","Left_3",0);
                    break;
                case 4:
                    Top = regReader.getRegDataPos(@"SOFTWARE\Lorvolin\ASM970\Monitor\Disp", "Top_4", 0);
                    Left = regReader.getRegDataPos(@"SOFTWARE\Lorvolin\ASM970\Monitor\Disp", "Left_4", 0);
                    break;

                default:
                    Top =  regReader.getRegDataPos(@"SOFTWARE\Lorvolin\ASM970\Monitor\Disp", "Top", 0);
                    Left = regReader.getRegDataPos(@"SOFTWARE\Lorvolin\ASM970\Monitor\Disp", "Left", 0);
                    break;
            }
            m_lngDispWidth = regReader.getRegDataPos(@"SOFTWARE\Lorvolin\ASM970\Monitor\Disp","Width",ClsRegAccess.Recommended_Res_Width);
            m_lngDispHeight = regReader.getRegDataPos(@"SOFTWARE\Lorvolin\ASM970\Monitor\Disp","Height",ClsRegAccess.Recommended_Res_Height);
            //表示
            this.Top = Top;
            this.Left = Left;

            // Width and Height fall back to ClsRegAccess's recommended resolution. Position values
            // fall back to 0.
            this.Width = m_lngDispWidth;
            this.Height = m_lngDispHeight;

            //#'--------- 枠色
            int nBorderColor = 0;
            nBorderColor = regReader.getRegData(@"SOFTWARE\Lorvolin\ASM970\Monitor", "BorderColor", nBorderColor, 0, 2);

            ViewBorderColorChange(nBorderColor);

            // FitMode is read with 0, 0 and 1, and every view gets the same PictureFitMode.
            int nFitMode = regReader.getRegData(@"SOFTWARE\Lorvolin\ASM970\Monitor", "FitMode", 0, 0, 1);

            foreach (UserView usr in UserViewCtrls)
            {
                usr.PictureFitMode = nFitMode;
            }
            //'--------- プライバシーマスク色

            int nPrivacyMask = 0;
            // Only window 1 reads PrivacyMask. Other windows keep 0, so their blnPrivacyMaskOnPlay
            // is not set here. This method only ever sets the flag to true.
            if (this.MonitorWindowNumber == 1)
            {
                nPrivacyMask = regReader.getRegData(@"SOFTWARE\Lorvolin\ASM970\Monitor", "PrivacyMask", nPrivacyMask, 0, 1);
            }
            if (nPrivacyMask == 1)
            {
                this.blnPrivacyMaskOnPlay = true;
            }

            // 配信レート(fps)
            m_JpegRate = regReader.getRegData(@"SOFTWARE\Lorvolin\ASM970\Performance", "JPEG Delivery Rate", 30, 5, MAX_FRAME_RATE);

            // JPEG解像度
            m_JpegResolution[0] = regReader.getRegData(@"SOFTWARE\Lorvolin\ASM970\Performance\JPEG Resolution", "split_1", 1, 0, 10);//APSH - JPEG Max Resolution Increase
            // JPEG split_1 and split_4 use 1, 0 and 10, while split_9 and split_16 use 2, 1 and 10
            // as their last arguments.
            m_JpegResolution[1] = regReader.getRegData(@"SOFTWARE\Lorvolin\ASM970\Performance\JPEG Resolution", "split_4", 1, 0, 10);//APSH - JPEG Max Resolution Increase
            m_JpegResolution[2] = regReader.getRegData(@"SOFTWARE\Lorvolin\ASM970\Performance\JPEG Resolution", "split_9", 2, 1, 10);//APSH - JPEG Max Resolution Increase
            m_JpegResolution[3] = regReader.getRegData(@"SOFTWARE\Lorvolin\ASM970\Performance\JPEG Resolution", "split_16", 2, 1, 10);//APSH - JPEG Max Resolution Increase

            // MPEG-4解像度
            m_Mpeg4Resolution[0] = regReader.getRegData(@"SOFTWARE\Lorvolin\ASM970\Performance\MPEG4 Resolution", "split_1", 1, 1, 2);
            m_Mpeg4Resolution[1] = regReader.getRegData(@"SOFTWARE\Lorvolin\ASM970\Performance\MPEG4 Resolution", "split_4", 1, 1, 2);
            m_Mpeg4Resolution[2] = regReader.getRegData(@"SOFTWARE\Lorvolin\ASM970\Performance\MPEG4 Resolution", "split_9", 2, 1, 2);
            m_Mpeg4Resolution[3] = regReader.getRegData(@"SOFTWARE\Lorvolin\ASM970\Performance\MPEG4 Resolution", "split_16", 2, 1, 2);
            
            // H.264解像度
            m_H264Resolution[0] = regReader.getRegData(@"SOFTWARE\Lorvolin\ASM970\Performance\H264 Resolution", "split_1", 0, ClsRegAccess.SupposedResolutions["MIN"], ClsRegAccess.SupposedResolutions["MAX"]);
            // Unlike the change handler, startup writes the fallback back to the registry. After
            // the first start, the stored value is always one of SupposedResolutions or the
            // fallback.
            if (!ClsRegAccess.SupposedResolutions.ContainsValue(m_H264Resolution[0]))
            {
                m_H264Resolution[0] = 0;
                regReader.setRegData(@"SOFTWARE\Lorvolin\ASM970\Performance\H264 Resolution", "split_1", m_H264Resolution[0]);
            }
            m_H264Resolution[1] = regReader.getRegData(@"SOFTWARE\Lorvolin\ASM970\Performance\H264 Resolution", "split_4", 0, ClsRegAccess.SupposedResolutions["MIN"], ClsRegAccess.SupposedResolutions["MAX"]);
            if (!ClsRegAccess.SupposedResolutions.ContainsValue(m_H264Resolution[1]))
            {
                m_H264Resolution[1] = 0;
                regReader.setRegData(@"SOFTWARE\Lorvolin\ASM970\Performance\H264 Resolution", "split_4", m_H264Resolution[1]);
            }
            // split_9 and split_16 fall back to RES_VGA, both in the field and in the registry.
            m_H264Resolution[2] = regReader.getRegData(@"SOFTWARE\Lorvolin\ASM970\Performance\H264 Resolution", "split_9", RES_VGA, ClsRegAccess.SupposedResolutions["MIN"], ClsRegAccess.SupposedResolutions["MAX"]);
            if (!ClsRegAccess.SupposedResolutions.ContainsValue(m_H264Resolution[2]))
            {
                m_H264Resolution[2] = RES_VGA;
                regReader.setRegData(@"SOFTWARE\Lorvolin\ASM970\Performance\H264 Resolution", "split_9", m_H264Resolution[2]);
            }
            m_H264Resolution[3] = regReader.getRegData(@"SOFTWARE\Lorvolin\ASM970\Performance\H264 Resolution", "split_16", RES_VGA, ClsRegAccess.SupposedResolutions["MIN"], ClsRegAccess.SupposedResolutions["MAX"]);
            if (!ClsRegAccess.SupposedResolutions.ContainsValue(m_H264Resolution[3]))
            {
                m_H264Resolution[3] = RES_VGA;
                regReader.setRegData(@"SOFTWARE\Lorvolin\ASM970\Performance\H264 Resolution", "split_16", m_H264Resolution[3]);
            }


            // H.264 Stream number
            m_H264StreamNo[0] = regReader.getRegData(@"SOFTWARE\Lorvolin\ASM970\Performance\H.264Stream number", "split_1", 1, 1, 4);
            // Every split reads its stream number with 1, 1 and 4, the same values used by the
            // change handler.
            m_H264StreamNo[1] = regReader.getRegData(@"SOFTWARE\Lorvolin\ASM970\Performance\H.264Stream number", "split_4", 1, 1, 4);
            m_H264StreamNo[2] = regReader.getRegData(@"SOFTWARE\Lorvolin\ASM970\Performance\H.264Stream number", "split_9", 1, 1, 4);
            m_H264StreamNo[3] = regReader.getRegData(@"SOFTWARE\Lorvolin\ASM970\Performance\H.264Stream number", "split_16", 1, 1, 4);

            // Quick Sync Video//P6WS対応 - Quick Sync Video
            m_QuickSyncVideo = regReader.getRegData(@"SOFTWARE\Lorvolin\ASM970\Performance","Quick Sync Video",0,0,1);

            //'------ デコーダとして利用するか否か
            int UseAsDecoder = 0;
            // As with the privacy mask, blnUseAsDecoder is only set to true here and is never
            // cleared by this method.
            UseAsDecoder = regReader.getRegData(@"SOFTWARE\Lorvolin\ASM970\Monitor", "UseAsDecoder", UseAsDecoder, 0, 1);
            if (UseAsDecoder == 1)
            {
                this.blnUseAsDecoder = true;
            }
            // コーデック
            m_DispMode = regReader.getRegData(@"SOFTWARE\Lorvolin\ASM970\Performance", "Disp Mode", 0, 0, 1);

            m_H264ColorRangeMode = regReader.getRegData(@"SOFTWARE\Lorvolin\ASM970\Monitor", "H264ColorRangeMode", 0, 0, 1);
            regReader = null;

        }
        /// <summary>
        /// 枠色変更
        /// </summary>
        /// <param name="nBorderColor"></param>
        private void ViewBorderColorChange(int nBorderColor)
        {
            // The value is passed to every view without a range check; the callers' reads pass 0
            // and 2 to getRegData. An empty UserViewCtrls list does nothing.
            OutputLog.OutputLog("[CALL]ViewBorderColorChange " + "nBorderColor [" + nBorderColor.ToString() + "]", LogLevel.DEBUG);
            for (int i = 0; i < UserViewCtrls.Count ; i++)
            {
                UserViewCtrls[i].BorderColorChange(nBorderColor);
            }
        }
        /// <summary>
        /// Creates the CGI decoder for this window's number and attaches every handler this window
        /// reacts to: errors, layout, info, PSAPI settings, synchronised playback, AVMD, monitor
        /// off and audio. CgiDecoder is replaced with the new instance.
        /// </summary>
        private void opeStartServer()
        {
            OutputLog.OutputLog("[CALL]opeStartServer", LogLevel.DEBUG);
            CgiDecoder = new ClsCGIDecode(MonitorWindowNumber);
            CgiDecoder.CGIErrorEvent += new MyErrorHandler(CGI_ErrorEvent);
            CgiDecoder.MonDivEvent += new MyMonitorSetHandler(CgiDecoder_MonDivEvent);
            CgiDecoder.MonInfoEvent += new MyMonitorInfoHandler(CgiDecoder_MonInfoEvent);
            CgiDecoder.PSAPISettingEvent += new MyPSAPISetHandler(CgiDecoder_PSAPISettingEvent);
            CgiDecoder.SyncPlayInfoEvent += new MySyncPlayInfoHandler(CgiDecoder_SyncPlayInfoEvent);
            CgiDecoder.AVMDInfoEvent += new MyAVMDInfoHandler(CgiDecoder_AVMDInfoEvent);
            CgiDecoder.MonitorOffEvent += new MyMonitorOffHandler(CgiDecoder_MonitorOffEvent);
            CgiDecoder.AudioEvent += new MyAudioHandler(CgiDecoder_AudioEvent);
        }

        private void CgiDecoder_PSAPISettingEvent(object sender, Dictionary<int, ClsPSAPISetting> PSAPISettingList)
        {
            OutputLog.OutputLog("[EVENT]CgiDecoder_PSAPISettingEvent", LogLevel.DEBUG);
            // The settings dictionary is passed unchanged to opePSAPISet. Off the UI thread this
            // uses a blocking Invoke, so the event returns only after the settings have been
            // applied.
            if (!this.Dispatcher.CheckAccess())
            {
                PSAPISet_Delegate applySettings = new PSAPISet_Delegate(opePSAPISet);
                this.Dispatcher.Invoke(applySettings, PSAPISettingList);
            }
            else
            {
                opePSAPISet(PSAPISettingList);
            }

        }

        /// <summary>
        /// Works in two passes over the same dictionary. First, every entry without a PLAYCMD goes
        /// through opeChkCGI. Then, if flgUseMonToCon allows it, each entry starts live (no
        /// PLAYCMD) or multi-playback. UpdateIPAforHlsCheck runs at the end in every case.
        /// </summary>
        private void opePSAPISet(Dictionary<int, ClsPSAPISetting> PSAPISettingList)
        {
            OutputLog.OutputLog("[call]opePSAPISet", LogLevel.DEBUG);
            //・先にPanoLiveを行うカメラチェックしchkCamListに付け加える処理
            //・可能ならPanoplayの方も先に行う
            foreach (int iKey in PSAPISettingList.Keys)
            {
                if (string.IsNullOrEmpty(PSAPISettingList[iKey].PLAYCMD))
                {
                    opeChkCGI(iKey, PSAPISettingList[iKey]);
                }
            }

            //'--- 変更をmasterに通達する
            foreach (int iArrKey in PSAPISettingList.Keys)
            {
                // The flag is checked on every entry, and break leaves the whole loop. If it is
                // false, the remaining entries are neither started nor played, but
                // UpdateIPAforHlsCheck still runs.
                if (flgUseMonToCon == false)
                {
                    break;
                }
                ClsPSAPISetting objTempPSAPISetting = PSAPISettingList[iArrKey];
                // The open fisheye control is checked only for the currently selected view. It is
                // closed when the incoming setting points at a different camera.
                if (iArrKey == this.NowSelectViewNum && this.fisheyeControl != null && this.fisheyeControl.Visible == true)
                {
                    FisheyeControlWF.PSAPISettings si = fisheyeControl.PSAPISettingInfo;
                    // Both sides are built as the address and the channel joined by one space. Any
                    // difference in either part closes the fisheye control.
                    string nowSelectCameraInfo = si.IPAddr + " " + si.DispCH.ToString();
                    string tmpCamera = objTempPSAPISetting.IPAddress + " " + objTempPSAPISetting.CHNo.ToString();
                    if (!nowSelectCameraInfo.Equals(tmpCamera))
                    {
                        this.fisheyeControl.Close();
                    }
                }
                if (string.IsNullOrEmpty(objTempPSAPISetting.PLAYCMD))
                {
                    opeLive(iArrKey, objTempPSAPISetting);
                }
                else
                {
                    // Before playback starts, the HLS state is filled in from the recording status
                    // list using the entry's address and port.
                    objTempPSAPISetting.HlsState = GetHlsStsFromRecStatusList(objTempPSAPISetting.IPAddress, objTempPSAPISetting.PortNo);
                    opeInsMultiPlay(iArrKey, objTempPSAPISetting);
                }
            }
            UpdateIPAforHlsCheck();
        }
        #endregion

    }



}
