// Stand-in for the controller program (not part of this product's code here).
// コントローラの代わり: コントローラのチャネルで受けたメッセージを1行ずつ表示し、
// 起動通知(FunctionNo 0)にモニタウィンドウのチャネルへ START(音声・ドラッグズーム・顔・魚眼を有効)を返し、
// 画面選択の通知(FunctionNo 7)にはその画面の選択(MONITOR_SELECT)を返す。
// ウィンドウからの終了要求(FunctionNo 22)と自身の終了時はウィンドウへ END を送る。
// 自身の終了時は、ウィンドウが閉じた通知(FunctionNo 1)を待ってからチャネルを消す。
// 引数: <モニタのチャネル名> [CGIポート] [ローカルIP] [サーバIP] [魚眼の機種名(カンマ区切り)]
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ASM970.Lib.RemoteTransObject;
using ASM970.monitor.RemoteTransObject;

namespace ASM970.Controller
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            int port = args.Length > 1 ? int.Parse(args[1]) : 8080;
            string localIP = args.Length > 2 ? args[2] : "127.0.0.1";
            string serverIP = args.Length > 3 ? args[3] : "127.0.0.1";
            List<string> fisheyeModels = new List<string>(args.Length > 4 ? args[4].Split(',') : new string[0]);
            ManualResetEvent closed = new ManualResetEvent(false);

            ClsClient mc = new ClsClient();
            mc.ChannelName = args[0];
            mc.make_client_channel();

            ClsServer ms = new ClsServer();
            ms.SendReceiveMessage += eventMsg =>
            {
                Console.WriteLine("Recv EventNo:{0} FunctionNo:{1} Window:{2} View:{3} OnOff:{4}",
                    eventMsg.EventNo, eventMsg.FunctionNo, eventMsg.MonitorWindowNumber, eventMsg.MonViewNum, eventMsg.OnOff);
                if (eventMsg.FunctionNo == 0)
                {
                    // モニタは起動通知の送信中なので、返信は別スレッドで行う
                    Task.Run(() => Console.WriteLine("START sent: " + mc.sendmessage(MakeStart(port, localIP, serverIP, fisheyeModels))));
                }
                else if (eventMsg.FunctionNo == FuncNo.ClientViewSelect && eventMsg.MonSelectNotice != null)
                {
                    // 選択された画面(0 始まり)を 1 始まりで返す
                    int ch = eventMsg.MonSelectNotice.MonitorCh + 1;
                    int window = eventMsg.MonitorWindowNumber;
                    Task.Run(() => mc.sendmessage(MakeSelect(window, ch)));
                }
                else if (eventMsg.FunctionNo == 1)
                {
                    // ウィンドウが閉じた
                    closed.Set();
                }
                else if (eventMsg.FunctionNo == (int)DelegateType.Logout)
                {
                    // ウィンドウを閉じる/ログアウトの要求(EndFromMonitor)には END で応える
                    Task.Run(() => mc.sendmessage(MakeEnd()));
                }
            };
            ms.create_server_channel(ClsRemoteObject.CONTROLLER_CHANNEL);

            Console.WriteLine("Listening on ipc://" + ClsRemoteObject.CONTROLLER_CHANNEL + "/" + ClsRemoteObject.OBJECT_URI + " (Enter to quit)");
            Console.ReadLine();
            mc.sendmessage(MakeEnd());
            closed.WaitOne(5000);
            ms.Delete_server();
            mc.Delete_Client();
        }

        private static EventObj MakeEnd()
        {
            return new EventObj { EventNo = (int)EventNo.EVENT_MONITOR, FunctionNo = (int)Function.END };
        }

        private static EventObj MakeSelect(int window, int ch)
        {
            EventObj ev = new EventObj { EventNo = (int)EventNo.EVENT_MONITOR, FunctionNo = (int)Function.MONITOR_SELECT, MonitorWindowNumber = window };
            ev.MonSelectNotice = new clsMonSelectNotification { MonitorCh = ch, MonitorSelectState = CommonTransObject.MONITOR_SELECT };
            return ev;
        }

        private static EventObj MakeStart(int port, string localIP, string serverIP, List<string> fisheyeModels)
        {
            EventObj ev = new EventObj();
            ev.EventNo = (int)EventNo.EVENT_MONITOR;
            ev.FunctionNo = (int)Function.START;
            ev.StartNotice = new ClsStartNotice { PortNo = port, LocalIPAddress = localIP, ASC970ServerIPAddress = serverIP };
            ev.OperationLogParam = "\"ASM970\",\"" + localIP + "\",\"admin\",\"1\",\"Monitor\"";
            ev.MonDivNotice = new clsMonitorDivNotification { MonitorDivID = 4, MonitorDispPattern = 0 };
            ev.AudioRecep = true;
            ev.AudioTrans = true;
            ev.IproForDragzoom = true;
            ev.IsFace = true;
            ev.IsFaceSearch = true;
            ev.IsFaceReg = true;
            ev.IsFisheyeCamera = true;
            ev.FisheyeSupportModelList = fisheyeModels;
            return ev;
        }
    }
}
