using System;
using System.IO;
using Microsoft.Win32;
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
            outputLevel = LogLevel.INFO;
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(REG_KEY))
                {
                    object value = (key == null) ? null : key.GetValue("LogLevel");
                    if (value is int && Enum.IsDefined(typeof(LogLevel), value))
                    {
                        outputLevel = (LogLevel)value;
                    }
                }
            }
            catch (Exception)
            {
            }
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
            try
            {
                string dir = getToolLogDir();
                string file = Path.Combine(dir, "Monitor" + monitorWindowNumber.ToString() + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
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
