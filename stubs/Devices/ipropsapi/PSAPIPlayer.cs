// Stand-in for the PS-API camera/recorder decoder SDK (vendor); no device protocol.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Threading;

namespace ASM970.Lib.ipropsapi
{
    /// <summary>
    /// 1 画面分のデコーダ。機器とは通信せず、接続・ライブ・再生の状態を持ち、
    /// 機器と同じように状態を通知し、無地(黒)の画像を返す。
    /// </summary>
    public class PSAPIPlayer : IDisposable
    {
        public const int ERR_OK = 0;
        /// <summary>未接続、または再生していない</summary>
        public const int ERR_NOT_CONNECTED = -1001;
        /// <summary>パラメータ不正(接続先なし、不正な時刻)</summary>
        public const int ERR_PARAMETER = -1002;
        /// <summary>処理中(接続中)</summary>
        public const int ERR_BUSY = -1003;
        /// <summary>コネクションが閉じられた</summary>
        public const int ERR_CLOSED = -1010;

        public const int STATUS_ERROR = -1;
        /// <summary>停止(配信が終わった)</summary>
        public const int STATUS_STOP = 0;
        public const int STATUS_PAUSE = 1;
        public const int STATUS_PLAY = 2;
        public const int STATUS_LIVE = 3;
        public const int STATUS_CONNECTING = 4;

        private const int CONNECT_MS = 300;
        private const int POLL_MS = 500;
        private const string TimeFormat = "yyyy/MM/dd HH:mm:ss";
        private static readonly int[] Speeds = { 1, 2, 4, 8, 16, 32 };

        /// <summary>機器とのコネクション(Uid 0 = カメラ直結、共有しない)</summary>
        private class Connection
        {
            public int Uid;
            public readonly List<PSAPIPlayer> Users = new List<PSAPIPlayer>();
        }

        private static readonly object Gate = new object();
        private static readonly Dictionary<int, Connection> connections = new Dictionary<int, Connection>();
        private static int lastUid;

        private readonly Timer timer;
        private Connection conn;
        private int status = STATUS_STOP;
        private int target;
        private DateTime pos;
        private DateTime posAt;
        private int speed = 1;
        private bool reverse;

        public PSAPIPlayer()
        {
            timer = new Timer(OnTimer);
        }

        public event EventHandler<OnStatusArgs> OnStatus;
        /// <summary>録画の区切りに着いた(録画は現在時刻まで切れ目なく続くので、終わりに着いた時だけ)</summary>
        public event EventHandler<OnRecordStatusArg> OnRecordStatus;
        public event EventHandler<OnErrorArgs> OnError;

        public string Address { get; set; }
        public int Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        /// <summary>0 JPEG, 1 MPEG-4, 3 H.264(H.264 は 16:9)</summary>
        public int StreamFormat { get; set; }
        /// <summary>要求された画像の幅(0 = 640)</summary>
        public int Resolution { get; set; }
        public bool Mute { get; set; }

        /// <summary>STATUS_* の値</summary>
        public int Status
        {
            get { lock (Gate) { return status; } }
        }

        public bool IsBusy
        {
            get { return Status == STATUS_CONNECTING; }
        }

        /// <summary>画像があるか(ライブ・再生・一時停止)</summary>
        public bool HasPicture
        {
            get { int s = Status; return s == STATUS_LIVE || s == STATUS_PLAY || s == STATUS_PAUSE; }
        }

        /// <summary>実際に設定された再生速度</summary>
        public int Speed
        {
            get { lock (Gate) { return speed; } }
        }

        public int Width
        {
            get { return Resolution > 0 ? Resolution : 640; }
        }

        public int Height
        {
            get { return StreamFormat == 3 ? Width * 9 / 16 : Width * 3 / 4; }
        }

        /// <summary>表示中の画像の時刻(ライブは現在時刻、再生は再生位置)</summary>
        public DateTime Position
        {
            get { lock (Gate) { return CurrentPos(); } }
        }

        /// <summary>レコーダとのコネクションを開き、UID(1 以上)を返す。</summary>
        public int Open()
        {
            lock (Gate)
            {
                if (string.IsNullOrEmpty(Address))
                {
                    return ERR_PARAMETER;
                }
                Detach();
                Attach(new Connection { Uid = ++lastUid });
                connections[lastUid] = conn;
                return lastUid;
            }
        }

        /// <summary>他の画面が開いたコネクションに加わる。</summary>
        public int Connect(int uid)
        {
            lock (Gate)
            {
                Connection c;
                if (!connections.TryGetValue(uid, out c))
                {
                    return ERR_NOT_CONNECTED;
                }
                Detach();
                Attach(c);
                return ERR_OK;
            }
        }

        /// <summary>自分の分だけ切り離す(コネクションは残る)。</summary>
        public int DisConnect()
        {
            lock (Gate)
            {
                SetStop();
                Detach();
            }
            return ERR_OK;
        }

        /// <summary>コネクションを閉じる。共有していた他の画面は映像を失う。</summary>
        public int Close()
        {
            List<PSAPIPlayer> lost = new List<PSAPIPlayer>();
            lock (Gate)
            {
                SetStop();
                if (conn != null)
                {
                    connections.Remove(conn.Uid);
                    foreach (PSAPIPlayer p in conn.Users)
                    {
                        if (p != this && p.status != STATUS_STOP && p.status != STATUS_ERROR)
                        {
                            p.SetStop();
                            p.status = STATUS_ERROR;
                            lost.Add(p);
                        }
                        p.conn = null;
                    }
                }
            }
            foreach (PSAPIPlayer p in lost)
            {
                if (p.OnError != null) p.OnError(p, new OnErrorArgs(ERR_CLOSED, "Connection closed"));
            }
            return ERR_OK;
        }

        public int PlayLive(int ch)
        {
            return Start(STATUS_LIVE, DateTime.Now);
        }

        /// <summary>録画再生を始める。start が null なら 1 分前から。</summary>
        public int Play(int ch, DateTime? start)
        {
            return Start(STATUS_PLAY, start ?? DateTime.Now.AddMinutes(-1));
        }

        public int Stop()
        {
            lock (Gate)
            {
                if (status == STATUS_CONNECTING)
                {
                    return ERR_BUSY;
                }
                SetStop();
            }
            return ERR_OK;
        }

        /// <summary>一時停止する。notify が false なら状態を通知しない。</summary>
        public int Pause(bool notify = true)
        {
            lock (Gate)
            {
                int ret = CheckPlayback();
                if (ret != ERR_OK)
                {
                    return ret;
                }
                Freeze();
                status = STATUS_PAUSE;
                timer.Change(Timeout.Infinite, Timeout.Infinite);
            }
            if (notify)
            {
                RaiseStatus(STATUS_PAUSE);
            }
            return ERR_OK;
        }

        /// <summary>指定速度(対応する速度に切り下げ)で順方向/逆方向に再生する。</summary>
        public int SetSpeed(int requested, bool rev)
        {
            lock (Gate)
            {
                int ret = CheckPlayback();
                if (ret != ERR_OK)
                {
                    return ret;
                }
                Freeze();
                speed = 1;
                foreach (int s in Speeds)
                {
                    if (s <= requested)
                    {
                        speed = s;
                    }
                }
                reverse = rev;
                status = STATUS_PLAY;
                timer.Change(POLL_MS, POLL_MS);
            }
            RaiseStatus(STATUS_PLAY);
            return ERR_OK;
        }

        /// <summary>1 コマ(1 秒)送る/戻して一時停止する。</summary>
        public int Step(bool forward)
        {
            lock (Gate)
            {
                int ret = Pause(false);
                if (ret != ERR_OK)
                {
                    return ret;
                }
                pos = pos.AddSeconds(forward ? 1 : -1);
            }
            RaiseStatus(STATUS_PAUSE);
            return ERR_OK;
        }

        /// <summary>指定時刻へ移動し、今の速度と方向で再生を続ける。</summary>
        public int Seek(DateTime time)
        {
            lock (Gate)
            {
                int ret = CheckPlayback();
                if (ret != ERR_OK)
                {
                    return ret;
                }
                pos = time;
                posAt = DateTime.Now;
                status = STATUS_PLAY;
                timer.Change(POLL_MS, POLL_MS);
            }
            RaiseStatus(STATUS_PLAY);
            return ERR_OK;
        }

        /// <summary>音声送信(ライブ中のみ開始できる)</summary>
        public int AudioSend(bool on)
        {
            lock (Gate)
            {
                if (on && status != STATUS_LIVE)
                {
                    return ERR_NOT_CONNECTED;
                }
            }
            return ERR_OK;
        }

        /// <summary>表示中の画像(Bgr32、黒)。画像が無ければ null。</summary>
        public byte[] GetFrame()
        {
            return HasPicture ? new byte[Width * Height * 4] : null;
        }

        /// <summary>表示中の画像をファイルに保存する。</summary>
        public int SaveImage(string path, ImageFormat format)
        {
            if (!HasPicture)
            {
                return ERR_NOT_CONNECTED;
            }
            using (Bitmap bmp = new Bitmap(Width, Height, PixelFormat.Format24bppRgb))
            {
                bmp.Save(path, format);
            }
            return ERR_OK;
        }

        /// <summary>機器の現在の画像設定(魚眼の表示モードは 11 = 360°全体表示)</summary>
        public int GetDevCurrentInfo(out int imageMode, out int jpegImageType)
        {
            imageMode = 0;
            jpegImageType = 0;
            lock (Gate)
            {
                if (conn == null)
                {
                    return ERR_NOT_CONNECTED;
                }
            }
            imageMode = 11;
            return ERR_OK;
        }

        public void Dispose()
        {
            DisConnect();
            timer.Dispose();
        }

        private int Start(int to, DateTime from)
        {
            lock (Gate)
            {
                if (status == STATUS_CONNECTING)
                {
                    return ERR_BUSY;
                }
                if (conn == null)
                {
                    if (string.IsNullOrEmpty(Address))
                    {
                        return ERR_PARAMETER;
                    }
                    Attach(new Connection());
                }
                target = to;
                pos = from;
                speed = 1;
                reverse = false;
                status = STATUS_CONNECTING;
                timer.Change(CONNECT_MS, POLL_MS);
            }
            return ERR_OK;
        }

        private void OnTimer(object state)
        {
            int raised = STATUS_STOP;
            bool end = false;
            DateTime at;
            lock (Gate)
            {
                if (status != STATUS_CONNECTING && status != STATUS_PLAY)
                {
                    return;
                }
                if (status == STATUS_CONNECTING)
                {
                    status = target;
                    posAt = DateTime.Now;
                    raised = status;
                }
                else if (!reverse && CurrentPos() >= DateTime.Now)
                {
                    // 録画の終わり(現在時刻)に着いたら一時停止する
                    pos = DateTime.Now;
                    status = STATUS_PAUSE;
                    raised = status;
                    end = true;
                }
                if (status != STATUS_PLAY)
                {
                    timer.Change(Timeout.Infinite, Timeout.Infinite);
                }
                at = CurrentPos();
            }
            if (raised == STATUS_STOP)
            {
                return;
            }
            RaiseStatus(raised);
            // 録画状態は録画の切れ目でだけ通知する(録画は現在まで途切れないので、終わりの「録画なし」だけ)
            if (end)
            {
                if (OnRecordStatus != null) OnRecordStatus(this, new OnRecordStatusArg(PlayBackControl.REC_MODE_NO_REC, at.ToString(TimeFormat, CultureInfo.InvariantCulture), ""));
            }
        }

        private void Attach(Connection c)
        {
            conn = c;
            c.Users.Add(this);
        }

        private void Detach()
        {
            if (conn != null)
            {
                conn.Users.Remove(this);
                conn = null;
            }
        }

        private void SetStop()
        {
            if (status == STATUS_PLAY || status == STATUS_PAUSE)
            {
                Freeze();
            }
            // 異常は次の開始まで残す(映像が取れないままなので、ウィンドウが再接続する)
            if (status != STATUS_ERROR)
            {
                status = STATUS_STOP;
            }
            timer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        private int CheckPlayback()
        {
            if (status == STATUS_CONNECTING)
            {
                return ERR_BUSY;
            }
            return (status == STATUS_PLAY || status == STATUS_PAUSE) ? ERR_OK : ERR_NOT_CONNECTED;
        }

        private void Freeze()
        {
            pos = CurrentPos();
            posAt = DateTime.Now;
        }

        private DateTime CurrentPos()
        {
            if (status == STATUS_LIVE)
            {
                return DateTime.Now;
            }
            if (status != STATUS_PLAY)
            {
                return pos;
            }
            double sec = (DateTime.Now - posAt).TotalSeconds * speed;
            return pos.AddSeconds(reverse ? -sec : sec);
        }

        private void RaiseStatus(int s)
        {
            if (OnStatus != null) OnStatus(this, new OnStatusArgs(s));
        }
    }
}
