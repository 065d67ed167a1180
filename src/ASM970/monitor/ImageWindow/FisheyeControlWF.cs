/*
 * Lets the user place the fisheye crop centers for areas 1 to 4 by dragging numbered circle
 * markers over a black preview box. Callers pass positions in image pixels to SetCropPos, which
 * stores them as fractions of the image, so the markers follow the box when the form is resized;
 * GetCropPos converts them back for any image size. Mouse down picks a marker, mouse move updates
 * its fraction, and mouse up ends the drag and raises CropPosChange. FisheyeControlMode decides
 * how many markers are drawn and can be hit, and once shown the form reports a missing address
 * through ErrorOccurred.
 */
namespace ASM970.monitor.ImageWindow
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// 魚眼画像の切り出し位置(エリア1～4)をマーカーのドラッグで指定するフォーム。
    /// 位置は画像座標で受け渡し、内部では画像に対する比率で保持する。
    /// </summary>
    public class FisheyeControlWF : Form
    {
        /// <summary>プレビュー接続設定</summary>
        public class PSAPISettings
        {
            public string IPAddr { get; set; }
            public int HttpPort { get; set; }
            public int DispCH { get; set; }
            public int DeviceType { get; set; }
            public string UserName { get; set; }
            public string Password { get; set; }
            public int StreamFormat { get; set; }
            public int StreamNumber { get; set; }
            public int InternetMode { get; set; }
            public int JPEGResolution { get; set; }
            public int MPEG4Resolution { get; set; }
            public int H264Resolution { get; set; }
            public int MulticastAutoConf { get; set; }
        }

        /// <summary>
        /// Length of cropPos; area numbers 1 to 4 map to indexes 0 to 3.
        /// </summary>
        private const int AREA_NUM = 4;
        /// <summary>
        /// Marker radius in pixels, used both for drawing and for the hit test in
        /// Picture_MouseDown.
        /// </summary>
        private const int MARK_RADIUS = 12;

        /// <summary>切り出し位置が変更された(マーカーのドラッグ終了)</summary>
        public event EventHandler CropPosChange;
        /// <summary>フォームが閉じられた</summary>
        public event EventHandler ClosingFisheyeControl;
        /// <summary>プレビューを表示できない</summary>
        public event EventHandler ErrorOccurred;

        private readonly PictureBox picture;
        // エリア1～4の位置(画像の幅・高さに対する比率 0～1)
        private readonly PointF[] cropPos = new PointF[AREA_NUM];
        /// <summary>
        /// Index of the marker being dragged, or -1 when no drag is in progress; MouseMove and
        /// MouseUp return at once while it is -1.
        /// </summary>
        private int dragArea = -1;
        /// <summary>
        /// Starts as DISABLE, so no markers are shown or can be hit until FisheyeControlMode is
        /// set.
        /// </summary>
        private int controlMode = ImageCorrectID.DISABLE;

        public FisheyeControlWF()
        {
            Text = "画像補正";
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            ClientSize = new Size(480, 360);

            // プレビュー領域(デコーダはスタンドイン、映像は描画しない)
            picture = new PictureBox();
            picture.Dock = DockStyle.Fill;
            picture.BackColor = Color.Black;
            picture.Paint += Picture_Paint;
            picture.MouseDown += Picture_MouseDown;
            picture.MouseMove += Picture_MouseMove;
            picture.MouseUp += Picture_MouseUp;
            Controls.Add(picture);

            // Gives OnShown a non-null settings object even if setPSAPI is never called.
            PSAPISettingInfo = new PSAPISettings();
        }

        /// <summary>プレビューの接続設定</summary>
        public PSAPISettings PSAPISettingInfo { get; private set; }

        /// <summary>補正方式(ImageCorrectID)。単画面PTZはエリア1のみ表示する。</summary>
        public int FisheyeControlMode
        {
            set
            {
                controlMode = value;
                // Repaints because the mode changes how many markers VisibleAreaNum allows.
                picture.Invalidate();
            }
        }

        /// <summary>
        /// プレビューの接続設定を保持する。
        /// </summary>
        public void setPSAPI(PSAPISettings s)
        {
            PSAPISettingInfo = s;
        }

        /// <summary>
        /// 切り出し位置を設定する(area 1～4、画像 imgW x imgH 上の座標)。
        /// </summary>
        public void SetCropPos(int area, int x, int y, int imgW, int imgH)
        {
            // area must be 1 to 4, otherwise the array index throws; x 960 on a 1920-wide image is
            // stored as 0.5.
            cropPos[area - 1] = new PointF((float)x / imgW, (float)y / imgH);
            picture.Invalidate();
        }

        /// <summary>
        /// 切り出し位置を画像 imgW x imgH 上の座標で取得する(area 1～4)。
        /// </summary>
        public void GetCropPos(int area, out int x, out int y, int imgW, int imgH)
        {
            // Rounds the stored fraction back to pixels, so 0.5 on a 1280-wide image gives 640;
            // the image size may differ from the one given to SetCropPos.
            x = (int)Math.Round(cropPos[area - 1].X * imgW);
            y = (int)Math.Round(cropPos[area - 1].Y * imgH);
        }

        /// <summary>閉じる(分割変更の CGI 受信スレッドからも呼ばれる)</summary>
        public new void Close()
        {
            // A call from another thread is marshalled with Invoke, which runs this same method on
            // the UI thread and falls through to base.Close there. Because Close is hidden with
            // new, only calls made through a FisheyeControlWF reference get this marshalling.
            if (InvokeRequired)
            {
                Invoke(new Action(Close));
                return;
            }
            base.Close();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // 接続先がなければプレビューできない
            if (string.IsNullOrEmpty(PSAPISettingInfo.IPAddr) && ErrorOccurred != null)
            {
                ErrorOccurred(this, EventArgs.Empty);
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            if (ClosingFisheyeControl != null)
            {
                // Raised after the base handler has run, so listeners are notified once the form
                // has closed.
                ClosingFisheyeControl(this, EventArgs.Empty);
            }
        }

        // 表示するエリア数
        private int VisibleAreaNum
        {
            get
            {
                // QUAD_PTZ shows all four markers and SINGLE_PTZ only area 1. DISABLE or any other
                // value shows none, which also turns off hit testing.
                if (controlMode == ImageCorrectID.QUAD_PTZ) return AREA_NUM;
                return (controlMode == ImageCorrectID.SINGLE_PTZ) ? 1 : 0;
            }
        }

        private Point ToPicture(PointF pos)
        {
            // Converts a stored fraction to client pixels of the picture box; the int truncation
            // can shift a marker by less than a pixel.
            return new Point((int)(pos.X * picture.ClientSize.Width), (int)(pos.Y * picture.ClientSize.Height));
        }

        private void Picture_Paint(object sender, PaintEventArgs e)
        {
            for (int i = 0; i < VisibleAreaNum; i++)
            {
                Point p = ToPicture(cropPos[i]);
                // Square centered on the marker that bounds both the circle and the number label.
                Rectangle r = new Rectangle(p.X - MARK_RADIUS, p.Y - MARK_RADIUS, MARK_RADIUS * 2, MARK_RADIUS * 2);
                // The dragged marker is yellow and the others are lime.
                using (Pen pen = new Pen(i == dragArea ? Color.Yellow : Color.Lime, 2))
                {
                    e.Graphics.DrawEllipse(pen, r);
                }
                // Labels show area numbers 1 to 4, not the zero-based index.
                TextRenderer.DrawText(e.Graphics, (i + 1).ToString(), Font, r, Color.White,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            }
        }

        private void Picture_MouseDown(object sender, MouseEventArgs e)
        {
            // マーカーの円内を押したらドラッグ開始
            for (int i = 0; i < VisibleAreaNum; i++)
            {
                Point p = ToPicture(cropPos[i]);
                int dx = e.X - p.X, dy = e.Y - p.Y;
                // Compares squared distance with squared radius. A point 10 px across and 5 px
                // down gives 125, which is within 144, so it hits. Markers are tested in area
                // order, so where circles overlap the lower area number wins.
                if (dx * dx + dy * dy <= MARK_RADIUS * MARK_RADIUS)
                {
                    dragArea = i;
                    picture.Invalidate();
                    return;
                }
            }
        }

        private void Picture_MouseMove(object sender, MouseEventArgs e)
        {
            if (dragArea < 0)
            {
                return;
            }
            // 画像の範囲内に制限する
            float x = Math.Min(Math.Max((float)e.X / picture.ClientSize.Width, 0f), 1f);
            float y = Math.Min(Math.Max((float)e.Y / picture.ClientSize.Height, 0f), 1f);
            // Only the fraction is stored; pixels are worked out later by GetCropPos.
            cropPos[dragArea] = new PointF(x, y);
            picture.Invalidate();
        }

        private void Picture_MouseUp(object sender, MouseEventArgs e)
        {
            if (dragArea < 0)
            {
                return;
            }
            // Cleared before the event is raised, so handlers see no drag in progress and the
            // marker repaints in lime.
            dragArea = -1;
            picture.Invalidate();
            // CropPosChange fires once per completed drag, not on each move; listeners read the
            // new positions through GetCropPos.
            if (CropPosChange != null)
            {
                CropPosChange(this, EventArgs.Empty);
            }
        }
    }
}
