/*
 * UserView is one camera or recorder channel tile. It combines XAML marks, an info bar, three OSD
 * text blocks, a clock and a picture with a hidden WinForms panel used by ASR500 multi-live.
 * Connection settings flow in through setPSAPI and are written back into ViewPSAPISet by
 * savePSAPISettingData. Most mark properties pass straight through to the Visibility or brush of
 * named XAML elements. Mouse input from the hosted panel and the info bar is re-raised as events.
 * A BackgroundWorker's completion raises OnStopLive.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms.Integration;
using System.Windows.Media;
using System.Windows.Threading;
using ASM970.Lib.CmdCodeSpec;
using ASM970.Lib.EvApi;
using ASM970.Lib.ipropsapi;
using ASM970.Lib.RemoteTransObject;

namespace ASM970.monitor.ImageWindow
{
    /// <summary>
    /// カメラ/レコーダ 1 チャンネル分の表示エリア。マーク、情報バー、画像を持ち、
    /// デコーダ(PS-API)を操作して、その状態とマウス操作をイベントで通知する。
    /// </summary>
    public partial class UserView : UserControl
    {
        /// <summary>選択状態(SelectState)</summary>
        public enum SELECT_STATE
        {
            /// <summary>
            /// The low bit marks selection and the next bit marks alarm, so 1 and 3 are the
            /// selected variants; SelectState tests for exactly those two values.
            /// </summary>
            NOSEL_NORMAL = 0,
            SEL_NORMAL = 1,
            NOSEL_ALARM = 2,
            SEL_ALARM = 3,
        }

        /// <summary>再生アイコンの状態(0..5 の再生状態以外)</summary>
        public enum PLAYICON_STATUS
        {
            /// <summary>
            /// 99 lies outside the 0..5 playback states, so setPlayIconState can tell it apart and
            /// draws "-" for it.
            /// </summary>
            DISCONNECT = 99,
        }

        /// <summary>16:9 画像のクリック座標系(幅 640)の縦サイズ</summary>
        public const int StdResYWide = 360;

        /// <summary>
        /// Compared against DeviceType in AudioRcvMute to decide whether the shared ASR500 API must
        /// also hear about mute changes through evMute.
        /// </summary>
        private const int DEVICE_TYPE_ASR500 = 500;

        private readonly int monitorWindowNumber;
        /// <summary>
        /// Indexed by osdNo - 1, so callers pass 1..3; any other number throws
        /// IndexOutOfRangeException.
        /// </summary>
        private readonly TextBlock[] osd;
        /// <summary>
        /// Indexed by item - 1 in SetIntelligentView, so valid items are 1..5.
        /// </summary>
        private readonly TextBlock[] ivMarks;
        private readonly WindowsFormsHost asrHost;
        /// <summary>
        /// Each one-second tick rewrites TimeText from getNowTime; the constructor only configures
        /// it, so Start and Stop calls decide when the clock runs.
        /// </summary>
        private readonly DispatcherTimer playTimer;
        private readonly DispatcherTimer confirmTimer;
        private int selectState;
        /// <summary>
        /// Written together with playStep in setPlayIconState, so the two getters always describe
        /// the same icon change.
        /// </summary>
        private int playIconState;
        private int playStep;
        private int audioRcvMute;
        /// <summary>
        /// Reported by osdFontSize until the setter runs; the constructor never applies it, so the
        /// text blocks keep their XAML size until then.
        /// </summary>
        private int osdSize = 11;
        private int pictureFitMode;
        private bool quadVisible;
        private int quadArea = -1;

        public UserView(int monitorWindowNumber)
        {
            // Must run first: Osd1..Osd3, IVMark1..IVMark5 and PictureArea are null until the XAML
            // is loaded.
            InitializeComponent();
            this.monitorWindowNumber = monitorWindowNumber;
            osd = new[] { Osd1, Osd2, Osd3 };
            ivMarks = new[] { IVMark1, IVMark2, IVMark3, IVMark4, IVMark5 };
            // ASR500 のマルチライブが描画するウィンドウ
            System.Windows.Forms.Panel asrPanel = new System.Windows.Forms.Panel { BackColor = System.Drawing.Color.Black };
            // WinForms mouse events do not route into WPF, so the panel's own handlers forward
            // clicks, double clicks and the wheel as UserView events.
            asrPanel.MouseUp += AsrPanel_MouseUp;
            asrPanel.MouseDoubleClick += AsrPanel_MouseDoubleClick;
            asrPanel.MouseWheel += (s, e) => { if (MyUserViewMouseWheel != null) MyUserViewMouseWheel(this, new OnMouseWArgs(e.Delta)); };
            asrHost = new WindowsFormsHost { Child = asrPanel, Visibility = Visibility.Collapsed };
            // Index 1 places the host above child 0 and below later children in draw order. Hosted
            // WinForms content still paints over overlapping WPF content because of the
            // WPF/WinForms airspace rule.
            PictureArea.Children.Insert(1, asrHost);
            playTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            playTimer.Tick += (s, e) => TimeText.Text = getNowTime;
            confirmTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            confirmTimer.Tick += ConfirmTimer_Tick;
            bgw.DoWork += Bgw_DoWork;
            // OnStopLive fires only after Bgw_DoWork has finished, on the worker's completion
            // callback.
            bgw.RunWorkerCompleted += (s, e) => { if (OnStopLive != null) OnStopLive(this, EventArgs.Empty); };
            ViewPSAPISet = new ClsPSAPISetting();
            // Starts as "" rather than null; setPSAPI keeps it non-null by mapping a null address
            // to "".
            IPAddr = "";
            DispCH = 1;
            // All event-enable flags default to 1, so errors, play status, image refresh and mouse
            // events are raised until a caller sets a flag to 0.
            OnErrorEnable = 1;
            OnPlayStatusEnable = 1;
            OnImageRefreshEnable = 1;
            MouseUpEnable = 1;
            MouseMoveEnable = 1;
            AutoLowRateModeTime = 10000;
        }

        #region イベント
        public event EventHandler<OnMouseArgs> MyUserViewClicked;
        public event EventHandler<OnMouseArgs> MyUserViewRButtonClicked;
        public event EventHandler<OnMouseArgs> MyUserDblClicked;
        public event EventHandler<OnMouseWArgs> MyUserViewMouseWheel;
        public event EventHandler<RoutedEventArgs> OnInforBarClick;
        public event EventHandler<ClsDragZoom> MyDragZoom;
        /// <summary>右クリックメニュー(ClsMonOpLang.ActionItemType の値)</summary>
        public event Action<object, int> MyPopupMenu;
        public event MyRecvHandler MyOnError;
        public event EventHandler<OnStatusArgs> MyUserViewPlayStatus;
        public event EventHandler<OnRecordStatusArg> MyUserRecordStates;
        public event MyPlayStatusConfirmHandler MyPlayStatusConfirm;
        public event EventHandler<NONEArgs> MyUserViewImageRefresh;
        /// <summary>機器の処理中が終わった(画面の停止と保留中の設定の適用を求める)</summary>
        public event EventHandler OnStopLive;
        public event EventHandler FaceTrackingEndEvent;
        /// <summary>顔サムネイルの操作(画像, FaceKeyCode)</summary>
        public event Func<byte[], int, bool> FaceThumbOperateEventHandler;
        // ASR500 マルチライブ(ウィンドウが共有の UserEvAPI を操作する)
        public event EventHandler<EventArgs> evPlayLive;
        public event EventHandler<PlayControlArgs> evPlayControl;
        public event EventHandler<EventArgs> evMonitorInfoUpdate;
        public event EventHandler<EventArgs> evGetPicturePosition;
        public event EventHandler<EventArgsString> evSaveImage;
        public event EventHandler<EventArgs> evClearImage;
        public event EventHandler<EventArgs> evCheckMonitorInfoRegistered;
        public event EventHandler<EventArgs> evMute;
        #endregion

        #region 接続先・設定
        public int viewNum { get; set; }
        public string IPAddr { get; set; }
        public int HttpPort { get; set; }
        public int DispCH { get; set; }
        public int DeviceType { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        /// <summary>0 JPEG, 1 MPEG-4, 3 H.264</summary>
        public int StreamFormat { get; private set; }
        public int StreamNumber { get; set; }
        /// <summary>
        /// Changes only through setPSAPI or setMulticastAutoStartAndInetMode.
        /// </summary>
        public int InternetMode { get; private set; }
        public int JPEGResolution { get; set; }
        public int MPEG4Resolution { get; set; }
        public int H264Resolution { get; set; }
        public int MulticastAutoConf { get; set; }
        public int HlsState { get; set; }
        public bool ConnectFlg { get; set; }
        public bool BeforeConnectFlg { get; set; }
        public bool SyncConnect { get; set; }
        public bool NowSetting { get; set; }
        public ClsPSAPISetting ViewPSAPISet { get; set; }
        public string SpecialPlayTime { get; set; }
        public string MultiScreenChannel { get; set; }
        public bool blackPicture { get; set; }

        public string m_CultureName { get; set; }
        public int m_DayFormat { get; set; }
        public int m_TimeFormat { get; set; }
        public bool? m_MultiCastAutoStart { get; set; }
        public bool? AudioRecep { get; set; }
        public bool? AudioTrans { get; set; }
        public List<ClsPrivacyMask> PrivacyMaskInView { get; set; }
        public bool? IproForDragzoom { get; set; }
        public bool IsFaceKnowWho { get; set; }
        public List<ClsImageInfo> ImageInfoList { get; set; }
        public List<string> FisheyeSupportModel { get; set; }
        public UserEvAPI.MonitorInfo ASR500MonitorInfo { get; set; }
        /// <summary>ASR500 の再生状態(1 ライブ中, 0 停止, -1 不明)</summary>
        public int ASR500PlayStatus { get; set; }
        public bool ASR500MultiLiveMonitorInfoRegistered { get; set; }

        public int HttpTimeout { get; set; }
        public int SkipRecordGap { get; set; }
        public int OnRecordStatusEnable { get; set; }
        /// <summary>0 = MyOnError を上げない</summary>
        public int OnErrorEnable { get; set; }
        public int OnPlayStatusEnable { get; set; }
        public int MouseUpEnable { get; set; }
        public int MouseMoveEnable { get; set; }
        /// <summary>1 = 次の画像で MyUserViewImageRefresh を 1 回上げる</summary>
        public int OnImageRefreshEnable { get; set; }
        public int TransFrameRate { get; set; }
        public int MPEG4Port { get; set; }
        public int H264Port { get; set; }
        /// <summary>FastLiveMode の値</summary>
        public int FastPlayMode { get; set; }
        public int FastLiveMode { get; set; }
        public int TransIntervalMode { get; set; }
        public int DecBufferNum { get; set; }
        public int SleepMilliseconds { get; set; }
        public int AutoLowRateModeTime { get; set; }
        public int AudioRcvEnable { get; set; }
        public int DecResolutionMode { get; set; }
        /// <summary>0 ソフトウェア, 1 Quick Sync</summary>
        public int H264DecType { get; set; }
        public int DispMode { get; set; }
        public int H264ColorRangeMode { get; set; }

        /// <summary>0 = 縦横比を保つ, 1 = エリアいっぱい</summary>
        public int PictureFitMode
        {
            get { return pictureFitMode; }
            set
            {
                pictureFitMode = value;
                // Picture and OverlayBox always share one Stretch, so overlays stay aligned with
                // the image. Only 1 selects Fill; any other value, such as 2, falls back to
                // Uniform.
                Picture.Stretch = OverlayBox.Stretch = value == 1 ? Stretch.Fill : Stretch.Uniform;
            }
        }

        /// <summary>設定を画面に取り込む(ライブの前)</summary>
        public void setPSAPI(ClsPSAPISetting s)
        {
            IPAddr = s.IPAddress ?? "";
            HttpPort = s.PortNo;
            DispCH = s.CHNo;
            DeviceType = s.DeviceType;
            StreamFormat = s.StreamFormat;
            UserName = s.USRName;
            Password = s.PassWD;
            HlsState = s.HlsState;
            InternetMode = s.INetMode;
            // Only these ten values are copied in; ports, resolutions and StreamNumber keep their
            // current values.
            model = s.MODEL;
        }

        /// <summary>今の接続設定を ViewPSAPISet に保存する</summary>
        public void savePSAPISettingData()
        {
            // A new object is built on every call, so an earlier ViewPSAPISet reference held
            // elsewhere keeps its old values. It saves the same ten fields that setPSAPI reads, so
            // the two round-trip.
            ViewPSAPISet = new ClsPSAPISetting
            {
                IPAddress = IPAddr,
                PortNo = HttpPort,
                CHNo = DispCH,
                DeviceType = DeviceType,
                StreamFormat = StreamFormat,
                USRName = UserName,
                PassWD = Password,
                HlsState = HlsState,
                INetMode = InternetMode,
                MODEL = model,
            };
        }

        public void setMulticastAutoStartAndInetMode()
        {
            // null and false both give 0; only an explicit true gives 1.
            MulticastAutoConf = m_MultiCastAutoStart == true ? 1 : 0;
            // Reads through ViewPSAPISet, so it throws if a caller has set that property to null;
            // the constructor starts it non-null.
            InternetMode = ViewPSAPISet.INetMode;
        }

        public void SetMultiAutoStModeAndInetModeCAM()
        {
            // Does the same as setMulticastAutoStartAndInetMode.
            setMulticastAutoStartAndInetMode();
        }

        // 以下はベンダーのデコーダの調整値(最大ストリーム数、最大チャンネル、ASR500 カメラ ID 表、
        // H.264 デコード上限)。代役のデコーダはこれらで動作が変わらないので、何もしない。
        public void opeSetImageInfo(string ipa, int dispCh)
        {
        }

        public void SetDevMaxChannel()
        {
        }

        public void updateASR500CamID(DataTable t)
        {
        }

        /// <summary>tier 1-4 ソフトウェア, 11-14 QSV</summary>
        public void SetH264DecMaxRate(int tier, int resolution, int maxRate)
        {
        }
        #endregion

        #region マーク・情報バー
        public Visibility ErrorMarkVisible
        {
            get { return ErrorMark.Visibility; }
            set { ErrorMark.Visibility = value; }
        }

        public Visibility AudioRcvMarkVisible
        {
            get { return AudioRcvMark.Visibility; }
            set { AudioRcvMark.Visibility = value; }
        }

        public Visibility AudioRcvErrorMarkVisible
        {
            get { return AudioRcvErrorMark.Visibility; }
            set { AudioRcvErrorMark.Visibility = value; }
        }

        public Visibility AudioSndMarkVisible
        {
            get { return AudioSndMark.Visibility; }
            set { AudioSndMark.Visibility = value; }
        }

        public Visibility AudioSndErrorMarkVisible
        {
            get { return AudioSndErrorMark.Visibility; }
            set { AudioSndErrorMark.Visibility = value; }
        }

        public Visibility AlarmBorderVisible
        {
            get { return AlarmFrame.Visibility; }
            set { AlarmFrame.Visibility = value; }
        }

        /// <summary>
        /// Read-only; the matching change goes through setSyncMarkVisible.
        /// </summary>
        public Visibility getSyncMarkVisible
        {
            get { return SyncMark.Visibility; }
        }

        public void setSyncMarkVisible(Visibility v)
        {
            SyncMark.Visibility = v;
        }

        /// <summary>「設定中」表示(次の画像で消える)</summary>
        public bool SettingDisp
        {
            get { return SettingMark.Visibility == Visibility.Visible; }
            // false uses Hidden, not Collapsed, so the mark keeps its layout space. A Collapsed
            // value set in XAML also reads back as false.
            set { SettingMark.Visibility = value ? Visibility.Visible : Visibility.Hidden; }
        }

        /// <summary>切替中の黒表示(次の画像で消える)</summary>
        public bool SettingBlackDisp
        {
            get { return BlackCover.Visibility == Visibility.Visible; }
            set { BlackCover.Visibility = value ? Visibility.Visible : Visibility.Hidden; }
        }

        /// <summary>SELECT_STATE の値。選択中(1, 3)は選択枠を出す。</summary>
        public int SelectState
        {
            get { return selectState; }
            set
            {
                selectState = value;
                // Every other value, including 0 and 2, hides the frame. For example, 3 shows it
                // and 2 hides it.
                SelectFrame.Visibility = (value == (int)SELECT_STATE.SEL_NORMAL || value == (int)SELECT_STATE.SEL_ALARM) ? Visibility.Visible : Visibility.Hidden;
            }
        }

        /// <summary>1 = 受信音声ミュート</summary>
        public int AudioRcvMute
        {
            get { return audioRcvMute; }
            set
            {
                audioRcvMute = value;
                // With no player, the value is only stored in audioRcvMute; nothing is applied to
                // playback.
                if (player != null)
                {
                    player.Mute = value == 1;
                }
                // For ASR500, evMute is raised in addition to the player update, letting the owner
                // of the shared UserEvAPI apply the mute.
                if (DeviceType == DEVICE_TYPE_ASR500)
                {
                    if (evMute != null) evMute(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>0 ライブ/停止, 1 再生, 2 逆再生, 3 一時停止, 4 早送り, 5 早戻し, PLAYICON_STATUS.DISCONNECT</summary>
        public int getPlayIconState
        {
            get { return playIconState; }
        }

        /// <summary>早送り/早戻しの速度</summary>
        public int getPlayStep
        {
            get { return playStep; }
        }

        /// <summary>再生アイコンを切り替える。step は早送り/早戻しの速度。</summary>
        public void setPlayIconState(int state, int step = 0)
        {
            // State and step are stored before the switch, so the getters report even states that
            // draw nothing. For example, state FF with step 4 shows "▶▶ x4". Unmatched states show
            // empty text.
            playIconState = state;
            playStep = step;
            switch (state)
            {
                case (int)VideoStatus.PLAY: PlayIcon.Text = "▶"; break;
                case (int)VideoStatus.REWSTEP: PlayIcon.Text = "◀"; break;
                case (int)VideoStatus.HOLD: PlayIcon.Text = "❚❚"; break;
                case (int)VideoStatus.FF: PlayIcon.Text = "▶▶ x" + step; break;
                case (int)VideoStatus.REW: PlayIcon.Text = "◀◀ x" + step; break;
                case (int)PLAYICON_STATUS.DISCONNECT: PlayIcon.Text = "-"; break;
                default: PlayIcon.Text = ""; break;
            }
        }

        /// <summary>アラーム(インテリジェント)アイコン 1..5 の表示/解除</summary>
        public void SetIntelligentView(int item, OperationCode op)
        {
            // Any op other than OperationCode.Alarm hides the icon; item must be 1..5.
            ivMarks[item - 1].Visibility = op == OperationCode.Alarm ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>枠の色(0 黒, 1 灰, 2 白)</summary>
        public void BorderColorChange(int color)
        {
            // Only 1 and 2 are recognized; any other value, such as 5, gives black.
            ViewBorder.BorderBrush = color == 2 ? Brushes.White : color == 1 ? Brushes.Gray : Brushes.Black;
        }

        public void InformationBarColorChange(string argb)
        {
            // Accepts anything BrushConverter parses, such as "#FF202020" or a named color; an
            // unparsable string throws.
            InfoBar.Background = ToBrush(argb);
        }

        /// <summary>選択中は黒、それ以外は白の文字</summary>
        public void InformationFontColorChange(bool selected)
        {
            // Set as the attached TextElement.Foreground, so every text child of InfoBar that does
            // not set its own foreground inherits it.
            TextElement.SetForeground(InfoBar, selected ? Brushes.Black : Brushes.White);
        }

        public void AlarmColorChange(string color)
        {
            AlarmFrame.BorderBrush = ToBrush(color);
        }

        public int osdFontSize
        {
            get { return osdSize; }
            set
            {
                osdSize = value;
                // Covers the three OSD blocks and TimeText only; PlayIcon and the marks keep their
                // own sizes.
                foreach (TextBlock t in osd)
                {
                    t.FontSize = value;
                }
                TimeText.FontSize = value;
            }
        }

        /// <summary>OSD 1 タイトル, 2 スクリーン ID, 3 カメラタイトル</summary>
        public void setOSDonView(int osdNo, string text)
        {
            // osdNo 1 is the title, 2 the screen ID and 3 the camera title, matching the
            // Osd1..Osd3 order in the array.
            osd[osdNo - 1].Text = text;
        }

        public string GetTitle(int osdNo)
        {
            return osd[osdNo - 1].Text;
        }

        /// <summary>OSD の文字とフォントを設定する(位置・色などの引数はこの画面では使わない)。</summary>
        public void TitleOperation(int osdNo, int mode, string text, int x, int y, int color, string fontName, int fontSize, int bold, int italic, int frame)
        {
            // mode, position, color, bold, italic and frame are ignored. fontSize applies to this
            // block only and does not update osdSize, so a later osdFontSize set overwrites it.
            TextBlock t = osd[osdNo - 1];
            t.Text = text;
            t.FontFamily = new FontFamily(fontName);
            t.FontSize = fontSize;
        }

        private static Brush ToBrush(string color)
        {
            // A new converter is created per call; the result is cast to Brush, so strings that do
            // not describe a brush fail.
            return (Brush)new BrushConverter().ConvertFromString(color);
        }
        #endregion

        private void InfoBar_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The MouseButtonEventArgs is forwarded as-is, typed as RoutedEventArgs, so handlers
            // can cast it back for button details.
            if (OnInforBarClick != null) OnInforBarClick(this, e);
        }
    }
}
