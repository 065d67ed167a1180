/*
 * Builds and runs the monitor window for one process instance. The constructor reads the window
 * number from the last command-line argument and loads culture, format and playback settings from
 * the registry. It then creates the dispatcher timers, per-view state arrays and
 * recording-redundancy tables, opens a client channel, and adds MAX_COUNT_VIEW UserView controls
 * to MonitorGrid with their event handlers. It sends a start notice over the client channel and
 * ends the process if that send or any step inside the try block fails. The fisheye handlers keep
 * crop settings per camera and channel in FisheyeCropInfo and copy the positions read from the
 * fisheye control to every visible view showing that camera.
 */
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Forms.Integration;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Threading;

using System.Data.SqlClient;

using ASM970.monitor.RemoteTransObject;
using ASM970.Lib.RegistryAccess;
using ASM970.monitor.ImageWindow;
using ASM970.monitor.WriteLog;
using Microsoft.Win32;
using ASM970.Lib.EvApi;
using ASM970.Lib.Common;
using ASM970.Lib.ipropsapi;
using ASM970.Lib.RemoteTransObject;
using ASM970.Lib.XML;


namespace ASM970.monitor
{
    /// <summary>
    /// Interaction logic for FrmMonitor.xaml
    /// </summary>
    public partial class FrmMonitor : Window
    {
        //定数宣言
        // WP0.90.01.00 2006/08/09 1画面で最大16台の画面表示を行うために8から16にする
        // WP1.11.01.00 2007/03/20 1画面で最大64台の画面表示を行うために16から64にする
        // H1_R3 アレイプロジェクトで64台分のパトランプ画面、プリビューボタン、4画面表示が崩れる
        //通常プロジェクトでも128台までのパトランプ画面、プリビューボタン、4画面表示が崩れるのでこれらの画面を修正し上限を元に戻す
        private const int MAX_COUNT_VIEW = 16;
        /// <summary>
        /// Channel number given to every UserView's DispCH when the views are created in the
        /// constructor.
        /// </summary>
        private int DEFAULT_DISP_CH { get { return 1; } }
        /// <summary>
        /// Interval in milliseconds shared by processTimer, NoticeMonitorTimer, SyncPlayTimer and
        /// RecRddControlTimer, so each of them ticks once a second.
        /// </summary>
        private const int TIMER_INTERVAL = 1000;

        /// <summary>
        /// Port constants kept beside _mpeg4PortNumber, which holds one port per view; the
        /// constructor allocates that array before initializeMpeg4H264Port runs.
        /// </summary>
        private const int MPEG4_PORT_START_NUM = 2000;
        private const int MPEG4_PORT_RANGE = 1000;
        private const int MAX_FRAME_RATE = 300; // H1.c以降対応


        /*H1.1*/
        private const int DeviceType_ASR500 = 500;
        //ビデオバッファ品種分岐用｜ASR500:500

        private const string STR_PLAY = "PLAY";
        /// <summary>
        /// Command names kept as string constants so the same spelling is used wherever a playback
        /// command is built or compared.
        /// </summary>
        private const string STR_PAUSE = "PAUSE";
        private const string STR_STOP = "STOP";
        private const string STR_BPLAY = "BPLAY";
        private const string STR_FF = "FF";
        private const string STR_REW = "REW";
        private const string STR_NEXTFRAME = "NEXTFRAME";
        private const string STR_PREVFRAME = "PREVFRAME";
        private const string STR_NEXTSKIP = "NEXTSKIP";
        private const string STR_PREVSKIP = "PREVSKIP";
        private const string STR_GOTODATE = "GOTODATE";
        private const string STR_GOTOLAST = "GOTOLAST";
        private const string STR_SETRATE = "SETRATE";

        //nowDIVは呼び出された時にチェックされる
        private DIV Now_Div_Id = DIV.SINGLE;
        /// <summary>
        /// Starts equal to Now_Div_Id, so before any layout change the current and previous screen
        /// divisions are both single.
        /// </summary>
        private DIV Old_Div_id = DIV.SINGLE;

        //　ストリーム１の配置
        //H0.Cで追加
        private double[] NE_DIV_Height_Array = new double[2] { 0, 0};
        /// <summary>
        /// Two-entry height and width arrays, both zero until layout code assigns them.
        /// </summary>
        private double[] NE_DIV_Width_Array = new double[2] { 0, 0};

        // 画面配置
        private short Now_Disp_Pattern = 0;
        /// <summary>
        /// Current and previous layout pattern; both start at 0 so that no change is seen before
        /// the first layout.
        /// </summary>
        private short Old_Disp_Pattern =0;

        /// <summary>
        /// One UserView per slot, added in index order, so a view's viewNum equals its position in
        /// this list and in the per-view arrays below; the fisheye handler depends on this when it
        /// indexes the list by NowSelectViewNum.
        /// </summary>
        private List<ImageWindow.UserView> UserViewCtrls = null;

        /// <summary>
        /// Created empty in the constructor right after the views and keyed by string.
        /// </summary>
        private Dictionary<string, ASM970.Lib.EvApi.UserEvAPI> ASR500MultiLiveCtrls = null;

        /// <summary>
        /// Per-view state arrays, each allocated with MAX_COUNT_VIEW entries in the constructor and
        /// indexed by view number 0 to 15.
        /// </summary>
        private int[] UsrViewVisible = null;
        private int[] UsrViewConnecting = null;
        private int[] UsrViewSync = null;
        private int[] UsrViewPlayState = null;
        private int[] UserViewPlayStep = null;     //MP4停止状態維持対応（追加）


        /// <summary>
        /// All timers in this class are DispatcherTimers, so their Tick handlers run on the
        /// window's UI thread and can touch controls directly.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer processTimer;
        private System.Windows.Threading.DispatcherTimer chkMonStatusTimer;
        private ClsCGIDecode CgiDecoder = null;
        private string tool_LogDir;
        private ClsOutputLog OutputLog;
        private bool playbackControllerStart;
        /// <summary>
        /// Lookup tables that start empty and are filled by code that uses them.
        /// </summary>
        private Dictionary<string, int> SyncPlayManageIPAddr = new Dictionary<string, int>();
        private Dictionary<string, string> MaskTable = new Dictionary<string, string>();
        private Dictionary<string, int> LiveHDRManageIPA = new Dictionary<string, int>();
        private Dictionary<string, int> LiveHDRManageUID = new Dictionary<string, int>();

        /// <summary>
        /// One-based window number: the constructor adds 1 to the zero-based last command-line
        /// argument, so an argument of 0 gives window 1.
        /// </summary>
        private int MonitorWindowNumber;


        /// <summary>
        /// Four-entry arrays; they start as zeros.
        /// </summary>
        private int[] m_JpegResolution = new int[4];
        private int[] m_Mpeg4Resolution = new int[4];
        private int[] m_H264Resolution = new int[4];

        private int[] m_H264StreamNo = new int[4];
        // WP0.91.01.00 データ形式に合わせて変更(short → int)
        private int[] _mpeg4PortNumber;
        /// <summary>
        /// Date and time format codes read from the registry in the constructor and copied into
        /// each UserView when it is created.
        /// </summary>
        private int m_DayFormat = 0;        
        private int m_TimeFormat = 0;       
        /// <summary>
        /// Set by ChgCultureName before the thread culture is created from it, and copied into
        /// every UserView.
        /// </summary>
        private string m_CultureName;  
        private int m_JpegRate;             
        private int m_JpegRateSetting;      
        private int m_QuickSyncVideo;
        /// <summary>
        /// Read from the registry only when this is window 1; in any other window they keep the
        /// default value 0.
        /// </summary>
        private int mSmoothFastPlay;        // H1_R2
        private int mSmoothFastLive;        // H1_R2
        private int mDecBufferNum;        // H1_R2

        //H1.2 Protocol of Communication :1 is for TCP ,2 is for UDP
        private int m_DispMode;

        private int m_H264ColorRangeMode;   // H1.c 追加

        //独自拡張を考慮して変数のみもしくは当該メソッドを使わない処理で判定を行う。
        private bool _flgUseMonToCon = false;
        /// <summary>
        /// Public wrapper that reads and writes _flgUseMonToCon with no other logic.
        /// </summary>
        public bool flgUseMonToCon { get { return _flgUseMonToCon; } set { _flgUseMonToCon = value; } }

		/// <summary>
		/// Public auto-property that this class does not assign in its constructor.
		/// </summary>
		public int UserID { get; set; } //2010/9/16 PTZ権限用

        /// <summary>
        /// Server and client objects: mc is created and its channel opened in the constructor,
        /// while ms is set up only through ms_Setup when command-line arguments are present.
        /// </summary>
        private ASM970.monitor.RemoteTransObject.ClsServer ms;
        private ASM970.monitor.RemoteTransObject.ClsClient mc;

        // WP0.91.01.02 アスペクト比を廃止しフル画面表示対応
        private double m_lngDispWidth;
        private double m_lngDispHeight;

        /// <summary>
        /// Fixed year-first format string with a 24-hour clock (HH), independent of m_DayFormat and
        /// m_TimeFormat.
        /// </summary>
        public string TIME_FORMAT_TEXT
        {
            get
            {
                return "yyyy/MM/dd HH:mm:ss";

            }
        }
        /// <summary>
        /// Fixed pixel sizes: 1280 by 1024 and 1920 by 1080.
        /// </summary>
        private const int Recommended_Res_Height = 1024;
        private const int Recommended_Res_Width = 1280;
        private const int Fix_16_9_Res_Height = 1080;
        private const int Fix_16_9_Res_Width = 1920;
        /// <summary>
        /// Resolution widths written as properties; the derived ones work out to RES_QVGA 320,
        /// RES_4VGA 1280 and RES_QQVGA 160.
        /// </summary>
        private int RES_VGA { get { return 640; } }
        private int RES_QVGA { get { return RES_VGA / 2; } }
        private int RES_4VGA { get { return RES_VGA * 2; } }
        private int RES_QQVGA { get { return RES_VGA / 4; } }
        private int RES_2992 { get { return 2992; } }
        private int RES_2816 { get { return 2816; } }
        private int RES_2560 { get { return 2560; } }
        private int RES_2048 { get { return 2048; } }
        private int RES_1920 { get { return 1920; } }
        private int RES_1280 { get { return 1280; } }
        private int RES_800 { get { return 800; } }
        /// <summary>
        /// Five seconds, in milliseconds.
        /// </summary>
        private const int TIMER_RESOLVEHOST_VAL = 5000;

        #region プロパティ
        // WP0.90.01.00 0.60でエラー検出時リトライが動いていないのを修正
        private int Retry_TIMER_INTERVAL { get { return 60000; } }
        //リトライボタン追加対応

        //年２桁調整用文字定義
        private string m_str_21st { get { return "20"; } }
        // NEW_G2640対応 2007/06/19
        private System.Windows.Threading.DispatcherTimer RetryTimer;
        // ＭＰ４／ＨＬＳモニタリング対応 2008-09-29
        private System.Windows.Threading.DispatcherTimer NoticeMonitorTimer;
        //通知用モニタ選択フラグ
        private bool flgNoticeMonSelect = false;

        /// <summary>
        /// Collections for recording redundancy, all created empty in the constructor; the two
        /// DataTables receive their column schemas there.
        /// </summary>
        private Dictionary<int, string> _HlsChkIPAPortList;
        private Dictionary<string, int> _HlsChkRecStatusList;
        private Dictionary<string, int> _MainRecorderList;
        private DataTable _RecRddHistoryTable;
        private DataTable _RecRddStatusTable;
        private List<ClsPlaybackList> _RecRddPlaybackList;
        private System.Windows.Threading.DispatcherTimer RecRddControlTimer;
        /// <summary>
        /// Flags that start false.
        /// </summary>
        private bool _isFace = false;

        // 全方位表示対応 2009-12-07
        private System.Windows.Threading.DispatcherTimer SyncPlayTimer;
        /// <summary>
        /// Sync playback bookkeeping: lists of view numbers, a map from view number to a string,
        /// and a connection state that starts at Stop.
        /// </summary>
        private List<int> OnSyncPlayViewList = new List<int>();
        private List<int> SyncPlayReadyViewList = new List<int>();
        private Dictionary<int, string> nextDateDic = new Dictionary<int, string>();
        private SyncConnectState nSyncConnectState = SyncConnectState.Stop;

        /// <summary>
        /// Sixty-four-character string used as a sync play mask.
        /// </summary>
        private string STR_SYNC_PLAYMASK { get { return "0000000000000000000000000000000000000000000000000000000000000000"; } }
        private string STR_SYNC_START { get { return "START"; } }
        /// <summary>
        /// Reuses STR_STOP, so sync stop and the plain stop command share one spelling.
        /// </summary>
        private string STR_SYNC_STOP { get { return STR_STOP; } }
        private bool blnPrivacyMaskOnPlay;

        // FEC支援
        private int NowSelectViewNum = -1;
        /// <summary>
        /// Fixed list of two negative codes, used for membership checks.
        /// </summary>
        private List<int> AudioStateError = new List<int>() { -2319, -2320 };

        // WebMonitor支援
        //WSモニタ機能
        private bool blnUseAsDecoder = false;
        /// <summary>
        /// Holds the open fisheye control, or null once ClosingFisheyeControl has run;
        /// FisheyeCropInfo keeps its crop settings by a key of IP address, a space and the channel
        /// number.
        /// </summary>
        private bool _isFisheye = false;
        private ImageWindow.FisheyeControlWF fisheyeControl;
        private Dictionary<string, ImageCorrectCropInfo> FisheyeCropInfo = new Dictionary<string, ImageCorrectCropInfo>();

        /// <summary>
        /// Three-entry array; GetOSVersion is called at the end of the constructor, outside its try
        /// block.
        /// </summary>
        private int[] _osVersion = new int[3];

        // ライブ再生再開用タイマー
        private System.Windows.Threading.DispatcherTimer RestartPlayLiveTimer;

        /// <summary>
        /// Public table that the constructor does not create, so it stays null until something
        /// assigns it.
        /// </summary>
        public DataTable ASR500CamID;

        /// <summary>
        /// 音声受信ボタンの表示状態
        /// </summary>
        private Visibility Btn_AudioRcvMarkVisible
        {
            // Reads only the On button. Unlike the setter it does not marshal to the UI thread, so
            // reading it from another thread would hit WPF's cross-thread check.
            get
            {
                return Btn_AudioRecive_On.Visibility;
            }
            set
            {
                // The Off and On buttons always get the same visibility. When called off the UI
                // thread, the synchronous Dispatcher.Invoke at Render priority makes the caller
                // wait until both are set.
                if (this.Dispatcher.CheckAccess())
                {
                    Btn_AudioRecive_Off.Visibility = value;
                    Btn_AudioRecive_On.Visibility = value;
                    return;
                }
                this.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
                {
                    Btn_AudioRecive_Off.Visibility = value;
                    Btn_AudioRecive_On.Visibility = value;
                }));
            }
        }

        /// <summary>
        /// 音声送信ボタンの表示状態
        /// </summary>
        private Visibility Btn_AudioSndMarkVisible
        {
            // Same pattern as Btn_AudioRcvMarkVisible: the getter reads only the On button and is
            // meant for the UI thread.
            get
            {
                return Btn_AudioSend_On.Visibility;
            }
            set
            {
                // Sets both send buttons together, directly on the UI thread or through a blocking
                // Invoke from any other thread.
                if (this.Dispatcher.CheckAccess())
                {
                    Btn_AudioSend_Off.Visibility = value;
                    Btn_AudioSend_On.Visibility = value;
                    return;
                }
                this.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
                {
                    Btn_AudioSend_Off.Visibility = value;
                    Btn_AudioSend_On.Visibility = value;
                }));
            }
        }

        /// <summary>
        /// スナップショットボタンの有効状態
        /// </summary>
        private bool Btn_SnapshotIsEnable
        {
            get
            {
                // Reads IsEnabled directly, so like the other getters it is for UI-thread use.
                return BtnSnapShot.IsEnabled;
            }
            set
            {
                // Checks access on BtnSnapShot's own dispatcher, and when called from another
                // thread waits in Invoke until the button is updated.
                if (BtnSnapShot.Dispatcher.CheckAccess())
                {
                    BtnSnapShot.IsEnabled = value;
                    return;
                }
                BtnSnapShot.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() =>
                {
                    BtnSnapShot.IsEnabled = value;
                }));
            }
        }
        #endregion


        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FrmMonitor()
        {
            // 起動引数の最後はモニタウィンドウ番号(0始まり)
            string[] startArgs = Environment.GetCommandLineArgs();
            // This parse runs before the try block, so a last argument that is not an integer
            // throws out of the constructor instead of reaching the logging catch; OutputLog is
            // built from the result and is used by that catch.
            MonitorWindowNumber = int.Parse(startArgs[startArgs.Length - 1]) + 1;
            OutputLog = new ClsOutputLog(MonitorWindowNumber);
            OutputLog.OutputLog("/////MonitorWindowNumber:" + MonitorWindowNumber.ToString(), ASM970.Lib.WriteLog.LogLevel.Error);

            // ログ出力先をレジストリへ保存
            if (!string.IsNullOrEmpty(OutputLog.getToolLogDir()))
            {
                // Saves the log folder under a value name chosen by window number so that several
                // monitor windows do not overwrite each other's entry.
                ClsRegAccess logDirReg = new ClsRegAccess();
                string logDirName;
                // Windows 2, 3 and 4 get suffixed names, and window 1 and any other number share
                // the plain name; for example an argument of 2 gives window 3 and the name
                // MonitorLogDir_3.
                switch (MonitorWindowNumber)
                {
                    case 2:
                        logDirName = "MonitorLogDir_2";
                        break;
                    case 3:
                        logDirName = "MonitorLogDir_3";
                        break;
                    case 4:
                        logDirName = "MonitorLogDir_4";
                        break;
                    default:
                        logDirName = "MonitorLogDir";
                        break;
                }
                logDirReg.setRegistString("SOFTWARE\\Lorvolin\\ASM970\\System", logDirName, OutputLog.getToolLogDir());
                logDirReg = null;
            }

            try
            {
                // Attached first inside the try, so unhandled exceptions raised later on this
                // dispatcher are routed to Dispatcher_UnhandledException.
                this.Dispatcher.UnhandledException += Dispatcher_UnhandledException;

                // レジストリ読み込み
                ClsRegAccess reg = new ClsRegAccess();
                // ChgCultureName has to run before the next line because it sets m_CultureName;
                // the UI culture is then made the same as the formatting culture.
                int language = reg.getRegData("SOFTWARE\\Lorvolin\\ASM970\\System", "Language", 0, 0, 3);
                ChgCultureName(language);
                Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(m_CultureName);
                Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;
                m_DayFormat = reg.getRegData("SOFTWARE\\Lorvolin\\ASM970\\System", "Day Format", 0, 0, 4);
                m_TimeFormat = reg.getRegData("SOFTWARE\\Lorvolin\\ASM970\\System", "Time Format", 0, 0, 1);
                // Only the first monitor window reads the smooth fast playback, smooth live and
                // decode buffer settings.
                if (MonitorWindowNumber == 1)
                {
                    mSmoothFastPlay = reg.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Monitor", "SmoothFastPlayback", 0, 1, MAX_COUNT_VIEW);
                    mSmoothFastLive = reg.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Monitor", "ASR500SmoothLive", 9, 0, MAX_COUNT_VIEW);
                    mDecBufferNum = reg.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Monitor", "DecBufferNum", 0, 0, 20);
                }
                // Read before the timers are built: a value above zero creates
                // RestartPlayLiveTimer with that many seconds as its interval, and zero or a
                // negative value leaves the timer null.
                int restartInterval = reg.getRegData("SOFTWARE\\Lorvolin\\ASM970\\Monitor", "RestartPlayLiveTimerInterval", 0, -1, 31622400);
                reg = null;

                // Must come before any access to named XAML elements: the Btn_SnapshotIsEnable
                // setter below and MonitorGrid in the view loop both need the controls it creates.
                InitializeComponent();
                Topmost = false;
                Btn_SnapshotIsEnable = false;
                Title = ASM970.monitor.Properties.Resources.msg0000;

                // タイマー生成
                processTimer = new System.Windows.Threading.DispatcherTimer();
                processTimer.Interval = TimeSpan.FromMilliseconds(TIMER_INTERVAL);
                processTimer.Tick += processTimer_Tick;
                RetryTimer = new System.Windows.Threading.DispatcherTimer();
                RetryTimer.Interval = TimeSpan.FromMilliseconds(Retry_TIMER_INTERVAL);
                RetryTimer.Tick += RetryTimer_Tick;
                chkMonStatusTimer = new System.Windows.Threading.DispatcherTimer();
                chkMonStatusTimer.Interval = TimeSpan.FromMilliseconds(10000);
                chkMonStatusTimer.Tick += chkMonTimer_Tick;
                NoticeMonitorTimer = new System.Windows.Threading.DispatcherTimer();
                NoticeMonitorTimer.Tick += NoticeMonitorTimer_Tick;
                NoticeMonitorTimer.Interval = TimeSpan.FromMilliseconds(TIMER_INTERVAL);
                SyncPlayTimer = new System.Windows.Threading.DispatcherTimer();
                SyncPlayTimer.Tick += SyncPlayTimer_Tick;
                SyncPlayTimer.Interval = TimeSpan.FromMilliseconds(TIMER_INTERVAL);
                RecRddControlTimer = new System.Windows.Threading.DispatcherTimer();
                RecRddControlTimer.Tick += RecRddControlTimer_Tick;
                RecRddControlTimer.Interval = TimeSpan.FromMilliseconds(TIMER_INTERVAL);
                if (0 < restartInterval)
                {
                    RestartPlayLiveTimer = new System.Windows.Threading.DispatcherTimer();
                    RestartPlayLiveTimer.Tick += RestartPlayLiveTimer_Tick;
                    RestartPlayLiveTimer.Interval = TimeSpan.FromSeconds(restartInterval);
                }

                // Per-view arrays are allocated before initializeMpeg4H264Port is called, so that
                // call runs with _mpeg4PortNumber already allocated.
                UsrViewVisible = new int[MAX_COUNT_VIEW];
                UsrViewConnecting = new int[MAX_COUNT_VIEW];
                UsrViewSync = new int[MAX_COUNT_VIEW];
                UsrViewPlayState = new int[MAX_COUNT_VIEW];
                UserViewPlayStep = new int[MAX_COUNT_VIEW];
                _mpeg4PortNumber = new int[MAX_COUNT_VIEW];
                initializeMpeg4H264Port();

                OutputLog.OutputLog("[CALL]FrmMonitor", ASM970.Lib.WriteLog.LogLevel.Debug);

                // 録画冗長管理用テーブル
                _HlsChkIPAPortList = new Dictionary<int, string>();
                _HlsChkRecStatusList = new Dictionary<string, int>();
                _MainRecorderList = new Dictionary<string, int>();
                _RecRddHistoryTable = new DataTable();
                _RecRddHistoryTable.Columns.Add("UnitID", typeof(short));
                _RecRddHistoryTable.Columns.Add("RecType", typeof(short));
                _RecRddHistoryTable.Columns.Add("RecIDLID", typeof(string));
                _RecRddHistoryTable.Columns.Add("LinkedLID", typeof(string));
                _RecRddHistoryTable.Columns.Add("StartTime", typeof(DateTime));
                _RecRddHistoryTable.Columns.Add("EndTime", typeof(DateTime));
                _RecRddHistoryTable.Columns.Add("MainIPA", typeof(string));
                _RecRddHistoryTable.Columns.Add("MainPort", typeof(string));
                _RecRddHistoryTable.Columns.Add("MainUsername", typeof(string));
                _RecRddHistoryTable.Columns.Add("MainPassword", typeof(string));
                _RecRddHistoryTable.Columns.Add("BackupIPA", typeof(string));
                _RecRddHistoryTable.Columns.Add("BackupPort", typeof(string));
                _RecRddHistoryTable.Columns.Add("BackupUsername", typeof(string));
                _RecRddHistoryTable.Columns.Add("BackupPassword", typeof(string));
                _RecRddStatusTable = new DataTable();
                _RecRddStatusTable.Columns.Add("UnitID", typeof(short));
                _RecRddStatusTable.Columns.Add("LogicalID", typeof(string));
                _RecRddStatusTable.Columns.Add("RedundantStatus", typeof(short));
                _RecRddStatusTable.Columns.Add("MainIPA", typeof(string));
                _RecRddStatusTable.Columns.Add("MainPort", typeof(string));
                _RecRddStatusTable.Columns.Add("BackupID", typeof(string));
                _RecRddStatusTable.Columns.Add("BackupIPA", typeof(string));
                _RecRddStatusTable.Columns.Add("BackupPort", typeof(string));
                _RecRddPlaybackList = new List<ClsPlaybackList>();
                // One playback entry per view, each with the range DateTime.MinValue to
                // DateTime.MaxValue, so by default no time is outside it.
                for (int i = 0; i < MAX_COUNT_VIEW; i++)
                {
                    ClsPlaybackList playbackItem = new ClsPlaybackList();
                    playbackItem.fromDateTime = DateTime.MinValue;
                    playbackItem.toDateTime = DateTime.MaxValue;
                    _RecRddPlaybackList.Add(playbackItem);
                }

                // 通信チャネル生成
                mc = new ASM970.monitor.RemoteTransObject.ClsClient();
                mc.MonitorWindowNumber = MonitorWindowNumber;
                mc.make_client_channel();
                string[] cmdArgs = Environment.GetCommandLineArgs();
                // With exactly one argument, cmdArgs[1] is the same value already parsed as the
                // window number.
                if (cmdArgs.Length > 1)
                {
                    ms_Setup(cmdArgs[1]);
                }
                cmdArgs = null;

                // 画面生成
                UserViewCtrls = new List<ImageWindow.UserView>();
                // Each view is named UserView1 to UserView16 for display, while viewNum keeps the
                // zero-based index used by the per-view arrays and NowSelectViewNum.
                for (int i = 0; i < MAX_COUNT_VIEW; i++)
                {
                    UserView view = new UserView(MonitorWindowNumber);
                    view.Name = "UserView" + (i + 1).ToString();
                    view.viewNum = i;
                    // Handlers are attached before the view joins MonitorGrid, so no event from
                    // the view can fire unhandled.
                    view.MyOnError += FrmMonitor_MyOnError;
                    view.MyUserViewClicked += FrmMonitor_MyUserViewClicked;
                    view.MyUserViewRButtonClicked += FrmMonitor_MyUserViewRButtonClicked;
                    view.MyUserDblClicked += FrmMonitor_MyUserViewDblClicked;
                    view.OnInforBarClick += FrmMonitor_OnInforBarClick;
                    view.OnStopLive += FrmMonitor_OnStopLive;
                    view.MyUserViewPlayStatus += View_MyUserViewPlayStatus;
                    view.MyUserRecordStates += View_MyUserRecordStates;
                    view.MyPopupMenu += View_MyPopupMenuEvent;
                    view.MyUserViewMouseWheel += FrmMonitor_MyUserViewMouseWheel;
                    view.MyPlayStatusConfirm += View_MyPlayStatusConfirm;
                    view.MyDragZoom += View_MyDragZoom;
                    view.FaceTrackingEndEvent += View_FaceTrackingEndEvent;
                    view.FaceThumbOperateEventHandler += View_FaceThumbOperateEventHandler;
                    view.MyUserViewImageRefresh += FrmMonitor_MyUserViewImageRefresh;
                    view.VerticalAlignment = VerticalAlignment.Top;
                    view.HorizontalAlignment = HorizontalAlignment.Left;
                    view.SettingDisp = false;
                    view.DispCH = DEFAULT_DISP_CH;
                    view.ConnectFlg = false;
                    view.BeforeConnectFlg = false;
                    view.m_CultureName = m_CultureName;
                    view.m_DayFormat = m_DayFormat;
                    view.m_TimeFormat = m_TimeFormat;
                    view.osdFontSize = 20;
                    // MonitorGrid has not been laid out yet, so ActualWidth and ActualHeight are
                    // still zero; the real sizes come from the layout code later.
                    view.Width = MonitorGrid.ActualWidth;
                    view.Height = MonitorGrid.ActualHeight;
                    view.evPlayLive += ASR500_PlayLive;
                    view.evPlayControl += ASR500_PlayControl;
                    view.evMonitorInfoUpdate += ASR500_MonitorInfoUpdate;
                    view.evGetPicturePosition += ASR500_GetPicturePosition;
                    view.evSaveImage += ASR500_SaveImage;
                    view.evClearImage += ASR500_ClearImage;
                    view.evCheckMonitorInfoRegistered += ASR500_CheckMonitorInfoRegistered;
                    view.evMute += ASR500_Mute;
                    UserViewCtrls.Add(view);
                    MonitorGrid.Children.Add(view);
                }
                ASR500MultiLiveCtrls = new Dictionary<string, ASM970.Lib.EvApi.UserEvAPI>();
                // The foreach casts every child of MonitorGrid to UserView, so this loop relies on
                // the grid holding only the views added just above.
                foreach (UserView gridView in MonitorGrid.Children)
                {
                    gridView.setPSAPIInstance();
                }

                // Registry settings are read after the views exist and before the server is
                // started and the start notice is sent.
                readRegistFirst();
                opeStartServer();

                // 起動通知
                ASM970.Lib.RemoteTransObject.EventObj startEvent = new ASM970.Lib.RemoteTransObject.EventObj();
                startEvent.EventNo = 0;
                startEvent.FunctionNo = 0;
                startEvent.MonitorWindowNumber = MonitorWindowNumber;
                bool sendResult = mc.sendmessage(startEvent);
                if (!sendResult)
                {
                    OutputLog.OutputLog("Monitor_Start_Error", ASM970.Lib.WriteLog.LogLevel.Error);
                    Environment.Exit(-1);
                }
                startEvent = null;

                // The timers start only after the start notice has gone out; RestartPlayLiveTimer
                // is started only if a positive interval created it.
                RetryTimer.Start();
                chkMonStatusTimer.Start();
                if (RestartPlayLiveTimer != null)
                {
                    RestartPlayLiveTimer.Start();
                }
                new PlaybackController();
            }
            catch (Exception ex)
            {
                // Any exception while building the window is logged by message only, and the
                // process then ends with exit code -1.
                OutputLog.OutputLog(ex.Message, ASM970.Lib.WriteLog.LogLevel.Error);
                Environment.Exit(-1);
            }
            // Runs after the try block, so an exception here is not caught by the handler above.
            GetOSVersion();
        }


        #region イベント処理
        /// <summary>
        /// フィッシュアイ補正コントロール終了イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ClosingFisheyeControl(object sender, EventArgs e)
        {
            // Unsubscribes all three handlers and then drops the reference, so
            // FisheyeControlErrorOccurred and later code can test fisheyeControl for null.
            Trace.WriteLine("[EVENT]### ClosingFisheyeControl:");
            fisheyeControl.ClosingFisheyeControl -= ClosingFisheyeControl;
            fisheyeControl.CropPosChange -= FisheyeControlCropPosChange;
            fisheyeControl.ErrorOccurred -= FisheyeControlErrorOccurred;
            fisheyeControl = null;
        }

        /// <summary>
        /// フィッシュアイ位置が変更された
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FisheyeControlCropPosChange(object sender, EventArgs e)
        {
            // Does nothing while no view is selected (NowSelectViewNum is -1). Otherwise it gets
            // the stored crop settings for the selected view's camera and channel, or defaults.
            Trace.WriteLine("[EVENT]### FisheyeControlCropPosChange:");
            if (0 <= NowSelectViewNum)
            {
                string key = UserViewCtrls[NowSelectViewNum].IPAddr + " " + UserViewCtrls[NowSelectViewNum].DispCH.ToString();
                ImageCorrectCropInfo tInfo;
                if (FisheyeCropInfo.ContainsKey(key))
                {
                    tInfo = FisheyeCropInfo[key];
                }
                else
                {
                    tInfo = FisheyeCropInfoDefaultValue();
                }
                // The view's current image resolution replaces the stored width or height only
                // when the call returns 0 and the value is above zero, so a zero reading keeps the
                // earlier size.
                int tRet = UserViewCtrls[NowSelectViewNum].GetImageResolution;
                if (tRet == 0)
                {
                    var imageResolutionWidth = UserViewCtrls[NowSelectViewNum].ImageResolutionWidth;
                    var imageResolutionHeight = UserViewCtrls[NowSelectViewNum].ImageResolutionHeight;
                    if (0 < imageResolutionWidth)
                    {
                        tInfo.ImageWidth = imageResolutionWidth;
                    }
                    if (0 < imageResolutionHeight)
                    {
                        tInfo.ImageHeight = imageResolutionHeight;
                    }
                }
                int tCropWidth = 0, tCropHeight = 0;
                // The crop size is applied only if it could be computed, here and to the other
                // matching views below.
                tRet = GetFisheyeCropSize(tInfo.ImageWidth, tInfo.ImageHeight, tInfo.CropStyle, out tCropWidth, out tCropHeight);
                if (tRet == 0)
                {
                    UserViewCtrls[NowSelectViewNum].SetFCropSize(tCropWidth, tCropHeight, tInfo.ImageWidth, tInfo.ImageHeight);
                }
                // Each of the four crop areas is read from the fisheye control into tInfo and then
                // applied to the selected view with the same image size.
                fisheyeControl.GetCropPos(1, out tInfo.Area1.xPos, out tInfo.Area1.yPos, tInfo.ImageWidth, tInfo.ImageHeight);
                UserViewCtrls[NowSelectViewNum].SetFCropPos(1, tInfo.Area1.xPos, tInfo.Area1.yPos, tInfo.ImageWidth, tInfo.ImageHeight);
                fisheyeControl.GetCropPos(2, out tInfo.Area2.xPos, out tInfo.Area2.yPos, tInfo.ImageWidth, tInfo.ImageHeight);
                UserViewCtrls[NowSelectViewNum].SetFCropPos(2, tInfo.Area2.xPos, tInfo.Area2.yPos, tInfo.ImageWidth, tInfo.ImageHeight);
                fisheyeControl.GetCropPos(3, out tInfo.Area3.xPos, out tInfo.Area3.yPos, tInfo.ImageWidth, tInfo.ImageHeight);
                UserViewCtrls[NowSelectViewNum].SetFCropPos(3, tInfo.Area3.xPos, tInfo.Area3.yPos, tInfo.ImageWidth, tInfo.ImageHeight);
                fisheyeControl.GetCropPos(4, out tInfo.Area4.xPos, out tInfo.Area4.yPos, tInfo.ImageWidth, tInfo.ImageHeight);
                UserViewCtrls[NowSelectViewNum].SetFCropPos(4, tInfo.Area4.xPos, tInfo.Area4.yPos, tInfo.ImageWidth, tInfo.ImageHeight);

                // tInfo is written back because it may be a fresh default, and
                // ImageCorrectCropInfo is a struct.
                FisheyeCropInfo[key] = tInfo;

                // Every other view showing the same camera and channel, and currently visible,
                // gets the same crop size (only if it was computed) and all four positions, so the
                // same camera looks the same in every view.
                foreach (UserView ctrl in UserViewCtrls)
                {
                    if (ctrl.viewNum != NowSelectViewNum)
                    {
                        string cKey = ctrl.IPAddr + " " + ctrl.DispCH.ToString();
                        if (cKey.Equals(key) && ctrl.IsVisible)
                        {
                            if (tRet == 0)
                            {
                                ctrl.SetFCropSize(tCropWidth, tCropHeight, tInfo.ImageWidth, tInfo.ImageHeight);
                            }
                            ctrl.SetFCropPos(1, tInfo.Area1.xPos, tInfo.Area1.yPos, tInfo.ImageWidth, tInfo.ImageHeight);
                            ctrl.SetFCropPos(2, tInfo.Area2.xPos, tInfo.Area2.yPos, tInfo.ImageWidth, tInfo.ImageHeight);
                            ctrl.SetFCropPos(3, tInfo.Area3.xPos, tInfo.Area3.yPos, tInfo.ImageWidth, tInfo.ImageHeight);
                            ctrl.SetFCropPos(4, tInfo.Area4.xPos, tInfo.Area4.yPos, tInfo.ImageWidth, tInfo.ImageHeight);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// エラー発生
        /// </summary>
        /// <param name="sender"></param>
        private void FisheyeControlErrorOccurred(object sender, EventArgs e)
        {
            // Shows a modal stop dialog set topmost; the code after ShowDialog runs only once the
            // user closes it.
            Trace.WriteLine("[EVENT]### FisheyeControlErrorOccurred");

            msgDialog wdlg = new msgDialog(iconSelect.MB_ICONSTOP, null, ASM970.monitor.Properties.Resources.msg5156, null, ASM970.monitor.ImageWindow.Properties.Resources.FisheyeControlErrorMessage);
            wdlg.Topmost = true;
            wdlg.ShowDialog();
            wdlg = null;
            // The control may already have been released by ClosingFisheyeControl, so it is checked
            // before Close is called.
            if (fisheyeControl != null)
            {
                fisheyeControl.Close();
            }
        }
        #endregion
    }
}
