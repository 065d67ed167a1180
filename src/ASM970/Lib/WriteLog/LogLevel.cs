namespace ASM970.Lib.WriteLog
{
    /// <summary>
    /// ログ出力レベル。値が小さいほど詳細。設定レベル未満の行は出力しない。
    /// DEBUG と Debug、ERROR と Error は別の値として扱う。
    /// </summary>
    public enum LogLevel
    {
        ALL = 0,
        TRACE = 1,
        Verbose = 2,
        DEBUG = 3,
        Debug = 4,
        Console = 5,
        Timeserver = 6,
        INFO = 7,
        ERROR = 8,
        Error = 9,
        CRITICAL = 10,
    }
}
