/*
 * Manages per-view decoder and fisheye settings of the monitor window and reports view state to
 * the controller through mc.sendmessage. Fisheye crop positions and styles are kept in
 * FisheyeCropInfo under a key made of the IP address, a space and the displayed channel. Views
 * showing the same camera channel therefore share one record, which pan/tilt updates and layout
 * changes read and write. On a layout change, DivChangeFisheye, DivChangedSetup and
 * DivChangedSetQuickSyncVideo push the crop style, the frame-rate limits from the registry and the
 * H.264 decode type into each UserView. QuickSync and display mode fall back to 0 when
 * CheckOSVersion finds the OS version read by GetOSVersion below the minimum stored in the
 * registry.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Net;
using ASM970.Lib.ipropsapi;
using ASM970.Lib.RemoteTransObject;
using ASM970.Lib.RegistryAccess;
using ASM970.monitor.WriteLog;
using ASM970.monitor.RemoteTransObject;
using ASM970.monitor.ImageWindow;
using ASM970.Lib.WriteLog;
using ASM970.Lib.OperationLog;
using System.Security.Principal;
using System.Management;

namespace ASM970.monitor
{
    /// <summary>
    /// MonitorWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class FrmMonitor : Window
    {
        /// <summary>
        /// 切り出し位置
        /// </summary>
        private struct CropInfo
        {
            /// <summary>
            /// Position of one crop area, as read by GetFCropPos and written back through
            /// SetFCropPos or SetCropPos.
            /// </summary>
            public int xPos;
            public int yPos;
        }

        /// <summary>
        /// Fisheye 補正切り出し情報
        /// </summary>
        private struct ImageCorrectCropInfo
        {
            /// <summary>
            /// Crop style that DivChangeFisheye reapplies to visible views when the layout is 1 or
            /// 4 split.
            /// </summary>
            public int CropStyle;
            /// <summary>
            /// Width and height shared by all four areas; they are sent with each area's position,
            /// while the sizes GetFCropPos returns are not stored.
            /// </summary>
            public int ImageWidth;
            public int ImageHeight;
            /// <summary>
            /// Area1 to Area4 correspond to the crop area numbers 1 to 4 passed to GetFCropPos and
            /// SetFCropPos.
            /// </summary>
            public CropInfo Area1;
            public CropInfo Area2;
            public CropInfo Area3;
            public CropInfo Area4;
        }

        /// <summary>
        /// パン・チルト後に切り出し位置を取得し、同じカメラを表示している他のViewへ反映する。
        /// </summary>
        /// <param name="lUserView">操作されたView</param>
        /// <returns>最後の切り出し位置取得結果</returns>
        private int FisheyeCropInfoUpdateAfterPanTilt(UserView lUserView)
        {
            int ret = 0;
            // Every view showing the same IP address and channel maps to the same key, so they all
            // share one crop record.
            string key = lUserView.IPAddr + " " + lUserView.DispCH.ToString();
            ImageCorrectCropInfo cropInfo;
            // Starts from the saved record, or from FisheyeCropInfoDefaultValue when this camera
            // channel has none yet, so an area whose position cannot be read keeps its previous or
            // default value.
            if (FisheyeCropInfo.ContainsKey(key))
            {
                cropInfo = FisheyeCropInfo[key];
            }
            else
            {
                cropInfo = FisheyeCropInfoDefaultValue();
            }

            int xPos = 0;
            int yPos = 0;
            int width = 0;
            int height = 0;
            // Each area is read separately and a non-zero result leaves that area unchanged; ret
            // is overwritten on every call, so the method returns the result for area 4 only.
            ret = lUserView.GetFCropPos(1, out xPos, out yPos, out width, out height);
            if (ret == 0)
            {
                cropInfo.Area1.xPos = xPos;
                cropInfo.Area1.yPos = yPos;
            }
            ret = lUserView.GetFCropPos(2, out xPos, out yPos, out width, out height);
            if (ret == 0)
            {
                cropInfo.Area2.xPos = xPos;
                cropInfo.Area2.yPos = yPos;
            }
            ret = lUserView.GetFCropPos(3, out xPos, out yPos, out width, out height);
            if (ret == 0)
            {
                cropInfo.Area3.xPos = xPos;
                cropInfo.Area3.yPos = yPos;
            }
            ret = lUserView.GetFCropPos(4, out xPos, out yPos, out width, out height);
            if (ret == 0)
            {
                cropInfo.Area4.xPos = xPos;
                cropInfo.Area4.yPos = yPos;
            }
            // ImageCorrectCropInfo is a struct, so cropInfo is a copy and the new positions are
            // lost unless they are written back here.
            FisheyeCropInfo[key] = cropInfo;

            string otherKey;
            // Copies the positions to the other visible views with the same key; the operated view
            // is skipped by viewNum because it already shows them.
            foreach (UserView otherView in UserViewCtrls)
            {
                if (otherView.viewNum != lUserView.viewNum)
                {
                    otherKey = otherView.IPAddr + " " + otherView.DispCH.ToString();
                    if (otherKey.Equals(key) && otherView.IsVisible)
                    {
                        otherView.SetFCropPos(1, cropInfo.Area1.xPos, cropInfo.Area1.yPos, cropInfo.ImageWidth, cropInfo.ImageHeight);
                        otherView.SetFCropPos(2, cropInfo.Area2.xPos, cropInfo.Area2.yPos, cropInfo.ImageWidth, cropInfo.ImageHeight);
                        otherView.SetFCropPos(3, cropInfo.Area3.xPos, cropInfo.Area3.yPos, cropInfo.ImageWidth, cropInfo.ImageHeight);
                        otherView.SetFCropPos(4, cropInfo.Area4.xPos, cropInfo.Area4.yPos, cropInfo.ImageWidth, cropInfo.ImageHeight);
                    }
                }
            }

            // The fisheye control panel, when it exists, is updated with the same positions so it
            // stays in step with the views.
            if (fisheyeControl != null)
            {
                fisheyeControl.SetCropPos(1, cropInfo.Area1.xPos, cropInfo.Area1.yPos, cropInfo.ImageWidth, cropInfo.ImageHeight);
                fisheyeControl.SetCropPos(2, cropInfo.Area2.xPos, cropInfo.Area2.yPos, cropInfo.ImageWidth, cropInfo.ImageHeight);
                fisheyeControl.SetCropPos(3, cropInfo.Area3.xPos, cropInfo.Area3.yPos, cropInfo.ImageWidth, cropInfo.ImageHeight);
                fisheyeControl.SetCropPos(4, cropInfo.Area4.xPos, cropInfo.Area4.yPos, cropInfo.ImageWidth, cropInfo.ImageHeight);
            }
            return ret;
        }

        /// <summary>
        /// 選択Viewの Fisheye 切り出し表示状態を通知する
        /// </summary>
        public void NotifyFisheyeCropState()
        {
            // Function number 43 carries the on/off crop state to the controller.
            EventObj eventObj = new EventObj();
            eventObj.FunctionNo = 43;
            bool onOff = false;
            // A NowSelectViewNum below 0 means no view is selected, which leaves OnOff false.
            if (0 <= NowSelectViewNum)
            {
                UserView selectView = UserViewCtrls[NowSelectViewNum];
                if (IsFisheyeCropImageDisplay(selectView))
                {
                    onOff = true;
                }
            }
            eventObj.OnOff = onOff;
            // Without mc nothing is sent and the event is simply discarded.
            if (mc != null)
            {
                eventObj.MonitorWindowNumber = MonitorWindowNumber;
                mc.sendmessage(eventObj);
            }
            eventObj = null;
        }

        /// <summary>
        /// Fisheye 切り出し映像を表示中か判定する
        /// </summary>
        /// <param name="lUserView">対象View</param>
        private bool IsFisheyeCropImageDisplay(UserView lUserView)
        {
            // All three conditions must hold: the camera is fisheye, FisheyeModeCheck returns 1
            // for the view, and the crop style is not DISABLE.
            if (lUserView.IsFisheyeCamera() && FisheyeModeCheck(lUserView.viewNum) == 1 && lUserView.GetFCropStyle() != ImageCorrectID.DISABLE)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 分割変更時の Fisheye 状態更新
        /// </summary>
        private void DivChangeFisheye()
        {
            // Hides the quad PTZ select area of the selected view before the new layout is
            // applied.
            if (0 <= NowSelectViewNum)
            {
                UserView selectView = UserViewCtrls[NowSelectViewNum];
                selectView.QuadPTZSelectAreaVisible = false;
            }

            // The fisheye control panel stays open only in a 1 or 4 split layout while the
            // selected view is visible; in every other case an open panel is closed.
            if (Now_Div_Id != DIV.DIV_1 && Now_Div_Id != DIV.DIV_4)
            {
                if (fisheyeControl != null && fisheyeControl.Visible)
                {
                    fisheyeControl.Close();
                }
            }
            else if (0 <= NowSelectViewNum && !UserViewCtrls[NowSelectViewNum].IsVisible &&
                     fisheyeControl != null && fisheyeControl.Visible)
            {
                fisheyeControl.Close();
            }

            // In a 1 or 4 split, visible views get back the crop style saved for their camera
            // channel, and views without a saved record are left as they are. Other layouts set
            // DISABLE on every visible view but leave the saved records untouched, so returning to
            // 1 or 4 split restores the styles.
            if (Now_Div_Id == DIV.DIV_1 || Now_Div_Id == DIV.DIV_4)
            {
                string key;
                ImageCorrectCropInfo cropInfo;
                foreach (UserView userView in UserViewCtrls)
                {
                    if (userView.IsVisible)
                    {
                        key = userView.IPAddr + " " + userView.DispCH.ToString();
                        if (FisheyeCropInfo.ContainsKey(key))
                        {
                            cropInfo = FisheyeCropInfo[key];
                            userView.SetFCropStyle(cropInfo.CropStyle);
                        }
                    }
                }
            }
            else
            {
                foreach (UserView userView in UserViewCtrls)
                {
                    if (userView.IsVisible)
                    {
                        userView.SetFCropStyle(ImageCorrectID.DISABLE);
                    }
                }
            }
            // Runs last so the controller receives the crop state after the styles above have been
            // set.
            NotifyFisheyeCropState();
        }

        /// <summary>
        /// 4PTZ 映像か判定する
        /// </summary>
        /// <param name="viewNum">View番号</param>
        /// <returns>1:4PTZ映像 0:それ以外 -1:判定不可</returns>
        public int ImageMode4PTZCheck(int viewNum)
        {
            // -1 also covers a negative viewNum and a non-fisheye camera, as well as image mode 0.
            int ret = -1;
            if (0 <= viewNum)
            {
                UserView userView = UserViewCtrls[viewNum];
                if (!userView.IsFisheyeCamera())
                {
                    return -1;
                }
                int imageMode = userView.FisheyeImageMode;
                if (imageMode == 0)
                {
                    ret = -1;
                }
                else if (imageMode == 3 || imageMode == 23)
                {
                    // Image modes 3 and 23 count as 4PTZ regardless of the stream settings.
                    ret = 1;
                }
                else if (imageMode == 9 || imageMode == 5 || imageMode == 16 || imageMode == 26 || imageMode == 29)
                {
                    // For modes 9, 5, 16, 26 and 29 the answer depends on the stream. With
                    // StreamFormat 0 the result is 1 only when JpegImageType is 2; otherwise it is
                    // 1 only when StreamNumber is 2. For example, mode 5 with StreamFormat 1 and
                    // StreamNumber 1 gives 0.
                    int streamFormat = userView.StreamFormat;
                    if (streamFormat == 0)
                    {
                        int jpegImageType = userView.JpegImageType;
                        if (jpegImageType == 2)
                        {
                            ret = 1;
                        }
                        else
                        {
                            ret = 0;
                        }
                    }
                    else
                    {
                        int streamNumber = userView.StreamNumber;
                        if (streamNumber == 2)
                        {
                            ret = 1;
                        }
                        else
                        {
                            ret = 0;
                        }
                    }
                }
                else
                {
                    // Any other non-zero image mode gives 0.
                    ret = 0;
                }
            }
            return ret;
        }

        /// <summary>
        /// チェンジイベント
        /// </summary>
        /// <param name="sender">送信元</param>
        /// <param name="e">イベント引数</param>
        private void FrmMonitor_MyUserViewImageRefresh(object sender, NONEArgs e)
        {
            OutputLog.OutputLog("[CALL]FrmMonitor : FrmMonitor_MyUserViewImageRefresh ", LogLevel.DEBUG);
            int nRet = -1;
            UserView lUserView = (UserView)sender;
            if (lUserView != null)
            {
                int ImageMode = lUserView.FisheyeImageMode;
                // Image mode 0 on a fisheye camera triggers fetching the device info and
                // re-reading the image mode before the crop settings below are applied.
                if (ImageMode == 0 && lUserView.IsFisheyeCamera())
                {
                    nRet = lUserView.GetDevCurrentInfo();
                    // On failure, OnImageRefreshEnable is set to 1 and the method returns before
                    // any crop size, crop style or zoom is applied.
                    if (nRet != 0)
                    {
                        lUserView.OnImageRefreshEnable = 1;
                        OutputLog.OutputLog("[CALL]FrmMonitor : FrmMonitor_MyUserViewImageRefresh  return. (GetDevCurrentInfo ret:" + nRet.ToString() + ")", LogLevel.DEBUG);
                        return;
                    }
                    lUserView.GetFisheyeImageMode();
                    ImageMode = lUserView.FisheyeImageMode;
                }

                //Fisheye SetCropSize       取得２度目以降。
                this.setFisheyeCropSizePos(lUserView.viewNum, true, null);
                //Fisheye SetCropStyle      取得２度目以降。
                setFisheyeCropStyle(lUserView.viewNum, null, false);
                // When DigitalZoom is not 10, the zoom is reset to ORIGINAL either for a 4PTZ
                // image or for fisheye quad mode with the QUAD_PTZ crop style.
                if (lUserView.DigitalZoom != 10)
                {
                    // Fisheye
                    int ret = ImageMode4PTZCheck(lUserView.viewNum);
                    // fisheye quad 映像
                    int ret2 = FisheyeModeCheck(lUserView.viewNum);
                    int cropStyle = lUserView.GetFCropStyle();
                    if ((ret == 1) ||
                        ((ret2 == 1) && (cropStyle == ImageCorrectID.QUAD_PTZ)) )
                    {
                        this.zoom((int)ZoomScale.ORIGINAL, lUserView.viewNum);
                    }
                }
                //4分割時で選択該当Viewのみ選択枠を再描画する。
                if (lUserView.viewNum == this.NowSelectViewNum)
                {
                    this.SelectAreaFrameDispCheck();
                }
            }

            OutputLog.OutputLog("[CALL]FrmMonitor : FrmMonitor_MyUserViewImageRefresh  Finish.", LogLevel.DEBUG);
        }

        /// <summary>
        ///   画面位置を通知する	
        /// </summary>
        /// <param name="visible">選択状態(フォーカスの有無）</param>
        /// <param name="selectarea">選択位置</param>
        /// <returns></returns>
        private void ScreenPositionNotice(bool visible, int selectarea)
        {
            Int16 ScreenPosition;

            // Select areas 0 to 3 map to positions 1 to 4; for example, selectarea 2 gives 3. Any
            // other area, or no focus, gives 0.
            if (visible)
            {
                //フォーカスあり
                if (selectarea == 0x00)
                {
                    ScreenPosition = 1;
                }
                else if (selectarea == 0x01)
                {
                    ScreenPosition = 2;
                }
                else if (selectarea == 0x02)
                {
                    ScreenPosition = 3;
                }
                else if (selectarea == 0x03)
                {
                    ScreenPosition = 4;
                }
                else
                {
                    ScreenPosition = 0;
                }
            }
            else
            {
                //フォーカスなし
                ScreenPosition = 0;
            }

            //画面位置通知
            EventObj eventObj = new EventObj();

            //画面位置 キーを用意
            eventObj.FunctionNo = FuncNo.NoticeScreenPosition;
            eventObj.ScreenPosition = ScreenPosition;
            eventObj.MonitorWindowNumber = MonitorWindowNumber;
            if (mc != null)
            {
                this.OutputLog.OutputLog("[post]mc.sendmessage FuncNo.41  ScreenPosition:" + eventObj.ScreenPosition.ToString(), LogLevel.DEBUG);
                //画面位置通	知
                mc.sendmessage(eventObj);
            }
            eventObj.MonSelectNotice = null;
            eventObj = null;
        }


        /// <summary>
        /// 映像情報
        /// </summary>
        private List<ClsImageInfo> ImageInfoList { get; set; }

        /// <summary>
        ///  通知された映像情報 取得
        /// </summary>
        /// <param name="IPA">IPアドレス</param>
        /// <param name="ch">カメラch</param>
        private ClsImageInfo getImageInfo(string IPA, int ch)
        {
            // Returns the first entry matching both IP address and channel. It returns null when
            // IPA is null or empty, when the list is not set, or when nothing matches.
            ClsImageInfo imageInfo = null;
            if (!string.IsNullOrEmpty(IPA) && ImageInfoList != null)
            {
                foreach (ClsImageInfo iterImageInfo in ImageInfoList)
                {
                    if (IPA.Equals(iterImageInfo.IPAddress) && ch.Equals(iterImageInfo.Channel))
                    {
                        imageInfo = iterImageInfo;
                        break;
                    }
                }
            }
            return imageInfo;
        }

        /// <summary>
        ///  通知された映像情報 取得(Fisheye用)
        /// </summary>
        /// <param name="IPA">IPアドレス</param>
        /// <param name="ch">カメラch</param>
        public int getMaxStreamNumber(string IPA, int CH)
        {
            // -1 means no image information has been received for this IP address and channel.
            ClsImageInfo imageInfo = getImageInfo(IPA, CH);
            if (imageInfo != null)
            {
                return imageInfo.MaxStreamNum;
            }
            return -1;
        }

        /// <summary>
        ///  QuickSyncVideo IPのセット
        /// </summary>
        private void setQuickSyncVideo(int viewNum)
        {
            OutputLog.OutputLog("[CALL]setQuickSyncVideo(" + viewNum.ToString() + ")", LogLevel.INFO);

            // Starts from the configured m_QuickSyncVideo value; only view 0 with
            // DecResolutionMode 0 can keep it, and every other view gets 0.
            int h264DecType = this.m_QuickSyncVideo;

            if (viewNum != 0 || UserViewCtrls[viewNum].DecResolutionMode != 0)
            {
                h264DecType = 0;
                OutputLog.OutputLog("[CALL]setQuickSyncVideo(" + viewNum.ToString() + ")QSVOFF!!", LogLevel.INFO);
            }

            ClsRegAccess rm = new ClsRegAccess();
            // The minimum OS version is read from the registry on each call, with a default string
            // when the value is absent. A CheckOSVersion result below 1, meaning an older OS or a
            // malformed version string, also forces 0.
            string osVersion = rm.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Performance", "QSVMinOSVersion", "6.3.9600");
            int osverChk = CheckOSVersion(osVersion);
            if(osverChk < 1)
            {
                h264DecType = 0;
            }

            // Assigns only when the value differs, so an unchanged setting is not written to the
            // view again.
            if (UserViewCtrls[viewNum].H264DecType != h264DecType)
            {
                // QSVPanel 設定済のQSV利用モードと異なる場合、利用モードを変更して設定しなおす。
                OutputLog.OutputLog("PS-API No" + viewNum.ToString() + " H264DecType:" + h264DecType, LogLevel.INFO);
                UserViewCtrls[viewNum].H264DecType = h264DecType;
            }

            OutputLog.OutputLog("[CALL]setQuickSyncVideo(" + viewNum.ToString() + ")H264DecType(" +
                    UserViewCtrls[viewNum].H264DecType + ")", LogLevel.INFO);

        }

        /// <summary>
        ///  QuickSyncVideo IPのクリア
        /// </summary>
        private void clearQuickSyncVideo(int viewNum)
        {
            // Resets the decode type to 0, again only when the current value differs.
            int h264DecType = 0;
            if (UserViewCtrls[viewNum].H264DecType != h264DecType)
            {
                // QSVPanel 設定済のQSV利用モードと異なる場合、利用モードを変更して設定しなおす。
                OutputLog.OutputLog("PS-API No" + viewNum.ToString() + " H264DecType clear :" + h264DecType, LogLevel.INFO);
                UserViewCtrls[viewNum].H264DecType = h264DecType;
            }
        }


        /// <summary>
        ///  QuickSyncVideo IPのセット（DIVEND用）
        /// </summary>
        private void DivChangedSetQuickSyncVideo()
        {
            // Covers every view, visible or hidden, unlike DivChangedSetup, which only handles
            // visible ones.
            foreach (UserView userView in UserViewCtrls)
            {
                //Viewに配置する
                this.setQuickSyncVideo(userView.viewNum);
            }
        }

        /// <summary>
        /// Ascending rate steps whose last entry is int.MaxValue.
        /// </summary>
        private static int[] _playRateArray =
            {1,2,3,5,10,20,30,40,50,60,70,80,90,100,110,120,130,140,150,160,170,180,190,200,
             210,220,230,240,250,260,270,280,290,300,int.MaxValue};
        /// <summary>
        /// Shorter ascending list of live rates, also ending in int.MaxValue.
        /// </summary>
        private static int[] _cameraLiveRateArray =
            {1,2,3,5,10,20,30,50,100,150,300,int.MaxValue};

        /// <summary>
        ///  フレームレート制限値のセット
        /// </summary>
        private void setFramerateLimitation(int viewNum)
        {
            ClsRegAccess rm = new ClsRegAccess();
            string regPath;
            string regKey1 = "resolution";
            string regKey2 = "frame";

            // Bounds handed to getRegData with each default: resolution from -1 and frame from 1,
            // both up to int.MaxValue.
            int Keymin1 = -1;
            int Keymax1 = int.MaxValue;
            int Keymin2 = 1;
            int Keymax2 = int.MaxValue;

            // Defaults for the four registry rows, refilled for each layout tier before every
            // registry pass.
            int[] Keytemp1 = { int.MaxValue, int.MaxValue, int.MaxValue, int.MaxValue };
            int[] Keytemp2 = { int.MaxValue, int.MaxValue, int.MaxValue, int.MaxValue };
            int DivKind = 0;
            // Maps the layout to a tier: 0 for single, 1 for four, 2 for nine and 3 for sixteen
            // split. Mixed layouts give their first views tier 1 and the rest tier 3; for example,
            // DIV_7 gives views 0 to 2 tier 1 and view 3 onward tier 3. An unlisted layout keeps
            // tier 0.
            switch (Now_Div_Id)
            {
                case DIV.DIV_1:
                    DivKind = 0;
                    break;
                case DIV.DIV_4:
                    DivKind = 1;
                    break;
                case DIV.DIV_9:
                    DivKind = 2;
                    break;
                case DIV.DIV_16:
                    DivKind = 3;
                    break;
                case DIV.DIV_7:             // 映像1と3
                    if (viewNum > 2)
                    {
                        DivKind = 3;
                    }
                    else
                    {
                        DivKind = 1;
                    }
                    break;
                case DIV.DIV_10:            // 映像1
                    if (viewNum > 1)
                    {
                        DivKind = 3;
                    }
                    else
                    {
                        DivKind = 1;
                    }
                    break;
                case DIV.DIV_13:            // 映像2と4
                    if (viewNum > 0)
                    {
                        DivKind = 3;
                    }
                    else
                    {
                        DivKind = 1;
                    }
                    break;
                default:
                    // 何もしない
                    break;
            }

            if (DivKind < 0 || DivKind > 4)
            {
                return;
            }

            // The registry path is Perf14\IPP\split_<N>mon_<window number>\ followed by the row
            // number 1 to 4. For example, DIV_4 on window 1 reads Perf14\IPP\split_4mon_1\1 with
            // defaults 7000000 and 5.
            regPath = @"SOFTWARE\ClProf\Perf14";
            {
                switch (DivKind)
                {
                    case 0:
                        regPath = regPath + @"\IPP\split_1mon_" + MonitorWindowNumber + @"\";
                        // Rows run from the largest resolution default down; in single split,
                        // window numbers 2 to 4 get 15 instead of 60 as the third row's frame
                        // default.
                        Keytemp1[0] = 7000000;
                        Keytemp2[0] = 15;
                        Keytemp1[1] = 4000000;
                        Keytemp2[1] = 30;
                        Keytemp1[2] = 2000000;
                        if ((MonitorWindowNumber == 2) || (MonitorWindowNumber == 3) || (MonitorWindowNumber == 4))
                        {
                            Keytemp2[2] = 15;
                        }
                        else
                        {
                            Keytemp2[2] = 60;
                        }
                        Keytemp1[3] = 1000000;
                        Keytemp2[3] = 60;
                        break;
                    case 1:
                        regPath = regPath + @"\IPP\split_4mon_" + MonitorWindowNumber + @"\";
                        Keytemp1[0] = 7000000;
                        Keytemp2[0] = 5;
                        Keytemp1[1] = 4000000;
                        Keytemp2[1] = 8;
                        Keytemp1[2] = 2000000;
                        Keytemp2[2] = 15;
                        Keytemp1[3] = 900000;
                        Keytemp2[3] = 15;
                        break;
                    case 2:
                        regPath = regPath + @"\IPP\split_9mon_" + MonitorWindowNumber + @"\";
                        Keytemp1[0] = 7000000;
                        Keytemp2[0] = 5;
                        Keytemp1[1] = 4000000;
                        Keytemp2[1] = 8;
                        Keytemp1[2] = 2000000;
                        Keytemp2[2] = 8;
                        Keytemp1[3] = 200000;
                        if (MonitorWindowNumber == 4)
                        {
                            Keytemp2[3] = 10;
                        }
                        else
                        {
                            Keytemp2[3] = 15;
                        }
                        break;
                    case 3:
                        regPath = regPath + @"\IPP\split_16mon_" + MonitorWindowNumber + @"\";
                        Keytemp1[0] = 7000000;
                        Keytemp2[0] = 5;
                        Keytemp1[1] = 4000000;
                        Keytemp2[1] = 8;
                        Keytemp1[2] = 2000000;
                        Keytemp2[2] = 8;
                        Keytemp1[3] = 200000;
                        if ((MonitorWindowNumber == 3) || (MonitorWindowNumber == 4))
                        {
                            Keytemp2[3] = 10;
                        }
                        else
                        {
                            Keytemp2[3] = 15;
                        }
                        break;
                    default:
                        // 何もしない
                        break;
                }

                string regPath2;
                int regKeyValue1;
                int regKeyValue2;
                // Each row is read from its own subkey and passed to SetH264DecMaxRate with index
                // 1 to 4.
                for (int i = 0; i < 4; i++)
                {
                    regPath2 = regPath + (i + 1).ToString();
                    regKeyValue1 = rm.getRegData(regPath2, regKey1, Keytemp1[i], Keymin1, Keymax1);
                    regKeyValue2 = rm.getRegData(regPath2, regKey2, Keytemp2[i], Keymin2, Keymax2);
                    UserViewCtrls[viewNum].SetH264DecMaxRate((i + 1), regKeyValue1, regKeyValue2);
                }

                // QSV用設定の再設定
                regPath = @"SOFTWARE\ClProf\Perf14";
                {
                    switch (DivKind)
                    {
                        case 0:
                            regPath = regPath + @"\QSV\split_1mon_" + MonitorWindowNumber + @"\";
                            Keytemp1[0] = 7000000;
                            Keytemp2[0] = 15;
                            Keytemp1[1] = 4000000;
                            Keytemp2[1] = 30;
                            Keytemp1[2] = 2000000;
                            if ((MonitorWindowNumber == 2) || (MonitorWindowNumber == 3) || (MonitorWindowNumber == 4))
                            {
                                Keytemp2[2] = 15;
                            }
                            else
                            {
                                Keytemp2[2] = 60;
                            }
                            Keytemp1[3] = 1000000;
                            Keytemp2[3] = 60;
                            break;
                        case 1:
                            regPath = regPath + @"\QSV\split_4mon_" + MonitorWindowNumber + @"\";
                            Keytemp1[0] = 7000000;
                            Keytemp2[0] = 8;
                            Keytemp1[1] = 4000000;
                            Keytemp2[1] = 15;
                            Keytemp1[2] = 2000000;
                            Keytemp2[2] = 15;
                            Keytemp1[3] = 900000;
                            Keytemp2[3] = 15;
                            break;
                        case 2:
                            regPath = regPath + @"\QSV\split_9mon_" + MonitorWindowNumber + @"\";
                            Keytemp1[0] = 7000000;
                            Keytemp2[0] = 8;
                            Keytemp1[1] = 4000000;
                            Keytemp2[1] = 15;
                            Keytemp1[2] = 2000000;
                            Keytemp2[2] = 15;
                            Keytemp1[3] = 200000;
                            if (MonitorWindowNumber == 4)
                            {
                                Keytemp2[3] = 10;
                            }
                            else
                            {
                                Keytemp2[3] = 15;
                            }
                            break;
                        case 3:
                            regPath = regPath + @"\QSV\split_16mon_" + MonitorWindowNumber + @"\";
                            Keytemp1[0] = 7000000;
                            Keytemp2[0] = 8;
                            Keytemp1[1] = 4000000;
                            Keytemp2[1] = 15;
                            Keytemp1[2] = 2000000;
                            Keytemp2[2] = 15;
                            Keytemp1[3] = 200000;
                            if ((MonitorWindowNumber == 3) || (MonitorWindowNumber == 4))
                            {
                                Keytemp2[3] = 10;
                            }
                            else
                            {
                                Keytemp2[3] = 15;
                            }
                            break;
                        default:
                            // 何もしない
                            break;
                    }

                    for (int i = 0; i < 4; i++)
                    {
                        regPath2 = regPath + (i + 1).ToString();
                        regKeyValue1 = rm.getRegData(regPath2, regKey1, Keytemp1[i], Keymin1, Keymax1);
                        regKeyValue2 = rm.getRegData(regPath2, regKey2, Keytemp2[i], Keymin2, Keymax2);
                        // Indices 11 to 14 keep the QSV limits apart from the IPP limits set at
                        // indices 1 to 4.
                        UserViewCtrls[viewNum].SetH264DecMaxRate((i + 11), regKeyValue1, regKeyValue2);
                    }
                }
            }
            
        }

        /// <summary>
        /// DispModeのセット
        /// /// </summary>
        private void setDispMode(int viewNum)
        {
            // Starts from m_DispMode and falls back to 0 under the same OS version check as
            // setQuickSyncVideo; the view is updated only when the value changes.
            int Mode = this.m_DispMode;

            ClsRegAccess rm = new ClsRegAccess();
            string osVersion = rm.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Performance", "QSVMinOSVersion", "6.3.9600");
            int osverChk = CheckOSVersion(osVersion);
            if(osverChk < 1)
            {
                Mode = 0;
            }
            
            if (UserViewCtrls[viewNum].DispMode != Mode)
            {
                // Directxモードと異なる場合 モードを変更して設定しなおす。
                OutputLog.OutputLog("PS-API No" + viewNum.ToString() + " DispMode:" + Mode, LogLevel.INFO);
                UserViewCtrls[viewNum].DispMode = Mode;
            }
        }

        /// <summary>
        /// H264ColorRangeModeのセット
        /// </summary>
        private void setH264ColorRangeMode(int viewNum)
        {
            // Copies m_H264ColorRangeMode to the view only when the view's value differs.
            int Mode = this.m_H264ColorRangeMode;

            if (UserViewCtrls[viewNum].H264ColorRangeMode != Mode)
            {
                // モードと異なる場合 モードを変更して設定しなおす。
                OutputLog.OutputLog("PS-API No" + viewNum.ToString() + " H264ColorRangeMode:" + Mode, LogLevel.INFO);
                UserViewCtrls[viewNum].H264ColorRangeMode = Mode;
            }
        }

        /// <summary>
        /// 分割変更時、表示中Viewのフレームレート制限値を設定する
        /// </summary>
        private void DivChangedSetup()
        {
            // Only visible views get new frame-rate limits on a layout change.
            foreach (UserView userView in UserViewCtrls)
            {
                if (userView.IsVisible)
                {
                    this.setFramerateLimitation(userView.viewNum);
                }
            }
        }

        private void RestartPlayLiveTimer_Tick(object sender, EventArgs e)
        {
            OutputLog.OutputLog("[EVENT]RestartPlayLiveTimer_Tick", LogLevel.DEBUG);

            // Retries live play on the view's current channel for every visible view that shows no
            // error mark and whose GetPlayStatus is 0.
            for (int i = 0; i < UserViewCtrls.Count; i++)
            {
                if (UserViewCtrls[i].IsVisible)
                {
                    if (UserViewCtrls[i].ErrorMarkVisible == Visibility.Hidden &&
                        UserViewCtrls[i].GetPlayStatus == 0)
                    {
                        //再生が終了していたら呼び出しをリトライする。
                        UserViewCtrls[i].PlayLive(UserViewCtrls[i].DispCH, 1);
                    }
                }
            }
        }

        /// <summary>
        /// OSのバージョンを取得する
        /// WMIからWin32_OperatingSystemを取得して確認する。
        /// </summary>
        private void GetOSVersion()
        {
           
            // Stays {0,0,0} unless WMI returns a Version string with exactly three parts.
            int[] OperatingSystemVer = new int[3];
            ManagementClass os = new ManagementClass("Win32_OperatingSystem");
            ManagementObjectCollection moc = os.GetInstances();
            try
            {
                string[] OSVersionArray = { "0", "0", "0", "0" };
                // If several instances are returned, the last one with a non-null Version decides
                // the result.
                foreach (ManagementObject mo in moc)
                {
                    //CurrentVersionだとレジストリの値が返されて下位版の値となる。
                    //OperatingSystemClassに保持しているClassPropertyプロパティを使えば取得できる
                    if (mo["Version"] != null)
                    {
                        OSVersionArray = mo["Version"].ToString().Split('.');
                    }
                }
                // For example, "10.0.19045" splits into three parts and gives {10, 0, 19045}.
                // int.Parse throws on a non-numeric part, and the finally block still disposes the
                // WMI objects.
                if (OSVersionArray.Length == 3)
                {
                    int index = 0;
                    foreach (string value in OSVersionArray)
                    {
                        OperatingSystemVer[index] = int.Parse(value);
                        index++;
                        if (index >= 3) { break; }
                    }
                }
                // CheckOSVersion compares against the _osVersion value set here.
                _osVersion = OperatingSystemVer;
            }
            finally 
            {
                moc.Dispose();
                os.Dispose();
            }
        }

        /// <summary>
        /// OSのバージョンか適正であるか返す。
        /// 引数に与えるOSバージョンの書式は{数字}.{数字}.{数字}
        /// </summary>
        /// <param name="OSVersion">OS のバージョン</param>
        /// <returns>
        /// -1:引数のバージョン情報の書式がおかしい場合
        /// 0:予定されているOSより小さい
        /// 1:バージョンOSと同じである
        /// 2:バージョンOSより大きい
        /// </returns>
        public int CheckOSVersion(string osVersion)
        {
            //戻り値を決めかねているので、0:予定されているOSより小さい 1:バージョンOSと同じである 2:バージョンOSより大きい
            //任意の戻り値としておく。
            //引数の形が{数値}.{数値}.{数値}　でなかった場合として-1を任意で返す。
            string[] InputOSArray = osVersion.Split('.');
            int[] InputOSVersions = new int[3];
            // The input must have exactly three dot-separated parts, otherwise the result is -1;
            // for example, "6.3" gives -1. A non-numeric part makes int.Parse throw.
            if (InputOSArray.Length == 3)
            {
                int index = 0;
                foreach (string value in InputOSArray)
                {
                    InputOSVersions[index] = int.Parse(value);
                    index++;
                    if (index >= 3) { break;}
                }
            }
            else
            {
                return -1;
            }

            // Compares part by part from the first: the first part that differs decides, giving 0
            // when the running OS is lower and 2 when it is higher. The result is 1 only when all
            // three parts match. For example, input "6.3.9600" against {10,0,19045} stops at the
            // first part and returns 2.
            for (int i = 0; i < 3; i++)
            {
                if (InputOSVersions[i] > this._osVersion[i]) { return 0;} //予定されているOSより小さい
                else if (InputOSVersions[i] == this._osVersion[i])
                {
                    if (2 <= i) { return 1; } //バージョンOSと同じである
                }
                else //InputOSVersions[i] < this._osVersion[i]
                {
                    return 2; //バージョンOSより大きい
                }
            }
            return -1;
        }

    }
}
