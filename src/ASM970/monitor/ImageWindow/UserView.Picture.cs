/*
 * Handles input and overlay drawing for one image view. A left press either reports a double click
 * or, when drag zoom is allowed, starts a rubber-band frame; on release the frame becomes a drag
 * zoom or, if too small, a click. The ASR500 panel path raises the same events with coordinates
 * mapped into the picture area. Digital zoom keeps a center fraction and a factor times ten,
 * applied as a render transform. The fisheye crop keeps per-area centers in image pixels plus a
 * zoom step that shrinks the crop. Privacy masks and the 4PTZ frame use 640-wide overlay
 * coordinates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ASM970.Lib.RemoteTransObject;
using WinForms = System.Windows.Forms;

namespace ASM970.monitor.ImageWindow
{
    /// <summary>
    /// マウス操作、画像位置、デジタルズーム、プライバシーマスク、4PTZ 選択枠、魚眼切り出し、顔検出。
    /// 重ね描き(Overlay)の座標は画像の座標(幅 640)。
    /// </summary>
    public partial class UserView
    {
        /// <summary>これより小さいドラッグはクリック</summary>
        private const double DRAG_MIN = 8;
        /// <summary>
        /// Upper bound for fcropZoom; 30 steps make the crop a quarter of its base size in
        /// FCropCurrentSize.
        /// </summary>
        private const int FCROP_ZOOM_MAX = 30;

        /// <summary>
        /// Start point of a left-button drag in overlay coordinates, or null when no drag is in
        /// progress.
        /// </summary>
        private Point? dragStart;
        /// <summary>
        /// Zoom factor times ten, so 10 means no zoom and 20 means double.
        /// </summary>
        private int digitalZoom = 10;
        /// <summary>
        /// Center of the zoomed view as fractions of the picture area; ApplyZoom clamps it.
        /// </summary>
        private Point zoomCenter = new Point(0.5, 0.5);
        /// <summary>
        /// Camera whose privacy masks DrawPrivacyMask shows; together with maskCH it is kept after
        /// the masks are cleared.
        /// </summary>
        private string maskIPAddr;
        private int maskCH;
        private bool fisheyeEnabled;
        /// <summary>
        /// Image mode last read by GetDevCurrentInfo; GetFisheyeImageMode reports it only for
        /// fisheye cameras.
        /// </summary>
        private int devImageMode;
        private int fcropStyle;
        /// <summary>
        /// Crop size at zoom step 0, in fcropImage pixels.
        /// </summary>
        private Size fcropSize;
        /// <summary>
        /// Image size that fcropPos and fcropSize refer to, and the bounds that MoveFCrop clamps
        /// to.
        /// </summary>
        private Size fcropImage;
        /// <summary>
        /// Crop centers for areas 1 to 4, stored at indexes 0 to 3.
        /// </summary>
        private readonly Point[] fcropPos = new Point[4];
        private int fcropZoom;
        private bool faceEnabled;
        private bool faceRegEnabled;

        #region マウス
        private void PictureArea_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double click is reported on its own and returns before any drag can begin.
            if (e.ClickCount == 2)
            {
                if (MyUserDblClicked != null) MyUserDblClicked(this, MouseArgs(e));
                return;
            }
            if (IproForDragzoom == true && MouseMoveEnable == 1)
            {
                dragStart = e.GetPosition(Overlay);
                // Capturing the mouse keeps move and up events arriving if the pointer leaves the
                // picture area during a drag.
                PictureArea.CaptureMouse();
            }
        }

        private void PictureArea_MouseMove(object sender, MouseEventArgs e)
        {
            if (dragStart != null)
            {
                // Building a Rect from two points normalizes the corners, so dragging up or left
                // still gives a positive width and height.
                Rect r = new Rect(dragStart.Value, e.GetPosition(Overlay));
                Canvas.SetLeft(DragFrame, r.X);
                Canvas.SetTop(DragFrame, r.Y);
                DragFrame.Width = r.Width;
                DragFrame.Height = r.Height;
                DragFrame.Visibility = Visibility.Visible;
            }
        }

        private void PictureArea_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Rect drag = Rect.Empty;
            if (dragStart != null)
            {
                drag = new Rect(dragStart.Value, e.GetPosition(Overlay));
                // The frame is cleared and capture released even when MouseUpEnable blocks the
                // events below.
                opeClearDragzoom();
            }
            if (MouseUpEnable != 1)
            {
                return;
            }
            // Both sides must reach DRAG_MIN (8), so a 100 by 5 drag counts as a click. An empty
            // rect means no drag was started, which also gives a click. Drag zoom coordinates are
            // in overlay space, while click coordinates are in picture area space.
            if (!drag.IsEmpty && drag.Width >= DRAG_MIN && drag.Height >= DRAG_MIN)
            {
                if (MyDragZoom != null) MyDragZoom(this, new ClsDragZoom { StartX = (int)drag.Left, StartY = (int)drag.Top, EndX = (int)drag.Right, EndY = (int)drag.Bottom });
            }
            else
            {
                if (MyUserViewClicked != null) MyUserViewClicked(this, MouseArgs(e));
            }
        }

        private void PictureArea_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (MouseUpEnable == 1)
            {
                if (MyUserViewRButtonClicked != null) MyUserViewRButtonClicked(this, MouseArgs(e));
            }
        }

        private void PictureArea_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Wheel events are not gated by any enable flag.
            if (MyUserViewMouseWheel != null) MyUserViewMouseWheel(this, new OnMouseWArgs(e.Delta));
        }

        private OnMouseArgs MouseArgs(MouseEventArgs e)
        {
            // Position relative to PictureArea, truncated to whole pixels.
            Point p = e.GetPosition(PictureArea);
            return new OnMouseArgs((int)p.X, (int)p.Y);
        }

        // ASR500 のライブは WinForms のパネルが画像エリアを覆い、WPF のマウスイベントが届かないので、同じイベントを上げる
        private void AsrPanel_MouseDoubleClick(object sender, WinForms.MouseEventArgs e)
        {
            if (e.Button == WinForms.MouseButtons.Left)
            {
                if (MyUserDblClicked != null) MyUserDblClicked(this, AsrMouseArgs(e));
            }
        }

        private void AsrPanel_MouseUp(object sender, WinForms.MouseEventArgs e)
        {
            // Left releases are reported only when MouseUpEnable is 1.
            if (MouseUpEnable == 1 && e.Button == WinForms.MouseButtons.Left)
            {
                if (MyUserViewClicked != null) MyUserViewClicked(this, AsrMouseArgs(e));
            }
            else if (e.Button == WinForms.MouseButtons.Right)
            {
                if (MouseUpEnable == 1)
                {
                    if (MyUserViewRButtonClicked != null) MyUserViewRButtonClicked(this, AsrMouseArgs(e));
                }
                // A right release always opens the popup menu, even when MouseUpEnable blocks the
                // event above. The handler is called directly to rebuild the items first; it does
                // not read its event args, so null is accepted.
                UserView_ContextMenuOpening(this, null);
                PopupMenu.PlacementTarget = this;
                PopupMenu.IsOpen = true;
            }
        }

        /// <summary>パネルの位置を WPF の経路と同じ画像エリアの座標にする</summary>
        private OnMouseArgs AsrMouseArgs(WinForms.MouseEventArgs e)
        {
            // Panel coordinates go to the screen and back into PictureArea coordinates, matching
            // what MouseArgs reports on the WPF path.
            System.Drawing.Point s = asrHost.Child.PointToScreen(e.Location);
            Point p = PictureArea.PointFromScreen(new Point(s.X, s.Y));
            return new OnMouseArgs((int)p.X, (int)p.Y);
        }

        /// <summary>ドラッグ中の枠を消す</summary>
        public void opeClearDragzoom()
        {
            // Clearing dragStart makes later MouseMove events stop resizing the frame.
            dragStart = null;
            PictureArea.ReleaseMouseCapture();
            DragFrame.Visibility = Visibility.Hidden;
        }

        /// <summary>右クリックメニューを今の状態に合わせて作る</summary>
        private void UserView_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Items are rebuilt on every opening so their visibility follows the current camera
            // and face settings.
            PopupMenu.Items.Clear();
            foreach (ClsMonOpLang.ActionItemType type in Enum.GetValues(typeof(ClsMonOpLang.ActionItemType)))
            {
                if (IsMenuShown(type))
                {
                    // The header is the enum member name and the tag holds the enum value.
                    MenuItem item = new MenuItem { Header = type.ToString(), Tag = type };
                    // Reads the tag from the clicked item, not the loop variable, and reports it
                    // as an int.
                    item.Click += (s, a) => { if (MyPopupMenu != null) MyPopupMenu(this, (int)(ClsMonOpLang.ActionItemType)((MenuItem)s).Tag); };
                    PopupMenu.Items.Add(item);
                }
            }
        }

        private bool IsMenuShown(ClsMonOpLang.ActionItemType type)
        {
            switch (type)
            {
                case ClsMonOpLang.ActionItemType.AudioSendOn:
                case ClsMonOpLang.ActionItemType.AudioSendOff:
                    // Audio send items appear only on view number 0, and only when the camera can
                    // receive audio.
                    return viewNum == (int)FaceQuadLocation.Left_Up && checkAudioTrans();
                case ClsMonOpLang.ActionItemType.FisheyeControl:
                case ClsMonOpLang.ActionItemType.CenterPointCropMode_Fisheye:
                case ClsMonOpLang.ActionItemType.RectCropMode_Fisheye:
                case ClsMonOpLang.ActionItemType.TripleCropMode_Fisheye:
                    return IsFisheyeCamera();
                case ClsMonOpLang.ActionItemType.FaceEnrollment:
                    // Enrollment needs face detection and registration both enabled.
                    return faceEnabled && faceRegEnabled;
                case ClsMonOpLang.ActionItemType.FaceAuthentiation:
                case ClsMonOpLang.ActionItemType.FaceOneTimeTracking:
                case ClsMonOpLang.ActionItemType.FaceContinuousTracking:
                case ClsMonOpLang.ActionItemType.ImageCapture:
                case ClsMonOpLang.ActionItemType.OneTimeFaceTracking:
                    return faceEnabled;
                default:
                    // Every other item, including Logout, is always shown.
                    return true;
            }
        }
        #endregion

        #region 画像位置・デジタルズーム
        /// <summary>画像エリアの大きさ</summary>
        public double ImageWidth
        {
            get { return PictureArea.ActualWidth; }
        }

        public double ImageHeight
        {
            get { return PictureArea.ActualHeight; }
        }

        /// <summary>画像エリア内の画像の矩形を PicturePos* に取り直す(0 = 正常)</summary>
        public int GetPicturePosition
        {
            get
            {
                // For ASR500 the window is first asked, through evGetPicturePosition, to update
                // before the bounds are read.
                if (DeviceType == DEVICE_TYPE_ASR500)
                {
                    if (evGetPicturePosition != null) evGetPicturePosition(this, EventArgs.Empty);
                }
                // Maps the overlay bounds into PictureArea coordinates, including any transforms
                // between the two elements; the getter always returns 0.
                Rect r = Overlay.TransformToAncestor(PictureArea).TransformBounds(new Rect(0, 0, Overlay.Width, Overlay.Height));
                PicturePosTopX = (int)r.Left;
                PicturePosTopY = (int)r.Top;
                PicturePosBottomX = (int)r.Right;
                PicturePosBottomY = (int)r.Bottom;
                return 0;
            }
        }

        public int PicturePosTopX { get; private set; }
        public int PicturePosTopY { get; private set; }
        public int PicturePosBottomX { get; private set; }
        public int PicturePosBottomY { get; private set; }

        /// <summary>デジタルズーム倍率 × 10(10 = 等倍)</summary>
        public int DigitalZoom
        {
            get { return digitalZoom; }
            set
            {
                digitalZoom = value;
                // Setting a new zoom factor always recenters the view.
                zoomCenter = new Point(0.5, 0.5);
                ApplyZoom();
            }
        }

        /// <summary>ズームの中心を画像エリア上の dx, dy だけ動かす</summary>
        public void DigitalZoomMove(int dx, int dy)
        {
            double s = digitalZoom / 10.0;
            // dx is divided by the factor and by the area width, so 64 px at double zoom on a
            // 640-wide area moves the center by 0.05. Math.Max(1, ...) avoids dividing by zero
            // before layout has given the area a size.
            zoomCenter.X += dx / s / Math.Max(1, ImageWidth);
            zoomCenter.Y += dy / s / Math.Max(1, ImageHeight);
            ApplyZoom();
        }

        private void PictureArea_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The transform is built from the area size in pixels, so it has to be rebuilt on
            // resize.
            ApplyZoom();
        }

        private void ApplyZoom()
        {
            double s = digitalZoom / 10.0;
            if (s <= 1)
            {
                // Factors of 1 or less (digitalZoom 10 or below) show the whole image.
                ZoomLayer.RenderTransform = Transform.Identity;
                return;
            }
            // 表示範囲が画像の外に出ないよう中心を制限する
            double half = 0.5 / s;
            // At double zoom half is 0.25, so the center stays between 0.25 and 0.75.
            zoomCenter.X = Math.Min(Math.Max(zoomCenter.X, half), 1 - half);
            zoomCenter.Y = Math.Min(Math.Max(zoomCenter.Y, half), 1 - half);
            Matrix m = Matrix.Identity;
            // Moves the center to the origin, scales, then moves it to the middle of the area.
            // With width 640, center 0.5 and double zoom, x 160 maps to (160 - 320) × 2 + 320 = 0.
            m.Translate(-zoomCenter.X * ImageWidth, -zoomCenter.Y * ImageHeight);
            m.Scale(s, s);
            m.Translate(ImageWidth / 2, ImageHeight / 2);
            ZoomLayer.RenderTransform = new MatrixTransform(m);
        }
        #endregion

        #region 4PTZ 選択枠・プライバシーマスク
        public bool QuadPTZSelectAreaVisible
        {
            get { return quadVisible; }
            set
            {
                quadVisible = value;
                // CGI の分割変更(受信スレッド)からも設定される
                Dispatcher.Invoke(new Action(UpdateQuadFrame));
            }
        }

        /// <summary>選択中の 4PTZ 画面(-1 なし, 0 左上, 1 右上, 2 左下, 3 右下)</summary>
        public int QuadPTZSelectArea
        {
            get { return quadArea; }
            set
            {
                quadArea = value;
                // This setter updates WPF elements directly, so unlike QuadPTZSelectAreaVisible it
                // must be set on the UI thread.
                UpdateQuadFrame();
            }
        }

        private void UpdateQuadFrame()
        {
            // Shown only while enabled and while an area from 0 to 3 is selected.
            QuadFrame.Visibility = (quadVisible && 0 <= quadArea && quadArea <= 3) ? Visibility.Visible : Visibility.Hidden;
            QuadFrame.Width = Overlay.Width / 2;
            QuadFrame.Height = Overlay.Height / 2;
            // Area 3 gives left = 1 × width and top = 1 × height, which is the lower-right quarter
            // of the overlay.
            Canvas.SetLeft(QuadFrame, (quadArea % 2) * QuadFrame.Width);
            Canvas.SetTop(QuadFrame, (quadArea / 2) * QuadFrame.Height);
        }

        /// <summary>プライバシーマスクを表示中か</summary>
        public bool MaskShow
        {
            // True only when DrawPrivacyMask found at least one mask for the remembered camera and
            // channel.
            get { return MaskLayer.Children.Count > 0; }
        }

        /// <summary>このカメラ・チャンネルのプライバシーマスクを表示する</summary>
        public void opeSetPrivacyMask(string ipa, int dispCh)
        {
            maskIPAddr = ipa;
            maskCH = dispCh;
            DrawPrivacyMask();
        }

        /// <summary>再生中も最後に指定されたカメラのマスクを表示する</summary>
        public void opeSetPrivacyMaskOnPlay()
        {
            DrawPrivacyMask();
        }

        /// <summary>マスクを消す。対象は覚えたままで、opeSetPrivacyMaskOnPlay で戻せる(引数は使わない)。</summary>
        public void OpeClearPrivacyMask(bool keepTarget = false)
        {
            MaskLayer.Children.Clear();
        }

        private void DrawPrivacyMask()
        {
            MaskLayer.Children.Clear();
            // With no mask list nothing is drawn, and MaskShow stays false.
            if (PrivacyMaskInView == null)
            {
                return;
            }
            foreach (ClsPrivacyMask m in PrivacyMaskInView)
            {
                // A mask must match both address and channel; its X, Y, Width and Height are used
                // as overlay coordinates.
                if (m.IPAddress == maskIPAddr && m.Channel == maskCH)
                {
                    Rectangle r = new Rectangle { Width = m.Width, Height = m.Height, Fill = Brushes.Gray };
                    Canvas.SetLeft(r, m.X);
                    Canvas.SetTop(r, m.Y);
                    MaskLayer.Children.Add(r);
                }
            }
        }
        #endregion

        #region 魚眼
        public void FisheyeInitialize(bool isFisheye)
        {
            fisheyeEnabled = isFisheye;
        }

        /// <summary>機種が魚眼カメラの一覧にあるか</summary>
        public bool IsFisheyeCamera()
        {
            // Needs FisheyeInitialize(true), a known model, and a support list that contains that
            // model; if any of these is missing the result is false.
            return fisheyeEnabled && model != null && FisheyeSupportModel != null && FisheyeSupportModel.Contains(model);
        }

        /// <summary>魚眼の表示モード(0 = なし)</summary>
        public int FisheyeImageMode { get; private set; }

        /// <summary>JPEG の画像種別(2 = 4PTZ, 3 = トリミング全体)</summary>
        public int JpegImageType { get; private set; }

        /// <summary>機器の画像設定を取り直す(0 = 正常)</summary>
        public int GetDevCurrentInfo()
        {
            int jpegType;
            // Refreshes devImageMode for GetFisheyeImageMode, so call this first to get a current
            // fisheye mode.
            int ret = player.GetDevCurrentInfo(out devImageMode, out jpegType);
            JpegImageType = jpegType;
            return ret;
        }

        public int GetFisheyeImageMode()
        {
            // Cameras that are not fisheye always report 0, which is also stored in
            // FisheyeImageMode.
            FisheyeImageMode = IsFisheyeCamera() ? devImageMode : 0;
            return FisheyeImageMode;
        }

        /// <summary>ImageCorrectID の値</summary>
        public int GetFCropStyle()
        {
            return fcropStyle;
        }

        public void SetFCropStyle(int style)
        {
            fcropStyle = style;
        }

        /// <summary>切り出しの大きさ(等倍時、画像 imgW x imgH の座標)</summary>
        public void SetFCropSize(int cropW, int cropH, int imgW, int imgH)
        {
            fcropSize = new Size(cropW, cropH);
            // Also sets the image size that crop positions and clamping refer to.
            fcropImage = new Size(imgW, imgH);
        }

        /// <summary>切り出しエリア 1..4 の中心</summary>
        public void SetFCropPos(int area, int x, int y, int imgW, int imgH)
        {
            fcropImage = new Size(imgW, imgH);
            // area must be 1 to 4, otherwise the index throws; the image size given here replaces
            // the one from SetFCropSize.
            fcropPos[area - 1] = new Point(x, y);
        }

        /// <summary>切り出しエリア 1..4 の中心と今の大きさ(0 = 正常)</summary>
        public int GetFCropPos(int area, out int x, out int y, out int w, out int h)
        {
            x = y = w = h = 0;
            // An out-of-range area returns -1 with all outputs left at 0.
            if (area < 1 || 4 < area)
            {
                return -1;
            }
            // The size reflects the current zoom step, and positions are truncated to whole
            // pixels.
            Size size = FCropCurrentSize();
            x = (int)fcropPos[area - 1].X;
            y = (int)fcropPos[area - 1].Y;
            w = (int)size.Width;
            h = (int)size.Height;
            return 0;
        }

        /// <summary>ズーム段階を step だけ変える(1 段 = 10%)</summary>
        public void FCropZoom(int step)
        {
            // Clamped to 0..30, so a step of +5 from 28 gives 30 and a step of -5 from 3 gives 0.
            fcropZoom = Math.Min(Math.Max(fcropZoom + step, 0), FCROP_ZOOM_MAX);
        }

        public void FCropZoomClear()
        {
            fcropZoom = 0;
        }

        public void FCropPanTilt(int pan, int tilt)
        {
            // Moves the center of the area that FCropArea selects; MoveFCrop keeps it inside the
            // image.
            MoveFCrop(fcropPos[FCropArea()].X + pan, fcropPos[FCropArea()].Y + tilt);
        }

        /// <summary>クリック位置(gridW x gridH の座標)を切り出しの中心にする</summary>
        public void FCropClickCentering(int x, int y, int gridW, int gridH)
        {
            // Scales grid coordinates to image pixels, so x 320 on a 640-wide grid of a 1920-wide
            // image gives 960.
            MoveFCrop(x * fcropImage.Width / gridW, y * fcropImage.Height / gridH);
        }

        /// <summary>ドラッグ矩形(画像の座標)を切り出す</summary>
        public void FCropDragZoom(ClsDragZoom rect)
        {
            // Scale from the 640-wide overlay to the crop image, for example 1920 / 640 = 3.
            double sx = fcropImage.Width / Overlay.Width;
            double sy = fcropImage.Height / Overlay.Height;
            MoveFCrop((rect.StartX + rect.EndX) / 2.0 * sx, (rect.StartY + rect.EndY) / 2.0 * sy);
            double w = Math.Abs(rect.EndX - rect.StartX) * sx;
            if (w > 0)
            {
                fcropZoom = 0;
                // Sets an absolute zoom from the drag width. A drag from 100 to 300 at scale 3 is
                // 600 px; with a base width of 1200, (1200 / 600 - 1) × 10 = 10 steps, which
                // halves the crop to 600. A drag wider than the base crop gives a negative step,
                // which is clamped to 0.
                FCropZoom((int)Math.Round((fcropSize.Width / w - 1) * 10));
            }
        }

        /// <summary>操作対象のエリア(4PTZ なら選択中の画面)</summary>
        private int FCropArea()
        {
            // The selected pane chooses the area only in 4PTZ with a pane from 0 to 3; otherwise
            // area 1 (index 0) is used.
            return (fcropStyle == ImageCorrectID.QUAD_PTZ && 0 <= quadArea && quadArea <= 3) ? quadArea : 0;
        }

        private Size FCropCurrentSize()
        {
            // Step 10 gives factor 2, so a 640 by 480 base becomes 320 by 240.
            double s = 1 + fcropZoom / 10.0;
            return new Size(fcropSize.Width / s, fcropSize.Height / s);
        }

        private void MoveFCrop(double x, double y)
        {
            // The center may sit on the edge, since both 0 and the image size are allowed.
            fcropPos[FCropArea()] = new Point(Math.Min(Math.Max(x, 0), fcropImage.Width), Math.Min(Math.Max(y, 0), fcropImage.Height));
        }
        #endregion

        #region 顔検出
        // 顔検出はデコーダの画像に対して行う。デコーダの画像は無地なので顔は見つからず、
        // 追跡する顔も無い。
        public void FaceDetectInitialize(bool isFaceReg)
        {
            // Turns on the face menu items; isFaceReg also turns on enrollment.
            faceEnabled = true;
            faceRegEnabled = isFaceReg;
        }

        /// <summary>顔検出・追跡の処理中か</summary>
        public bool IsFaceWorking
        {
            // Always false in this code.
            get { return false; }
        }

        public void FaceDetect()
        {
            ClearAllFaceFrame();
        }

        public void ClearAllFaceFrame()
        {
        }

        /// <summary>追跡中の顔(無ければ false)</summary>
        public bool GetFaceTrack(ref byte[] id)
        {
            // Always reports no tracked face, with a null id.
            id = null;
            return false;
        }

        /// <summary>追跡を始める。追跡する顔が無いので、ウィンドウが開始を送った後に終了を通知する。</summary>
        public void StartFaceTrack(int mode)
        {
            // The end event is queued with BeginInvoke, so it is raised after the caller has
            // returned rather than during this call.
            Dispatcher.BeginInvoke(new Action(() => { if (FaceTrackingEndEvent != null) FaceTrackingEndEvent(this, EventArgs.Empty); }));
        }
        #endregion
    }
}
