// Stand-in for the ASR500 recorder control SDK (UserEvAPI); no device protocol.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace ASM970.Lib.EvApi
{
    /// <summary>
    /// ASR500 マルチライブ制御。ウィンドウハンドルごとのモニター情報と接続・ライブ状態だけを保持する。
    /// </summary>
    public class UserEvAPI : Control
    {
        /// <summary>エラーコード: 未接続</summary>
        private const int ERR_NOT_OPENED = -1;
        /// <summary>エラーコード: 接続失敗</summary>
        private const int ERR_OPEN = -2;

        /// <summary>モニター(表示ウィンドウ)情報</summary>
        public class MonitorInfo
        {
            public IntPtr WindowHandle { get; set; }
            public uint CameraID { get; set; }
            public uint CameraIndex { get; set; }
        }

        /// <summary>割り込み制御(ミュート)</summary>
        public enum INTERRUPT_CONTROL
        {
            ON = 1,
        }

        private readonly List<MonitorInfo> monitors = new List<MonitorInfo>();
        private bool opened;
        private bool live;

        public string IPAddr { get; set; }
        public ushort Port { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        public event EventHandler<ErrorArgs> evError;
        public event EventHandler<PSAPIPlayStatusArgs> evPSAPIPlayStatus;

        /// <summary>1 = evError を通知する</summary>
        public int ErrorEnable { get; set; }
        /// <summary>1 = evPSAPIPlayStatus を通知する</summary>
        public int PSAPIPlayStatusEnable { get; set; }

        public int AudioRcvEnable { get; set; }
        /// <summary>1 = ミュート(INTERRUPT_CONTROL.ON)</summary>
        public int Mute { get; set; }
        public int FastLiveMode { get; set; }

        /// <summary>再生状態 (1 = ライブ中, 0 = 停止)</summary>
        public int PSAPIPlayStatus
        {
            get { return live ? 1 : 0; }
        }

        /// <summary>接続する。アドレスが無ければ接続失敗。</summary>
        public void Open()
        {
            if (opened)
            {
                return;
            }
            if (string.IsNullOrEmpty(IPAddr))
            {
                RaiseError(ERR_OPEN, "Open failed");
                return;
            }
            opened = true;
        }

        public bool IsOpened()
        {
            return opened;
        }

        /// <summary>切断する。ライブ中なら停止する。</summary>
        public void Close()
        {
            SetLive(false);
            opened = false;
        }

        /// <summary>カメラID(1～)をインデックス(0～)に変換する。ID 0 は -1。</summary>
        public int CameraID2Index(uint cameraID)
        {
            return (int)cameraID - 1;
        }

        /// <summary>モニターを登録する(登録済みならカメラを差し替える)。ライブ中ならそのモニターも表示を始める。</summary>
        public void AddMonitorInfo(IntPtr hwnd, uint cameraIndex)
        {
            MonitorInfo info = monitors.Find(m => m.WindowHandle == hwnd);
            if (info == null)
            {
                info = new MonitorInfo { WindowHandle = hwnd };
                monitors.Add(info);
            }
            info.CameraIndex = cameraIndex;
            info.CameraID = cameraIndex + 1;
            if (live)
            {
                RaisePlayStatus(info);
            }
        }

        public void DelMonitorInfo(IntPtr hwnd)
        {
            monitors.RemoveAll(m => m.WindowHandle == hwnd);
        }

        /// <summary>以降の画像操作の対象ウィンドウを選ぶ(画像は無地なので、対象は覚えない)。</summary>
        public void SetCurrentMonitor(IntPtr hwnd)
        {
        }

        public int GetMonitorInfoNum()
        {
            return monitors.Count;
        }

        public MonitorInfo GetMonitorInfo(int index)
        {
            return monitors[index];
        }

        /// <summary>登録済みの全モニターでライブを開始する。</summary>
        public int StartMultiLive()
        {
            if (!CheckOpened())
            {
                return ERR_NOT_OPENED;
            }
            SetLive(true);
            return 0;
        }

        /// <summary>音声を受けるモニターを選ぶ(音声は無いので、何もしない)。</summary>
        public void MultiAudioRcvEnable(IntPtr hwnd)
        {
        }

        /// <summary>カレントモニターの画像位置を取得する。</summary>
        public int GetPicturePosition()
        {
            return CheckOpened() ? 0 : ERR_NOT_OPENED;
        }

        /// <summary>カレントモニターの画像を保存する(無地の画像)。</summary>
        public int SaveImage(string path)
        {
            if (!CheckOpened())
            {
                return ERR_NOT_OPENED;
            }
            string ext = Path.GetExtension(path).ToLowerInvariant();
            using (Bitmap bmp = new Bitmap(320, 240))
            {
                bmp.Save(path, (ext == ".jpg" || ext == ".jpeg") ? ImageFormat.Jpeg : ImageFormat.Bmp);
            }
            return 0;
        }

        public void ClearImage()
        {
        }

        /// <summary>EX_REALTIMEVIEWING でライブ開始、LIVE でライブ停止。</summary>
        public int PlayControl(PLAY_COMMAND cmd, int speed)
        {
            if (!CheckOpened())
            {
                return ERR_NOT_OPENED;
            }
            SetLive(cmd == PLAY_COMMAND.EX_REALTIMEVIEWING);
            return 0;
        }

        private bool CheckOpened()
        {
            if (!opened)
            {
                RaiseError(ERR_NOT_OPENED, "Not opened");
            }
            return opened;
        }

        private void SetLive(bool on)
        {
            if (live == on)
            {
                return;
            }
            live = on;
            foreach (MonitorInfo info in monitors.ToArray())
            {
                RaisePlayStatus(info);
            }
        }

        private void RaisePlayStatus(MonitorInfo info)
        {
            if (PSAPIPlayStatusEnable == 1)
            {
                if (evPSAPIPlayStatus != null) evPSAPIPlayStatus(this, new PSAPIPlayStatusArgs(info.CameraIndex));
            }
        }

        private void RaiseError(int code, string description)
        {
            if (ErrorEnable == 1)
            {
                if (evError != null) evError(this, new ErrorArgs(code, description, new uint[0]));
            }
        }
    }
}
