/*
 * Decodes CGI request text handed over by a ClsCGIReception receiver and turns it into monitor
 * events. Each request is cut down to its "/cgi-bin/" part and routed by the receiver's message
 * markers to the live, playback, motion-detection or sync-play parser. The request is then split
 * into name/value items and checked against that kind's list of accepted names. The live and
 * playback parsers gather settings by zero-based screen index (0 to 15) into dictionaries, so the
 * items for one screen may arrive in any order, and then raise one event for each kind of data
 * found. All decoding runs under a static lock on the thread that raises the receiver's events,
 * and the receiver also holds the port, address and play-state values, so those members work only
 * until CGIServerStop releases it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using ASM970.monitor.ImageWindow;
using ASM970.monitor.WriteLog;
using ASM970.Lib.RemoteTransObject;
using ASM970.Lib.WriteLog;

namespace ASM970.monitor
{

    public partial class ClsCGIDecode
    {
        #region execute program type

        /// <summary>
        /// Compared by exact, case-sensitive equality against the VCODEC value of a live request.
        /// JPEG maps to StreamFormat 0, MPEG-4 to 1 and H264 to 3, and any other text maps to
        /// nothing.
        /// </summary>
        private const string STR_JPEG = "JPEG";
        private const string STR_MPEG4 = "MPEG-4";
        private const string STR_H264 = "H264";

        #endregion

        #region extension
        /// <summary>
        /// Public text for the ASR500 model. getDeviceType matches the same text through the EXACQs
        /// list, not through this constant.
        /// </summary>
        public const string Asr500Name = "ASR500";
        /// <summary>
        /// These codes are written to ClsPSAPISetting.DeviceType. The parsers compare DeviceType
        /// with -1 to mean "not yet known", so none of these codes may be -1. HD3XXNW is 0 and
        /// stays distinct from that marker.
        /// </summary>
        private const int DEVICE_TYPE_ASR500 = 500;
        private const int DEVICE_TYPE_HD3XXNW = 0;
        private const int DEVICE_TYPE_ND = 1;
        private const int DEVICE_TYPE_HD3000 = 2;
        private const int DEVICE_TYPE_GXE5 = 3;
        private const int DEVICE_TYPE_HD500 = 4;
        /// <summary>
        /// Screen indices run from 0 to 15, so 16 screens.
        /// </summary>
        private const int MAX_MONITOR_INDEX = 15;
        #endregion

        #region Event Handler
        /// <summary>
        /// エラー通知
        /// </summary>
        public event MyErrorHandler CGIErrorEvent;

        /// <summary>
        /// PS API情報を受け取りイベント
        /// </summary>
        public event MyPSAPISetHandler PSAPISettingEvent;

        /// <summary>
        /// 画面の分割状態を受け取りイベント
        /// </summary>
        public event MyMonitorSetHandler MonDivEvent;

        /// <summary>
        /// モニタ情報を受け取りイベント
        /// </summary>
        public event MyMonitorInfoHandler MonInfoEvent;

        /// <summary>
        /// PAUSE時のSYNCPLAY情報を受け取りイベント
        /// </summary>
        public event MySyncPlayInfoHandler SyncPlayInfoEvent;

        /// <summary>
        /// AVMD情報を受け取りイベント
        /// </summary>
        public event MyAVMDInfoHandler AVMDInfoEvent;

        /// <summary>
        /// 画面OFF情報を受け取りイベント
        /// </summary>
        public event MyMonitorOffHandler MonitorOffEvent;

        /// <summary>
        /// 音声ON/OFFを受け取りイベント
        /// </summary>
        public event MyAudioHandler AudioEvent;

        #endregion

        #region WORK property

        /// <summary>
        /// CGI受信用スレッド
        /// </summary>
        private ClsCGIReception myCGIRecp;

        /// <summary>
        /// 出力ログクラス
        /// </summary>
        private ClsOutputLog OutputLog;

        /// <summary>
        /// CGI開始文字列
        /// </summary>
        private string CGISTART { get { return "/cgi-bin/"; } }

        /// <summary>
        /// CGIサーバーのポート番号
        /// </summary>
        public int CGIServerPortNum
        {
            // Reads and writes go straight to the receiver, so a value set before CGIServerStart
            // is the one the receiver starts with. After CGIServerStop the receiver reference is
            // null and any access throws NullReferenceException.
            set { myCGIRecp.PortNum = value; }
            get { return myCGIRecp.PortNum; }
        }

        /// <summary>
        /// CGIサーバーのIPアドレス
        /// </summary>
        public string CGIServerIPAddress
        {
            // Writes through to the receiver in the same way as the port, with the same limit
            // after CGIServerStop.
            set { myCGIRecp.IPAddr = value; }
            get { return myCGIRecp.IPAddr; }
        }

        /// <summary>
        /// Forwards to the receiver's localAddr in the same way. It is a separate value from
        /// CGIServerIPAddress.
        /// </summary>
        public string CGIServerLocalIPA
        {
            set { myCGIRecp.localAddr = value; }
            get { return myCGIRecp.localAddr; }
        }


        /// <summary>
        /// Monitor状態
        /// </summary>
        public string[] CGIPLAYStatus = new string[] { "LIVE", "PLAYBACK", "REVERSE", "PAUSE", "FF", "REW", "STOP" };

        /// <summary>
        /// 機種別
        /// Encoder（世代が古い順）：GXE5
        /// </summary>
        private string[] Encoder = new string[] { "GXE5", "NT3" };
        /// <summary>
        /// Recorder：HD500
        /// </summary>
        private string[] Recorder = new string[] { "HD6", "HD7" };

        /// <summary>
        /// ニューエヌデザインレコーダー
        /// </summary>
        private string[] NDR = new string[] { "ND", "NV" };
        
        /// <summary>
        /// NW対応HD3xx
        /// 現在HD3xxはWABにてNW対応されている機器は存在しない
        /// NW対応HD3xxについてはtryのためとして、ASR500と同じHD500として
        /// 再生することとする(2013/10/31)
        /// </summary>
        private string[] HD3xxNW = new string[] { "HD3"};

        /// <summary>
        /// EXACQ
        /// </summary>
        private string[] EXACQs = new string[] { "ASR500"};

        #endregion
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ClsCGIDecode(int monitorWindowNumber = 0)
        {
            //ログの初期化
            OutputLog = new ClsOutputLog(monitorWindowNumber);
            //初期化
            myCGIRecp = new ClsCGIReception(monitorWindowNumber);
            // The handler runs synchronously on whatever thread the receiver raises MyRecved from.
            // All parsing and every event raised below therefore run on that thread too.
            myCGIRecp.MyRecved += new MyRecvHandler(myCGIRecp_MyRecved);
            // Hooked up together with MyRecved so that receiver errors reach CGIErrorEvent. Both
            // subscriptions are removed together in CGIServerStop.
            myCGIRecp.OnError += new MyErrorHandler(myCGIRecp_OnError);
        }

        /// <summary>
        /// Errors from the receiver thread are passed through unchanged, on the same thread.
        /// </summary>
        private void myCGIRecp_OnError(object sender, EventObj sendMes)
        {
            //ここでスレッドでエラー発生時にイベント発火する。
            //CGISendにもイベントを作って起動側にイベント発火が必要であれば発火させる。
            if(CGIErrorEvent != null) CGIErrorEvent(sender, sendMes);
        }

        /// <summary>
        /// CGI受信
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="RecvCGI"></param>
        void myCGIRecp_MyRecved(object sender, string RecvCGI)
        {
            // This line is logged before the lock is taken, so it can appear while another request
            // is still being decoded.
            writeLog("[CALL-CGIDecode]myCGIRecp_MyRecved", LogLevel.ALL);
            // Hands the raw request text to the locked entry point. Nothing is returned, and
            // results leave only through the events.
            opeStringMain(RecvCGI);
        }

        /// <summary>
        /// CGIサーバー開始
        /// </summary>
        public void CGIServerStart()
        {
            writeLog("[CALL-CGIDecode]CGIServerStart", LogLevel.ALL);
            // The receiver is created in the constructor, so Start can be called right after
            // construction. Calling it after CGIServerStop throws, because nothing creates a new
            // receiver.
            myCGIRecp.Start();
        }

        /// <summary>
        /// CGIサーバー終了
        /// </summary>
        public void CGIServerStop()
        {
            writeLog("[CALL-CGIDecode]CGIServerStop", LogLevel.ALL);
            // Removing with a new delegate works because delegates compare equal when they wrap
            // the same method on the same instance. Both constructor subscriptions are therefore
            // removed before the receiver is stopped.
            myCGIRecp.MyRecved -= new MyRecvHandler(myCGIRecp_MyRecved);
            myCGIRecp.OnError -= new MyErrorHandler(myCGIRecp_OnError);
            // The receiver is stopped before its reference is cleared. The instance cannot be
            // started again afterwards.
            myCGIRecp.stop();
            myCGIRecp = null;
        }

        /// <summary>
        /// PlayState設定
        /// </summary>
        /// <param name="viewNum"></param>
        /// <param name="State"></param>
        public void setPlayState(int viewNum, string State)
        {
            // No range check happens here. viewNum goes straight to the receiver's MonStatus
            // indexer, so the valid range is set there.
            myCGIRecp.MonStatus[viewNum] = State;
        }

        /// <summary>
        /// PlayState情報渡す
        /// </summary>
        /// <param name="viewNum"></param>
        public string getPlayState(int viewNum)
        {
            // Reads the same receiver slot that setPlayState writes.
            return myCGIRecp.MonStatus[viewNum];
        }

        #region Operation class
        /// <summary>
        /// CGI解析
        /// </summary>
        /// <param name="strCGI"></param>
        private void opeStringMain(string strCGI)
        {
            writeLog("[CALL-CGIDecode]opeStringMain", LogLevel.ALL);
            //アプリからのCGI群2013/06/21
            lock (syncObject)
            {
                // syncObject is static, so separate ClsCGIDecode instances also wait for each
                // other. The lock is held until every event raised for this request has returned
                // to this code.
                opeStringMainProc(strCGI);
            }
        }

        /// <summary>
        /// CGIProc
        /// </summary>
        /// <param name="strCGI"></param>
        private void opeStringMainProc(string strCGI)
        {
            writeLog("[CALL-CGIDecode]opeStringMainProc", LogLevel.ALL);
            // Markers are tested in the order live, play, AVMD, sync, and the first one found
            // anywhere in the text wins. A request holding more than one marker is parsed only by
            // the first. Each branch removes the marker plus "?" so the rest can be split into
            // name=value items. Text before the marker is not removed and ends up in the first
            // item's name, which still matches because names are compared by substring.
            string strAfter;
            // Requests without "/cgi-bin/" are only logged; no event is raised for them.
            if (divString(strCGI, out strAfter) == -1)
            { writeLog("[Error-CGIDecode]Wrong CGI...", LogLevel.ALL); }
            else if (strAfter.Contains(myCGIRecp.LIVEMES))
            {
                //LIVE要求
                strAfter = strAfter.Replace(myCGIRecp.LIVEMES + "?", "");
                // opeLive receives only the query part once the marker is gone, for example
                // "SCREEN=4&POS1=...".
                opeLive(strAfter);
            }
            else if (strAfter.Contains(myCGIRecp.PLAYMES))
            {
                //PLAY要求
                strAfter = strAfter.Replace(myCGIRecp.PLAYMES + "?", "");
                // Playback requests go to opePlay, whose name list and per-screen rules differ
                // from live.
                opePlay(strAfter);
            }
            else if (strAfter.Contains(myCGIRecp.AVMDMES))
            {
                //AVMD要求
                strAfter = strAfter.Replace(myCGIRecp.AVMDMES + "?", "");
                // Motion-detection release requests go to opeAVMD, which raises a single
                // AVMDInfoEvent.
                opeAVMD(strAfter);
            }
            else if (strAfter.Contains(myCGIRecp.ASMCTRLMES))
            {
                // 一時停止から開始の連動要求からあった通知への対応
                strAfter = strAfter.Replace(myCGIRecp.ASMCTRLMES + "?", "");
                // Sync-play notifications go to opeSyncPlay, which raises SyncPlayInfoEvent only
                // when a SYNCPLAY value is present.
                opeSyncPlay(strAfter);
            }
            else
            {
                // Reached when "/cgi-bin/" is present but none of the four markers is. As in the
                // first branch, only a log line is written.
                writeLog("[Error-CGIDecode]Wrong CGI...", LogLevel.ALL);
            }

            writeLog("[EXIT-CGIDecode]opeStringMainProc", LogLevel.ALL);
        }

        /// <summary>
        /// CGIの引数チェック
        /// </summary>
        /// <param name="strCGI"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        private bool chkCGI(string[][] strCGI, State state)
        {

            // Returns true only when at least one item was examined and the name of every examined
            // item contains one of the names listed for the state.
            writeLog("[CALL]chkCGI",LogLevel.ALL);

            // Starts false, so an empty array, or one whose first item has no '=', is rejected.
            // For example, SCREEN=4&POS1=x passes, SCREEN=4&XYZ=1 fails at the second item, and
            // SCREEN=4&USR passes because checking stops at the item without '='.
            bool correct = false;

            // Only names (element 0) are checked, and only by substring, so values are never
            // validated here. A live name such as XPORTX passes because it contains PORT.
            for (int i = 0; i < strCGI.Length; i++)
            {
                string work = strCGI[i][0];

                //USR,PASSWD者s対策の為
                //原因はSimm2のURLENCODEの問題でスペースが入る為と思われる
                //次のSIMMでは修正がかかっている為、このタイミングでOKとする
                if (strCGI[i].Length == 1) break;
                // The flag is reset for each item examined, so the items before a break stand.
                correct = false;

                // The four cases differ only in the list they search. An unknown state rejects the
                // whole request.
                switch (state)
                {
                    case (State.Live):
                        for (int j = 0; j < LiveParam.Length; j++)
                        {
                            if (work.Contains(LiveParam[j]))
                            {
                                correct = true;
                                break;
                            }
                        }
                        // One unmatched name rejects the entire request, so no event is raised for
                        // it, not even for its valid items.
                        if (correct == false) return false;
                        break;
                    case (State.Play):
                        for (int j = 0; j < PlayParam.Length; j++)
                        {
                            if (work.Contains(PlayParam[j]))
                            {
                                correct = true;
                                break;
                            }
                        }
                        if (correct == false) return false;
                        break;
                    case (State.AVMD):
                        for (int j = 0; j < AVMDParam.Length; j++)
                        {
                            if (work.Contains(AVMDParam[j]))
                            {
                                correct = true;
                                break;
                            }
                        }
                        if (correct == false) return false;
                        break;
                    case (State.Sync):
                        for (int j = 0; j < SyncParam.Length; j++)
                        {
                            if (work.Contains(SyncParam[j]))
                            {
                                correct = true;
                                break;
                            }
                        }
                        if (correct == false) return false;
                        break;
                    default:
                        return false;
                }
            }

            return correct;
        }

        /// <summary>
        /// CGI解析LIVE用
        /// </summary>
        /// <param name="strCGI"></param>

        private void opeLive(string strCGI)
        {
            
            writeLog("[CALL-CGIDecode]opeLive Start", LogLevel.ALL);
            // Each item comes back as the array produced by splitting on '='. An item without '='
            // has one element. An item with several '=' has more than two elements, and only the
            // first two are used below.
            string[][] resultCGI = deciphermentCGI(strCGI);
            //CGIチェック
            bool correctFormat = chkCGI(resultCGI, State.Live);

            //CGIを解析できたらイベント
            if (correctFormat == true)
            {
                #region Graphic setting

                // i and j are declared outside the loops. val is shared by all items, but every
                // screen-numbered item sets it again before use.
                int i, j;
                int val = 0;
                // httpFlag links the IP4 test to the POS case for the same item. It is cleared
                // when used and when the number is out of range, so it never carries over to a
                // later item.
                bool httpFlag = false;

                // Keyed by zero-based screen index. POS, PORT, VCODEC, USR, PASSWD, MODEL, HEALTH
                // and INETMODE items for the same screen are merged into one entry.
                Dictionary<int, ClsPSAPISetting> dicPSAPISet = new Dictionary<int, ClsPSAPISetting>();
                // Holds SCREEN and PATTERN, which apply to the whole display rather than to one
                // screen.
                clsCGIParts cgi = new clsCGIParts();
                // Holds title, display info and alarm, keyed by screen index.
                Dictionary<int, clsMonDisp> dicDispMes = new Dictionary<int, clsMonDisp>();
                // Holds the screens named by plain POS items (without IP4). The list is handed to
                // MonitorOffEvent.
                List<int> listHlsState = new List<int>();
                // A single object serves the whole request; see the AUDIO case.
                clsAudio audio = new clsAudio();

                for (i = 0; i < resultCGI.Length; i++)
                {
                    // Items without '=' are skipped. Items that follow such an item were not
                    // examined by chkCGI and are used here only if their name matches LiveParam.
                    if (resultCGI[i].Length < 2) continue;
                    string lstrResult = resultCGI[i][0];
                    // Names are tried in LiveParam order and the first substring match wins. This
                    // is why "PB_"-free names like "PORT" must stay after "POS", and why adding a
                    // name that contains an earlier one changes routing.
                    for (j = 0; j < LiveParam.Length; j++)
                    {
                        // Because matching is by substring, a name like RESOLUTION1 matches index
                        // 5 and VCODEC1 matches index 4. Indices 5, 6, 7 and 11 (RESOLUTION,
                        // FRATE, CATEGORY, SRN_ID) have no case below, so such items are accepted
                        // but stored nowhere.
                        if (lstrResult.Contains(LiveParam[j]))
                        {
                            // A fresh object is made for each matched item. It is either stored as
                            // a new entry or used only to carry one value into the screen's
                            // existing entry.
                            ClsPSAPISetting PSAPI = new ClsPSAPISetting();
                            clsMonDisp monDisp = new clsMonDisp();

                            //SCREEN,PATTERN以外の場合、画面番号を取る(ビット51～54)
                            if (j >= 2)
                            {
                                // STREAM and PAGE, indices 18 and 19, are skipped before any
                                // screen number is read.
                                if (j >= 18) break;

                                if (j == 2)
                                {
                                    // IP4に変更されているらしい、当面は吸収できるように対応
                                    if (lstrResult.Contains("IP4"))
                                    {
                                        httpFlag = true; // IP設定箇所の特定用に Httpフラグ追加
                                        lstrResult = lstrResult.Replace("IP4", "IP");
                                    }
                                }

                                // All digits in the name are joined before 1 is subtracted: POS3
                                // gives index 2, POS16 gives 15, and a name with no digits gives
                                // -1 and is dropped. The IP4 replacement above matters here,
                                // because a name like IP4_POS3 would otherwise join to 43 and fall
                                // out of range.
                                val = getNumInString(lstrResult) - 1;

                                //画面数以上なら無視（通常は16面移行はエラーとしている）
                                if (val < 0 || val > MAX_MONITOR_INDEX) { httpFlag = false; break; }

                                switch (j)
                                {
                                    case (2): // POS
                                        
                                        // Only a POS item that carried "IP4" in its name is taken
                                        // as an address. A plain POS item instead lists its screen
                                        // for MonitorOffEvent.
                                        if (httpFlag == true) // 2014/2/20 IPアドレス設定時（Ver3.13～） httpの場合 IP/Port で左右に来るのでフラグ管理
                                        { 
                                            httpFlag = false;
                                            if (resultCGI[i][1].Contains("/"))
                                            {
                                                // The value is split at the first '/'. The part
                                                // before it becomes the address, and the digits of
                                                // the part after it become the channel. A value like
                                                // A/ch3 gives address A and channel 3, and a path
                                                // with no digits gives channel 0.
                                                int num = resultCGI[i][1].IndexOf("/");
                                                string ip = resultCGI[i][1].Substring(0, num);
                                                string httpdpath = resultCGI[i][1].Substring(num + 1);
                                                // Overwriting the item's value lets the shared
                                                // assignment below store only the address part.
                                                resultCGI[i][1] = ip;
                                                int chnNum = getNumInString(httpdpath);
                                                PSAPI.CHNo = chnNum;
                                            }
                                            else
                                            {
                                                // With no path, channel 1 and device type HD3000 are
                                                // assumed. A later MODEL item can still replace the
                                                // device type.
                                                PSAPI.CHNo = 1;

                                                //HD3はHTTPサーバーの機能が実装されている。2013/11/1
                                                PSAPI.DeviceType = DEVICE_TYPE_HD3000;
                                            }

                                            // Both branches meet here. In the branch without a
                                            // path, the value is used whole as the address.
                                            PSAPI.IPAddress = resultCGI[i][1];

                                            // Each case either updates only its own field on an
                                            // existing entry or stores the fresh object. This lets
                                            // the items for a screen arrive in any order.
                                            if (dicPSAPISet.ContainsKey(val))
                                            {
                                                dicPSAPISet[val].CHNo = PSAPI.CHNo;
                                                // CHNo and IPAddress always overwrite the existing
                                                // entry. DeviceType is copied only when it is not
                                                // -1. In the branch without a path it is HD3000,
                                                // which replaces any type an earlier MODEL item set
                                                // for this screen.
                                                if (PSAPI.DeviceType != -1) dicPSAPISet[val].DeviceType = PSAPI.DeviceType;
                                                dicPSAPISet[val].IPAddress = PSAPI.IPAddress;
                                            }
                                            else
                                            {
                                                dicPSAPISet.Add(val, PSAPI);
                                            }
                                        }
                                        else 
                                        {
                                            // A screen named twice appears twice in the list,
                                            // because duplicates are not removed.
                                            listHlsState.Add(val);
                                        }
                                        break;
                                    case (3): //port
                                        
                                        int Port;
                                        // A port that is not an integer leaves the screen's entry
                                        // untouched, and creates none if the screen has no entry
                                        // yet.
                                        if (int.TryParse(resultCGI[i][1], out Port))
                                        {
                                            PSAPI.PortNo = Port;

                                            if (dicPSAPISet.ContainsKey(val))
                                            {
                                                dicPSAPISet[val].PortNo = PSAPI.PortNo;
                                            }
                                            else
                                            {
                                                dicPSAPISet.Add(val, PSAPI);
                                            }
                                        }
                                        break;
                                    case (4): //VCODEC
                                        // Any codec other than these three leaves StreamFormat at
                                        // the default of ClsPSAPISetting.
                                        switch (resultCGI[i][1])
                                        {
                                            case (STR_JPEG):
                                                PSAPI.StreamFormat = 0;
                                                break;
                                            case (STR_MPEG4):
                                                PSAPI.StreamFormat = 1;
                                                break;
                                            case (STR_H264):
                                                PSAPI.StreamFormat = 3;
                                                break;
                                        }

                                        // The value is copied even when the codec was not
                                        // recognised. An unrecognised codec therefore writes the
                                        // fresh object's default StreamFormat over an existing
                                        // entry.
                                        if (dicPSAPISet.ContainsKey(val))
                                        {
                                            dicPSAPISet[val].StreamFormat = PSAPI.StreamFormat;
                                        }
                                        else
                                        {
                                            dicPSAPISet.Add(val, PSAPI);
                                        }

                                        break;
                                    case (8): //USR
                                        // The value was already Base64-decoded in deciphermentCGI
                                        // when the item text begins with USR. It is stored without
                                        // URL decoding.
                                        PSAPI.USRName = resultCGI[i][1];

                                        if (dicPSAPISet.ContainsKey(val))
                                        {
                                            dicPSAPISet[val].USRName = PSAPI.USRName;
                                        }
                                        else
                                        {
                                            dicPSAPISet.Add(val, PSAPI);
                                        }

                                        break;
                                    case (9):
                                        // Like USR, the password was Base64-decoded upstream when
                                        // the item text begins with PASSWD, and it is stored as
                                        // is.
                                        PSAPI.PassWD = resultCGI[i][1];

                                        if (dicPSAPISet.ContainsKey(val))
                                        {
                                            dicPSAPISet[val].PassWD = PSAPI.PassWD;
                                        }
                                        else
                                        {
                                            dicPSAPISet.Add(val, PSAPI);
                                        }
                                        
                                        break;
                                    case (10):

                                        // UrlDecode also turns '+' into a space, and Trim removes
                                        // surrounding white space, before the title is stored.
                                        monDisp.TITLE = HttpUtility.UrlDecode(resultCGI[i][1]).Trim();
                                        //モニターにタイトル必ず入っているのでEventメンバしかtitleはださない。

                                        if (dicDispMes.ContainsKey(val))
                                        {
                                            dicDispMes[val].TITLE = monDisp.TITLE;
                                        }
                                        else
                                        {
                                            dicDispMes.Add(val, monDisp);
                                        }
                                        break;
                                    case (12)://SRC_ID:DISPINFO

                                        // monDisp is filled in place. When the value has no %0D%0A
                                        // separator, opeDispInfo sets nothing, and the initial
                                        // ScreenID and CameraTitle are still copied onto an
                                        // existing entry below.
                                        opeDispInfo(resultCGI[i][1], ref monDisp);
                                        //Event飛ばすのモニタータイトルが入っているので

                                        if (dicDispMes.ContainsKey(val))
                                        {
                                            dicDispMes[val].ScreenID = monDisp.ScreenID;
                                            dicDispMes[val].CameraTitle = monDisp.CameraTitle;
                                        }
                                        else
                                        {
                                            dicDispMes.Add(val, monDisp);
                                        }
                                     
                                        break;
                                    case (13)://ALARM

                                        if (dicDispMes.ContainsKey(val))
                                        {
                                            // Alarm text is kept raw, without the URL decoding
                                            // that the title gets.
                                            dicDispMes[val].ALARM = resultCGI[i][1];
                                        }
                                        else
                                        {
                                            monDisp.ALARM = resultCGI[i][1];
                                            dicDispMes.Add(val, monDisp);
                                        }

                                        break;
                                    case (14)://AUDIO
                                        {
                                            // Only one audio object exists per request, so the
                                            // last AUDIO item wins.
                                            audio.chnl = val;
                                            // The on/off text is passed through raw. chnl holds
                                            // the zero-based screen index read from the item's
                                            // name.
                                            audio.AudioOnOff = resultCGI[i][1];
                                            break;
                                        }
                                    case (15): //MODEL
                                        
                                        string str = HttpUtility.UrlDecode(resultCGI[i][1]);
                                        // Checked before the Add so that the unknown-model branch
                                        // below can tell a new entry from one that already held
                                        // data.
                                        bool modelKeyExists = dicPSAPISet.ContainsKey(val);
                                        if (!modelKeyExists) dicPSAPISet.Add(val, PSAPI);
                                        // The decoded text replaces any earlier MODEL for the
                                        // screen. A MODEL item also creates the screen's entry
                                        // when none exists.
                                        dicPSAPISet[val].MODEL = str;

                                        // The type comes from the raw value, while MODEL stores
                                        // the URL-decoded text.
                                        int deviceType = getDeviceType(resultCGI[i][1]);
                                        // For example, a model text containing HD7 gives HD500
                                        // (4), and one containing GXE5 gives GXE5 (3), both of
                                        // which overwrite the entry's type.
                                        if (deviceType != -1) dicPSAPISet[val].DeviceType = deviceType;
                                        else
                                        {
                                            // When the model is unknown, a new entry gets HD3000.
                                            // An existing entry gets HD3000 only if its type is
                                            // still -1, so a type already set from POS is kept.
                                            if (modelKeyExists)
                                            {
                                                if (dicPSAPISet[val].DeviceType == -1) dicPSAPISet[val].DeviceType = DEVICE_TYPE_HD3000;
                                            }
                                            //HD3の場合はモデルが取れていない為、HDRとして扱うようにする
                                            //この仕様は機器への影響がない為、ここでフォローしている
                                            else dicPSAPISet[val].DeviceType = DEVICE_TYPE_HD3000;
                                        }
                                        
                                        break;
                                    case (16): //HealthCHeck HLS
                                        
                                        //assumesに対応する為にNOOKならフラグをたてる
                                        PSAPI.HlsState = 0;
                                        // Any value other than exactly "OK" sets HlsState to 1.
                                        if (resultCGI[i][1] == "OK") PSAPI.HlsState = 0;
                                        else PSAPI.HlsState = 1;
                                        
                                        // HlsState ends as 0 only for exactly "OK". An empty or
                                        // lowercase value gives 1.
                                        if (dicPSAPISet.ContainsKey(val))
                                        {
                                            dicPSAPISet[val].HlsState = PSAPI.HlsState;
                                        }
                                        else
                                        {
                                            dicPSAPISet.Add(val, PSAPI);
                                        }
                                        break;
                                    case (17): //INTERNET MODE

                                        PSAPI.INetMode = 0;
                                        // Only the exact lowercase "on" enables internet mode.
                                        if (resultCGI[i][1] == "on") PSAPI.INetMode = 1;
                                        else PSAPI.INetMode = 0;

                                        if (dicPSAPISet.ContainsKey(val))
                                        {
                                            dicPSAPISet[val].INetMode = PSAPI.INetMode;
                                        }
                                        else
                                        {
                                            dicPSAPISet.Add(val, PSAPI);
                                        }

                                        break;
                                    case (18):  //StreamResult with PAGEKEY
                                        //この値は無視する
                                        //理由：LIVEの場合はPLAYと違ってモニタが使われることはない為
                                        break;
                                    case (19):  //PAGE
                                        //この値は無視する
                                        //理由：LincePLUSによって処理されたあとの為商議は必要ない
                                        break;
                                }

                                // Fresh objects are made for every matched item, so an object
                                // stored in a dictionary is never reused for another screen.
                                PSAPI = null;
                                monDisp = null;
                                // This break ends the name search, so each item is applied under
                                // its first matching name only.
                                break;
                            }
                            else
                            {
                                switch (j)
                                {
                                    // SCREEN and PATTERN sit at indices 0 and 1, so they land here
                                    // instead of in the screen-numbered branch. A later SCREEN or
                                    // PATTERN item replaces an earlier one.
                                    case (0): //SCREEN
                                        cgi.SCREEN = resultCGI[i][1];
                                        break;
                                    case (1): //PATTERN
                                        cgi.PATTERN = resultCGI[i][1];
                                        break;
                                }
                                // SCREEN and PATTERN are stored as received, with no screen number
                                // or range check.
                                break;
                            }
                        }
                    }
                }

                //Eventへ通知
                //停止情報があったらイベント投げる
                if (listHlsState.Count > 0)
                {
                    // Events go out in a fixed order: MonitorOff, Audio, MonDiv, MonInfo,
                    // PSAPISetting. All use a null sender and all run inside the lock taken in
                    // opeStringMain.
                    if (MonitorOffEvent != null)
                        MonitorOffEvent(null, listHlsState);
                    // The list and dictionaries are cleared right after their events return. A
                    // handler that keeps a reference ends up with an empty collection, so it must
                    // copy what it needs before returning.
                    listHlsState.Clear();
                }
                listHlsState = null;

                //AUDIO情報があったらイベント投げる
                if (audio.chnl != -1)
                {
                    if (AudioEvent != null)
                        AudioEvent(null, audio);
                }
                audio = null;

                //モニター分割数があったらイベント投げる
                if (!String.IsNullOrEmpty(cgi.SCREEN))
                {
                    if (MonDivEvent != null)
                        MonDivEvent(null, cgi);
                }
                cgi = null;

                //DISPINFO情報があったらイベント投げる
                if (dicDispMes.Count > 0)
                {
                    // Raised once with the display data for every screen. Each entry holds only
                    // the fields its items supplied.
                    if (MonInfoEvent != null)
                        MonInfoEvent(null, dicDispMes);
                    dicDispMes.Clear();
                }
                dicDispMes = null;

                //PSAPINGの情報があったらイベント投げる
                if (dicPSAPISet.Count > 0)
                {
                    // Handlers get one dictionary covering all screens of the request. Entries may
                    // be partial, for example a port with no address.
                    if (PSAPISettingEvent != null)
                        PSAPISettingEvent(null, dicPSAPISet);
                    dicPSAPISet.Clear();
                }
                dicPSAPISet = null;

                #endregion
            }
            writeLog("[CALL-CGIDecode]opeLive End",LogLevel.ALL);
            resultCGI = null;
        }


        /// <summary>
        /// モニター番号、画面タイトル取得
        /// </summary>
        /// <param name="strDispInfo"></param>
        /// <param name="lMonDisp"></param>
        private void opeDispInfo(string strDispInfo, ref clsMonDisp lMonDisp)
        {
            //アンパサンとカンマがいる為

            int index = strDispInfo.IndexOf("%0D%0A");

            if (index != -1)
            {
                string sc = strDispInfo.Substring(0, index);
                // The offset 6 is the length of "%0D%0A". For example, "A%0D%0AB" gives screen "A"
                // and camera "B".
                string ca = strDispInfo.Substring(index + 6, strDispInfo.Length - (index + 6));

                sc = HttpUtility.UrlDecode(sc);
                ca = HttpUtility.UrlDecode(ca);

                lMonDisp.ScreenID = sc.Trim();
                lMonDisp.CameraTitle = ca.Trim();

            }


        }

        /// <summary>
        /// モデルから機種　
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        private int getDeviceType(string model)
        {
            int deviceType = -1;

            if (!String.IsNullOrEmpty(model))
            {
                //Encoder
                for (int i = 0; i < Encoder.Length; i++)
                {
                    if (model.Contains(Encoder[i]))
                    {
                        deviceType = DEVICE_TYPE_GXE5;
                        return deviceType;
                    }
                }

                //Recoder
                for (int i = 0; i < Recorder.Length; i++)
                {
                    if (model.Contains(Recorder[i]))
                    {
                        deviceType = DEVICE_TYPE_HD500;
                        return deviceType;
                    }
                }

                //ND
                for (int i = 0; i < NDR.Length; ++i)
                {
                    if (model.Contains(NDR[i]))
                    {
                        deviceType = DEVICE_TYPE_ND;
                        return deviceType;
                    }
                }

                //HD3
                for (int i = 0; i < HD3xxNW.Length; ++i)
                {
                    if (model.Contains(HD3xxNW[i]))
                    {
                        deviceType = DEVICE_TYPE_HD3XXNW;
                        return deviceType;
                    }
                }

                //EXAC
                for(int i=0;i < EXACQs.Length; ++i)
                {
                    if (model.Contains(EXACQs[i]))
                    {
                        deviceType = DEVICE_TYPE_ASR500;
                        return deviceType;
                    }
                }
                
               
            }

            return deviceType;
        }


        /// <summary>
        /// CGI解析
        /// </summary>
        /// <param name="strCGI"></param>
        private void opePlay(string strCGI)
        {
            writeLog("[CALL-CGIDecode]opePlay Start", LogLevel.ALL);
            // Splitting and checking work as in live, with PlayParam as the accepted names.
            string[][] resultCGI = deciphermentCGI(strCGI);
            bool correctFormat = chkCGI(resultCGI, State.Play);

            //CGIを解析できたらイベント
            if (correctFormat == true)
            {

                #region Graphic setting

                int i, j;
                // Starts at 0, so a MODEL item that comes before any screen-numbered item is
                // applied to screen index 0. An out-of-range val stays set too, and a MODEL item
                // that follows it is dropped.
                int val = 0;

                // Keyed by zero-based screen index, as in live. Playback has no MonitorOff list
                // and no SCREEN/PATTERN object.
                Dictionary<int, ClsPSAPISetting> dicPSAPISet = new Dictionary<int, ClsPSAPISetting>();
                Dictionary<int, clsMonDisp> dicDispMes = new Dictionary<int, clsMonDisp>();
                clsAudio audio = new clsAudio();

                for (i = 0; i < resultCGI.Length; i++)
                {
                    // Items without '=' are skipped, as in live.
                    if (resultCGI[i].Length < 2) continue;
                    string lstrResult = resultCGI[i][0];
                    // "TIMEF" comes before "TIME" in PlayParam, so "TIMEF" items land on index 3
                    // and are ignored. Only a bare "TIME" reaches index 4.
                    for (j = 0; j < PlayParam.Length; j++)
                    {
                        // Indices 3, 5, 6, 8, 9 and 17 (TIMEF, BASECH, RATE, SDBACKUP, SRN_ID,
                        // PAGE) have no case that stores anything, so these items pass chkCGI and
                        // are then ignored.
                        if (lstrResult.Contains(PlayParam[j]))
                        {
                            ClsPSAPISetting PSAPI = new ClsPSAPISetting();
                            clsMonDisp monDisp = new clsMonDisp();

                            //PB_POS,PORTの場合、画面番号を取る(ビット45～48)
                            if (j <= 1)
                            {
                                // Here the IP4 replacement affects only the screen number, because
                                // in playback every PB_POS value is treated as an address.
                                if (lstrResult.Contains("IP4"))
                                {
                                    lstrResult = lstrResult.Replace("IP4", "IP");
                                }

                                // Same digit join and range as in live. For example, "PB_POS2"
                                // gives screen index 1.
                                val = getNumInString(lstrResult) - 1;
                                //画面数以上なら無視（一旦はエラーはかえさない）
                                if (val < 0 || val > MAX_MONITOR_INDEX) break;

                                switch (j)
                                {
                                    case (0): //PB_POS

                                        // Same "addr/path" split as in live. Without a path,
                                        // channel 1 is used, and no device type is set here.
                                        if (resultCGI[i][1].Contains("/"))
                                        {
                                            int num = resultCGI[i][1].IndexOf("/");
                                            string ip = resultCGI[i][1].Substring(0, num);
                                            string httpdpath = resultCGI[i][1].Substring(num + 1);

                                            // The digits of the path become the channel: addr/ch2
                                            // gives 2, and a path without digits gives 0.
                                            int chnNum = getNumInString(httpdpath);
                                            PSAPI.IPAddress = ip;
                                            PSAPI.CHNo = chnNum;


                                        }
                                        else
                                        {
                                            PSAPI.IPAddress = resultCGI[i][1];
                                            PSAPI.CHNo = 1;
                                        }

                                        // Address and channel always overwrite the existing entry.
                                        // PB_POS never touches DeviceType in playback.
                                        if (dicPSAPISet.ContainsKey(val))
                                        {
                                            dicPSAPISet[val].IPAddress = PSAPI.IPAddress;
                                            dicPSAPISet[val].CHNo = PSAPI.CHNo;
                                        }
                                        else
                                        {
                                            dicPSAPISet.Add(val, PSAPI);
                                        }
                                        break;
                                    case (1): //port
                                        int Port;
                                        // A port that is not an integer is dropped, as in live.
                                        if (int.TryParse(resultCGI[i][1], out Port))
                                        {
                                            PSAPI.PortNo = Port;

                                            if (dicPSAPISet.ContainsKey(val))
                                            {
                                                dicPSAPISet[val].PortNo = PSAPI.PortNo;
                                            }
                                            else
                                            {
                                                dicPSAPISet.Add(val, PSAPI);
                                            }
                                        }
                                        break;
                                    default:
                                        break;
                                }

                                // The position and port items leave the loop here and never reach
                                // the switch below.
                                break;
                            }

                            // Only items with index 2 or above reach this switch. Each per-screen
                            // case below reads the screen number from its own name.
                            switch (j)
                            {
                                case (2):
                                    // The command text is stored raw and is not checked against
                                    // any list here.
                                    PSAPI.PLAYCMD = resultCGI[i][1];

                                    // PLAYCMD, TIME and STEP are copied to every entry that
                                    // already exists and are not stored otherwise. Items that
                                    // arrive before any PB_POS or PORT are therefore lost.
                                    if (dicPSAPISet.Count > 0)
                                    {
                                        foreach (int key in dicPSAPISet.Keys)
                                        {
                                            dicPSAPISet[key].PLAYCMD = PSAPI.PLAYCMD;
                                        }
                                    }
                                    
                                    break;
                                case (4):

                                    // TIME is kept as raw text. No date or time parsing happens
                                    // here.
                                    PSAPI.TIME = resultCGI[i][1];

                                    if (dicPSAPISet.Count > 0)
                                    {
                                        foreach (int key in dicPSAPISet.Keys)
                                        {
                                            dicPSAPISet[key].TIME = PSAPI.TIME;
                                        }
                                    }
                                    break;
                                case (7): //STEP

                                    int step;
                                    // A STEP that is not a number is dropped.
                                    if (int.TryParse(resultCGI[i][1], out step))
                                    {
                                        PSAPI.STEP = step;

                                        if (dicPSAPISet.Count > 0)
                                        {
                                            foreach (int key in dicPSAPISet.Keys)
                                            {
                                                dicPSAPISet[key].STEP = PSAPI.STEP;
                                            }
                                        }
                                    }
                                    break;
                                case (10)://TITLE

                                    //画面番号取る 切ない
                                    val = getNumInString(lstrResult) - 1;
                                    // Each per-screen item reads its own screen number from its
                                    // name and is dropped when the number is out of range.
                                    if (val < 0 || val > MAX_MONITOR_INDEX) break;

                                    // The title is decoded and trimmed in the same way as in live.
                                    monDisp.TITLE = HttpUtility.UrlDecode(resultCGI[i][1]).Trim();

                                    if (dicDispMes.ContainsKey(val))
                                    {
                                        dicDispMes[val].TITLE = monDisp.TITLE;
                                    }
                                    else
                                    {
                                        dicDispMes.Add(val, monDisp);
                                    }

                                    break;

                                case (11): //SRC_ID:DISPINFO

                                    //画面番号取る 切ない
                                    val = getNumInString(lstrResult) - 1;
                                    if (val < 0 || val > MAX_MONITOR_INDEX) break;

                                    // As in live, a value without a separator leaves ScreenID and
                                    // CameraTitle at their initial values, and these still reach
                                    // an existing entry.
                                    opeDispInfo(resultCGI[i][1], ref monDisp);
                                    //Event飛ばすのモニタータイトルが入っているので

                                    if (dicDispMes.ContainsKey(val))
                                    {
                                        dicDispMes[val].ScreenID = monDisp.ScreenID;
                                        dicDispMes[val].CameraTitle = monDisp.CameraTitle;
                                    }
                                    else
                                    {
                                        dicDispMes.Add(val, monDisp);
                                    }
                                    break;

                                case (12): //USR

                                    //画面番号取る 切ない
                                    val = getNumInString(lstrResult) - 1;
                                    if (val < 0 || val > MAX_MONITOR_INDEX) break;

                                    // The user name was already Base64-decoded upstream, because
                                    // deciphermentCGI tests the same USR and PASSWD prefixes for
                                    // every kind of request.
                                    PSAPI.USRName = resultCGI[i][1];

                                    if (dicPSAPISet.ContainsKey(val))
                                    {
                                        dicPSAPISet[val].USRName = PSAPI.USRName;
                                    }
                                    else
                                    {
                                        dicPSAPISet.Add(val, PSAPI);
                                    }
                                    break;

                                case (13):

                                    //画面番号取る 切ない
                                    val = getNumInString(lstrResult) - 1;
                                    if (val < 0 || val > MAX_MONITOR_INDEX) break;

                                    // The password was decoded upstream in the same way and is
                                    // stored as is.
                                    PSAPI.PassWD = resultCGI[i][1];

                                    if (dicPSAPISet.ContainsKey(val))
                                    {
                                        dicPSAPISet[val].PassWD = PSAPI.PassWD;
                                    }
                                    else
                                    {
                                        dicPSAPISet.Add(val, PSAPI);
                                    }
                                    break;
                                case (14):

                                    //画面番号取る 切ない
                                    val = getNumInString(lstrResult) - 1;
                                    if (val < 0 || val > MAX_MONITOR_INDEX) break;

                                   

                                    if (dicDispMes.ContainsKey(val))
                                    {
                                        // Alarm text is stored raw, as in live.
                                        dicDispMes[val].ALARM = resultCGI[i][1];
                                    }
                                    else
                                    {
                                        monDisp.ALARM = resultCGI[i][1];
                                        dicDispMes.Add(val, monDisp);
                                    }

                                    break;

                                case (15):{

                                    //画面番号取る 切ない
                                    val = getNumInString(lstrResult) - 1;
                                    if (val < 0 || val > MAX_MONITOR_INDEX) break;

                                    // As in live, a single audio object serves the request, so the
                                    // last in-range AUDIO item wins.
                                    audio.chnl = val;
                                    audio.AudioOnOff = resultCGI[i][1];
                                    break;
                                }

                                case (16)://MODEL

                                    // MODEL reads no number from its own name. It uses val as left
                                    // by the last item that set it.
                                    if (val < 0 || val > MAX_MONITOR_INDEX) break;

                                    string str = HttpUtility.UrlDecode(resultCGI[i][1]);
                                    // When the screen has no entry yet, the fresh object is stored
                                    // and then receives the model text.
                                    if (!dicPSAPISet.ContainsKey(val)) dicPSAPISet.Add(val, PSAPI);
                                    dicPSAPISet[val].MODEL = str;

                                    int deviceType = getDeviceType(resultCGI[i][1]);
                                    // Only these types overwrite DeviceType. Encoder models and
                                    // unknown models leave the earlier value.
                                    if (deviceType == DEVICE_TYPE_HD500 || deviceType == DEVICE_TYPE_ND 
                                        || deviceType == DEVICE_TYPE_HD3XXNW || deviceType == DEVICE_TYPE_ASR500)
                                            dicPSAPISet[val].DeviceType = deviceType;
                                    break;

                                case (17)://StreamResult with PAGEKEY
                                    //この値は無視する
                                    //理由：LIVEの場合はPLAYと違ってモニタが使われることはない為
                                    break;
                                default:
                                    break;
                            }

                            PSAPI = null;
                            monDisp = null;
                            break;
                        }
                    }
                }

                //Eventへ通知

                //音声情報があったらイベント
                if (audio.chnl != -1)
                {
                    // Playback raises only Audio, MonInfo and PSAPISetting, in that order and with
                    // a null sender. It raises no MonDivEvent or MonitorOffEvent.
                    if (AudioEvent != null) AudioEvent(null, audio);
                }
                audio = null;

                //画面情報があったらイベント
                if (dicDispMes.Count > 0 && MonInfoEvent != null)
                {
                    // Unlike live, the dictionaries are not cleared after their events. A handler
                    // that keeps a reference still sees the contents afterwards.
                    MonInfoEvent(null, dicDispMes);
                }

                //PSAPIがあったらイベント
                if (dicPSAPISet.Count > 0 && PSAPISettingEvent != null)
                {
                    // A PLAYCMD, TIME or STEP that arrived after the PB_POS and PORT items is
                    // present on every entry. One that arrived before them is missing from all
                    // entries.
                    PSAPISettingEvent(null, dicPSAPISet);
                }

                #endregion
            }

            writeLog("[CALL-CGIDecode]opePlay End", LogLevel.ALL);
            //後始末
            resultCGI = null;
        }

        /// <summary>
        /// CGI解析AVMD解除用
        /// </summary>
        /// <param name="strCGI"></param>
        private void opeAVMD(string strCGI)
        {
            writeLog("[CALL-CGIDecode]opeAVMD Start", LogLevel.ALL);
            // Splitting and checking work as for the other kinds, with AVMDParam as the accepted
            // names.
            string[][] resultCGI = deciphermentCGI(strCGI);
            //CGIチェック
            bool correctFormat = chkCGI(resultCGI, State.AVMD);

            //CGIを解析できたらイベント
            if (correctFormat == true)
            {
                #region Graphic setting

                int i, j;

                // One info object serves the request. Any det slot not named by an item keeps its
                // initial value.
                clsAVMDInfo Info = new clsAVMDInfo();

                for (i = 0; i < resultCGI.Length; i++)
                {
                    if (resultCGI[i].Length < 2) continue;
                    string lstrResult = resultCGI[i][0];
                    // "ch" is tested first, in lowercase and case-sensitively, so any name
                    // containing "ch" is taken as the channel. PAGE (index 6) is accepted but has
                    // no case.
                    for (j = 0; j < AVMDParam.Length; j++)
                    {
                        if (lstrResult.Contains(AVMDParam[j]))
                        {
                            int val;
                            switch (j)
                            {
                                case (0)://CH NO
                                    // A channel that is not a number parses as 0, which gives chnl
                                    // -1. Channel numbers are 1-based in the request.
                                    int.TryParse(resultCGI[i][1], out val);
                                    Info.chnl = val - 1;
                                    break;
                                // det1..det5 map to det[0]..det[4].
                                case (1): //VIDEO DATA
                                    Info.det[0] = resultCGI[i][1];
                                    break;
                                case (2): //VIDEO DATA
                                    Info.det[1] = resultCGI[i][1];
                                    break;
                                case (3): //VIDEO DATA
                                    Info.det[2] = resultCGI[i][1];
                                    break;
                                case (4): //VIDEO DATA
                                    Info.det[3] = resultCGI[i][1];
                                    break;
                                case (5): //VIDEO DATA
                                    Info.det[4] = resultCGI[i][1];
                                    break;
                            }
                            break;
                        }
                    }
                }

                //モニターにイベント通知
                if (AVMDInfoEvent != null)
                {
                    // Raised whenever the request passed chkCGI, even without a ch item. The
                    // sender is this object, not null as in live and playback.
                    AVMDInfoEvent(this, Info);
                }
                #endregion
            }
            writeLog("[CALL-CGIDecode]opeAVMD End",LogLevel.ALL);
            resultCGI = null;
        }

        /// <summary>
        /// CGI解析
        /// </summary>
        /// <param name="strCGI"></param>
        private void opeSyncPlay(string strCGI)
        {
            
            writeLog("[CALL-CGIDecode]opeSyncPlay Start", LogLevel.ALL);
            string[][] resultCGI = deciphermentCGI(strCGI);
            //CGIチェック
            bool correctFormat = chkCGI(resultCGI, State.Sync);

            //CGIを解析できたらイベント
            if (correctFormat == true)
            {
                #region Graphic setting

                // One info object serves the request. A later targetmon or SYNCPLAY item replaces
                // an earlier one.
                clsSyncPlayInfo Info = new clsSyncPlayInfo();

                for (int i = 0; i < resultCGI.Length; i++)
                {
                    if (resultCGI[i].Length < 2) continue;
                    string lstrResult = resultCGI[i][0];
                    for (int j = 0; j < SyncParam.Length; j++)
                    {
                        // There is no break after a match, so every name an item contains is
                        // applied in SyncParam order.
                        if (lstrResult.Contains(SyncParam[j]))
                        {
                            // PAGE (index 2) is accepted by chkCGI but has no case here.
                            switch (j)
                            {
                                // targetmon is passed on as raw text and is not parsed as a
                                // number.
                                case (0): //MONITOR, TITLE
                                    Info.targetMon = resultCGI[i][1];
                                    break;
                                case (1): //SYNCPLAY_BUTTON
                                    Info.SYNCPLAY = resultCGI[i][1];
                                    break;
                            }
                        }
                    }
                }

                //モニターにイベント通知
                if (!String.IsNullOrEmpty(Info.SYNCPLAY))
                {
                    // A request without a non-empty SYNCPLAY value raises nothing, even when
                    // targetmon was present.
                    if (SyncPlayInfoEvent != null)
                    {
                        SyncPlayInfoEvent(this, Info);
                    }
                }

                #endregion
            }
            writeLog("[CALL-CGIDecode]opeSyncPlay End",LogLevel.ALL);
            resultCGI = null;
        }

        /// <summary>
        /// String division
        /// </summary>
        /// <param name="strCGI">Original CGI</param>
        /// <param name="strCGIAfter"></param>
        /// <returns></returns>
        private int divString(string strCGI, out string strCGIAfter)
        {
            // Returns 0 when the marker is found and -1 when it is not. The slice goes out through
            // strCGIAfter.
            int intStr = -1;
            int intStr2 = -1;

            //find /cgi-bin/
            intStr = strCGI.IndexOf(CGISTART);
            // On -1 the output is the whole input, but the caller only logs in that case.
            if (intStr == -1)
            {
                strCGIAfter = strCGI;
                return -1;
            }

            // The search for a space starts at the marker, so a space before it does not end the
            // slice. For example, "GET /cgi-bin/x?A=1 HTTP/1.1" gives "/cgi-bin/x?A=1".
            intStr2 = strCGI.IndexOf(" ", intStr); //17-3
            // With no space after the marker, everything from the marker to the end is taken.
            if (intStr2 == -1)
            {
                //17-1
                if (!strCGI.StartsWith("/cgi-bin/"))
                {
                    // Both branches give the text from the marker to the end. When the input
                    // starts with the marker, that text is the whole input.
                    strCGIAfter = strCGI.Substring(intStr, strCGI.Length - intStr);
                }
                else
                {
                    strCGIAfter = strCGI;
                }
            }
            else
            {
                //17-2
                strCGIAfter = strCGI.Substring(intStr, intStr2 - intStr);
            }

            return 0;
        }

        /// <summary>
        /// CGI解読
        /// </summary>
        /// <param name="strCGI"></param>
        /// <returns></returns>
        private string[][] deciphermentCGI(string strCGI)
        {
            //二次元配列（１つめはそれぞれのパラメータ、残された部分に値）
            string[] aryStr;
            // The result has one entry for each '&'-separated item, in input order. An empty input
            // gives one item holding a single empty string, which chkCGI then rejects.
            string[][] strResult;
            int i = 0;
            // intStr is reused for every item and set again before each use.
            int intStr = -1;

            //分割
            aryStr = strCGI.Split(new Char[] { '&' });

            if (aryStr.Length == 0) return null; //21-1

            strResult = new string[aryStr.Length][];
            foreach (string strTmp in aryStr)
            {
                // Only items that start with "USR" or "PASSWD" have their value Base64-decoded
                // before the split. An item that ends right after '=' is split as it stands.
                if (strTmp.StartsWith(LiveParam[8]) || strTmp.StartsWith(LiveParam[9])) //username & passwd
                {
                    // The first '=' separates name from value. Base64 '=' padding after it stays
                    // in the value handed to fromBase64.
                    intStr = strTmp.IndexOf("=");
                    // An item like "USR=" with nothing after the '=' is split directly, giving
                    // ["USR", ""].
                    if (intStr != -1 && (intStr + 1) < strTmp.Length)
                    {
                        //Base64化をはがす
                        string strB64 = strTmp.Substring(intStr + 1, strTmp.Length - (intStr + 1));
                        // Text that is not valid Base64 comes back unchanged, so a plain value
                        // also passes through.
                        string strStrUser = fromBase64(strB64);
                        // Replace swaps every occurrence of the encoded text in the item, not only
                        // the part after '='.
                        string strBefore = strTmp.Replace(strB64, strStrUser);
                        // If the decoded text contains '=', the split gives more than two parts
                        // and the parsers use only the part before it. For example, decoded text
                        // "a=b" leaves value "a".
                        strResult[i] = strBefore.Split(new Char[] { '=' });
                    }
                    else
                    {
                        strResult[i] = strTmp.Split(new Char[] { '=' });
                    }
                }
                else
                {
                    // Other items are also split at every '=', so in the parsers a value
                    // containing '=' loses everything from its first '=' on.
                    strResult[i] = strTmp.Split(new Char[] { '=' });
                }
                //カウンタ
                i = i + 1;
            }

            //後始末
            aryStr = null;

            // A new array is returned on every call. opeLive writes into it (the POS value), which
            // affects only this request.
            return strResult;
        }

        /// <summary>
        /// Base64からの変換
        /// </summary>
        /// <param name="strOrigin"></param>
        /// <returns></returns>
        private string fromBase64(string strOrigin)
        {
            byte[] fromBase64;
            try
            {
                // Convert.FromBase64String throws FormatException for a bad length or bad
                // characters. That exception is caught below.
                fromBase64 = Convert.FromBase64String(strOrigin);
            }
            catch (FormatException)
            {
                return strOrigin;
            }
            // The bytes are decoded as ASCII, so any byte above 127 becomes '?'.
            return System.Text.Encoding.ASCII.GetString(fromBase64);
        }

        /// <summary>
        /// 文字列から数字取る
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private int getNumInString(string str)
        {
            int intRtn = 0;
            // A new Regex is built on each call. It matches single digits one at a time.
            System.Text.RegularExpressions.Regex rgKeitai = new System.Text.RegularExpressions.Regex("[0-9]", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            System.Text.RegularExpressions.MatchCollection mcKeitai = rgKeitai.Matches(str);
            if (mcKeitai.Count != 0)
            {
                string sStrNo = string.Empty;
                for (int i = 0; i < mcKeitai.Count; i++)
                {
                    // Every digit in the string is joined, wherever it sits: "CH1_2" gives 12 and
                    // "POS10" gives 10.
                    sStrNo += mcKeitai[i].Value;
                }

                // If the joined digits overflow int, TryParse fails and 0 is returned. A string
                // without digits also gives 0. Callers subtract 1 from it, so either case is
                // dropped as out of range.
                int.TryParse(sStrNo, out intRtn);
            }
            return intRtn;
        }

        /// <summary>
        /// write log
        /// </summary>
        /// <param name="mes"></param>
        /// <param name="loglevel"></param>
        private void writeLog(string mes, LogLevel loglevel)
        {
            // Every message in this file uses LogLevel.ALL, so any filtering is left to
            // ClsOutputLog.
            OutputLog.OutputLog(mes, loglevel);
        }
        #endregion
        #region Contain CGI Parameter
        /// <summary>
        /// パラメータ Live
        /// </summary>
        private static string[] LiveParam = new string[] { "SCREEN", "PATTERN", "POS", "PORT", "VCODEC",
            "RESOLUTION", "FRATE","CATEGORY","USR","PASSWD","TITLE","SRN_ID","DISPINFO",
            "ALARM","AUDIO","MODEL","HEALTH","INETMODE", "STREAM", "PAGE"};

        /// <summary>
        /// パラメータ PlayBack
        /// </summary>
        private static string[] PlayParam = new string[] { "PB_POS", "PORT", "PLAYCMD",
            "TIMEF", "TIME","BASECH", "RATE", "STEP", "SDBACKUP","SRN_ID","TITLE","DISPINFO","USR","PASSWD",
            "ALARM","AUDIO","MODEL","PAGE"};

        /// <summary>
        /// パラメータAVMD（ビデオモーション解除）
        /// </summary>
        private static string[] AVMDParam = new string[] { "ch", "det1", "det2","det3","det4","det5", "PAGE" };

        /// <summary>
        /// パラメータsync（PAUSE時SYNCPLAY情報）
        /// </summary>
        private static string[] SyncParam = new string[] { "targetmon", "SYNCPLAY", "PAGE" };

        #endregion

        #region If CGI aggression

        /// <summary>
        /// CGIのアグレッションを避けるためのロジック
        /// </summary>
        private static object syncObject = new object();

        #endregion
    }

}
