/*
 * Declares the screen split layouts, where each value is the number of panes and SINGLE is the
 * same as DIV_1. It also declares the recorder connection kinds used by synchronized playback, and
 * a delegate that passes per-pane connection settings keyed by int.
 */
using System.Collections.Generic;
using ASM970.monitor.ImageWindow;

namespace ASM970.monitor
{
    /// <summary>
    /// 画面分割（値は分割数）
    /// </summary>
    public enum DIV
    {
        None = 0,
        DIV_1 = 1,
        DIV_4 = 4,
        DIV_7 = 7,
        DIV_9 = 9,
        DIV_10 = 10,
        DIV_13 = 13,
        DIV_16 = 16,
        /// <summary>初期値。DIV_1と同じ値（分割数0での除算を避ける）</summary>
        SINGLE = DIV_1,
    }

    /// <summary>
    /// 同期再生で使うレコーダ接続の種類
    /// </summary>
    public enum SyncConnectState
    {
        Stop,
        CON,
        HDR,
        NDR,
        NDRHDR,
    }

    public partial class FrmMonitor
    {
        private delegate void PSAPISet_Delegate(Dictionary<int, ClsPSAPISetting> list);
    }
}
