/*
 * Keeps recorder-redundancy data for the monitor window and points playback at backup recorders.
 * Per-unit XML history fills _RecRddHistoryTable. Sync-play entries whose address and port are in
 * _MainRecorderList are then rewritten to backup settings, taken from that table when a play time
 * parses and from _RecRddStatusTable when it does not. These requests and instant-playback
 * commands store a time range per view in _RecRddPlaybackList and start RecRddControlTimer, whose
 * tick compares each view's shown play time with its range and ends playback that falls outside
 * it. Other members restore the maximised state on load, forward face and fisheye calls to views,
 * and manage ASR500 live controls that views showing the same address share.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Interop;
using System.Xml.Linq;
using System.Windows.Threading;
using Microsoft.Win32;
using ASM970.Lib.RemoteTransObject;
using ASM970.Lib.EvApi;
using ASM970.monitor.ImageWindow;

namespace ASM970.monitor
{
    /// <summary>
    /// FrmMonitor.xaml の相互作用ロジック
    /// </summary>
    public partial class FrmMonitor : Window
    {
        /// <summary>
        /// Replaces every history row of one unit with rows built from the XML, so calling it again
        /// for the same unit does not pile up duplicates. If the XML cannot be parsed, Parse throws
        /// after the old rows are removed, and the outer catch ends the call with no rows left for
        /// that unit.
        /// </summary>
        private void RecRdd_UpdateInfo_RecRddHistory(short unitId, string xmlStr)
        {
            try
            {
                // The matching rows are copied into an array before any removal, so removing rows
                // inside the loop does not change the collection being enumerated. unitId is
                // numeric, so the quoted value needs no escaping.
                DataRow[] deleteRows = _RecRddHistoryTable.Select("UnitID = '" + unitId.ToString() + "'");
                foreach (DataRow row in deleteRows)
                {
                    _RecRddHistoryTable.Rows.Remove(row);
                }

                // Descendants finds RecHistory elements at any depth, so they may sit inside
                // wrapper elements.
                XElement xd = XElement.Parse(xmlStr);
                var elements =
                    from n in xd.Descendants("RecHistory")
                    select n;

                foreach (var element in elements)
                {
                    try
                    {

                        /// パラメータ
                        short iRecType = 0;
                        string strRecIDLID = "";
                        string strLinkedLID = "";
                        // When a record has no times, the range runs from MinValue to MaxValue, so
                        // the time filters in the lookups below accept any play time for that row.
                        DateTime dtStartTime = DateTime.MinValue;
                        DateTime dtEndTime = DateTime.MaxValue;
                        string strMainIPA = "";
                        string strMainPort = "";
                        string strMainUsername = "";
                        string strMainPassword = "";
                        string strBackupIPA = "";
                        string strBackupPort = "";
                        string strBackupUsername = "";
                        string strBackupPassword = "";

                        // A failed conversion skips only this record. For example, a missing
                        // RecType attribute makes the (int) cast throw, and a time that is not
                        // valid XML date-time text makes the (DateTime) cast throw.
                        try
                        {
                            /// パラメータ情報を設定

                            /// RecType
                            iRecType = (short)(int)element.Attribute("RecType");
                            /// RecIDLID
                            strRecIDLID = (string)element.Attribute("RecIDLID");

                            /// LinkedLID
                            strLinkedLID = (string)element.Attribute("LinkedLID");
                            // A missing or empty LinkedLID is stored as "0", so the column never
                            // gets an empty value from this path.
                            if (string.IsNullOrEmpty(strLinkedLID))
                            {
                                strLinkedLID = "0";
                            }

                            /// StartTime
                            if (!string.IsNullOrEmpty((string)element.Attribute("StartTime")))
                            {
                                // The explicit XAttribute-to-DateTime cast reads XML schema
                                // date-time text, not text in the current culture's format.
                                dtStartTime = (DateTime)element.Attribute("StartTime");
                            }

                            /// EndTime
                            if (!string.IsNullOrEmpty((string)element.Attribute("EndTime")))
                            {
                                dtEndTime = (DateTime)element.Attribute("EndTime");
                            }

                            /// MainIPA
                            strMainIPA = (string)element.Attribute("MainIPA");

                            /// MainPort
                            strMainPort = (string)element.Attribute("MainPort");

                            /// MainUsername
                            strMainUsername = (string)element.Attribute("MainUsername");

                            /// MainPassword
                            strMainPassword = (string)element.Attribute("MainPassword");

                            /// BackupIPA
                            strBackupIPA = (string)element.Attribute("BackupIPA");

                            /// BackupPort
                            strBackupPort = (string)element.Attribute("BackupPort");

                            /// BackupUsername
                            strBackupUsername = (string)element.Attribute("BackupUsername");

                            /// BackupPassword
                            strBackupPassword = (string)element.Attribute("BackupPassword");

                        }
                        catch (Exception ex)
                        {
                            // The record is skipped without adding a row, and the loop goes on
                            // with the next RecHistory element.
                            continue;
                        }

                        // If Add fails, for example because a column cannot hold a value, only
                        // this record is lost. Rows already added for the unit stay.
                        try
                        {
                            // NewRow only gives a row with the table's columns. The row joins the
                            // table, and becomes visible to Select, only at Rows.Add.
                            DataRow dr = _RecRddHistoryTable.NewRow();
                            /// UnitID
                            dr["UnitID"] = unitId;

                            /// パラメータ情報を設定
                            dr["RecType"] = iRecType;
                            dr["RecIDLID"] = strRecIDLID;
                            dr["LinkedLID"] = strLinkedLID;
                            dr["StartTime"] = dtStartTime;
                            dr["EndTime"] = dtEndTime;
                            dr["MainIPA"] = strMainIPA;
                            dr["MainPort"] = strMainPort;
                            dr["MainUsername"] = strMainUsername;
                            dr["MainPassword"] = strMainPassword;
                            dr["BackupIPA"] = strBackupIPA;
                            dr["BackupPort"] = strBackupPort;
                            dr["BackupUsername"] = strBackupUsername;
                            dr["BackupPassword"] = strBackupPassword;

                            _RecRddHistoryTable.Rows.Add(dr);

                        }
                        catch (Exception ex)
                        {

                        }
                    }
                    catch (Exception ex)
                    {
                        continue;
                    }
                }

            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// Joins the column names into one comma-separated header and each row's values into a
        /// comma-separated line. All of these strings stay in local variables.
        /// </summary>
        private void dumpTable(DataTable dtbl)
        {
             string s = dtbl.TableName;
            if (string.IsNullOrEmpty(dtbl.TableName))
            {
                s = "";
            }

            // The comma is written before every name except the first, so columns A, B and C give
            // "A,B,C".
            bool isFirstColumn = true;
            string buf0 = "";
            foreach (DataColumn column in dtbl.Columns)
            {
                if (isFirstColumn == false)
                {
                    buf0 += ",";
                }
                else
                {
                    isFirstColumn = false;
                }
                buf0 += column.ColumnName;
            }

            DataRow[] rows = dtbl.Select();
            foreach (DataRow row in rows)
            {
                string buf = "";
                // Rows are joined the same way. A DBNull value formats as an empty string, so a
                // row with A=1, B=null, C=x gives "1,,x".
                for (int i = 0; i < row.ItemArray.Length; i++)
                {
                    if (i != 0)
                    {
                        buf += ",";
                    }
                    buf += row.ItemArray[i].ToString();
                }
                s = "";
            }

        }

        /// <summary>
        /// フィルタ式の文字列値に含まれる引用符をエスケープする。
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeFilterValue(string value)
        {
            // A null value is returned as it is. When appended to a filter string, null adds
            // nothing, so the filter compares against ''.
            if (value == null)
            {
                return value;
            }
            // Doubling single quotes stops a value from ending the quoted literal early. The value
            // a'b becomes 'a''b' in the filter, which DataTable.Select reads back as a'b.
            return value.Replace("'", "''");
        }

        /// <summary>
        /// For each sync-play entry whose "address:port" is a known main recorder, the entry is
        /// switched to backup settings and a playback range is stored for its view. Other entries
        /// are left untouched and get no range. The entries are objects in the list, so changing
        /// them here changes what the caller holds. An exception anywhere stops the rest of the
        /// list from being processed.
        /// </summary>
        private void RecRdd_SetRedundant(ref List<clsSyncPlaySetNotification> lSyncPlaySetList)
        {
            try
            {
                for (int i = 0; i < lSyncPlaySetList.Count; i++)
                {
                    // The key has the form "<IPAddress>:<PortNum>", matching the keys of
                    // _MainRecorderList.
                    string key = lSyncPlaySetList[i].IPAddress + ":" + lSyncPlaySetList[i].PortNum.ToString();
                    if (_MainRecorderList.ContainsKey(key))
                    {
                        int unitId = 0;
                        int logicalRemote = 0;
                        int logicalLocal = 0;
                        logicalRemote = _MainRecorderList[key];
                        // The stored value holds the unit and the logical id together. For
                        // example, 312345 gives unitId 3 and logicalLocal 12345.
                        unitId = logicalRemote / 100000;
                        logicalLocal = logicalRemote % 100000;

                        String strUtcDateTimeSent=lSyncPlaySetList[i].PlayDateTime;
                        // Each 'U' in the text becomes a space before parsing. TryParse then reads
                        // the text using the current culture.
                        strUtcDateTimeSent = strUtcDateTimeSent.Replace('U',' ');
                        DateTime utcDateTimeSent = new DateTime();
                        //協調動作指示発信先のビューの表示が、再生モードでない場合は、リアルの表示として、 カメラ・レコーダへ本体レコーダ情報要求する。
                        if (DateTime.TryParse(strUtcDateTimeSent, out utcDateTimeSent))
                        {
                            // A readable time means playback at that moment, so the backup is
                            // taken from the history row whose recorded interval contains it.
                            RecRdd_SetRedundantFromHistory(unitId, utcDateTimeSent, i, ref lSyncPlaySetList);
                        }
                        else
                        {
                            // Text that cannot be read is handled as a live view, as the comment
                            // above says. The range lookup below uses the current UTC time, and
                            // the backup comes from the current status table.
                            utcDateTimeSent = DateTime.UtcNow;
                            RecRdd_SetRedundantFromRecSts(unitId, logicalLocal, i, ref lSyncPlaySetList);
                        }

                        // The address and port are read after the rewrite, so they are the
                        // backup's when a backup was applied. RecRdd_SetPlaybackList matches
                        // either the main or the backup columns, so the same history row is still
                        // found.
                        int chNo = lSyncPlaySetList[i].ChNo;
                        String ipa = lSyncPlaySetList[i].IPAddress;
                        int port = lSyncPlaySetList[i].PortNum;
                        RecRdd_SetPlaybackList(chNo, ipa, port, utcDateTimeSent);
                    }
                }
            }
            catch (Exception ex)
            {
     

            }

        }

        /// <summary>
        /// Takes the first history row that belongs to the unit, has RecType '1', has main address
        /// and port equal to the entry's, and has a StartTime..EndTime range containing
        /// playDateTime. It copies that row's backup address, port, user name and password into the
        /// entry. When no row matches, the entry is left as it was.
        /// </summary>
        private void RecRdd_SetRedundantFromHistory(int unitId, DateTime playDateTime, int Idx, ref List<clsSyncPlaySetNotification> lSyncPlaySetList)
        {
            try
            {
                // The filter this builds has the shape (((UnitID='u') AND (RecType='1') AND
                // ((MainIPA='a') AND (MainPort='p'))) AND ((StartTime <= 't') AND (EndTime >=
                // 't'))). Every value is compared as quoted text that Select converts to the
                // column type.
                string filterExpression = "";
                filterExpression += "( ";
                filterExpression += "( ";
                filterExpression += "( UnitID = '";
                filterExpression += unitId.ToString();
                filterExpression += "' )";

                filterExpression += " AND ";

                filterExpression += "( RecType = '1' )";

                filterExpression += " AND ";

                filterExpression += "( ";
                filterExpression += "(MainIPA = '";
                // Only the address can contain user text, so only it is escaped. The port and unit
                // id are numbers.
                filterExpression += EscapeFilterValue(lSyncPlaySetList[Idx].IPAddress);
                filterExpression += "' ) AND ( MainPort = '";
                filterExpression += lSyncPlaySetList[Idx].PortNum.ToString();
                filterExpression += "' ) ";
                filterExpression += ")";

                filterExpression += " )";

                filterExpression += " AND ";

                filterExpression += "( ";

                filterExpression += "(StartTime <= '";
                // playDateTime is inserted as its default ToString() text, in the current culture.
                filterExpression += playDateTime;
                filterExpression += "') AND (EndTime >= '";
                filterExpression += playDateTime;
                filterExpression += "') ";

                filterExpression += " )";

                filterExpression += " )";

                // Select returns matches in table order. The break below keeps only the first one,
                // so when intervals overlap, the row added earlier wins.
                DataRow[] recHistoryRows = _RecRddHistoryTable.Select(filterExpression);
                foreach (DataRow row in recHistoryRows)
                {

                    lSyncPlaySetList[Idx].IPAddress = (string)row["BackupIPA"];
                    // If BackupPort is not an integer, the port falls back to 80. The cast throws
                    // when the column is DBNull, and the catch below then leaves the rest of the
                    // entry unchanged.
                    int backupPort;
                    if (!Int32.TryParse((string)row["BackupPort"], out backupPort))
                    {
                        backupPort = 80;
                    }
                    lSyncPlaySetList[Idx].PortNum = backupPort;
                    // A DBNull user name or password throws at this point, after the address and
                    // port have already been replaced. The catch then leaves the entry half
                    // updated.
                    lSyncPlaySetList[Idx].UserName = (string)row["BackupUsername"];
                    lSyncPlaySetList[Idx].PassWD = (string)row["BackupPassword"];
                    break;
                }
            }
            catch (Exception ex)
            {
 
            }
        }

        /// <summary>
        /// Used for live views. It looks up the status row for the unit and logical id and, only
        /// when that row's RedundantStatus is 1, switches the entry's address and port to the
        /// backup. Unlike the history path, the user name and password are not changed.
        /// </summary>
        private void RecRdd_SetRedundantFromRecSts(int unitId, int logicalLocal, int Idx, ref List<clsSyncPlaySetNotification> lSyncPlaySetList)
        {
            try
            {
                string filterExpression = "";
                filterExpression += "( ";
                // The filter has the shape ((UnitID='u') AND (LogicalID='l')). Both values are
                // numbers, so no escaping is needed.
                filterExpression += "( ";
                filterExpression += "( UnitID = '";
                filterExpression += unitId.ToString();
                filterExpression += "' )";
                filterExpression += " AND ";
                filterExpression += "( LogicalID = '";
                filterExpression += logicalLocal.ToString();
                filterExpression += "' )";
                filterExpression += " )";
                filterExpression += " )";

                DataRow[] recStsRows = _RecRddStatusTable.Select(filterExpression);
                foreach (DataRow row in recStsRows)
                {
                    // The unboxing cast works only if the column holds a short. Any other type, or
                    // DBNull, throws, and the catch leaves the entry unchanged.
                    if ((short)row["RedundantStatus"] == 1)
                    {
                        lSyncPlaySetList[Idx].IPAddress = (string)row["BackupIPA"];
                        int backupPort;
                        // As in the history path, a port that is not an integer becomes 80.
                        if (!Int32.TryParse((string)row["BackupPort"], out backupPort))
                        {
                            backupPort = 80;
                        }
                        lSyncPlaySetList[Idx].PortNum = backupPort;
                    }
                    // The break is outside the status test, so only the first matching row is
                    // looked at, even when its status is not 1.
                    break;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// CMD=PLAYおよびCMD=GOTODATEの際に
        /// 再生映像区間情報を設定する。
        /// </summary>
        /// <param name="viewNum"></param>
        /// <param name="strIPA"></param>
        /// <param name="iPort"></param>
        /// <param name="playDateTime"></param>
        private void RecRdd_SetPlaybackList(int viewNum, string strIPA, int iPort, DateTime playDateTime)
        {
            // An index outside _RecRddPlaybackList ends the call before anything is changed, so no
            // range is stored and the timer is not started.
            if (viewNum < 0 || viewNum >= _RecRddPlaybackList.Count) { return; }

            DateTime fromDateTime = default(DateTime);
            DateTime toDateTime = default(DateTime);

            // These are the widest bounds, kept when no row matches or the lookup throws. The view
            // then gets the open range MinValue to MaxValue.
            fromDateTime = DateTime.MinValue;
            toDateTime = DateTime.MaxValue;
            try
            {
                // Matches rows where the address and port equal either the main pair or the backup
                // pair, and where StartTime..EndTime contains playDateTime. UnitID and RecType are
                // not checked here, unlike in RecRdd_SetRedundantFromHistory.
                string filterExpression = "";
                filterExpression += "( ";
                filterExpression += "( ";
                filterExpression += "( (MainIPA = '";
                filterExpression += EscapeFilterValue(strIPA);
                filterExpression += "' ) AND ( MainPort = '";
                filterExpression += iPort.ToString();
                filterExpression += "' ) )";
                filterExpression += " OR ";
                filterExpression += "( ";
                filterExpression += "(BackupIPA = '";
                filterExpression += EscapeFilterValue(strIPA);
                filterExpression += "' ) AND ( BackupPort = '";
                filterExpression += iPort.ToString();
                filterExpression += "' ) ";
                filterExpression += ")";
                filterExpression += " )";

                filterExpression += " AND ";

                filterExpression += "( ";

                filterExpression += "(StartTime <= '";
                filterExpression += playDateTime;
                filterExpression += "') AND (EndTime >= '";
                filterExpression += playDateTime;
                filterExpression += "') ";

                filterExpression += " )";

                filterExpression += " )";


                DataRow[] recHistoryRows = _RecRddHistoryTable.Select(filterExpression);

                // Only the first matching row gives the range. If its EndTime cast throws,
                // fromDateTime has already been set and toDateTime stays MaxValue.
                foreach (DataRow row in recHistoryRows)
                {
                    fromDateTime = (DateTime)row["StartTime"];
                    toDateTime = (DateTime)row["EndTime"];
                    break;
                }

            }
            catch (Exception ex)
            {

            }
            // This is assigned outside the try, so the view's range is replaced even when the
            // lookup failed. In that case it gets the open range.
            _RecRddPlaybackList[viewNum].fromDateTime = fromDateTime;
            _RecRddPlaybackList[viewNum].toDateTime = toDateTime;

            // The timer is started only when it is stopped. The tick handler stops and restarts it
            // itself, so once started it keeps running.
            if (!RecRddControlTimer.IsEnabled)
            {
                RecRddControlTimer.Start();
            }

            OutputLog.OutputLog("### RecRdd_SetPlaybackList View=" + viewNum.ToString() + " IPA=" + strIPA + " Port=" + iPort.ToString() + " playDateTime=" + playDateTime.ToString("yyyy/MM/dd HH:mm:ss") + " fromDateTime=" + fromDateTime.ToString("yyyy/MM/dd HH:mm:ss") + " toDateTime=" + toDateTime.ToString("yyyy/MM/dd HH:mm:ss"), ASM970.Lib.WriteLog.LogLevel.DEBUG);
        }

        /// <summary>
        /// INSTANTPLAYBACKの際に
        /// 再生映像区間情報を設定する。
        /// </summary>
        /// <param name="viewNum"></param>
        /// <param name="PSAPISet"></param>
        private void RecRdd_SetPlaybackListWhenInsMultiPlay(int viewNum, ClsPSAPISetting PSAPISet)
        {
            // A view in preview only has its range opened up again. Other views get a new range
            // only for PLAY, GOTODATE and GOTOLAST, and any other command leaves the stored range
            // as it is.
            if (UserViewCtrls[viewNum].getPlayIconState != (int)VideoStatus.PREVIEW)
            {
                if (PSAPISet.PLAYCMD.Equals(STR_PLAY) ||
                    PSAPISet.PLAYCMD.Equals(STR_GOTODATE) ||
                    PSAPISet.PLAYCMD.Equals(STR_GOTOLAST))
                {
                    if (PSAPISet.PLAYCMD.Equals(STR_GOTODATE))
                    {
                        // TIME must be in yyyyMMddHHmmss form. Any other text makes ParseExact
                        // throw to the caller.
                        DateTime dateTimeSent = DateTime.ParseExact(PSAPISet.TIME, "yyyyMMddHHmmss", null);
                        // In a custom format, '/' and ':' are replaced by the current culture's
                        // separators. A culture whose date separator is '.' therefore produces
                        // dots, which the next steps turn back into '/', giving text in the form
                        // "yyyy/MM/dd HH:mm:ss".
                        String[] strLocalDateSpl1 = dateTimeSent.ToString("yyyy/MM/dd HH:mm:ss").Split(' ');
                        DateTimeFormatInfo dtInfo = DateTimeFormatInfo.CurrentInfo;
                        if (dtInfo.DateSeparator != DateTimeFormatInfo.InvariantInfo.DateSeparator)
                        {
                            strLocalDateSpl1[0] = strLocalDateSpl1[0].Replace(dtInfo.DateSeparator, DateTimeFormatInfo.InvariantInfo.DateSeparator);
                        }
                        if (dtInfo.TimeSeparator != DateTimeFormatInfo.InvariantInfo.TimeSeparator)
                        {
                            strLocalDateSpl1[1] = strLocalDateSpl1[1].Replace(dtInfo.TimeSeparator, DateTimeFormatInfo.InvariantInfo.TimeSeparator);
                        }
                        String strUtcDateTimeSent = strLocalDateSpl1[0] + " " + strLocalDateSpl1[1];
                        strLocalDateSpl1 = null;
                        DateTime utcDateTimeSent = default(DateTime);
                        utcDateTimeSent = DateTime.MinValue;
                        // The text is parsed with the current culture. If that fails, TryParse
                        // sets the out value to DateTime.MinValue, and the range is looked up at
                        // that time.
                        DateTime.TryParse(strUtcDateTimeSent, out utcDateTimeSent);
                        RecRdd_SetPlaybackList(viewNum, PSAPISet.IPAddress, PSAPISet.PortNo, utcDateTimeSent);
                    }
                    else if (PSAPISet.PLAYCMD.Equals(STR_PLAY) ||
                        PSAPISet.PLAYCMD.Equals(STR_GOTOLAST))
                    {
                        DateTime utcDateTimeSent = default(DateTime);
                        // PLAY and GOTOLAST have no time of their own, so the range is looked up
                        // at the current UTC time.
                        utcDateTimeSent = DateTime.UtcNow;
                        RecRdd_SetPlaybackList(viewNum, PSAPISet.IPAddress, PSAPISet.PortNo, utcDateTimeSent);
                    }
                }
            }
            else
            {
                // Preview views get the open range, so the timer never finds them out of range.
                _RecRddPlaybackList[viewNum].fromDateTime = DateTime.MinValue;
                _RecRddPlaybackList[viewNum].toDateTime = DateTime.MaxValue;
            }

        }

        /// <summary>
        /// Every view not in preview whose shown time can be read is checked against its stored
        /// range. When the time is outside the range, synchronised playback is stopped for all
        /// views, or a single view is switched back to real-time viewing. Stopping the timer during
        /// the scan and starting it again at the end means the next tick comes one full interval
        /// after the scan, however long the sleeps and messages take.
        /// </summary>
        private void RecRddControlTimer_Tick(object sender, EventArgs e)
        {
            DispatcherTimer timer = sender as DispatcherTimer;
            if (timer != null)
            {
                timer.Stop();

                // The loop runs to MAX_COUNT_VIEW, so _RecRddPlaybackList and UserViewCtrls need
                // at least that many entries. An index error would end the tick handler before
                // timer.Start, because it is outside the per-view try.
                for (int i = 0; i < MAX_COUNT_VIEW; i++)
                {
                    // Views in preview are skipped, because only playback is limited by a range.
                    if (UserViewCtrls[i].getPlayIconState != (int)VideoStatus.PREVIEW)
                    {
                        DateTime nowPlayUtcTime = default(DateTime);
                        nowPlayUtcTime = DateTime.MinValue;
                        // A view whose time text is empty or cannot be parsed is skipped on this
                        // tick.
                        if (GetPlayTimeInViewUTC(i, ref nowPlayUtcTime))
                        {
                            try
                            {
                                // Nothing happens when IsBetweenFromTo returns true, so views
                                // still inside their stored range keep playing.
                                if (_RecRddPlaybackList[i].IsBetweenFromTo(nowPlayUtcTime) == false)
                                {
                                    // When the sync mark is visible, the playback is
                                    // synchronised across views. A single stop request ends it,
                                    // all view ranges are reset, and the loop ends after the first
                                    // view found out of range.
                                    if (UserViewCtrls[i].getSyncMarkVisible == Visibility.Visible)
                                    {
                                        // When no valid view is selected, view i is selected first
                                        // and there is a 30 ms wait before the stop request is
                                        // sent.
                                        if (NowSelectViewNum < 0 || NowSelectViewNum >= MAX_COUNT_VIEW)
                                        {
                                            EventObj selectViewEvObj = new EventObj();
                                            selectViewEvObj.FunctionNo = ASM970.Lib.RemoteTransObject.FuncNo.ClientViewSelect;
                                            selectViewEvObj.MonSelectNotice = new clsMonSelectNotification();
                                            selectViewEvObj.MonSelectNotice.MonitorCh = i;
                                            if (mc != null)
                                            {
                                                OutputLog.OutputLog("[post]mc.sendMes FuncNo.7", ASM970.Lib.WriteLog.LogLevel.DEBUG);
                                                selectViewEvObj.MonitorWindowNumber = this.MonitorWindowNumber;
                                                mc.sendmessage(selectViewEvObj);

                                            }
                                            selectViewEvObj.MonSelectNotice = null;
                                            selectViewEvObj = null;

                                            Thread.Sleep(30);
                                        }

                                        // A ClientNotifySendStop with OnOff false is sent once,
                                        // for the whole synchronised group, not for each view.
                                        EventObj sendStopEvObj = new EventObj();
                                        sendStopEvObj.FunctionNo = ASM970.Lib.RemoteTransObject.FuncNo.ClientNotifySendStop;
                                        sendStopEvObj.OnOff = false;
                                        if (mc != null)
                                        {
                                            sendStopEvObj.MonitorWindowNumber = this.MonitorWindowNumber;
                                            mc.sendmessage(sendStopEvObj);
                                        }
                                        sendStopEvObj = null;

                                        OutputLog.OutputLog("### RecRddControlTimer_Tick AUTOSTOP!! SyncPlayback View=" + i.ToString() + " playDateTime=" + nowPlayUtcTime.ToString("yyyy/MM/dd HH:mm:ss") + " fromDateTime=" + _RecRddPlaybackList[i].fromDateTime.ToString("yyyy/MM/dd HH:mm:ss") + " toDateTime=" + _RecRddPlaybackList[i].toDateTime.ToString("yyyy/MM/dd HH:mm:ss"), ASM970.Lib.WriteLog.LogLevel.DEBUG);
                                        // After a group stop, every view gets the open range, so
                                        // the same stop is not raised again for the other views.
                                        for (int j = 0; j < MAX_COUNT_VIEW; j++)
                                        {
                                            _RecRddPlaybackList[j].fromDateTime = DateTime.MinValue;
                                            _RecRddPlaybackList[j].toDateTime = DateTime.MaxValue;
                                        }
                                        // The view loop ends here, but the timer still starts
                                        // again below.
                                        break;
                                    }
                                    else
                                    {
                                        // For one view, the steps are: remember the selected view,
                                        // select view i, switch it to real-time viewing, wait 30
                                        // ms, ask for ExecPlayingBack on view i, open its range,
                                        // then select the remembered view again.
                                        int lastSelectView = NowSelectViewNum;

                                        EventObj selectViewEvObj = new EventObj();
                                        selectViewEvObj.FunctionNo = ASM970.Lib.RemoteTransObject.FuncNo.ClientViewSelect;
                                        selectViewEvObj.MonSelectNotice = new clsMonSelectNotification();
                                        selectViewEvObj.MonSelectNotice.MonitorCh = i;
                                        if (mc != null)
                                        {
                                            OutputLog.OutputLog("[post]mc.sendMes FuncNo.7", ASM970.Lib.WriteLog.LogLevel.DEBUG);
                                            selectViewEvObj.MonitorWindowNumber = this.MonitorWindowNumber;
                                            mc.sendmessage(selectViewEvObj);

                                        }
                                        selectViewEvObj.MonSelectNotice = null;
                                        selectViewEvObj = null;

                                        int retVal = UserViewCtrls[i].PlayControl((int)PLAY_COMMAND.EX_REALTIMEVIEWING, 1, 0);
                                        // The play icon and the decoder play state change only
                                        // when PlayControl returned 0 and the view is visible.
                                        if (retVal == 0 &&
                                            UserViewCtrls[i].IsVisible == true)
                                        {
                                            UserViewCtrls[i].setPlayIconState((int)PLAY_COMMAND.EX_REALTIMEVIEWING, 0);
                                            CgiDecoder.setPlayState(i, CgiDecoder.CGIPLAYStatus[(int)PLAY_COMMAND.EX_REALTIMEVIEWING]);
                                        }


                                        Thread.Sleep(30);

                                        EventObj execPlayingBackEvObj = new EventObj();
                                        execPlayingBackEvObj.FunctionNo = ASM970.Lib.RemoteTransObject.FuncNo.ExecPlayingBack;
                                        execPlayingBackEvObj.MonViewNum = i;
                                        if (mc != null)
                                        {
                                            OutputLog.OutputLog("### RecRddControlTimer_Tick AUTOSTOP!! InstPlayback View=" + i.ToString() + " playDateTime=" + nowPlayUtcTime.ToString("yyyy/MM/dd HH:mm:ss") + " fromDateTime=" + _RecRddPlaybackList[i].fromDateTime.ToString("yyyy/MM/dd HH:mm:ss") + " toDateTime=" + _RecRddPlaybackList[i].toDateTime.ToString("yyyy/MM/dd HH:mm:ss"), ASM970.Lib.WriteLog.LogLevel.DEBUG);
                                            execPlayingBackEvObj.MonitorWindowNumber = this.MonitorWindowNumber;
                                            mc.sendmessage(execPlayingBackEvObj);

                                        }
                                        execPlayingBackEvObj = null;
                                        // Only this view's range is opened, and the loop goes on
                                        // to check the remaining views.
                                        _RecRddPlaybackList[i].fromDateTime = DateTime.MinValue;
                                        _RecRddPlaybackList[i].toDateTime = DateTime.MaxValue;
                                        // If no view was selected before, view i stays selected.
                                        if (lastSelectView >= 0 &&
                                            lastSelectView < MAX_COUNT_VIEW)
                                        {
                                            EventObj restoreSelectEvObj = new EventObj();
                                            restoreSelectEvObj.FunctionNo = ASM970.Lib.RemoteTransObject.FuncNo.ClientViewSelect;
                                            restoreSelectEvObj.MonSelectNotice = new clsMonSelectNotification();
                                            restoreSelectEvObj.MonSelectNotice.MonitorCh = lastSelectView;
                                            if (mc != null)
                                            {
                                                OutputLog.OutputLog("[post]mc.sendMes FuncNo.7", ASM970.Lib.WriteLog.LogLevel.DEBUG);
                                                restoreSelectEvObj.MonitorWindowNumber = this.MonitorWindowNumber;
                                                mc.sendmessage(restoreSelectEvObj);

                                            }
                                            restoreSelectEvObj.MonSelectNotice = null;
                                            restoreSelectEvObj = null;
                                        }

                                    }

                                }
                            }
                            catch (Exception ex)
                            {

                            }
                        }

                    }

                }

                timer.Start();
            }

        }

        /// <summary>
        /// 最新再生時刻を取得する（UTC時刻 [DateTime.ToUniversalTime() / DateTime.Kind=Unspec]で返す）
        /// </summary>
        /// <param name="viewNum"></param>
        /// <param name="lTime"></param>
        /// <returns>文字列の解析ができた場合はtrue</returns>
        private bool GetPlayTimeInViewUTC(int viewNum, ref DateTime lTime)
        {
            bool ret = false;
            // Empty time text returns false and leaves lTime unchanged.
            string pTime = UserViewCtrls[viewNum].getNowTime;


            if (!string.IsNullOrEmpty(pTime))
            {
                if (pTime.Contains("*"))
                {
                    // Every '*' is removed before parsing, because the format strings below have
                    // no place for it.
                    pTime = pTime.Replace("*", "");
                }

                // The date part of the format follows the view's day setting. An unknown setting
                // leaves null, which adds nothing when joined, so only the time part is tried.
                string dateFormat = null;
                int formatNum = UserViewCtrls[viewNum].m_DayFormat;
                switch (formatNum)
                {
                    case FORMAT_TYPE.FORMAT_DDMMYYYY:
                        dateFormat = "dd/MM/yyyy";
                        break;
                    case FORMAT_TYPE.FORMAT_DDMMMYYYY:
                        dateFormat = "dd/MMM/yyyy";
                        break;
                    case FORMAT_TYPE.FORMAT_MMDDYYYY:
                        dateFormat = "MM/dd/yyyy";
                        break;
                    case FORMAT_TYPE.FORMAT_MMMDDYYYY:
                        dateFormat = "MMM/dd/yyyy";
                        break;
                    case FORMAT_TYPE.FORMAT_YYYYMMDD:
                        dateFormat = "yyyy/MM/dd";
                        break;
                    default:
                        break;
                }

                string timeFormat = null;
                switch (UserViewCtrls[viewNum].m_TimeFormat)
                {
                    case FORMAT_TYPE.FORMAT_HHMMSS_24H:
                        timeFormat = " HH:mm:ss";
                        break;
                    case FORMAT_TYPE.FORMAT_HHMMSS_12H:
                        // A 12-hour display needs the AM/PM designator. Because the provider is
                        // null, the designator and the MMM month names must match the current
                        // culture.
                        timeFormat = " hh:mm:ss tt";
                        break;
                    default:
                        break;
                }

                try
                {
                    DateTime tdateTime = default(DateTime);


                    // The whole text must match date format + time format exactly. For example,
                    // "dd/MM/yyyy" plus " HH:mm:ss" gives "dd/MM/yyyy HH:mm:ss".
                    ret = DateTime.TryParseExact(pTime, dateFormat + timeFormat, null, System.Globalization.DateTimeStyles.AdjustToUniversal, out tdateTime);
                    if (ret)
                    {
                        // ToUniversalTime treats a result whose Kind is Local or Unspecified as
                        // local time and shifts it to UTC, so the shown time is compared in UTC
                        // with the stored ranges.
                        lTime = tdateTime.ToUniversalTime();
                    }
                }
                catch (ArgumentException arg)
                {

                }

            }

            return ret;
        }

        /// <summary>
        /// IPアドレスをカメラレコーダにリダンダント切り替えのバックアップ状態の場合はメインレコーダのを使って通知する
        /// </summary>
        private void usrViewWrap_opeSetPrivacyMask(UserView objUsrView, string srcIPA, int iDispCH)
        {
            string tmpSrcIPA = "";
            OutputLog.OutputLog("### [Call]usrView_opeSetPrivacyMask DadaTable Search Start", ASM970.Lib.WriteLog.LogLevel.DEBUG);
            // If srcIPA is the backup address of a status-1 row, the privacy mask is sent for the
            // main recorder's address. Any other address is passed on unchanged.
            if (!GetMainRecorderByBackupIPA(srcIPA, out tmpSrcIPA))
            {
                tmpSrcIPA = srcIPA;
            }
            OutputLog.OutputLog("### [Call]usrView_opeSetPrivacyMask DadaTable Search END", ASM970.Lib.WriteLog.LogLevel.DEBUG);
            objUsrView.opeSetPrivacyMask(tmpSrcIPA, iDispCH);
        }

        /// <summary>
        /// バックアップのIPでメインレコーダのIPを探す。
        /// </summary>
        /// <param name="strBackupIPA"></param>
        /// <param name="strMainIPA"></param>
        /// <returns></returns>
        private bool GetMainRecorderByBackupIPA(string strBackupIPA, out string strMainIPA)
        {
            // The out value is set before the try so that every return path leaves it set. It is
            // "" whenever false is returned.
            strMainIPA = "";
            try
            {
                string filterExpression = "";
                // Only rows with RedundantStatus '1' are searched, and the MainIPA of the first
                // match is returned.
                filterExpression += "( (RedundantStatus = '1') AND (BackupIPA = '";
                filterExpression += EscapeFilterValue(strBackupIPA);
                filterExpression += "' ) )";

                DataRow[] recStsRows = _RecRddStatusTable.Select(filterExpression);
                foreach (DataRow row in recStsRows)
                {
                    strMainIPA = (string)row["MainIPA"];
                    OutputLog.OutputLog("### Found Backup Operation of Recorder Redundant. BackupIPA=" + strBackupIPA + " MainIPA=" + strMainIPA, ASM970.Lib.WriteLog.LogLevel.DEBUG);
                    return true;
                }
            }
            catch (Exception ex)
            {
            }

            return false;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Each monitor window reads its own maximise key, so the windows keep separate
            // maximised states.
            ASM970.Lib.RegistryAccess.ClsRegAccess regAccess = new ASM970.Lib.RegistryAccess.ClsRegAccess();
            /// 前回最大化したかレジストリから取得してくる
            /// property.iniの存在確認などはしない
            int myMaximize = 0;
            // Window 1 and any number other than 2 to 4 use the first maximise key. The value is
            // read as 0 or 1, with 0 by default.
            switch (this.MonitorWindowNumber)
            {
                case 2:
                    myMaximize = regAccess.getRegData(
                        ASM970.Lib.RegistryAccess.ClsRegAccess.REG_DISP,
                        ASM970.Lib.RegistryAccess.ClsRegAccess.REG_DISP_MAXIMIZE2,
                        0,
                        0,
                        1);
                    break;
                case 3:
                    myMaximize = regAccess.getRegData(
                        ASM970.Lib.RegistryAccess.ClsRegAccess.REG_DISP,
                        ASM970.Lib.RegistryAccess.ClsRegAccess.REG_DISP_MAXIMIZE3,
                        0,
                        0,
                        1);
                    break;
                case 4:
                    myMaximize = regAccess.getRegData(
                        ASM970.Lib.RegistryAccess.ClsRegAccess.REG_DISP,
                        ASM970.Lib.RegistryAccess.ClsRegAccess.REG_DISP_MAXIMIZE4,
                        0,
                        0,
                        1);
                    break;
                default:
                    myMaximize = regAccess.getRegData(
                        ASM970.Lib.RegistryAccess.ClsRegAccess.REG_DISP,
                        ASM970.Lib.RegistryAccess.ClsRegAccess.REG_DISP_MAXIMIZE,
                        0,
                        0,
                        1);
                    break;
            }

            // Decoder mode always resizes, whatever the stored flag says.
            if (this.blnUseAsDecoder ||
                myMaximize == 1)
            {
                chgFormSize();
            }
        }

        private void FaceDetectInitialize(bool isFaceReg)
        {
            // Face detection goes only to view 0. Fisheye setup below goes to every view.
            UserViewCtrls[0].FaceDetectInitialize(isFaceReg);
        }

        private void FisheyeInitialize(bool isFisheye)
        {
            for (int i = 0; i< UserViewCtrls.Count; i++ )
            {
                // The loop runs to UserViewCtrls.Count, not MAX_COUNT_VIEW, so every view that
                // exists is set.
                UserViewCtrls[i].FisheyeInitialize(isFisheye);
            }
        }

        private void StartFaceTrack(int mode)
        {
            // Face tracking, like face detection, runs only on view 0.
            UserViewCtrls[0].StartFaceTrack(mode);
        }

        /// <summary>
        /// Tells the other side that face tracking has ended on this monitor window. If mc is null,
        /// the call throws inside the try and the notice is dropped.
        /// </summary>
        void View_FaceTrackingEndEvent(object sender, EventArgs e)
        {
            EventObj evobj = new EventObj();
            try
            {
                evobj.FunctionNo = FuncNo.ClientFaceTrackingEnd;
                evobj.MonitorWindowNumber = MonitorWindowNumber;
                mc.sendmessage(evobj);
            }
            catch
            {
            }
            evobj = null;
        }

        /// <summary>
        /// Sends the thumbnail bytes and the operation number to the other side. It returns true
        /// even when sending threw.
        /// </summary>
        bool View_FaceThumbOperateEventHandler(byte[] imageSource, int opeNo)
        {
            EventObj evobj = new EventObj();
            try
            {
                evobj.FunctionNo = FuncNo.ClientFaceThumbOperate;
                evobj.SelectedFace = new ClsSelectedFaceNotify();
                evobj.SelectedFace.SelectedFaceImage = imageSource;
                evobj.SelectedFace.OperateNo = opeNo;
                evobj.MonitorWindowNumber = MonitorWindowNumber;
                mc.sendmessage(evobj);

                evobj.SelectedFace = null;
                evobj = null;
            }
            catch
            {
            }
            return true;
        }

        #region ASR500

        /// <summary>
        /// Turns a 1-based channel into an ASR500 camera index. Channel 3 gives index 2 when asr500
        /// is null or no camera ID is configured for that channel and server. When an ID is
        /// configured, CameraID2Index gives the index instead, and an ID that is not numeric makes
        /// Convert.ToUInt32 throw. Channel 0 wraps to 4294967295 in the unchecked cast.
        /// </summary>
        public uint ChannelToASR500CameraID(UserEvAPI asr500, int channel, String ServerAddress)
        {
            uint index = (uint)(channel - 1);

            if (asr500 == null)
            {
                return index;
            }

            String strAsrCamID = ASM970.Lib.XML.XMLServerInfo.getASR500CameraID((Int16)channel, ServerAddress, this.ASR500CamID);
            if (!String.IsNullOrEmpty(strAsrCamID))
            {
                index = (uint)asr500.CameraID2Index(Convert.ToUInt32(strAsrCamID));
            }

            return index;
        }

        /// <summary>
        /// ASR500 拡張Live画面を準備して、ライブを開始する。
        /// </summary>
        /// <param name="sender">ユーザーコントロールに当たるUserViewインスタンス</param>
        /// <param name="args"></param>
        private void ASR500_PlayLive(object sender, EventArgs args)
        {
            // ASR500MultiLiveCtrls holds one UserEvAPI per address, shared by every view showing
            // that address. Each view adds its window handle as a monitor, and live starts only
            // when the first monitor is registered. A sender that is not a UserView makes the cast
            // throw.
            UserView uv = (UserView)sender;

            int viewNum = uv.viewNum;

            string IPA = UserViewCtrls[viewNum].IPAddr;
            IntPtr handle = UserViewCtrls[viewNum].GetUserControlHandle();
            int myDispCh = UserViewCtrls[viewNum].DispCH;

            // The control is created, hosted and wired only the first time an address is seen.
            // Later views reuse it.
            if (!ASR500MultiLiveCtrls.ContainsKey(IPA))
            {
                string ipv4 = "";
                ASM970.Lib.ResolveHost.ClsResolveHostName resolveHost = new ASM970.Lib.ResolveHost.ClsResolveHostName();
                // The control connects to the resolved IPv4 address, but the dictionary stays
                // keyed by the view's original address text, which is what ASR500_PlayControl
                // looks up.
                if (!resolveHost.ResolveHostName(UserViewCtrls[viewNum].IPAddr, TIMER_RESOLVEHOST_VAL, ref ipv4))
                {
                    OutputLog.OutputLog("ASR500: FrmMonitor, ASR500_PlayLive ResolveHostName: Error:" + false, ASM970.Lib.WriteLog.LogLevel.DEBUG);
                    // If the name cannot be resolved, no control is created, so a later call
                    // sets it up again.
                    return;
                }

                // The control goes into the dictionary first, so the hosting code below, on either
                // thread, can fetch it by key.
                ASR500MultiLiveCtrls[IPA] = new UserEvAPI();


                // The WindowsFormsHost must be created and added on the window's thread. Invoke
                // waits until that is done, so the property settings below apply to a control that
                // is already hosted.
                if (this.Dispatcher.CheckAccess())
                {
                    var whost = new System.Windows.Forms.Integration.WindowsFormsHost();
                    //ASR500 の設定ボタンのドロップダウンが、ホストが表示されているとWPF側に表示できないので非表示にする
                    whost.Visibility = Visibility.Collapsed;
                    whost.Child = ASR500MultiLiveCtrls[IPA];
                    MonitorGrid.Children.Add(whost);
                }
                else
                {
                    Action act = delegate()
                    {
                        var whost = new System.Windows.Forms.Integration.WindowsFormsHost();
                        //ASR500 の設定ボタンのドロップダウンが、ホストが表示されているとWPF側に表示できないので非表示にする
                        whost.Visibility = Visibility.Collapsed;
                        whost.Child = ASR500MultiLiveCtrls[IPA];
                        MonitorGrid.Children.Add(whost);
                    };
                    this.Dispatcher.Invoke(act);
                }

                ASR500MultiLiveCtrls[IPA].IPAddr = ipv4;
                ASR500MultiLiveCtrls[IPA].Port = (UInt16)(UserViewCtrls[viewNum].HttpPort);
                ASR500MultiLiveCtrls[IPA].UserName = UserViewCtrls[viewNum].UserName;
                ASR500MultiLiveCtrls[IPA].Password = UserViewCtrls[viewNum].Password;

                // The handlers are attached only in this creation branch, once per address, so
                // repeated live requests do not attach them twice.
                ASR500MultiLiveCtrls[IPA].evError += new EventHandler<ASM970.Lib.EvApi.ErrorArgs>(ASR500_OnError);
                ASR500MultiLiveCtrls[IPA].evPSAPIPlayStatus += new EventHandler<ASM970.Lib.EvApi.PSAPIPlayStatusArgs>(ASR500_OnPSAPIPlayStatus);


                ASR500MultiLiveCtrls[IPA].ErrorEnable = 1;
                ASR500MultiLiveCtrls[IPA].PSAPIPlayStatusEnable = 1;

                ASR500MultiLiveCtrls[IPA].Open();
            }
            // The entry stays in the dictionary after ASR500_PlayControl closes it, so a later
            // live request on that address opens it again here.
            if (!ASR500MultiLiveCtrls[IPA].IsOpened())
            {
                ASR500MultiLiveCtrls[IPA].Open();
            }

            // The camera index is looked up with the resolved address as the server address, not
            // with the dictionary key.
            ASR500MultiLiveCtrls[IPA].AddMonitorInfo(handle, ChannelToASR500CameraID(ASR500MultiLiveCtrls[IPA], myDispCh, ASR500MultiLiveCtrls[IPA].IPAddr));

            ASR500MultiLiveCtrls[IPA].SetCurrentMonitor(handle);
            ASR500MultiLiveCtrls[IPA].FastLiveMode = UserViewCtrls[viewNum].FastLiveMode;

            // Audio receiving is set up only for view 0, using that view's enable and mute
            // settings.
            if (viewNum == 0)
            {
                ASR500MultiLiveCtrls[IPA].MultiAudioRcvEnable(handle);
                ASR500MultiLiveCtrls[IPA].AudioRcvEnable = UserViewCtrls[viewNum].AudioRcvEnable;
                ASR500MultiLiveCtrls[IPA].Mute = UserViewCtrls[viewNum].AudioRcvMute;
            }

            if (ASR500MultiLiveCtrls[IPA].GetMonitorInfoNum() == 1)	// flash Quest:620 設定済みのwindowが1つの場合のみ、ライブを開始する。
            {
                ASR500MultiLiveCtrls[IPA].StartMultiLive();
            }
        }

        /// <summary>
        /// ASR500 拡張Live画面のライブ停止を処理する。
        /// </summary>
        /// <param name="sender">ユーザーコントロールに当たるUserViewインスタンス</param>
        /// <param name="data"></param>
        private void ASR500_PlayControl(object sender, PlayControlArgs data)
        {
            // Handles only the LIVE stop. It removes this view's window handle from the shared
            // control, mutes audio when the view is 0, and sends the stop command only when this
            // view is the last monitor. For any command, the control is closed once no monitors
            // remain. The entry stays in the dictionary so ASR500_PlayLive can reopen it.
            UserView uv = (UserView)sender;
            string IPA = uv.IPAddr;
            int userViewNum = uv.viewNum;
            IntPtr userControlHandle = uv.GetUserControlHandle();
            if (ASR500MultiLiveCtrls.ContainsKey(IPA))
            {
                bool isRegistered;
                int iN;

                //Live停止
                switch (data.CommandB)
                {
                        //Live停止
                    case PLAY_COMMAND.LIVE:
                        isRegistered = false;
                        // The handle is searched for in the control's monitor list, so a view that
                        // never registered changes nothing.
                        for (iN = 0; iN < ASR500MultiLiveCtrls[IPA].GetMonitorInfoNum(); iN++)
                        {
                            if (ASR500MultiLiveCtrls[IPA].GetMonitorInfo(iN).WindowHandle == userControlHandle)
                            {
                                isRegistered = true;
                                break;
                            }
                        }
                        //登録済みであれば削除する
                        if (isRegistered == true)
                        {
                            if (userViewNum == 0)
                            {
                                ASR500MultiLiveCtrls[IPA].Mute = (int)UserEvAPI.INTERRUPT_CONTROL.ON;
                            }


                            // A count of 1 or less means this handle is the last monitor, so the
                            // stop goes to the control before the handle is removed. When other
                            // views are still watching, live keeps running for them.
                            if (ASR500MultiLiveCtrls[IPA].GetMonitorInfoNum() <= 1)
                            {
                                ASR500MultiLiveCtrls[IPA].PlayControl(data.CommandB, data.Speed);
                            }

                            //停止する
                            ASR500MultiLiveCtrls[IPA].DelMonitorInfo(userControlHandle);
                        }
                        break;
                    default:
                        break;
                }

                // This check runs after every command, not only LIVE, so a control left with no
                // monitors is closed.
                if (ASR500MultiLiveCtrls[IPA].GetMonitorInfoNum() < 1)
                {
                    ASR500MultiLiveCtrls[IPA].Close();
                }

            }
        }
        #endregion
    }

}
