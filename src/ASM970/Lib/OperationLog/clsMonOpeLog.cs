/*
 * Appends operation records as CSV lines to one file per day, named OpeLog_yyyyMMdd.csv. The
 * folder defaults to OpeLog beside the executable. Each line quotes a timestamp, the five header
 * fields set by Init, the operation name, a 0/1 flag and a parameter. Init and SetOpeLogFolderPath
 * change shared static state that every later write reads. Mon.Menu.Write turns a menu enum value
 * into the operation name.
 */
using System;
using System.IO;
using System.Text;

namespace ASM970.Lib.OperationLog
{
    /// <summary>
    /// 操作ログ。1操作につき1行を、操作ログフォルダの日付ごとのファイルへ追記する。
    /// </summary>
    public static class clsMonOpeLog
    {
        private static readonly object lockObj = new object();
        /// <summary>
        /// Holds five empty fields until Init runs, so lines keep the same column count from the
        /// start.
        /// </summary>
        private static string[] header = new string[] { "", "", "", "", "" };
        private static string folderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OpeLog");

        /// <summary>各行の先頭に付ける5項目(コントローラから通知)</summary>
        public static void Init(string a, string b, string c, string d, string e)
        {
            // Replaces the whole array, and every line written afterwards carries these five
            // values.
            header = new string[] { a, b, c, d, e };
        }

        public static void SetOpeLogFolderPath(string path)
        {
            // Later writes go to this folder, which WriteLine creates if it does not exist.
            folderPath = path;
        }

        private static void WriteLine(string operation, bool flag, string param)
        {
            StringBuilder line = new StringBuilder();
            // A line looks like "yyyy/MM/dd HH:mm:ss","a","b","c","d","e","DIVIDED","1","x".
            line.Append('"').Append(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss")).Append('"');
            foreach (string item in header)
            {
                line.Append(",\"").Append(item).Append('"');
            }
            line.Append(",\"").Append(operation).Append("\",\"").Append(flag ? "1" : "0").Append("\",\"").Append(param).Append('"');
            // The lock serializes appends from different threads in this process, so whole lines
            // do not interleave.
            lock (lockObj)
            {
                Directory.CreateDirectory(folderPath);
                // The file name uses the current date, so writes after midnight start a new file.
                // The line timestamp and the file date come from separate DateTime.Now calls.
                File.AppendAllText(Path.Combine(folderPath, "OpeLog_" + DateTime.Now.ToString("yyyyMMdd") + ".csv"), line.ToString() + Environment.NewLine, Encoding.UTF8);
            }
        }

        public static class Mon
        {
            public static class Menu
            {
                public enum OpeType
                {
                    遠隔アラーム実行Onメニュー,
                    遠隔アラーム実行Offメニュー,
                    滞留検知Onメニュー,
                    滞留検知Offメニュー,
                    オートトラッキングOnメニュー,
                    オートトラッキングOffメニュー,
                    音声送信Onメニュー,
                    音声送信Offメニュー,
                    デジタルズームメニュー,
                    映像最大表示メニュー,
                    メモリーモニターメニュー,
                    パノラマ表示メニュー,
                    LogoutMenuメニュー,
                    PlayBackモニター画面操作Menuメニュー,
                    DIVIDED,
                    CAPTURE,
                }

                /// <summary>モニタ画面のメニュー操作を1行記録する</summary>
                public static void Write(OpeType type, bool flag = false, string param = "")
                {
                    // Writes the enum member's name, such as DIVIDED or one of the Japanese menu
                    // names, as the operation text.
                    WriteLine(type.ToString(), flag, param);
                }
            }
        }
    }
}
