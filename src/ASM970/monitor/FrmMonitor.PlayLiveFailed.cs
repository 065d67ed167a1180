/*
 * Puts a monitor view whose live play failed into an error state and, unless the result code is
 * -99, tears its playback down according to the mode it was in. Views in PREVIEW play state give
 * up their entries in the LiveHDR dictionaries keyed by IP address. Views without the sync mark
 * are stopped and, when their stored PSAPI settings still hold an address, set up again for live
 * display. Sync-receiving views release their count in SyncPlayManageIPAddr. In both counted
 * paths, other visible views on the same address are disconnected until the count reaches zero;
 * the last one is then closed and the key removed.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Web;
using System.Xml.Serialization;
using System.Windows.Interop;


using WinForms = System.Windows.Forms;
using MonitorResource = ASM970.monitor.Properties.Resources;
using ASM970.monitor.ImageWindow;
using Common600 = ASM970.Lib.Common;
using System.Windows.Threading;
using System.Drawing.Imaging;

using DrawingColor = System.Drawing.Color;
using System.Windows.Controls.Primitives;
using ASM970.monitor.RemoteTransObject;
using ASM970.Lib.RemoteTransObject;
using System.Management;

namespace ASM970.monitor
{
    /// <summary>
    /// FrmMonitor.xaml の相互作用ロジック
    /// </summary>
    public partial class FrmMonitor : System.Windows.Window
    {
        /// <summary>
        /// 再生時のエラー処理(リストイベントを止めるとエラー処理まで行かないので別途用意しました)
        /// </summary>
        /// <param name="viewNum"></param>
        /// <param name="contRet">実行結果</param>
        void opePlayLiveFailed(int viewNum, int contRet)
        {
            // The steps before the contRet check and the fisheye check at the end run for every
            // result code; only the teardown between them is skipped when contRet is -99.
            OutputLog.OutputLog(string.Format("[call]opePlayLiveFailed:viewNum[{0}]", viewNum), ASM970.Lib.WriteLog.LogLevel.INFO);
            // When SettingBlackDisp is set, the current image is cleared and the flag reset so
            // that this state does not carry past the failure.
            if (UserViewCtrls[viewNum].SettingBlackDisp)
            {
                //表示のクリア
                UserViewCtrls[viewNum].ClearImage();
                UserViewCtrls[viewNum].SettingBlackDisp = false;
            }
            //不安要素除去のため、コネクトフラグfalse
            UserViewCtrls[viewNum].ConnectFlg = false;
            // The error mark is shown for every result code, so even a -99 failure, where video
            // keeps playing, leaves the mark visible.
            UserViewCtrls[viewNum].ErrorMarkVisible = Visibility.Visible;
            //contRet=-99の場合、音声チャネル不足等による失敗なので、映像は再生を継続
            if (contRet != -99)
            {
                // Alias for the failing view, used by all three teardown paths below.
                UserView lView = UserViewCtrls[viewNum];

                if (lView != null)
                {
                    //非同期音声受信テキスト表示
                    //非同期音声受信時以外は、受信ミュート＋エラーを表示↓
                    if (lView.AudioRcvMarkVisible == Visibility.Visible)
                    {
                        // The swap to the receive error mark happens only when the receive mark
                        // was visible, so a view that was not receiving audio gets no audio error
                        // mark and no mute.
                        lView.AudioRcvMute = 1;    //受信音ミュート
                        lView.AudioRcvMarkVisible = Visibility.Hidden;
                        lView.AudioRcvErrorMarkVisible = Visibility.Visible;
                    }

                    //非同期音声送信テキスト表示
                    //非同期音声送信時以外は、送信エラーを表示↓ 
                    if (lView.AudioSndMarkVisible == Visibility.Visible)
                    {
                        // Same swap for the send side but without any mute; the send stop itself
                        // is announced only at the end of the sync branch.
                        lView.AudioSndMarkVisible = Visibility.Hidden;
                        lView.AudioSndErrorMarkVisible = Visibility.Visible;
                    }
                    // The privacy mask and drag zoom overlays of lView are removed before the
                    // mode-specific teardown, so none of the branches below has to clear them for
                    // lView.
                    if (lView.MaskShow)
                    {
                        lView.OpeClearPrivacyMask(false);
                    }
                    lView.opeClearDragzoom();
                    // Exactly one of three paths runs. A view in PREVIEW play icon state takes the
                    // LiveHDR path. Otherwise the sync mark decides between setting the view up
                    // again for live display and releasing sync receive.
                    if (lView.getPlayIconState == (int)VideoStatus.PREVIEW)
                    {
                        lView.ErrorMarkVisible = Visibility.Visible;
                        OutputLog.OutputLog(string.Format("lView.ConnectFlg[{0}]", lView.ConnectFlg), ASM970.Lib.WriteLog.LogLevel.INFO);
                        if (lView.ConnectFlg)
                        {
                            lView.PlayControl(1, 1, 0);
                            lView.ConnectFlg = false;
                            lView.ClearImage();
                            // The snapshot button follows only the selected view, so a failure in
                            // any other view leaves it unchanged.
                            if (lView.viewNum == NowSelectViewNum)
                            {
                                Btn_SnapshotIsEnable = false;
                            }
                        }
                        // Only these device types, DeviceType_ASR500 among them, take part in the
                        // LiveHDR bookkeeping; for any other type the PREVIEW path ends after the
                        // error mark.
                        if (lView.DeviceType == (int)MINTDeviceType1.Other
                            || lView.DeviceType == (int)MINTDeviceType1.NS202
                            || lView.DeviceType == (int)MINTDeviceType1.TYPE_NO
                            || lView.DeviceType == DeviceType_ASR500)
                        {
                            // LiveHDR管理用ディクショナリのKeyにこのIPAddrが存在するか調べる
                            if (LiveHDRManageUID.ContainsKey(lView.IPAddr))
                            {
                                // Membership in LiveHDRManageUID is dropped before the count in
                                // LiveHDRManageIPA is examined, so a repeat failure for the same
                                // address takes the no-key branch and only logs.
                                OutputLog.OutputLog(string.Format("LiveHDRManageUID key IPA[{0}]", lView.IPAddr), ASM970.Lib.WriteLog.LogLevel.INFO);

                                // 存在する場合は管理ディクショナリから削除
                                LiveHDRManageUID.Remove(lView.IPAddr);

                                OutputLog.OutputLog(string.Format("LiveHDRManageUID Remove IPA[{0}]", lView.IPAddr), ASM970.Lib.WriteLog.LogLevel.INFO);

                                // LiveHDRManageIPA holds, per address, how many views besides the
                                // one being released still share the connection; 0 means lView is
                                // the only user.
                                if (LiveHDRManageIPA.ContainsKey(lView.IPAddr))
                                {
                                    // LiveHDR管理用ディクショナリをIPAddrで調べる
                                    int nConnect = LiveHDRManageIPA[lView.IPAddr];

                                    OutputLog.OutputLog(string.Format("MyOnError LiveHDRManageIPA[{0}] nConnect数[{1}]",
                                        lView.IPAddr,
                                        nConnect), ASM970.Lib.WriteLog.LogLevel.INFO);

                                    //通信しているのが自分だけであれば消える事を許す
                                    if (nConnect == 0)
                                    {
                                        // Sole user: the instance is closed and the key removed,
                                        // so ContainsKey checks for this address fail from here
                                        // on.
                                        lView.Close();
                                        LiveHDRManageIPA.Remove(lView.IPAddr);
                                        OutputLog.OutputLog(string.Format("LiveHDRManageIPA.Remove IPA[{0}]", lView.IPAddr), ASM970.Lib.WriteLog.LogLevel.INFO);
                                    }
                                    //通信しているのが自分以外にアリ
                                    else if (nConnect > 0)
                                    {
                                        ////通信しているのは自分を除いて１つ以上有る。そのビューもエラー。
                                        lView.DisConnect();
                                        // lView is disconnected rather than closed because the
                                        // connection is still shared, and its share is taken off
                                        // first. Example: nConnect 2 becomes 1 here. The first
                                        // matching view drops it to 0 and is disconnected. The
                                        // next matching view sees 0, so it is closed, the key is
                                        // removed and the loop breaks.
                                        LiveHDRManageIPA[lView.IPAddr]--;
                                        // Only other views on the same address that are visible
                                        // and in PREVIEW play icon state are released; hidden
                                        // views or views in other states are neither disconnected
                                        // nor counted down.
                                        foreach (UserView uView in UserViewCtrls)
                                        {
                                            // The failing view itself is skipped because its share
                                            // was already taken off above.
                                            if (!lView.Equals(uView))
                                            {
                                                int playIconState = uView.getPlayIconState;

                                                if (uView.IPAddr.Equals(lView.IPAddr) &&
                                                    uView.IsVisible &&
                                                    playIconState == (int)VideoStatus.PREVIEW)
                                                {
                                                    // The count is re-read on every match because the
                                                    // else branch decrements it; the view that finds it
                                                    // at 0 is treated as the last user.
                                                    if (LiveHDRManageIPA[lView.IPAddr] == 0)
                                                    {
                                                        //通信中のものが自分を除き０のため、ビューは「同期受信⾳声」解除 再⽣のまま
                                                        if (uView.ConnectFlg)
                                                        {
                                                            uView.PlayControl(1, 1, 0);
                                                            uView.ConnectFlg = false;

                                                            if (uView.MaskShow)
                                                            {
                                                                uView.OpeClearPrivacyMask(false);
                                                            }
                                                            uView.ClearImage();
                                                        }
                                                        OutputLog.OutputLog(string.Format("###MyOnError LiveHDRManageIPA[{0}] nConnect数[{1}]",
                                                            lView.IPAddr,
                                                            LiveHDRManageIPA[lView.IPAddr]), ASM970.Lib.WriteLog.LogLevel.INFO);
                                                        //通信中のものがないため、インスタンス破棄（音声受信解除もこれで消えている）
                                                        uView.Close();
                                                        LiveHDRManageIPA.Remove(lView.IPAddr);
                                                        OutputLog.OutputLog(string.Format("###LiveHDRManageIPA.Remove IPA[{0}]",
                                                            lView.IPAddr), ASM970.Lib.WriteLog.LogLevel.INFO);
                                                        if (uView.ErrorMarkVisible != Visibility.Visible)
                                                        {
                                                            uView.ErrorMarkVisible = Visibility.Visible;
                                                        }
                                                        // The break is required: the key was just removed,
                                                        // and another matching view would index
                                                        // LiveHDRManageIPA[lView.IPAddr] and throw
                                                        // KeyNotFoundException.
                                                        break;
                                                    }
                                                    else
                                                    {
                                                        //通信中のものが自分を除き０では無いため、ビューは「同期受信⾳声」解除 再⽣のまま
                                                        if (uView.ConnectFlg)
                                                        {
                                                            uView.PlayControl(1, 1, 0);
                                                            uView.ConnectFlg = false;

                                                            if (uView.MaskShow)
                                                            {
                                                                uView.OpeClearPrivacyMask(false);
                                                            }
                                                            uView.ClearImage();
                                                        }
                                                        OutputLog.OutputLog(string.Format("###MyOnError LiveHDRManageIPA[{0}] nConnect数[{1}]",
                                                            lView.IPAddr,
                                                            LiveHDRManageIPA[lView.IPAddr]), ASM970.Lib.WriteLog.LogLevel.INFO);
                                                        // A view that is not the last user is disconnected
                                                        // rather than closed, and its share is taken off the
                                                        // count, which leaves the close to whichever
                                                        // matching view reaches 0.
                                                        uView.DisConnect();
                                                        LiveHDRManageIPA[lView.IPAddr]--;
                                                        OutputLog.OutputLog(string.Format("###LiveHDRManage Delete IPA[{0}] Count[{1}]",
                                                            lView.IPAddr, LiveHDRManageIPA[lView.IPAddr]), ASM970.Lib.WriteLog.LogLevel.INFO);
                                                        if (uView.ErrorMarkVisible != Visibility.Visible)
                                                        {
                                                            uView.ErrorMarkVisible = Visibility.Visible;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        //通信しているのが、消えたビュー以下であればあり得ないはずだが、エラーなので、ディクショナリから削除する
                                        lView.Close();
                                        // A negative count lands here: the view is closed and the
                                        // entry removed as in the sole-user case, without touching
                                        // any other view.
                                        LiveHDRManageIPA.Remove(lView.IPAddr);
                                        OutputLog.OutputLog(string.Format("###[Error]LiveHDRManageIPA.Remove IPA[{0}]",
                                            lView.IPAddr), ASM970.Lib.WriteLog.LogLevel.INFO);
                                    }
                                }
                                else
                                {
                                    // The address was in LiveHDRManageUID but has no count in
                                    // LiveHDRManageIPA, so there are no sharers to update and only
                                    // this view is closed.
                                    lView.Close();
                                }
                            }
                            else
                            {
                                // The address is not in LiveHDRManageUID: nothing is closed or
                                // removed, and only the error marking above applies to the view.
                                OutputLog.OutputLog(string.Format("LiveHDRManageUID no key IPA[{0}]",
                                    lView.IPAddr), ASM970.Lib.WriteLog.LogLevel.INFO);
                            }
                        }
                    }
                    else if (lView.getSyncMarkVisible != Visibility.Visible)
                    {
                        // View without the sync mark and not in PREVIEW state: the play timer is
                        // disabled, then the view is stopped at normal speed, closed and flagged
                        // as disconnected. Unlike the PREVIEW path, no shared-address count is
                        // touched.
                        lView.playTimerEnabled(false);
                        lView.PlayControl((int)VideoStatus.PREVIEW, VideoSpeedDef.SPEED_NORMAL, 0);
                        lView.Close();
                        lView.ConnectFlg = false;
                        //非同期音声受信テキスト表示

                        //・非同期音声受信時以外は、受信ミュート＋エラーを表示↓ 
                        if (lView.AudioRcvMarkVisible == Visibility.Visible)
                        {
                            lView.AudioRcvMute = 1;    //受信音ミュート
                            lView.AudioRcvMarkVisible = Visibility.Hidden;
                            lView.AudioRcvErrorMarkVisible = Visibility.Visible;
                        }

                        // The view's play icon and the CGI decoder's play state for the same view
                        // number are both set to PREVIEW, which keeps the two in step.
                        lView.setPlayIconState((int)VideoStatus.PREVIEW, 0);
                        CgiDecoder.setPlayState(lView.viewNum, CgiDecoder.CGIPLAYStatus[(int)VideoStatus.PREVIEW]);

                        //再度、配信を開始する準備としてViewのURL情報が残っているなら必要につき、IPAdd（ホスト名orIPADDR）が有るか見る。
                        //無いと、再度の配信開始縛りが張れないため
                        if (lView.ViewPSAPISet.IPAddress != null)
                        {
                            //解像度設定、INIT_API、CHNO,StartAPIの順序を守る
                            setResolutionALL(lView.viewNum);
                            // setStreamNum takes the stream format, address and channel from the
                            // stored PSAPI set, together with the current division id. The later
                            // setPSAPI call hands that same set to the view, so both describe the
                            // same stream.
                            setStreamNum(this.Now_Div_Id, lView.viewNum, lView.ViewPSAPISet.StreamFormat,
                                lView.ViewPSAPISet.IPAddress, lView.ViewPSAPISet.CHNo);

                            // 表示ビューが切り替わっても機能したままのモード設定
                            setDispMode(viewNum);

                            // H264モード差異吸収のため、ライブ表示モード設定
                            setH264ColorRangeMode(viewNum);

                            // プロトコルから外して、直接Initから設定する。
                            lView.setPSAPI(lView.ViewPSAPISet);

                            // 再度、デコード解像度の設定
                            setDecResolutionMode(lView.viewNum);

                            // ライブレート設定（再度設定をして若干遅れは出ても画質安定優先）
                            setLiveRate(lView.viewNum);

                            //StartAPI前に行う必要があるものに、MPEG4/H.264PORT番号設定。★チャネル番により差異を吸収しているプロトコルのため、後出力チャネルによる差異は未実装

                            setMpeg4H264Port(lView.viewNum);

                            //マルチのチャネル番が0の場合は、画面表示のAudio設定(AudioDecode起動）
                            if (lView.viewNum == 0)
                            {
                                // Audio decode setup runs only for view 0; other views are set up
                                // again for video without it.
                                opeAudioCheck(lView.viewNum);
                            }
                            // プライバシーマスクモード設定
                            usrViewWrap_opeSetPrivacyMask(lView, lView.IPAddr, lView.DispCH);


                            // ライブローカル面積解除
                            opeLiveLocal(lView.viewNum);
                        }
                        else
                        {
                            // With no stored address there is nothing to restart from, so the view
                            // stays closed with its image cleared.
                            lView.ClearImage();
                        }

                    }
                    else
                    {
                        //非同期音声受信テキスト表示

                        //・非同期音声受信時以外は、受信ミュート＋エラーを表示↓ 
                        if (lView.AudioRcvMarkVisible == Visibility.Visible)
                        {
                            lView.AudioRcvMute = 1;    //受信音ミュート
                            lView.AudioRcvMarkVisible = Visibility.Hidden;
                            lView.AudioRcvErrorMarkVisible = Visibility.Visible;
                        }

                        //同期受信開始時にこるーずしているはずだが、裏で同期受信開始し同期受信失敗した場合にこの分岐に入る.
                        lView.setSyncMarkVisible(Visibility.Hidden);
                        // Sync-receiving view: playback is reset to PREVIEW in the same way as the
                        // non-sync path, but the view is not set up again. Instead, its share of
                        // SyncPlayManageIPAddr is released below.
                        lView.playTimerEnabled(false);
                        lView.PlayControl((int)VideoStatus.PREVIEW, VideoSpeedDef.SPEED_NORMAL, 0);
                        lView.ClearImage();
                        lView.ConnectFlg = false;
                        lView.setPlayIconState((int)VideoStatus.PREVIEW, 0);
                        CgiDecoder.setPlayState(lView.viewNum, CgiDecoder.CGIPLAYStatus[(int)VideoStatus.PREVIEW]);

                        //自分が通信している最後のビューなら閉じる。最後では無いなら同じIPを通信しているビューの同期受信も解除。
                        string tmpIpAdd = lView.IPAddr;
                        // tmpIpAdd fixes the lookup key for the rest of the branch.
                        // SyncPlayManageIPAddr counts, per address, the sync views beyond this
                        // one, using the same scheme as LiveHDRManageIPA.
                        if (SyncPlayManageIPAddr.ContainsKey(tmpIpAdd))
                        {
                            // Example: the count is 1 here, and lView disconnects and drops it to
                            // 0. The first other visible view with the sync mark on that address
                            // then sees 0. It is closed, its HttpTimeout and SkipRecordGap are
                            // reset, the key is removed and the loop breaks.
                            if (SyncPlayManageIPAddr[tmpIpAdd] > 0)
                            {
                                lView.DisConnect();
                                SyncPlayManageIPAddr[tmpIpAdd]--;
                                foreach (UserView uview in UserViewCtrls)
                                {
                                    if (!uview.Equals(lView))
                                    {
                                        // The match requires the sync mark to be visible, where
                                        // the LiveHDR loop uses the play icon state instead.
                                        if (uview.IPAddr.Equals(tmpIpAdd) &&
                                            uview.IsVisible &&
                                            uview.getSyncMarkVisible == Visibility.Visible)
                                        {
                                            if (SyncPlayManageIPAddr[tmpIpAdd] == 0)
                                            {
                                                //通信中のものが自分を除き０のため、ビューは「同期受信⾳声」解除 再⽣のまま
                                                if (uview.ConnectFlg)
                                                {
                                                    uview.PlayControl((int)VideoStatus.PREVIEW, VideoSpeedDef.SPEED_NORMAL, 0);
                                                    uview.ConnectFlg = false;

                                                    if (uview.MaskShow)
                                                    {
                                                        uview.OpeClearPrivacyMask(false);
                                                    }
                                                    uview.ClearImage();
                                                }
                                                OutputLog.OutputLog(string.Format("MyOnError SyncPlayManageIPAddr[{0}] nConnect数[{1}]",
                                                    tmpIpAdd,
                                                    SyncPlayManageIPAddr[lView.IPAddr]), ASM970.Lib.WriteLog.LogLevel.INFO);
                                                //通信中のものがないため、インスタンス破棄（音声受信解除もこれで消えている）
                                                uview.Close();
                                                SyncPlayManageIPAddr.Remove(tmpIpAdd);
                                                //ローカル保存後のController.Init初期化により変わっている値を、定義値に戻す
                                                uview.HttpTimeout = 5;
                                                // Closed views get the same HttpTimeout and
                                                // SkipRecordGap reset as disconnected ones, so every
                                                // released sync view leaves with these values.
                                                uview.SkipRecordGap = 1;
                                                OutputLog.OutputLog(string.Format("SyncPlayManageIPAddr.Remove IPA[{0}]",
                                                    tmpIpAdd), ASM970.Lib.WriteLog.LogLevel.INFO);
                                                if (uview.ErrorMarkVisible != Visibility.Visible)
                                                {
                                                    uview.ErrorMarkVisible = Visibility.Visible;
                                                }
                                                // The break is required because the key was just
                                                // removed, and any further match would index
                                                // SyncPlayManageIPAddr[tmpIpAdd].
                                                break;
                                            }
                                            else
                                            {
                                                //通信中のものが自分を除き０では無いため、ビューは「同期受信⾳声」解除 再⽣のまま
                                                if (uview.ConnectFlg)
                                                {
                                                    uview.PlayControl((int)VideoStatus.PREVIEW, VideoSpeedDef.SPEED_NORMAL, 0);
                                                    uview.ConnectFlg = false;

                                                    if (uview.MaskShow)
                                                    {
                                                        uview.OpeClearPrivacyMask(false);
                                                    }
                                                    uview.ClearImage();
                                                }
                                                OutputLog.OutputLog(string.Format("MyOnError SyncPlayManageIPAddr[{0}] nConnect数[{1}]",
                                                    tmpIpAdd,
                                                    SyncPlayManageIPAddr[tmpIpAdd]), ASM970.Lib.WriteLog.LogLevel.INFO);
                                                // Not the last user: the view is disconnected rather
                                                // than closed and its share taken off, so a later
                                                // match can reach 0 and perform the close.
                                                uview.DisConnect();
                                                //ローカル保存後のController.Init初期化により変わっている値を、定義値に戻す
                                                uview.HttpTimeout = 5;
                                                uview.SkipRecordGap = 1;
                                                SyncPlayManageIPAddr[tmpIpAdd]--;
                                                OutputLog.OutputLog(string.Format("SyncPlayManageIPAddr Delete IPA[{0}] Count[{1}]",
                                                    tmpIpAdd, SyncPlayManageIPAddr[tmpIpAdd]), ASM970.Lib.WriteLog.LogLevel.INFO);
                                                if (uview.ErrorMarkVisible != Visibility.Visible)
                                                {
                                                    uview.ErrorMarkVisible = Visibility.Visible;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                //getSyncPlayManageIPAddr=0の場合はインスタンス破棄。ディクショナリから削除
                                lView.Close();
                                // A count of 0 or less means no other sync view shares the
                                // address, so lView is closed and the key removed without scanning
                                // the other views.
                                SyncPlayManageIPAddr.Remove(tmpIpAdd);
                            }
                        }
                        else
                        {
                            // The address is not tracked in SyncPlayManageIPAddr: the view is
                            // closed without touching any count.
                            lView.Close();
                        }
                        // This runs after every outcome of the dictionary handling, so lView
                        // always leaves the sync branch with HttpTimeout 5 and SkipRecordGap 1.
                        lView.HttpTimeout = 5;
                        lView.SkipRecordGap = 1;

                        //音声を止まらせたままにするため↓のチェーンは最後に置く
                        var sendSyncObj = new ASM970.Lib.RemoteTransObject.EventObj();
                        // The stop notification carries OnOff false and this window's
                        // MonitorWindowNumber and is sent through mc. It goes out only in the sync
                        // branch; the PREVIEW and non-sync paths send no such message.
                        sendSyncObj.FunctionNo = FuncNo.ClientNotifySendStop;
                        sendSyncObj.OnOff = false;
                        sendSyncObj.MonitorWindowNumber = MonitorWindowNumber;
                        mc.sendmessage(sendSyncObj);
                        sendSyncObj = null;
                    }
                }
                else
                {
                    // A null view entry ends the method here, which also skips the fisheye check
                    // below in this case only.
                    return;
                }
            }

            // 選択中のビューであれば、エラーの原因に関係なくフィッシュアイコントロールを閉じる
            if (viewNum == NowSelectViewNum)
            {
                // This check comes after the -99 test, so a selected view's fisheye control is
                // closed even when video keeps playing; only a non-null, visible control is
                // closed.
                if (fisheyeControl != null && fisheyeControl.Visible)
                {
                    fisheyeControl.Close();
                }
            }
        }

    }
}
