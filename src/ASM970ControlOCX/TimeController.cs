/*
 * Declares only enums: the stop/play command codes, and the date-order and 12/24-hour clock
 * choices nested in TimeController, which has no members of its own.
 */
namespace ASM970ControlOCX
{
    /// <summary>再生制御コマンド(UserView.PlayControl)</summary>
    public enum RPD_Function
    {
        RPDSTOP = 0,
        RPDPLAY = 1,
    }

    /// <summary>日付・時刻の表示形式(レジストリ Day Format / Time Format の値)</summary>
    public class TimeController
    {
        public enum TIME_FORMAT
        {
            dd_MM_yyyy = 0,
            dd_MMM_yyyy = 1,
            MM_dd_yyyy = 2,
            MMM_dd_yyyy = 3,
            yyyy_MM_dd = 4,
        }

        public enum STS_CLOCK_TIMEFORMAT
        {
            STSTM_24H = 0,
            STSTM_12H = 1,
        }
    }
}
