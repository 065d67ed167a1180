/*
 * Routes per-view requests from the image windows to shared UserEvAPI objects and keeps fisheye
 * crop state for the monitor window. The ASR500 handlers take a UserView as sender, look up the
 * UserEvAPI object stored under the view's IP address, and match the view to a monitor entry by
 * comparing window handles; errors and play-status notices raised by an object go the other way,
 * from monitor entries back to views. The fisheye methods keep one ImageCorrectCropInfo per
 * IP-and-channel key in FisheyeCropInfo, fill it from registry defaults on first use, and rescale
 * its four area positions to the view's reported resolution. They then push crop size, positions
 * and style to the selected view and to other visible views with the same key. SelectFCropStyle
 * also updates the fisheye control form, the selection frame and the crop-state notice.
 */
namespace ASM970.monitor
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Forms.Integration;

    using ASM970.Lib.WriteLog;
    using ASM970.Lib.EvApi;
    using ASM970.Lib.ResolveHost;
    using ASM970.monitor.ImageWindow;
    using ASM970.Lib.RegistryAccess;
    using ASM970.monitor.WriteLog;

    using Dispatcher = System.Windows.Threading.Dispatcher;
    using DispatcherTimer = System.Windows.Threading.DispatcherTimer;
    using EventHandler = System.EventHandler;
    using Brushes = System.Windows.Media.Brushes;
    using Button = System.Windows.Controls.Button;
    using Color = System.Windows.Media.Color;
    using Image = System.Windows.Controls.Image;
    using Label = System.Windows.Controls.Label;
    using Point = System.Windows.Point;
    using Size = System.Windows.Size;
    using TextBox = System.Windows.Controls.TextBox;
    using Timer = System.Timers.Timer;
    using MessageBox = System.Windows.MessageBox;
    using KeyEventArgs = System.Windows.Input.KeyEventArgs;



    public partial class FrmMonitor : System.Windows.Window
    {
        #region ASR500MultiLive

        /// <summary>
        /// Fills the sending view's ASR500MonitorInfo and ASR500PlayStatus from the UserEvAPI
        /// object registered under its IP address. The view is matched to a monitor entry by window
        /// handle. When the IP has no object or no entry has that handle, the view gets a freshly
        /// constructed MonitorInfo and a play status of -1, so old values are overwritten in every
        /// case.
        /// </summary>
        private void ASR500_MonitorInfoUpdate(object sender, EventArgs args)
        {
            ASM970.monitor.ImageWindow.UserView userView = (ASM970.monitor.ImageWindow.UserView)sender;
            string IP = userView.IPAddr;
            IntPtr CtrlHwnd = userView.GetUserControlHandle();
			// -1 is the value left in place when no matching monitor entry is found.
			int ASR500PlayStatus = -1;
            UserEvAPI.MonitorInfo ASR500MonitorInfo = new UserEvAPI.MonitorInfo();

            if (ASR500MultiLiveCtrls.ContainsKey(IP) == true)
            {
                UserEvAPI obj = ASR500MultiLiveCtrls[IP];
                for (int num = 0; num < obj.GetMonitorInfoNum(); num++)
                {
                    UserEvAPI.MonitorInfo minfo = obj.GetMonitorInfo(num);
                    if (minfo.WindowHandle == CtrlHwnd)
                    {
                        ASR500MonitorInfo = minfo;
                        // The play status is read from the object as a whole, not from the matched
                        // entry, so every view sharing one IP receives the same value.
                        ASR500PlayStatus = obj.PSAPIPlayStatus;
                        break;
                    }
                }
            }

            userView.ASR500MonitorInfo = ASR500MonitorInfo;
            userView.ASR500PlayStatus = ASR500PlayStatus;
        }

        /// <summary>
        /// Asks the UserEvAPI object for this view's picture position and then copies the refreshed
        /// monitor entry into the view. Unlike ASR500_MonitorInfoUpdate, nothing is written when
        /// the IP has no object, so the view keeps its previous ASR500MonitorInfo in that case.
        /// </summary>
        private void ASR500_GetPicturePosition(object sender, EventArgs args)
        {
            ASM970.monitor.ImageWindow.UserView userView = (ASM970.monitor.ImageWindow.UserView)sender;
            string IP = userView.IPAddr;
            IntPtr CtrlHwnd = userView.GetUserControlHandle();

		    if (ASR500MultiLiveCtrls.ContainsKey(IP) == true)
            {
                // The view's handle is made current before GetPicturePosition, which takes no
                // handle argument, so the request is made while this view's monitor is the current
                // one rather than whichever was set last.
                ASR500MultiLiveCtrls[IP].SetCurrentMonitor(CtrlHwnd);
                ASR500MultiLiveCtrls[IP].GetPicturePosition();

                // Starts from a default MonitorInfo so that a view whose handle is not among the
                // entries gets a blank value instead of another window's data.
                UserEvAPI.MonitorInfo minfo = new UserEvAPI.MonitorInfo();
                for (int num = 0; num < ASR500MultiLiveCtrls[IP].GetMonitorInfoNum(); num++)
                {
                    UserEvAPI.MonitorInfo info = ASR500MultiLiveCtrls[IP].GetMonitorInfo(num);
                    if (info.WindowHandle == CtrlHwnd)
                    {
                        minfo = info;
                        break;
                    }
                }
                userView.ASR500MonitorInfo = minfo;
            }
        }


        /// <summary>
        /// Saves the sending view's image, passing args.StringParam through to SaveImage unchanged;
        /// the call is skipped without notice when no object is registered for the view's IP.
        /// </summary>
        private void ASR500_SaveImage(object sender, EventArgsString args)
        {
            ASM970.monitor.ImageWindow.UserView userView = (ASM970.monitor.ImageWindow.UserView)sender;
            string IP = userView.IPAddr;
            IntPtr CtrlHwnd = userView.GetUserControlHandle();

		    if (ASR500MultiLiveCtrls.ContainsKey(IP) == true)
            {
                // Same ordering as in ASR500_GetPicturePosition: SetCurrentMonitor selects this
                // view's handle before the call that has no handle parameter.
                ASR500MultiLiveCtrls[IP].SetCurrentMonitor(CtrlHwnd);
                ASR500MultiLiveCtrls[IP].SaveImage(args.StringParam);
            }
        }

        /// <summary>
        /// Clears the sending view's image on the shared object after making its handle current;
        /// nothing happens when the IP is not registered.
        /// </summary>
        private void ASR500_ClearImage(object sender, EventArgs args)
        {
            ASM970.monitor.ImageWindow.UserView userView = (ASM970.monitor.ImageWindow.UserView)sender;
            string IP = userView.IPAddr;
            IntPtr CtrlHwnd = userView.GetUserControlHandle();

		    if (ASR500MultiLiveCtrls.ContainsKey(IP) == true)
            {
                ASR500MultiLiveCtrls[IP].SetCurrentMonitor(CtrlHwnd);
                ASR500MultiLiveCtrls[IP].ClearImage();
            }
        }


        /// <summary>
        /// Tells the view whether its window handle is among the monitor entries of the object
        /// registered for its IP. The flag is false both when the IP is unknown and when the object
        /// exists but has no entry for this handle.
        /// </summary>
        private void ASR500_CheckMonitorInfoRegistered(object sender, EventArgs args)
        {
            ASM970.monitor.ImageWindow.UserView userView = (ASM970.monitor.ImageWindow.UserView)sender;
            string IP = userView.IPAddr;
            IntPtr CtrlHwnd = userView.GetUserControlHandle();

            bool result = false;
		    if (ASR500MultiLiveCtrls.ContainsKey(IP) == true)
            {
                UserEvAPI obj = ASR500MultiLiveCtrls[IP];
                for (int num = 0; num < obj.GetMonitorInfoNum(); num++)
                {
                    UserEvAPI.MonitorInfo minfo = obj.GetMonitorInfo(num);
                    if (minfo.WindowHandle == CtrlHwnd)
                    {
                        result = true;
                        break;
                    }
                }
            }

            userView.ASR500MultiLiveMonitorInfoRegistered = result;
        }


        /// <summary>
        /// Handles an error raised by a UserEvAPI object (the sender here, not a view) and forwards
        /// it to each view whose window shows one of the affected monitor entries. The CameraID
        /// list in data.Detail decides which entries: a single 0 or an empty list selects all
        /// entries, otherwise only entries whose CameraID matches a listed ID. Example: IDs {2, 5}
        /// with entries for cameras 2 and 7 forward the error only to the view showing camera 2.
        /// </summary>
        private void ASR500_OnError(object sender, ErrorArgs data)
        {
            UserEvAPI obj = (UserEvAPI)sender;

            // The error is logged at CRITICAL before any view is looked up, so it is recorded even
            // when no view matches.
            OutputLog.OutputLog("###ASR500_OnError(forMultiLive) IPA:" + obj.IPAddr.ToString() + " ErrorCode:" + data.ErrorCode.ToString() + ",ErrorDescription:" + data.Description, LogLevel.CRITICAL);

            // エラーが発生したカメラ(hitView)を探す
            uint[] workCameraIDArray = data.Detail.CameraID;
            // Views are collected first and called afterwards, so every ASR500_OnErrorDirectCall
            // runs after the search over UserViewCtrls has finished.
            List<ASM970.monitor.ImageWindow.UserView> hitView = new List<ASM970.monitor.ImageWindow.UserView>();
            if (0 < workCameraIDArray.Length)
            {
                if ((workCameraIDArray.Length == 1) && (workCameraIDArray[0] == 0))
                {
                    // すべてのカメラポーズ
                    for (int monitorInfoNum = 0; monitorInfoNum < obj.GetMonitorInfoNum(); monitorInfoNum++)
                    {
                        UserEvAPI.MonitorInfo minfo = obj.GetMonitorInfo(monitorInfoNum);
                        // Each monitor entry adds at most one view, the first in UserViewCtrls
                        // whose handle matches, after which the inner loop breaks.
                        foreach (ASM970.monitor.ImageWindow.UserView userView in UserViewCtrls)
                        {
                            if (userView.GetUserControlHandle() == minfo.WindowHandle)
                            {
                                hitView.Add(userView);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // 指定したカメラのみポーズ
                    for (int Index = 0; Index < workCameraIDArray.Length; Index++)
                    {
                        // The ID list is the outer loop, so an ID listed twice adds the same view
                        // twice and that view receives the error twice.
                        for (int monitorInfoNum = 0; monitorInfoNum < obj.GetMonitorInfoNum(); monitorInfoNum++)
                        {
                            UserEvAPI.MonitorInfo minfo = obj.GetMonitorInfo(monitorInfoNum);
                            if (minfo.CameraID == workCameraIDArray[Index])
                            {
                                foreach (ASM970.monitor.ImageWindow.UserView userView in UserViewCtrls)
                                {
                                    if (userView.GetUserControlHandle() == minfo.WindowHandle)
                                    {
                                        hitView.Add(userView);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // An empty CameraID list takes the same path as the single-0 case and selects
                // every monitor entry of the object.
                for (int monitorInfoNum = 0; monitorInfoNum < obj.GetMonitorInfoNum(); monitorInfoNum++)
                {
                    UserEvAPI.MonitorInfo minfo = obj.GetMonitorInfo(monitorInfoNum);
                    foreach (ASM970.monitor.ImageWindow.UserView userView in UserViewCtrls)
                    {
                        if (userView.GetUserControlHandle() == minfo.WindowHandle)
                        {
                            hitView.Add(userView);
                            break;
                        }
                    }
                }
            }

            for (int viewNum = 0; viewNum < hitView.Count; viewNum++)
            {
                // The UserEvAPI sender and the error data are passed on unchanged, so each view
                // sees the same source as this handler.
                hitView[viewNum].ASR500_OnErrorDirectCall(sender, data);
            }
        }

        /// <summary>
        /// Routes a play-status notice from a UserEvAPI object to the views showing the entry whose
        /// CameraIndex equals data.CameraIndex. There is no break after a match, so every entry
        /// with that index and every view with a matching handle is called, and the view itself is
        /// passed as the sender.
        /// </summary>
        private void ASR500_OnPSAPIPlayStatus(object sender, PSAPIPlayStatusArgs data)
        {
            UserEvAPI obj = (UserEvAPI)sender;

            // 停止通知をしたカメラ(スレッド)のウィンドウを探す
            uint targetCameraIndex = data.CameraIndex;
            for (int monitorInfoNum = 0; monitorInfoNum < obj.GetMonitorInfoNum(); monitorInfoNum++)
            {
                UserEvAPI.MonitorInfo minfo = obj.GetMonitorInfo(monitorInfoNum);
                if (minfo.CameraIndex == targetCameraIndex)
                {
                    foreach (ASM970.monitor.ImageWindow.UserView userView in UserViewCtrls)
                    {
                        if (userView.GetUserControlHandle() == minfo.WindowHandle)
                        {
                            userView.ASR500_OnPlayStatusDirectCall(userView, data);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Copies the view's AudioRcvMute onto the object registered for its IP. Mute is held once
        /// per object, so when several views share an IP the most recent call from any of them sets
        /// the mute state for all of them.
        /// </summary>
        private void ASR500_Mute(object sender, EventArgs args)
        {
            ASM970.monitor.ImageWindow.UserView userView = (ASM970.monitor.ImageWindow.UserView)sender;
            string IP = userView.IPAddr;
		    if (ASR500MultiLiveCtrls.ContainsKey(IP) == true)
            {
                ASR500MultiLiveCtrls[IP].Mute = userView.AudioRcvMute;
            }
        }
        #endregion

        #region Fisheye
        /// <summary>
        /// Classifies the view's fisheye display for the other methods here. It returns -1 when
        /// viewNum is negative, the camera is not fisheye or the mode is DISABLE, and 1 for the
        /// first group of mode values. For the second group it returns 1 or 0 depending on stream
        /// settings, and any other mode gives 0. ShowFisheyeControl and SelectAreaFrameDispCheck
        /// act only on a result of 1. Example: mode 16 with StreamFormat 1, DeviceType 2 and
        /// StreamNumber 1 returns 1, while mode 14 under the same settings returns 0 because its
        /// default case needs StreamNumber 2.
        /// </summary>
        public int FisheyeModeCheck(int viewNum)
        {
            int ret = -1;

            // Only the lower bound is checked; viewNum must also be below the number of entries in
            // UserViewCtrls for the indexer to succeed.
            if (0 <= viewNum)
            {
                ASM970.monitor.ImageWindow.UserView userView = UserViewCtrls[viewNum];

                // Non-fisheye cameras return before FisheyeImageMode is read, so their mode value
                // never affects the result.
                if (userView.IsFisheyeCamera() == false)
                {
                    return -1;
                }

                int FisheyeImageMode = userView.FisheyeImageMode;

                if (FisheyeImageMode == ImageCorrectID.DISABLE)
                {
                    ret = -1;
                }
                else if ((FisheyeImageMode == 11) ||
                         (FisheyeImageMode == 12) ||
                         (FisheyeImageMode == 20) ||
                         (FisheyeImageMode == 21))
                {
                    // 360°/180°表示
                    ret = 1;
                }
                else if ((FisheyeImageMode == 14) ||
                         (FisheyeImageMode == 15) ||
                         (FisheyeImageMode == 17) ||
                         (FisheyeImageMode == 18) ||
                         (FisheyeImageMode == 16) ||
                         (FisheyeImageMode == 25) ||
                         (FisheyeImageMode == 26) ||
                         (FisheyeImageMode == 27) ||
                         (FisheyeImageMode == 28) ||
                         (FisheyeImageMode == 29) ||
                         (FisheyeImageMode == 30))
                {
                    // PTZ,PanoramaView表示
                    int StreamFormat = userView.StreamFormat;

                    // StreamFormat 0 decides by JpegImageType alone: 3 gives 1 and any other value
                    // gives 0, whatever the device type or stream number.
                    if (StreamFormat == 0) // JPEG配信
                    {
                        int JpegImageType = userView.JpegImageType;

                        if (JpegImageType == 3)
                        {
                            ret = 1; // トリミング全体表示
                        }
                        else
                        {
                            ret = 0; // 光学補正
                        }
                    }
                    else if (userView.DeviceType == 2)
                    {
                        // Only DeviceType 2 looks at the stream number, and the two case sets need
                        // different numbers to return 1: StreamNumber 1 for the values under the
                        // first labels, StreamNumber 2 for every other mode of the group.
                        int StreamNumber = userView.StreamNumber;

                        switch (FisheyeImageMode)
                        {
                            case 16:
                            case 25:
                            case 26:
                            case 27:
                            case 28:
                            case 29:
                            case 30:
                                if (StreamNumber == 1)
                                {
                                    ret = 1; // トリミング全体表示
                                }
                                else
                                {
                                    ret = 0; // 光学補正
                                }
                                break;
                            default:
                                if (StreamNumber == 2)
                                {
                                    ret = 1; // トリミング全体表示
                                }
                                else
                                {
                                    ret = 0; // 光学補正
                                }
                                break;
                        }
                    }
                    else
                    {
                        // Non-JPEG streams on devices other than type 2 return 0 for every mode in
                        // this group.
                        ret = 0; // 光学補正
                    }
                }
                else
                {
                    // Any enabled mode outside both lists ends here with 0, so only DISABLE and
                    // the earlier guards produce -1.
                    ret = 0; // 光学補正
                }
            }

            return ret;
        }
        /// <summary>
        /// Opens or refreshes the fisheye control form for the selected view. It acts only when a
        /// view is selected and visible, FisheyeModeCheck returns 1, and the view's current crop
        /// style is not DISABLE; in every other case it returns 0 without touching the form. The
        /// crop entry for the view's key is created from defaults if absent, so even a call that
        /// ends without showing the form can add an entry to FisheyeCropInfo.
        /// </summary>
        private int ShowFisheyeControl()
        {
            if (NowSelectViewNum < 0)
            {
                return 0;
            }

            if (!UserViewCtrls[NowSelectViewNum].IsVisible)
            {
                return 0;
            }

            int FisheyeMode = FisheyeModeCheck(NowSelectViewNum);
            if (FisheyeMode == 1)
            {
                // The key joins the IP text and the display channel with one space, for example
                // the IP followed by " 3" for channel 3. Every method here builds it the same way,
                // so views on the same camera channel share one entry.
                string fisheyeCropInfoKey = UserViewCtrls[NowSelectViewNum].IPAddr + " " + UserViewCtrls[NowSelectViewNum].DispCH.ToString();
                ImageCorrectCropInfo cropInfo;

                if (FisheyeCropInfo.ContainsKey(fisheyeCropInfoKey))
                {
                    cropInfo = FisheyeCropInfo[fisheyeCropInfoKey];
                }
                else
                {
                    cropInfo = FisheyeCropInfoDefaultValue();
                    FisheyeCropInfo[fisheyeCropInfoKey] = cropInfo;
                }

                if (UserViewCtrls[NowSelectViewNum].GetFCropStyle() != ImageCorrectID.DISABLE)// 単画面PTZ or 4画面PTZ
                {
                    // The form is built once and reused while fisheyeControl stays non-null. Event
                    // handlers and the settings passed to setPSAPI are attached only on creation,
                    // so a later call for a different view reuses the form with the settings of
                    // the view that created it.
                    if (fisheyeControl == null) //画像補正表示フォーム生成
                    {
                        fisheyeControl = new FisheyeControlWF();
                        fisheyeControl.CropPosChange += new EventHandler(FisheyeControlCropPosChange);
                        fisheyeControl.ClosingFisheyeControl += new EventHandler(ClosingFisheyeControl);
                        fisheyeControl.ErrorOccurred += new EventHandler(FisheyeControlErrorOccurred);

                        if (0 <= NowSelectViewNum)
                        {
                            FisheyeControlWF.PSAPISettings psapiSetting = new FisheyeControlWF.PSAPISettings();

                            psapiSetting.IPAddr = UserViewCtrls[NowSelectViewNum].IPAddr;
                            psapiSetting.HttpPort = UserViewCtrls[NowSelectViewNum].HttpPort;
                            psapiSetting.DispCH = UserViewCtrls[NowSelectViewNum].DispCH;
                            psapiSetting.DeviceType = UserViewCtrls[NowSelectViewNum].DeviceType;
                            psapiSetting.UserName = UserViewCtrls[NowSelectViewNum].UserName;
                            psapiSetting.Password = UserViewCtrls[NowSelectViewNum].Password;
                            psapiSetting.StreamFormat = UserViewCtrls[NowSelectViewNum].StreamFormat;
                            psapiSetting.StreamNumber = UserViewCtrls[NowSelectViewNum].StreamNumber;
                            psapiSetting.InternetMode = UserViewCtrls[NowSelectViewNum].InternetMode;
                            psapiSetting.JPEGResolution = UserViewCtrls[NowSelectViewNum].JPEGResolution;
                            psapiSetting.MPEG4Resolution = UserViewCtrls[NowSelectViewNum].MPEG4Resolution;
                            psapiSetting.H264Resolution = UserViewCtrls[NowSelectViewNum].H264Resolution;
                            psapiSetting.MulticastAutoConf = UserViewCtrls[NowSelectViewNum].MulticastAutoConf;
                            fisheyeControl.setPSAPI(psapiSetting);
                        }
                        {
                            // サイズ調整
                            int Width = fisheyeControl.Width;
                            int Height = fisheyeControl.Height;
                            // Centers the form over this window: with Left 100, Width 800 and a
                            // form 400 wide, x = 100 + 400 - 200 = 300. Convert.ToInt32 rounds the
                            // window's double coordinates to whole pixels.
                            fisheyeControl.Location = new System.Drawing.Point(Convert.ToInt32((this.Left + (this.Width / 2)) - (Width / 2)), Convert.ToInt32((this.Top + (this.Height / 2)) - (Height / 2)));
                        }
                    }

                    // All four areas are sent on every call together with the image size they are
                    // expressed in, so the form shows the positions currently held in
                    // FisheyeCropInfo for this key.
                    fisheyeControl.SetCropPos(1, cropInfo.Area1.xPos, cropInfo.Area1.yPos, cropInfo.ImageWidth, cropInfo.ImageHeight);
                    fisheyeControl.SetCropPos(2, cropInfo.Area2.xPos, cropInfo.Area2.yPos, cropInfo.ImageWidth, cropInfo.ImageHeight);
                    fisheyeControl.SetCropPos(3, cropInfo.Area3.xPos, cropInfo.Area3.yPos, cropInfo.ImageWidth, cropInfo.ImageHeight);
                    fisheyeControl.SetCropPos(4, cropInfo.Area4.xPos, cropInfo.Area4.yPos, cropInfo.ImageWidth, cropInfo.ImageHeight);

                    // The form's mode comes from the stored CropStyle rather than from
                    // GetFCropStyle on the view.
                    fisheyeControl.FisheyeControlMode = cropInfo.CropStyle;
                    fisheyeControl.TopMost = true;

                    fisheyeControl.Show();
                }
            }
            // Returns 0 on every path; callers cannot tell whether the form was shown.
            return 0;
        }


        /// <summary>
        /// Applies a newly chosen crop style to the selected view and stores it in that view's
        /// FisheyeCropInfo entry. The entry's positions are first rescaled to the view's reported
        /// resolution. Crop size, the four positions and the style are then pushed to the selected
        /// view and to every other visible view with the same IP-and-channel key. Afterwards the
        /// selection frame, the form's mode and the crop-state notice are updated. Any exception is
        /// written to the trace, and the method still returns 0.
        /// </summary>
        private int SelectFCropStyle(int FCropStyle)
        {
            if (NowSelectViewNum < 0)
            {
                return 0;
            }

            try
            {
                // Choosing DISABLE closes the form only if it exists and is visible. The rest of
                // the method still runs, so DISABLE is also stored and pushed to the views.
                if (FCropStyle == ImageCorrectID.DISABLE)
                {
                    // 単画面PTZ or 4画面PTZ
                    if ((fisheyeControl != null) && (fisheyeControl.Visible == true)) //画像補正表示フォームの表示通知
                    {
                        fisheyeControl.Close();
                    }
                }

                string fisheyeCropInfoKey = UserViewCtrls[NowSelectViewNum].IPAddr + " " + UserViewCtrls[NowSelectViewNum].DispCH.ToString();
                ImageCorrectCropInfo cropInfo;

                if (FisheyeCropInfo.ContainsKey(fisheyeCropInfoKey))
                {
                    cropInfo = FisheyeCropInfo[fisheyeCropInfoKey];
                }
                else
                {
                    cropInfo = FisheyeCropInfoDefaultValue();
                    FisheyeCropInfo[fisheyeCropInfoKey] = cropInfo;
                }

                // CropStyle is set on the local copy; until the write-back further down,
                // FisheyeCropInfo still holds the previous style.
                cropInfo.CropStyle = FCropStyle;

                //UserView.ImageResolutionのチェックを行う
                int checkResult = UserViewCtrls[NowSelectViewNum].GetImageResolution;
                // A checkResult of 0 means the view's resolution is available. Stored
                // positions are scaled by the ratio of the new resolution to the old one. Example:
                // going from the default 1280x960 to 2048x1536 gives a rate of 1.6, so Area2.x 928
                // becomes 1484 after truncation and Area1.y 192 becomes 307.
                if (checkResult == 0)
                {
                    int ImageResolutionWidth = UserViewCtrls[NowSelectViewNum].ImageResolutionWidth;
                    int ImageResolutionHeight = UserViewCtrls[NowSelectViewNum].ImageResolutionHeight;
                    // Width and height are rescaled independently, each only when the reported
                    // value is positive. A view reporting width 2048 and height 0 has its x
                    // positions scaled, while its y positions and ImageHeight stay as stored. Once
                    // ImageWidth equals the reported width the rate is 1.0, so repeated calls at
                    // one resolution leave positions unchanged.
                    if (0 < ImageResolutionWidth)
                    {
                        double rateWidth = 1.0;
                        // A stored width of 0 keeps the rate at 1.0 instead of dividing by zero;
                        // the positions then carry over unscaled and ImageWidth takes the reported
                        // value.
                        if (0 < cropInfo.ImageWidth)
                        {
                            rateWidth = (double)ImageResolutionWidth / (double)cropInfo.ImageWidth;
                        }

                        // The cast truncates toward zero, so each rescale can lose up to one
                        // pixel. Scaling 1280 to 2048 and back turns Area4.x 352 into 563, then
                        // 351.
                        cropInfo.Area1.xPos = (int)(cropInfo.Area1.xPos * rateWidth);
                        cropInfo.Area2.xPos = (int)(cropInfo.Area2.xPos * rateWidth);
                        cropInfo.Area3.xPos = (int)(cropInfo.Area3.xPos * rateWidth);
                        cropInfo.Area4.xPos = (int)(cropInfo.Area4.xPos * rateWidth);

                        cropInfo.ImageWidth = ImageResolutionWidth;
                    }

                    if (0 < ImageResolutionHeight)
                    {
                        double rateHeight = 1.0;
                        if (0 < cropInfo.ImageHeight)
                        {
                            rateHeight = (double)ImageResolutionHeight / (double)cropInfo.ImageHeight;
                        }

                        cropInfo.Area1.yPos = (int)(cropInfo.Area1.yPos * rateHeight);
                        cropInfo.Area2.yPos = (int)(cropInfo.Area2.yPos * rateHeight);
                        cropInfo.Area3.yPos = (int)(cropInfo.Area3.yPos * rateHeight);
                        cropInfo.Area4.yPos = (int)(cropInfo.Area4.yPos * rateHeight);

                        cropInfo.ImageHeight = ImageResolutionHeight;
                    }
                }

                // These stay 0 when the width is below 1280, but they are then never sent, because
                // the loop over other views below tests the same width condition before reusing
                // them.
                int cropWidth = 0;
                int cropHeight = 0;
                // Only the width is tested against 1280. A 1280x960 image passes and gets crop
                // handling, while any width below 1280 forces DISABLE on the view; the stored
                // CropStyle keeps the chosen value either way.
                if (1280 <= cropInfo.ImageWidth)
                {
                    // 単画面PTZ表示で、切り出しサイズの取得と表示
                    {
                        // checkResult now takes GetFisheyeCropSize's result, which is
                        // always 0, so the crop size is always applied.
                        checkResult = GetFisheyeCropSize(cropInfo.ImageWidth, cropInfo.ImageHeight, cropInfo.CropStyle, out cropWidth, out cropHeight);
                        if (checkResult == 0)
                        {
                            UserViewCtrls[NowSelectViewNum].SetFCropSize(cropWidth, cropHeight, cropInfo.ImageWidth, cropInfo.ImageHeight);
                        }
                    }

                    UserViewCtrls[NowSelectViewNum].SetFCropPos(1, cropInfo.Area1.xPos, cropInfo.Area1.yPos, cropInfo.ImageWidth, cropInfo.ImageHeight);
                    UserViewCtrls[NowSelectViewNum].SetFCropPos(2, cropInfo.Area2.xPos, cropInfo.Area2.yPos, cropInfo.ImageWidth, cropInfo.ImageHeight);
                    UserViewCtrls[NowSelectViewNum].SetFCropPos(3, cropInfo.Area3.xPos, cropInfo.Area3.yPos, cropInfo.ImageWidth, cropInfo.ImageHeight);
                    UserViewCtrls[NowSelectViewNum].SetFCropPos(4, cropInfo.Area4.xPos, cropInfo.Area4.yPos, cropInfo.ImageWidth, cropInfo.ImageHeight);

                    // 1 or 4 画面表示の場合のみ、切り出し表示を実施する
                    if ((Now_Div_Id == DIV.DIV_1) || (Now_Div_Id == DIV.DIV_4))
                    {
                        // In any other layout the view is set to DISABLE, but the chosen style is
                        // still stored, so setFisheyeCropStyle can apply it later in a 1- or
                        // 4-view layout.
                        UserViewCtrls[NowSelectViewNum].SetFCropStyle(cropInfo.CropStyle);
                    }
                    else
                    {
                        UserViewCtrls[NowSelectViewNum].SetFCropStyle(ImageCorrectID.DISABLE);
                    }
                }
                else
                {
                    // 1280x960以下の場合は、無条件に画像補正無にして表示する(切り出し表示は出来ないので)
                    UserViewCtrls[NowSelectViewNum].SetFCropStyle(ImageCorrectID.DISABLE);
                }

                // The check reads the view's resulting style, so zoom(SINGLE_PTZ) runs only when
                // QUAD_PTZ was chosen and the layout and width let it take effect.
                if (UserViewCtrls[NowSelectViewNum].GetFCropStyle() == ImageCorrectID.QUAD_PTZ)//４画面PTZの場合
                {
                    // 選択枠を切り出し済みの枠にして描画
                    zoom(ImageCorrectID.SINGLE_PTZ);
                }

                // ImageCorrectCropInfo is a struct, so cropInfo is written back to keep the
                // dictionary entry current.
                FisheyeCropInfo[fisheyeCropInfoKey] = cropInfo;

                // 同じ、IPアドレスとCh番号を持つ画面がある場合は、切り出し状態を同期させる
                foreach (ASM970.monitor.ImageWindow.UserView userView in UserViewCtrls)
                {
                    // Other views are matched by key alone, so a view showing the same camera
                    // channel in another slot is brought to the same crop state. Hidden views are
                    // skipped and keep their previous crop settings.
                    if (userView.viewNum != NowSelectViewNum)
                    {
                        string fisheyeCropInfoKey_other = userView.IPAddr + " " + userView.DispCH.ToString();
                        if (fisheyeCropInfoKey_other.Equals(fisheyeCropInfoKey))
                        {
                            if (userView.IsVisible)
                            {
                                if (1280 <= cropInfo.ImageWidth)
                                {
                                    // 単画面PTZ表示で、切り出しサイズを表示
                                    {
                                        // The crop size computed for the selected view is reused
                                        // here; the registry is not read again for each view.
                                        userView.SetFCropSize(cropWidth, cropHeight, cropInfo.ImageWidth, cropInfo.ImageHeight);
                                    }

                                    userView.SetFCropPos(1, cropInfo.Area1.xPos, cropInfo.Area1.yPos, cropInfo.ImageWidth, cropInfo.ImageHeight);
                                    userView.SetFCropPos(2, cropInfo.Area2.xPos, cropInfo.Area2.yPos, cropInfo.ImageWidth, cropInfo.ImageHeight);
                                    userView.SetFCropPos(3, cropInfo.Area3.xPos, cropInfo.Area3.yPos, cropInfo.ImageWidth, cropInfo.ImageHeight);
                                    userView.SetFCropPos(4, cropInfo.Area4.xPos, cropInfo.Area4.yPos, cropInfo.ImageWidth, cropInfo.ImageHeight);

                                    // 1 or 4 画面表示の場合のみ、切り出し表示を実施する
                                    if ((Now_Div_Id == DIV.DIV_1) || (Now_Div_Id == DIV.DIV_4))
                                    {
                                        userView.SetFCropStyle(cropInfo.CropStyle);
                                    }
                                    else
                                    {
                                        userView.SetFCropStyle(ImageCorrectID.DISABLE);
                                    }
                                }
                                else
                                {
                                    // 1280x960以下の場合は、無条件に画像補正無にして表示する(切り出し表示は出来ないので)
                                    userView.SetFCropStyle(ImageCorrectID.DISABLE);
                                }

                                // This test reads the selected view's style, not userView's, so a
                                // matching view is zoomed whenever the selected view ended in
                                // QUAD_PTZ.
                                if (UserViewCtrls[NowSelectViewNum].GetFCropStyle() == ImageCorrectID.QUAD_PTZ)//４画面PTZの場合
                                {
                                    // 選択枠を切り出し済みの枠にして描画
                                    zoom(ImageCorrectID.SINGLE_PTZ, userView.viewNum);
                                }
                            }
                        }
                    }
                }

                // 選択枠の表示確認
                SelectAreaFrameDispCheck();

                // The form's mode is updated only while it is visible. A hidden form keeps its
                // previous mode until ShowFisheyeControl sets it from the stored CropStyle.
                if ((fisheyeControl != null) && (fisheyeControl.Visible == true)) //画像補正表示フォームの表示通知
                {
                    fisheyeControl.FisheyeControlMode = FCropStyle;
                }

                NotifyFisheyeCropState();
            }
            catch (Exception exception)
            {
                // Exceptions are only traced; callers get 0 whether or not the style was applied.
                System.Diagnostics.Trace.WriteLine(exception.Message);
            }
            return 0;
        }

        /// <summary>
        /// Decides whether the selected view shows the quad selection frame and reports the result
        /// through ScreenPositionNotice. The frame shows when the view is in fisheye mode 1 with
        /// QUAD_PTZ cropping, or, for DeviceType 2 only, when ImageMode4PTZCheck returns 1. Returns
        /// -1 without doing anything when no view is selected, otherwise 0.
        /// </summary>
        public int SelectAreaFrameDispCheck()
        {
            int ret = -1;

            OutputLog.OutputLog("[CALL]SelectAreaFrameDispCheck ", LogLevel.INFO);
            if (0 <= NowSelectViewNum)
            {
                ASM970.monitor.ImageWindow.UserView userView = UserViewCtrls[NowSelectViewNum];

                int ImageMode4PTZ = ImageMode4PTZCheck(userView.viewNum);
                int FisheyeMode = FisheyeModeCheck(userView.viewNum);
                int CropType = userView.GetFCropStyle();

                bool dispAreaFrame = false;

                if (userView.DeviceType == 2)
                {
                    if (ImageMode4PTZ == 1)
                    {
                        dispAreaFrame = true;
                    }
                    if ((FisheyeMode == 1) && ((CropType == ImageCorrectID.QUAD_PTZ)))
                    {
                        dispAreaFrame = true;
                    }
                }
                else
                {
                    if ((FisheyeMode == 1) && ((CropType == ImageCorrectID.QUAD_PTZ)))
                    {
                        dispAreaFrame = true;
                    }
                }

                //4画面PTZの場合、かつ4画面以外で、処理を行う
                if (dispAreaFrame == true)
                {
                    // A negative selection is reset to area 0 when the frame becomes visible,
                    // while a valid selection is kept. Hiding the frame stores -1, so unless the
                    // area is set in between, the frame reappears with area 0 selected.
                    if (userView.QuadPTZSelectArea < 0)
                    {
                        userView.QuadPTZSelectArea = 0;
                    }
                    userView.QuadPTZSelectAreaVisible = true;
                }
                else
                {
                    userView.QuadPTZSelectArea = -1;
                    userView.QuadPTZSelectAreaVisible = false;
                }

                // ScreenPositionNotice gets the values just stored on the view, so a hidden frame
                // is reported with area -1.
                ScreenPositionNotice(userView.QuadPTZSelectAreaVisible, userView.QuadPTZSelectArea);
                ret = 0;
            }
            return ret;
        }

        /// <summary>
        /// Builds the starting crop entry for a key that has none. CropStyle comes from the
        /// registry value FisheyeDisplay under the Monitor key, read with DISABLE, DISABLE and
        /// QUAD_PTZ as the further arguments. The geometry is fixed to a 1280x960 image. A new
        /// ClsRegAccess is created on each call, and callers in this file call this only for a
        /// missing key, so the registry is read once for each new key.
        /// </summary>
        private FrmMonitor.ImageCorrectCropInfo FisheyeCropInfoDefaultValue()
        {
            ImageCorrectCropInfo returnValue = new ImageCorrectCropInfo();

            ClsRegAccess pClsRegAccess = new ClsRegAccess();

            int FisheyeDisplay = pClsRegAccess.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Monitor", "FisheyeDisplay",
                                                          ASM970.monitor.ImageWindow.ImageCorrectID.DISABLE,
                                                          ASM970.monitor.ImageWindow.ImageCorrectID.DISABLE,
                                                          ASM970.monitor.ImageWindow.ImageCorrectID.QUAD_PTZ);
            returnValue.CropStyle = FisheyeDisplay;

            // The four areas lie 288 pixels from the image centre (640, 480) in each direction:
            // Area1 above at y 480-288=192, Area2 right at x 640+288=928, Area3 below at y 768,
            // Area4 left at x 352. These are rescaled later when the view reports a different
            // resolution.
            returnValue.ImageWidth = 1280;
            returnValue.ImageHeight = 960;
            returnValue.Area1.xPos = 640;
            returnValue.Area1.yPos = 192;
            returnValue.Area2.xPos = 928;
            returnValue.Area2.yPos = 480;
            returnValue.Area3.xPos = 640;
            returnValue.Area3.yPos = 768;
            returnValue.Area4.xPos = 352;
            returnValue.Area4.yPos = 480;

            System.Diagnostics.Trace.WriteLine("### FisheyeCropInfoDefaultValue " +
                " cropStyle:" + returnValue.CropStyle.ToString() +
                "  ImageWidth:" + returnValue.ImageWidth.ToString() +
                "  ImageHeight:" + returnValue.ImageHeight.ToString() +
                "  Area1.x:" + returnValue.Area1.xPos.ToString() +
                "  Area1.y:" + returnValue.Area1.yPos.ToString() +
                "  Area2.x:" + returnValue.Area2.xPos.ToString() +
                "  Area2.y:" + returnValue.Area2.yPos.ToString() +
                "  Area3.x:" + returnValue.Area3.xPos.ToString() +
                "  Area3.y:" + returnValue.Area3.yPos.ToString() +
                "  Area4.x:" + returnValue.Area4.xPos.ToString() +
                "  Area4.y:" + returnValue.Area4.yPos.ToString());

            pClsRegAccess = null;
            return returnValue;
        }

        /// <summary>
        /// Reads the initial crop size for a given image size and crop style from the registry into
        /// cropWidth and cropHeight. QUAD_PTZ uses the QuadPTZIInitialCropSize key, and every other
        /// style uses the SinglePTZInitialCropSize key. The image size picks the value name and the
        /// fallback text. The result is capped at the image size.
        /// </summary>
        private int GetFisheyeCropSize(int ImageWidth, int ImageHeight, int ImageCorrectStyle, out int cropWidth, out int cropHeight)
        {
            string result = string.Empty;

            ClsRegAccess pClsRegAccess = new ClsRegAccess();

            // 1024x768 remains only when the read yields an empty string or text without an "x",
            // or fails before the first number parses. If the first number parses and the second
            // does not, only the width is replaced.
            cropWidth = 1024; // X方向切り出しサイズ(デフォルト値)
            cropHeight = 768; // Y方向切り出しサイズ(デフォルト値)

            string cropSizeRegKey = "SOFTWARE\\Lorvolin\\ASM970\\Monitor\\FisheyeControl\\SinglePTZInitialCropSize";
            // An image size outside the six listed ones keeps these: value name Crop2048x1536 and
            // fallback 512x384, under whichever key the style chose. A 1920x1080 image with
            // QUAD_PTZ therefore reads Crop2048x1536 from the quad key with fallback 512x384.
            string Crop = "Crop2048x1536";
            string Default = "512x384";

            // In the single-view branch the fallback is a quarter of each image dimension
            // (2048x1536 gives 512x384, 2992x2992 gives 748x748). The quad branch uses smaller
            // fallbacks, for example 320x240 for 2048x1536 and 467x467 for 2992x2992.
            if (ImageCorrectStyle == ImageCorrectID.SINGLE_PTZ)
            {
                // 単画面PTZ
                cropSizeRegKey = "SOFTWARE\\Lorvolin\\ASM970\\Monitor\\FisheyeControl\\SinglePTZInitialCropSize";

                if ((ImageWidth == 2048) && (ImageHeight == 1536))
                {
                    Crop = "Crop2048x1536";
                    Default = "512x384";
                }
                else if ((ImageWidth == 1280) && (ImageHeight == 960))
                {
                    Crop = "Crop1280x960";
                    Default = "320x240";
                }
                else if ((ImageWidth == 2992) && (ImageHeight == 2992))
                {
                    Crop = "Crop2992x2992";
                    Default = "748x748";
                }
                else if ((ImageWidth == 2816) && (ImageHeight == 2816))
                {
                    Crop = "Crop2816x2816";
                    Default = "704x704";
                }
                else if ((ImageWidth == 2048) && (ImageHeight == 2048))
                {
                    Crop = "Crop2048x2048";
                    Default = "512x512";
                }
                else if ((ImageWidth == 1280) && (ImageHeight == 1280))
                {
                    Crop = "Crop1280x1280";
                    Default = "320x320";
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("ASM970.monitor.FrmMonitor.GetFisheyeCropSize   No matching resolution patern. (SingleCropSize)");
                }
            }
            else if (ImageCorrectStyle == ImageCorrectID.QUAD_PTZ)
            {
                // 4画面PTZ
                cropSizeRegKey = "SOFTWARE\\Lorvolin\\ASM970\\Monitor\\FisheyeControl\\QuadPTZIInitialCropSize";

                if ((ImageWidth == 2048) && (ImageHeight == 1536))
                {
                    Crop = "Crop2048x1536";
                    Default = "320x240";
                }
                else if ((ImageWidth == 1280) && (ImageHeight == 960))
                {
                    Crop = "Crop1280x960";
                    Default = "200x150";
                }
                else if ((ImageWidth == 2992) && (ImageHeight == 2992))
                {
                    Crop = "Crop2992x2992";
                    Default = "467x467";
                }
                else if ((ImageWidth == 2816) && (ImageHeight == 2816))
                {
                    Crop = "Crop2816x2816";
                    Default = "440x440";
                }
                else if ((ImageWidth == 2048) && (ImageHeight == 2048))
                {
                    Crop = "Crop2048x2048";
                    Default = "320x320";
                }
                else if ((ImageWidth == 1280) && (ImageHeight == 1280))
                {
                    Crop = "Crop1280x1280";
                    Default = "200x200";
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("ASM970.monitor.FrmMonitor.GetFisheyeCropSize   No matching resolution patern. (QuadCropSize)");
                }
            }
            else
            {
                // Styles other than SINGLE_PTZ and QUAD_PTZ, including DISABLE, end here and read
                // the same key, value names and fallbacks as SINGLE_PTZ.
                cropSizeRegKey = "SOFTWARE\\Lorvolin\\ASM970\\Monitor\\FisheyeControl\\SinglePTZInitialCropSize";

                if ((ImageWidth == 2048) && (ImageHeight == 1536))
                {
                    Crop = "Crop2048x1536";
                    Default = "512x384";
                }
                else if ((ImageWidth == 1280) && (ImageHeight == 960))
                {
                    Crop = "Crop1280x960";
                    Default = "320x240";
                }
                else if ((ImageWidth == 2992) && (ImageHeight == 2992))
                {
                    Crop = "Crop2992x2992";
                    Default = "748x748";
                }
                else if ((ImageWidth == 2816) && (ImageHeight == 2816))
                {
                    Crop = "Crop2816x2816";
                    Default = "704x704";
                }
                else if ((ImageWidth == 2048) && (ImageHeight == 2048))
                {
                    Crop = "Crop2048x2048";
                    Default = "512x512";
                }
                else if ((ImageWidth == 1280) && (ImageHeight == 1280))
                {
                    Crop = "Crop1280x1280";
                    Default = "320x320";
                }
                else
                {
                    System.Diagnostics.Trace.WriteLine("ASM970.monitor.FrmMonitor.GetFisheyeCropSize   No matching resolution patern. (OtherCropSize)");
                }
            }

            try
            {
                // The value is requested as text with Default as the fallback text. A reply such
                // as "400x300" is split on "x" into 400 and 300, and any parts after the second
                // are ignored.
                result = pClsRegAccess.getRegData(cropSizeRegKey, Crop, Default);

                if (0 < result.Length)
                {
                    string[] sp = { "x" };
                    string[] words = result.Split(sp, System.StringSplitOptions.None);

                    // Fewer than two parts leaves the current values in place. A non-numeric part
                    // makes Convert.ToInt32 throw, and the catch below only traces it.
                    if (2 <= words.Length)
                    {
                        cropWidth = Convert.ToInt32(words[0]);
                        cropHeight = Convert.ToInt32(words[1]);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("GetFisheyeCropSize " + ex.Message);
            }

            // Each dimension is capped separately at the image size: a stored "1600x1200" for a
            // 1280x960 image yields 1280x960, while "400x1200" yields 400x960. Values below the
            // image size pass through unchanged.
            if (ImageWidth < cropWidth)
            {
                cropWidth = ImageWidth;
            }
            if (ImageHeight < cropHeight)
            {
                cropHeight = ImageHeight;
            }
            pClsRegAccess = null;
            return 0;
        }

        /// <summary>
        /// 魚眼補正の切り出し情報をレジストリで初期化する。ASM970-Monitor が起動した初回パネル表示時に行う特別な示。
        /// </summary>
        private int setFisheyeCropStyle(int viewNum, ClsPSAPISetting PSAPISet = null, bool checkClearImage = false)
        {
            // Applies the stored crop style of a view's IP-and-channel entry to that view,
            // choosing DISABLE when the stored width is below 1280 or the layout is not 1 or 4
            // views; size and positions are left untouched. PSAPISet, when given, supplies the
            // device type, IP and channel for the key, but the style is still applied to
            // UserViewCtrls[viewNum]. For any device type other than DeviceType_ASR500, viewNum
            // must index that list even when PSAPISet is given. ASR500 devices return 0 before any
            // entry is read or created.
            int ret = 0;
            int DeviceType;
            string IPAddress;
            int CHNo;
            if (PSAPISet != null)
            {
                DeviceType = PSAPISet.DeviceType;
                IPAddress = PSAPISet.IPAddress;
                CHNo = PSAPISet.CHNo;
            }
            else
            {
                DeviceType = UserViewCtrls[viewNum].DeviceType;
                IPAddress = UserViewCtrls[viewNum].IPAddr;
                CHNo = UserViewCtrls[viewNum].DispCH;
            }

            if (DeviceType == DeviceType_ASR500)
            {
                return 0;
            }

            string fisheyeCropInfoKey = IPAddress + " " + CHNo.ToString();


            ImageCorrectCropInfo cropInfo;

            // 歪曲解消表示のとき
            if (FisheyeCropInfo.ContainsKey(fisheyeCropInfoKey))
            {
                cropInfo = FisheyeCropInfo[fisheyeCropInfoKey];
            }
            else
            {
                cropInfo = FisheyeCropInfoDefaultValue();
                FisheyeCropInfo[fisheyeCropInfoKey] = cropInfo;
            }

            // The width tested is the stored ImageWidth, which this method never rescales. It
            // holds whatever setFisheyeCropSizePos or SelectFCropStyle last wrote back, or 1280
            // for a fresh default entry.
            if (1280 <= cropInfo.ImageWidth)
            {
                // 1 or 4 画面表示の場合のみ、切り出し表示を実施する
                if ((Now_Div_Id == DIV.DIV_1) || (Now_Div_Id == DIV.DIV_4))
                {
                    // ClearImage runs only when checkClearImage is set and the style actually
                    // changes: a view at DISABLE receiving a stored QUAD_PTZ is cleared, while a
                    // view already at QUAD_PTZ is not.
                    if(checkClearImage)
                    {
                        if (UserViewCtrls[viewNum].GetFCropStyle() != cropInfo.CropStyle)
                        {
                            // 切り出し状態が変わる場合、キャプチャを初期化して、レイヤー化されているキャプチャの上の上に残像が残ることを防ぐ
                            UserViewCtrls[viewNum].ClearImage();
                        }
                    }
                    UserViewCtrls[viewNum].SetFCropStyle(cropInfo.CropStyle);
                }
                else
                {
                    if (checkClearImage && (UserViewCtrls[viewNum].GetFCropStyle() != ImageCorrectID.DISABLE))
                    {
                        // 切り出し状態が変わる場合、キャプチャを初期化して、レイヤー化されているキャプチャの上の上に残像が残ることを防ぐ
                        UserViewCtrls[viewNum].ClearImage();
                    }
                    UserViewCtrls[viewNum].SetFCropStyle(ImageCorrectID.DISABLE);
                }
            }
            else
            {
                // 1280x960以下の場合は、無条件に画像補正無にして表示する(切り出し表示は出来ないので)
                if (checkClearImage && (UserViewCtrls[viewNum].GetFCropStyle() != ImageCorrectID.DISABLE))
                {
                    // 切り出し状態が変わる場合、キャプチャを初期化して、レイヤー化されているキャプチャの上の上に残像が残ることを防ぐ
                    UserViewCtrls[viewNum].ClearImage();
                }
                UserViewCtrls[viewNum].SetFCropStyle(ImageCorrectID.DISABLE);
            }

            // Only the selected view triggers NotifyFisheyeCropState; other views change without a
            // notice.
            if (viewNum == NowSelectViewNum)
            {
                NotifyFisheyeCropState();
            }

            // The method returns 0 on every path.
            return ret;

        }


        /// <summary>
        /// 魚眼補正の切り出し情報をレジストリで初期化する。ASM970-Monitor が起動した初回パネル表示時に行う特別な示。
        /// </summary>
        private int setFisheyeCropSizePos(int viewNum, bool checkImageResolution = true, ClsPSAPISetting PSAPISet = null)
        {
            // Brings a view's crop size and four area positions in line with its IP-and-channel
            // entry without touching its crop style. When checkImageResolution is true and the
            // view reports its resolution, the entry is first rescaled the same way as in
            // SelectFCropStyle and written back. Otherwise the stored scale is used as is.
            // PSAPISet and the ASR500 early return work as in setFisheyeCropStyle.
            int ret = 0;

            int DeviceType;
            string IPAddress;
            int CHNo;
            if (PSAPISet != null)
            {
                DeviceType = PSAPISet.DeviceType;
                IPAddress = PSAPISet.IPAddress;
                CHNo = PSAPISet.CHNo;
            }
            else
            {
                DeviceType = UserViewCtrls[viewNum].DeviceType;
                IPAddress = UserViewCtrls[viewNum].IPAddr;
                CHNo = UserViewCtrls[viewNum].DispCH;
            }

            if (DeviceType == DeviceType_ASR500)
            {
                return 0;
            }

            string fisheyeCropInfoKey = IPAddress + " " + CHNo.ToString();


            ImageCorrectCropInfo cropInfo;

            // 歪曲解消表示のとき
            if (FisheyeCropInfo.ContainsKey(fisheyeCropInfoKey))
            {
                cropInfo = FisheyeCropInfo[fisheyeCropInfoKey];
            }
            else
            {
                cropInfo = FisheyeCropInfoDefaultValue();
                FisheyeCropInfo[fisheyeCropInfoKey] = cropInfo;
            }

            // With checkImageResolution false, positions are used in the scale they were stored
            // in, which for a fresh entry is the default 1280x960.
            if (checkImageResolution)
            {
                //UserView.ImageResolutionのチェックを行う
                ret = UserViewCtrls[viewNum].GetImageResolution;
                // ret holds the resolution check here and GetFisheyeCropSize's result below, but
                // the method returns 0 regardless.
                if (ret == 0)
                {
                    int ImageResolutionWidth = UserViewCtrls[viewNum].ImageResolutionWidth;
                    int ImageResolutionHeight = UserViewCtrls[viewNum].ImageResolutionHeight;
                    if (0 < ImageResolutionWidth)
                    {
                        double rateWidth = 1.0;
                        if (0 < cropInfo.ImageWidth)
                        {
                            rateWidth = (double)ImageResolutionWidth / (double)cropInfo.ImageWidth;
                        }

                        cropInfo.Area1.xPos = (int)(cropInfo.Area1.xPos * rateWidth);
                        cropInfo.Area2.xPos = (int)(cropInfo.Area2.xPos * rateWidth);
                        cropInfo.Area3.xPos = (int)(cropInfo.Area3.xPos * rateWidth);
                        cropInfo.Area4.xPos = (int)(cropInfo.Area4.xPos * rateWidth);

                        cropInfo.ImageWidth = ImageResolutionWidth;
                    }

                    if (0 < ImageResolutionHeight)
                    {
                        double rateHeight = 1.0;
                        if (0 < cropInfo.ImageHeight)
                        {
                            rateHeight = (double)ImageResolutionHeight / (double)cropInfo.ImageHeight;
                        }

                        cropInfo.Area1.yPos = (int)(cropInfo.Area1.yPos * rateHeight);
                        cropInfo.Area2.yPos = (int)(cropInfo.Area2.yPos * rateHeight);
                        cropInfo.Area3.yPos = (int)(cropInfo.Area3.yPos * rateHeight);
                        cropInfo.Area4.yPos = (int)(cropInfo.Area4.yPos * rateHeight);

                        cropInfo.ImageHeight = ImageResolutionHeight;
                    }

                    // The write-back happens only when the resolution check succeeds. When the
                    // check fails nothing changes, and a freshly created entry was already stored
                    // above.
                    FisheyeCropInfo[fisheyeCropInfoKey] = cropInfo;
                }
            }

            // Below width 1280 neither size nor positions are sent, so the view keeps what it had;
            // setFisheyeCropStyle forces DISABLE for the same width.
            if (1280 <= cropInfo.ImageWidth)
            {
                int cropWidth = 0;
                int cropHeight = 0;

                // 単画面PTZ表示で、切り出しサイズを表示
                {
                    ret = GetFisheyeCropSize(cropInfo.ImageWidth, cropInfo.ImageHeight, cropInfo.CropStyle, out cropWidth, out cropHeight);
                    if (ret == 0)
                    {
                        UserViewCtrls[viewNum].SetFCropSize(cropWidth, cropHeight, cropInfo.ImageWidth, cropInfo.ImageHeight);
                    }
                }

                // Positions are sent in the entry's scale together with its image size, the same
                // values SelectFCropStyle sends for this entry.
                UserViewCtrls[viewNum].SetFCropPos(1, cropInfo.Area1.xPos, cropInfo.Area1.yPos, cropInfo.ImageWidth, cropInfo.ImageHeight);
                UserViewCtrls[viewNum].SetFCropPos(2, cropInfo.Area2.xPos, cropInfo.Area2.yPos, cropInfo.ImageWidth, cropInfo.ImageHeight);
                UserViewCtrls[viewNum].SetFCropPos(3, cropInfo.Area3.xPos, cropInfo.Area3.yPos, cropInfo.ImageWidth, cropInfo.ImageHeight);
                UserViewCtrls[viewNum].SetFCropPos(4, cropInfo.Area4.xPos, cropInfo.Area4.yPos, cropInfo.ImageWidth, cropInfo.ImageHeight);
            }

            return 0;

        }
        #endregion

    }
}
