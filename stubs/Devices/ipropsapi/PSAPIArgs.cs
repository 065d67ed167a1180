// Stand-in for the PS-API camera/recorder decoder SDK (vendor): its event arguments and codes.
using System;

namespace ASM970.Lib.ipropsapi
{
    /// <summary>再生状態の通知(PSAPIPlayer.STATUS_*: -1 異常, 0 停止, 1 一時停止, 2 再生, 3 ライブ)</summary>
    public class OnStatusArgs : EventArgs
    {
        public OnStatusArgs(int status)
        {
            this.status = status;
        }

        public int status { get; }
    }

    /// <summary>録画状態の通知</summary>
    public class OnRecordStatusArg : EventArgs
    {
        public OnRecordStatusArg(int recType, string timeDate, string nextRecTime)
        {
            this.recType = recType;
            this.timeDate = timeDate;
            this.nextRecTime = nextRecTime;
        }

        /// <summary>PlayBackControl.REC_MODE_*</summary>
        public int recType { get; }
        /// <summary>再生位置 yyyy/MM/dd HH:mm:ss</summary>
        public string timeDate { get; }
        /// <summary>次の録画開始日時(空 = なし)</summary>
        public string nextRecTime { get; }
    }

    /// <summary>非同期エラーの通知</summary>
    public class OnErrorArgs : EventArgs
    {
        public OnErrorArgs(int errorCode, string message)
        {
            ErrorCode = errorCode;
            Message = message;
        }

        public int ErrorCode { get; }
        public string Message { get; }
    }

    /// <summary>録画モードと再生速度のコード</summary>
    public static class PlayBackControl
    {
        /// <summary>録画なし</summary>
        public const int REC_MODE_NO_REC = 0;
        /// <summary>リアルタイム録画</summary>
        public const int REC_MODE_REALTIME = 1;
        /// <summary>速度指定なし(位置だけ変える)</summary>
        public const int REC_SPEED_STOP = 0;
    }
}
