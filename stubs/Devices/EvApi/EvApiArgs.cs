// Stand-in for the ASR500 recorder control SDK (UserEvAPI); no device protocol.
using System;

namespace ASM970.Lib.EvApi
{
    /// <summary>再生制御コマンド</summary>
    public enum PLAY_COMMAND
    {
        /// <summary>ライブ表示(開始)</summary>
        EX_REALTIMEVIEWING = 0,
        /// <summary>ライブ停止</summary>
        LIVE,
    }

    /// <summary>エラー詳細</summary>
    public class ErrorDetail
    {
        /// <summary>対象カメラID (空、または {0} = 全カメラ)</summary>
        public uint[] CameraID { get; }

        public ErrorDetail(uint[] cameraID)
        {
            CameraID = cameraID;
        }
    }

    /// <summary>evError の引数</summary>
    public class ErrorArgs : EventArgs
    {
        public int ErrorCode { get; }
        public string Description { get; }
        public ErrorDetail Detail { get; }

        public ErrorArgs(int errorCode, string description, uint[] cameraID)
        {
            ErrorCode = errorCode;
            Description = description;
            Detail = new ErrorDetail(cameraID);
        }
    }

    /// <summary>evPSAPIPlayStatus の引数</summary>
    public class PSAPIPlayStatusArgs : EventArgs
    {
        /// <summary>再生状態が変わったカメラのインデックス</summary>
        public uint CameraIndex { get; }

        public PSAPIPlayStatusArgs(uint cameraIndex)
        {
            CameraIndex = cameraIndex;
        }
    }

    /// <summary>再生制御要求 (UserView.evPlayControl) の引数</summary>
    public class PlayControlArgs : EventArgs
    {
        public PLAY_COMMAND CommandB { get; }
        public int Speed { get; }

        public PlayControlArgs(PLAY_COMMAND commandB, int speed)
        {
            CommandB = commandB;
            Speed = speed;
        }
    }
}
