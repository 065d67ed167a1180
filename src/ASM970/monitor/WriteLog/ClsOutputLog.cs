/*
 * Per-window log writer. The constructor reads the minimum level from the registry once. OutputLog
 * drops lines below that level and appends the rest to Log\Monitor<window>_<yyyyMMdd>.log under
 * the application folder, giving one file per window per day.
 */
using System;
using System.IO;
using ASM970.Lib.RegistryAccess;
using ASM970.Lib.WriteLog;

namespace ASM970.monitor.WriteLog
{
    /// <summary>
    /// モニタウィンドウごとのログ出力。
    /// 出力レベルはレジストリ(SOFTWARE\Lorvolin\ASM970\System の LogLevel)で設定し、それ未満の行は出力しない。
    /// </summary>
    public class ClsOutputLog
    {
        private const string REG_KEY = "SOFTWARE\\Lorvolin\\ASM970\\System";
        private static readonly object lockObj = new object();
        private readonly int monitorWindowNumber;
        private readonly LogLevel outputLevel;

        public ClsOutputLog(int monitorWindowNumber)
        {
            this.monitorWindowNumber = monitorWindowNumber;
            // Read only here, so the threshold is fixed for the object's lifetime; a registry
            // change takes effect only in a newly created instance.
            outputLevel = (LogLevel)new ClsRegAccess().getRegData(REG_KEY, "LogLevel", (int)LogLevel.INFO, (int)LogLevel.ALL, (int)LogLevel.CRITICAL);
        }

        /// <summary>ログ出力先フォルダ</summary>
        public string getToolLogDir()
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
        }

        /// <summary>1行出力する</summary>
        public void OutputLog(string msg, LogLevel level)
        {
            if (level < outputLevel)
            {
                return;
            }
            // Any failure to build the path, create the folder or append is swallowed, so a log
            // call never throws to its caller and the line is lost.
            try
            {
                string dir = getToolLogDir();
                string file = Path.Combine(dir, "Monitor" + monitorWindowNumber.ToString() + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
                // The lock is static, so every instance in the process writes one at a time, even
                // when two share a window number and thus a file.
                lock (lockObj)
                {
                    Directory.CreateDirectory(dir);
                    File.AppendAllText(file, DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff") + " [" + level.ToString() + "] " + msg + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
