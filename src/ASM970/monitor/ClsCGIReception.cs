/*
 * Runs a minimal HTTP/1.0 listener for CGI requests from the controller. Start binds localAddr and
 * PortNum, then a background thread accepts connections one at a time. recvOne reads up to the end
 * of the headers. If the peer address equals IPAddr, it passes the raw text to MyRecved and
 * replies with MonStatus joined by commas; otherwise it replies 403. stop clears the shared
 * listener field, which ends the loop. Errors become an EventObj with FunctionNo 2, raised through
 * OnError. localAddr, PortNum and IPAddr must be set before Start.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ASM970.Lib.RemoteTransObject;
using ASM970.Lib.WriteLog;
using ASM970.monitor.WriteLog;

namespace ASM970.monitor
{
    /// <summary>
    /// CGI受信スレッド。localAddr:PortNum で HTTP を待ち受け、要求を受信したまま MyRecved に渡し、
    /// 各画面の再生状態(MonStatus をカンマ区切り)を返す。IPAddr(コントローラ)以外の要求は拒否する。
    /// </summary>
    public class ClsCGIReception
    {
        /// <summary>エラー通知の機能番号(モニタ→コントローラ)</summary>
        private const int FUNC_CGI_ERROR = 2;

        /// <summary>CGI受信</summary>
        public event ClsCGIDecode.MyRecvHandler MyRecved;

        /// <summary>受信エラー</summary>
        public event MyErrorHandler OnError;

        /// <summary>待ち受けポート</summary>
        public int PortNum { get; set; }

        /// <summary>コントローラ(CGI送信元)のIPアドレス</summary>
        public string IPAddr { get; set; }

        /// <summary>待ち受けるローカルIPアドレス</summary>
        public string localAddr { get; set; }

        /// <summary>画面ごとの再生状態(CGIPLAYStatus の文字列)</summary>
        public string[] MonStatus { get; private set; }

        /// <summary>
        /// Paths that a receiver can match in the raw request line, for example GET
        /// /cgi-bin/live.cgi?... HTTP/1.0.
        /// </summary>
        public string LIVEMES { get { return "/cgi-bin/live.cgi"; } }
        public string PLAYMES { get { return "/cgi-bin/play.cgi"; } }
        public string AVMDMES { get { return "/cgi-bin/avmd.cgi"; } }
        public string ASMCTRLMES { get { return "/cgi-bin/asmctrl.cgi"; } }

        private ClsOutputLog OutputLog;
        private TcpListener listener;

        public ClsCGIReception(int monitorWindowNumber)
        {
            OutputLog = new ClsOutputLog(monitorWindowNumber);
            // Sixteen slots, null until set. string.Join writes a null as empty, so an unset
            // screen shows as an empty field between commas.
            MonStatus = new string[16];
        }

        /// <summary>
        /// 待ち受け開始(受信はバックグラウンドスレッド)
        /// </summary>
        public void Start()
        {
            try
            {
                // IPAddress.Parse throws on a bad localAddr, which is caught below like a bind
                // failure.
                listener = new TcpListener(IPAddress.Parse(localAddr), PortNum);
                listener.Start();
            }
            catch (Exception ex)
            {
                listener = null;
                sendError(ex);
                return;
            }
            // The thread receives this listener instance so it can tell whether it is still the
            // current one.
            Thread th = new Thread(recvLoop);
            th.IsBackground = true;
            // As a background thread it does not keep the process alive.
            th.Start(listener);
        }

        /// <summary>
        /// 待ち受け終了
        /// </summary>
        public void stop()
        {
            // The field is cleared first so the loop sees the change. Stop then makes the blocked
            // AcceptTcpClient throw, and the loop ignores that exception because listener no
            // longer matches.
            TcpListener l = listener;
            listener = null;
            if (l != null) l.Stop();
        }

        private void recvLoop(object obj)
        {
            TcpListener l = (TcpListener)obj;
            // The loop runs until the listener field no longer holds this instance.
            while (listener == l)
            {
                try
                {
                    // Connections are handled one after another on this thread, and using closes
                    // each one after its reply.
                    using (TcpClient client = l.AcceptTcpClient())
                    {
                        recvOne(client);
                    }
                }
                catch (Exception ex)
                {
                    //stop()による終了はエラーにしない
                    if (listener == l) sendError(ex);
                }
            }
        }

        /// <summary>
        /// 1要求を受信して応答する
        /// </summary>
        private void recvOne(TcpClient client)
        {
            NetworkStream ns = client.GetStream();
            // A 5-second read timeout: if a client stops sending, Read throws an IOException. That
            // ends this request and is reported through sendError.
            ns.ReadTimeout = 5000;
            StringBuilder req = new StringBuilder();
            byte[] buf = new byte[1024];
            int len;
            // Reads until a blank line ends the headers or the peer closes, decoding bytes as
            // ASCII. It searches the whole text on each pass, so a terminator split across two
            // reads is still found. Any body after the headers is not waited for.
            while (req.ToString().IndexOf("\r\n\r\n") == -1 && (len = ns.Read(buf, 0, buf.Length)) > 0)
            {
                req.Append(Encoding.ASCII.GetString(buf, 0, len));
            }

            string res;
            // The peer address is compared as text with IPAddr, so IPAddr must be written in the
            // same dotted form.
            if (((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString() != IPAddr)
            {
                OutputLog.OutputLog("[Error-CGIReception]not from " + IPAddr, LogLevel.ERROR);
                res = "HTTP/1.0 403 Forbidden\r\nConnection: close\r\n\r\n";
            }
            else
            {
                // The handler runs on this receive thread before the reply is built, so changes it
                // makes to MonStatus elements appear in this response.
                if (MyRecved != null) MyRecved(this, req.ToString());
                string body = string.Join(",", MonStatus);
                // Content-Length counts characters, which equals bytes because the reply is ASCII.
                // For example, "A" and "B" followed by 14 nulls give "A,B,,,,,,,,,,,,,," with
                // length 17.
                res = "HTTP/1.0 200 OK\r\nContent-Type: text/plain\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n" + body;
            }
            byte[] resBytes = Encoding.ASCII.GetBytes(res);
            ns.Write(resBytes, 0, resBytes.Length);
        }

        /// <summary>
        /// エラー通知(コントローラへ転送される)
        /// </summary>
        private void sendError(Exception ex)
        {
            OutputLog.OutputLog("[Error-CGIReception]" + ex.Message, LogLevel.ERROR);
            EventObj mes = new EventObj();
            // Function number 2 marks an error notice. MonitorNo -1 and the local address identify
            // the listener as the source rather than a screen.
            mes.FunctionNo = FUNC_CGI_ERROR;
            mes.ErrorNotice = new ClsErrorNotice();
            mes.ErrorNotice.MonitorNo = -1;
            mes.ErrorNotice.IPAddress = localAddr;
            // Socket failures pass their error code, and any other exception sends -1.
            mes.ErrorNotice.ErrorCode = (ex is SocketException) ? ((SocketException)ex).ErrorCode : -1;
            mes.ErrorNotice.ErrorMes = ex.Message;
            if (OnError != null) OnError(this, mes);
        }
    }
}
