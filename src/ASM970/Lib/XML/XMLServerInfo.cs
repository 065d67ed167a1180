/*
 * Finds the camera ID for a recorder address and a display channel in a table received from the
 * controller, such as EventObj.ASR500CamID.
 */
using System;
using System.Data;

namespace ASM970.Lib.XML
{
    /// <summary>
    /// コントローラから受け取るサーバ情報の参照。
    /// </summary>
    public class XMLServerInfo
    {
        /// <summary>
        /// ASR500のカメラIDを返す(無ければ null)。
        /// 表の列: ServerAddress(レコーダのアドレス), Channel(表示チャンネル 1～), CameraID(ASR500のカメラID)
        /// </summary>
        public static string getASR500CameraID(short channel, string serverAddress, DataTable asr500CamTable)
        {
            // A null table, or a table with no matching row, returns null rather than throwing.
            if (asr500CamTable == null)
            {
                return null;
            }
            foreach (DataRow row in asr500CamTable.Rows)
            {
                // The address comparison ignores case, and only the first matching row counts. The
                // Channel cell is converted to short, so a DBNull or non-numeric cell throws.
                if (string.Equals(Convert.ToString(row["ServerAddress"]), serverAddress, StringComparison.OrdinalIgnoreCase)
                    && Convert.ToInt16(row["Channel"]) == channel)
                {
                    return Convert.ToString(row["CameraID"]);
                }
            }
            return null;
        }
    }
}
