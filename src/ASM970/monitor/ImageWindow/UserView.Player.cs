/*
 * Drives the PSAPIPlayer decoder for one view: connection, live and recorded playback, trick play,
 * snapshots, audio send and the on-screen time. Opening, connecting and starting playback first
 * copy the view's address, credentials and stream format into the player, and negative results are
 * packed with a method number. Decoder notifications are posted to the dispatcher, where frames
 * are shown and events are raised only while their enable flags are 1. During ASR500 live the view
 * shows its host panel and uses ev* events to ask the window for control, status and snapshots.
 * setPSAPIInstance must run before any other method here.
 */
using System;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ASM970.Lib.EvApi;
using ASM970.Lib.ipropsapi;
using ASM970.Lib.RemoteTransObject;

namespace ASM970.monitor.ImageWindow
{
    /// <summary>
    /// デコーダ(PS-API)の操作。ASR500 のライブはウィンドウが持つ UserEvAPI に任せる。
    /// </summary>
    public partial class UserView
    {
        // エラーの戻り値は「メソッド番号 × 10^7 + エラーコード」
        private const int METHOD_PLAYCONTROL = 1;
        /// <summary>
        /// With METHOD_OPEN (2), a decoder result of -5 is returned as -20000005; non-negative
        /// results pass through unchanged.
        /// </summary>
        private const int METHOD_OPEN = 2;
        private const int METHOD_CONNECT = 3;
        private const int METHOD_PLAYLIVE = 4;
        private const int METHOD_PLAY = 5;
        private const int METHOD_AUDIOSEND = 43;
        /// <summary>エラー通知の機能番号(CGI受信エラーと同じ)</summary>
        private const int FUNC_ERROR = 2;
        /// <summary>PlayControl: ライブ停止</summary>
        private const int CMD_STOP_LIVE = 1;
        /// <summary>
        /// Formatted with the invariant culture, so the separators stay '/' and ':' whatever the
        /// user's culture.
        /// </summary>
        private const string FrameTimeFormat = "yyyy/MM/dd HH:mm:ss";
        /// <summary>
        /// Indexed by the FORMAT_TYPE day values 0 to 4, in this order.
        /// </summary>
        private static readonly string[] DayFormats = { "dd/MM/yyyy", "dd/MMM/yyyy", "MM/dd/yyyy", "MMM/dd/yyyy", "yyyy/MM/dd" };

        private readonly BackgroundWorker bgw = new BackgroundWorker();
        private PSAPIPlayer player;
        private string model;
        /// <summary>
        /// True while ASR500 live is shown through the host panel; PlayLive sets it and StopAsrLive
        /// clears it.
        /// </summary>
        private bool asrLive;

        /// <summary>デコーダを作る</summary>
        public void setPSAPIInstance()
        {
            player = new PSAPIPlayer();
            // The status and record handlers below post their work to the dispatcher themselves.
            player.OnStatus += Player_OnStatus;
            player.OnRecordStatus += Player_OnRecordStatus;
            // 通知が届くまでに開き直して再生していれば、古いエラーは上げない
            player.OnError += (s, e) => Dispatcher.BeginInvoke(new Action(() =>
            {
                if (player.Status == PSAPIPlayer.STATUS_ERROR)
                {
                    RaiseError(e.ErrorCode, e.Message);
                }
            }));
        }

        public void Dispose()
        {
            // Stops both timers so that no tick reaches a disposed player.
            playTimer.Stop();
            confirmTimer.Stop();
            // The null check covers a view whose decoder was never created.
            player?.Dispose();
            asrHost.Dispose();
        }

        #region 接続
        /// <summary>レコーダとの接続を開き UID(1 以上)を返す</summary>
        public int Open()
        {
            ApplyTarget();
            // A positive UID passes through Pack unchanged; failures come back negative.
            return Pack(METHOD_OPEN, player.Open());
        }

        /// <summary>録画再生用に、設定済みの接続先への接続を開く(0 以上 = 正常)</summary>
        public int OpenAny()
        {
            // Same as Open, including its ApplyTarget step.
            return Open();
        }

        /// <summary>他の画面が開いた接続に加わる</summary>
        public int Connect(int uid)
        {
            ApplyTarget();
            return Pack(METHOD_CONNECT, player.Connect(uid));
        }

        /// <summary>接続を閉じる(共有している画面の分も)</summary>
        public void Close()
        {
            if (DeviceType == DEVICE_TYPE_ASR500)
            {
                // The window's ASR500 live is stopped before the decoder connection is closed.
                StopAsrLive(VideoSpeedDef.SPEED_NORMAL);
            }
            player.Close();
        }

        /// <summary>共有している接続から、この画面の分だけ外れる</summary>
        public void DisConnect()
        {
            player.DisConnect();
        }

        public int PlayLive(int ch, int opt)
        {
            if (DeviceType == DEVICE_TYPE_ASR500)
            {
                // ASR500 live does not use the decoder. The window is asked through evPlayLive,
                // and OK is returned at once whatever the window does.
                asrLive = true;
                asrHost.Visibility = Visibility.Visible;
                if (evPlayLive != null) evPlayLive(this, EventArgs.Empty);
                return (int)MpegDll.MPEG_ERR_OK;
            }
            ApplyTarget();
            // On success Started arms OnImageRefreshEnable, so the first status notification
            // afterwards raises MyUserViewImageRefresh.
            return Started(METHOD_PLAYLIVE, player.PlayLive(ch));
        }

        /// <summary>録画再生。startTime は "yyyy/MM/ddUHH:mm:ss"(UTC)か "yyyy/MM/dd HH:mm:ss"、null は機器の既定。</summary>
        public int Play(int ch, string startTime, int opt)
        {
            DateTime t = default(DateTime);
            // A null start time skips parsing and passes null, so the device chooses the start. An
            // unparsable time returns METHOD_PLAY's packed parameter error without calling the
            // decoder.
            if (startTime != null && !TryParseTime(startTime, out t))
            {
                return Pack(METHOD_PLAY, PSAPIPlayer.ERR_PARAMETER);
            }
            ApplyTarget();
            return Started(METHOD_PLAY, player.Play(ch, startTime == null ? (DateTime?)null : t));
        }

        /// <summary>
        /// cmd: 0 再生停止, 1 ライブ停止, 2 逆再生, 3 一時停止, 4 順再生(speed), 5 逆再生(speed),
        /// 6 コマ送り, 7 コマ戻し, 8 早送り, 9 早戻し。0 = 正常。
        /// </summary>
        public int PlayControl(int cmd, int speed, int opt)
        {
            if (asrLive)
            {
                // During ASR500 live only stop live has an effect; every other command returns OK
                // without doing anything.
                if (cmd == CMD_STOP_LIVE)
                {
                    StopAsrLive(speed);
                }
                return (int)MpegDll.MPEG_ERR_OK;
            }
            int ret;
            switch (cmd)
            {
                // Commands 0 and 1 both stop. Because 1 shares its value with VideoStatus.PLAY,
                // cmd 1 never means play here.
                case (int)VideoStatus.PREVIEW:
                case CMD_STOP_LIVE:
                    ret = player.Stop();
                    break;
                case (int)VideoStatus.HOLD:
                    ret = player.Pause();
                    break;
                // Forward commands 4 and 8 and reverse commands 2, 5 and 9 differ only in
                // direction; the speed argument sets the rate.
                case (int)VideoStatus.FF:
                case (int)VideoStatus.FF_FAST:
                    ret = player.SetSpeed(speed, false);
                    break;
                case (int)VideoStatus.REWSTEP:
                case (int)VideoStatus.REW:
                case (int)VideoStatus.REW_FAST:
                    ret = player.SetSpeed(speed, true);
                    break;
                case (int)VideoStatus.NEXTFRAME:
                    ret = player.Step(true);
                    break;
                case (int)VideoStatus.PREVFRAME:
                    ret = player.Step(false);
                    break;
                default:
                    // Unknown command numbers return the packed parameter error.
                    ret = PSAPIPlayer.ERR_PARAMETER;
                    break;
            }
            return Pack(METHOD_PLAYCONTROL, ret);
        }

        /// <summary>指定日時(DateTime.TryParse できる文字列)へ移動して再生を続ける。REC_SPEED_STOP は速度を変えない。</summary>
        public int PlayControlByTime(string dateTime, int speed)
        {
            DateTime t;
            if (!TryParseTime(dateTime, out t))
            {
                return Pack(METHOD_PLAYCONTROL, PSAPIPlayer.ERR_PARAMETER);
            }
            int ret = player.Seek(t);
            // The speed is set only when the seek succeeded and speed is not REC_SPEED_STOP; with
            // REC_SPEED_STOP the current speed is kept.
            if (ret == PSAPIPlayer.ERR_OK && speed != PlayBackControl.REC_SPEED_STOP)
            {
                ret = player.SetSpeed(speed, false);
            }
            return Pack(METHOD_PLAYCONTROL, ret);
        }

        /// <summary>同期の時刻合わせのための一時停止(再生状態は通知しない)</summary>
        public void MultiSyncPause()
        {
            player.Pause(false);
        }

        /// <summary>同期再生の時刻合わせ(time は "yyyy/MM/ddUHH:mm:ss")</summary>
        public void MultiSyncTime(string time, int opt)
        {
            DateTime t;
            // An unparsable time is ignored, and the result of the seek is discarded.
            if (TryParseTime(time, out t))
            {
                player.Seek(t);
            }
        }

        /// <summary>再生状態(-1 = 映像が取れていない)</summary>
        public int GetPlayStatus
        {
            get
            {
                if (!asrLive)
                {
                    return player.Status;
                }
                // During ASR500 live the window is asked for fresh state, which is mapped to LIVE
                // or ERROR.
                return AsrPlayStatus();
            }
        }

        /// <summary>機器が実際に設定した再生速度</summary>
        public int GetPlaySpeed
        {
            get { return player.Speed; }
        }

        /// <summary>表示中の画像の時刻 "yyyy/MM/dd HH:mm:ss"(ASR500 は UTC、画像が無ければ空)</summary>
        public string GetFrameTime
        {
            // Empty when there is no picture; ASR500 positions are converted to UTC before
            // formatting.
            get { return player.HasPicture ? (DeviceType == DEVICE_TYPE_ASR500 ? player.Position.ToUniversalTime() : player.Position).ToString(FrameTimeFormat, CultureInfo.InvariantCulture) : ""; }
        }

        public DateTime GetFrameTimeForSync(out bool isBackup)
        {
            isBackup = false;
            return player.Position;
        }

        /// <summary>OSD の時刻(m_DayFormat / m_TimeFormat)。画像が無ければ空。</summary>
        public string getNowTime
        {
            get
            {
                if (!player.HasPicture)
                {
                    return "";
                }
                // An out-of-range m_DayFormat falls back to index 4, yyyy/MM/dd. With m_DayFormat
                // 2 and the 12-hour setting the pattern is MM/dd/yyyy hh:mm:ss tt.
                string day = DayFormats[(m_DayFormat >= 0 && m_DayFormat < DayFormats.Length) ? m_DayFormat : FORMAT_TYPE.FORMAT_YYYYMMDD];
                string time = m_TimeFormat == FORMAT_TYPE.FORMAT_HHMMSS_12H ? " hh:mm:ss tt" : " HH:mm:ss";
                // Month names and the AM/PM marker come from this culture; an unknown
                // m_CultureName makes GetCultureInfo throw.
                CultureInfo culture = string.IsNullOrEmpty(m_CultureName) ? CultureInfo.CurrentCulture : CultureInfo.GetCultureInfo(m_CultureName);
                return player.Position.ToString(day + time, culture);
            }
        }

        /// <summary>再生時刻の表示を更新し続ける</summary>
        public void playTimerEnabled(bool on)
        {
            playTimer.IsEnabled = on;
            // The text is filled in at once rather than waiting for the first tick, and is cleared
            // when the timer is turned off.
            TimeText.Text = on ? getNowTime : "";
        }

        public void GetRecorderTime()
        {
            TimeText.Text = getNowTime;
        }

        /// <summary>少し後に再生状態を確かめて MyPlayStatusConfirm を上げる</summary>
        public void setPlayConfirmStart()
        {
            // Stop then Start restarts the interval, so repeated calls lead to a single check
            // after the last call.
            confirmTimer.Stop();
            confirmTimer.Start();
        }

        private void ConfirmTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first so the check runs only once per setPlayConfirmStart.
            confirmTimer.Stop();
            // Reports 1 only for a paused decoder; every other state, including errors, gives 0.
            if (MyPlayStatusConfirm != null) MyPlayStatusConfirm(this, player.Status == PSAPIPlayer.STATUS_PAUSE ? 1 : 0);
        }

        public bool bgwIsBusy
        {
            get { return bgw.IsBusy; }
        }

        /// <summary>機器の処理中が終わるのを待って OnStopLive を上げる(ウィンドウが ViewPSAPISet で再試行する)</summary>
        public void bgw_start()
        {
            // RunWorkerAsync throws if the worker is still running, so check bgwIsBusy first.
            bgw.RunWorkerAsync();
        }

        private void Bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            while (player.IsBusy)
            {
                // Polls every 100 ms on the worker thread until the decoder is no longer busy;
                // there is no timeout.
                Thread.Sleep(100);
            }
        }
        #endregion

        #region 画像・音声
        public void ClearImage()
        {
            Picture.Source = null;
            TimeText.Text = "";
            // For ASR500 the window is also asked to clear its own panel.
            if (DeviceType == DEVICE_TYPE_ASR500)
            {
                if (evClearImage != null) evClearImage(this, EventArgs.Empty);
            }
        }

        public void SaveJpegImage(string path)
        {
            SaveImage(path, ImageFormat.Jpeg);
        }

        public void SaveBitmapImage(string path)
        {
            SaveImage(path, ImageFormat.Bmp);
        }

        /// <summary>0 = 取得できた(ImageResolutionWidth / Height を更新)</summary>
        public int GetImageResolution
        {
            get
            {
                if (!player.HasPicture)
                {
                    // Without a picture, the previous ImageResolutionWidth and
                    // ImageResolutionHeight are kept.
                    return PSAPIPlayer.ERR_NOT_CONNECTED;
                }
                ImageResolutionWidth = player.Width;
                ImageResolutionHeight = player.Height;
                return PSAPIPlayer.ERR_OK;
            }
        }

        public int ImageResolutionWidth { get; private set; }
        public int ImageResolutionHeight { get; private set; }

        /// <summary>カメラが音声を送れるか</summary>
        public bool checkAudioRecep()
        {
            return AudioRecep == true;
        }

        /// <summary>カメラが音声を受けられるか</summary>
        public bool checkAudioTrans()
        {
            return AudioTrans == true;
        }

        /// <summary>音声送信の開始/停止(0 = 正常)</summary>
        public int AudioSend(TransmitState state)
        {
            bool on = state == TransmitState.On;
            // Turning sending on requires a camera that can receive audio; turning it off always
            // goes to the decoder.
            int ret = (on && !checkAudioTrans()) ? PSAPIPlayer.ERR_PARAMETER : player.AudioSend(on);
            return Pack(METHOD_AUDIOSEND, ret);
        }

        private void SaveImage(string path, ImageFormat format)
        {
            if (asrLive)
            {
                // During ASR500 live the window saves the picture to the given path.
                if (evSaveImage != null) evSaveImage(this, new EventArgsString(path));
            }
            else
            {
                player.SaveImage(path, format);
            }
        }

        private void ShowFrame()
        {
            // A null frame leaves the previous picture on screen.
            byte[] frame = player.GetFrame();
            if (frame != null)
            {
                // Bgr32 uses 4 bytes per pixel, hence a stride of width × 4.
                Picture.Source = BitmapSource.Create(player.Width, player.Height, 96, 96, PixelFormats.Bgr32, null, frame, player.Width * 4);
                SettingBlackDisp = SettingDisp = false;
                // Keeps the overlay 640 wide with the image's aspect ratio; 1920 by 1080 gives 640
                // × 1080 / 1920 = 360 in integer math.
                Overlay.Height = 640 * player.Height / player.Width;
                // The 4PTZ frame size depends on the overlay size, so the frame is laid out again.
                UpdateQuadFrame();
            }
        }
        #endregion

        #region デコーダ・ASR500 の通知
        private void Player_OnStatus(object sender, OnStatusArgs e)
        {
            // Runs on the dispatcher because the decoder sends notifications from another thread.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                ShowFrame();
                if (OnImageRefreshEnable == 1)
                {
                    // Cleared before raising, so the refresh event fires only once per successful
                    // start.
                    OnImageRefreshEnable = 0;
                    if (MyUserViewImageRefresh != null) MyUserViewImageRefresh(this, new NONEArgs());
                }
                if (OnPlayStatusEnable == 1)
                {
                    if (MyUserViewPlayStatus != null) MyUserViewPlayStatus(this, e);
                }
            }));
        }

        private void Player_OnRecordStatus(object sender, OnRecordStatusArg e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (OnRecordStatusEnable == 1)
                {
                    if (MyUserRecordStates != null) MyUserRecordStates(this, e);
                }
            }));
        }

        private void RaiseError(int code, string message)
        {
            // With OnErrorEnable set to 0, errors are dropped rather than queued.
            if (OnErrorEnable == 0)
            {
                return;
            }
            EventObj obj = new EventObj();
            obj.FunctionNo = FUNC_ERROR;
            obj.MonitorWindowNumber = monitorWindowNumber;
            // ErrorCode and ErrorCodeFull both carry the raw code, not the packed form.
            obj.ErrorNotice = new ClsErrorNotice { MonitorNo = viewNum, IPAddress = IPAddr, ErrorCode = code, ErrorCodeFull = code, ErrorMes = message };
            if (MyOnError != null) MyOnError(this, obj);
        }

        /// <summary>ASR500 が描画するウィンドウのハンドル</summary>
        public IntPtr GetUserControlHandle()
        {
            return asrHost.Child.Handle;
        }

        /// <summary>ASR500 のマルチライブにこの画面が登録されているか</summary>
        public bool IsASR500Visible()
        {
            // The window is asked to refresh the flag synchronously before it is read.
            if (evCheckMonitorInfoRegistered != null) evCheckMonitorInfoRegistered(this, EventArgs.Empty);
            return ASR500MultiLiveMonitorInfoRegistered;
        }

        public void ASR500_OnErrorDirectCall(object sender, ErrorArgs e)
        {
            RaiseError(e.ErrorCode, e.Description);
        }

        public void ASR500_OnPlayStatusDirectCall(object sender, PSAPIPlayStatusArgs e)
        {
            int status = AsrPlayStatus();
            if (OnPlayStatusEnable == 1)
            {
                if (MyUserViewPlayStatus != null) MyUserViewPlayStatus(this, new OnStatusArgs(status));
            }
        }

        /// <summary>ウィンドウに ASR500PlayStatus を取り直させ、デコーダの再生状態の値で返す</summary>
        private int AsrPlayStatus()
        {
            // Raised synchronously so ASR500PlayStatus is current; 1 maps to STATUS_LIVE and
            // anything else maps to STATUS_ERROR.
            if (evMonitorInfoUpdate != null) evMonitorInfoUpdate(this, EventArgs.Empty);
            return ASR500PlayStatus == 1 ? PSAPIPlayer.STATUS_LIVE : PSAPIPlayer.STATUS_ERROR;
        }

        private void StopAsrLive(int speed)
        {
            // Clears asrLive first so that later PlayControl calls go to the decoder again.
            asrLive = false;
            asrHost.Visibility = Visibility.Collapsed;
            if (evPlayControl != null) evPlayControl(this, new PlayControlArgs(PLAY_COMMAND.LIVE, speed));
        }
        #endregion

        /// <summary>接続先をデコーダに渡す</summary>
        private void ApplyTarget()
        {
            player.Address = IPAddr;
            player.Port = HttpPort;
            player.UserName = UserName;
            player.Password = Password;
            player.StreamFormat = StreamFormat;
            // Format 3 uses H264Resolution and format 1 uses MPEG4Resolution; any other value,
            // such as 0 for JPEG, uses JPEGResolution.
            player.Resolution = StreamFormat == (int)streamformat.H264 ? H264Resolution : (StreamFormat == 1 ? MPEG4Resolution : JPEGResolution);
        }

        private int Started(int method, int ret)
        {
            if (ret == PSAPIPlayer.ERR_OK)
            {
                OnImageRefreshEnable = 1;
            }
            return Pack(method, ret);
        }

        private static int Pack(int method, int ret)
        {
            // Method 5 with -2 gives -50000002; 0 and positive values such as UIDs are returned as
            // they are.
            return ret < 0 ? -method * 10000000 + ret : ret;
        }

        /// <summary>"yyyy/MM/dd HH:mm:ss"(ローカル)、または日付と時刻の間が 'U' なら UTC</summary>
        private static bool TryParseTime(string s, out DateTime t)
        {
            // Any 'U' in the string makes the whole value UTC, and every 'U' becomes a space, so
            // yyyy/MM/ddUHH:mm:ss parses like the local form. s must not be null.
            DateTimeStyles style = s.IndexOf('U') >= 0 ? DateTimeStyles.AssumeUniversal : DateTimeStyles.AssumeLocal;
            return DateTime.TryParse(s.Replace('U', ' '), CultureInfo.InvariantCulture, style, out t);
        }
    }
}
