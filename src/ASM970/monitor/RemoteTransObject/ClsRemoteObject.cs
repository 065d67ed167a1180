/*
 * Object published over IPC. Each remote SendMessage call is handed straight to the delegate given
 * at construction, which ClsServer supplies.
 */
using System;
using ASM970.Lib.RemoteTransObject;

namespace ASM970.monitor.RemoteTransObject
{
    /// <summary>
    /// IPC チャネルに公開するリモートオブジェクト(無期限)。
    /// 宛先は ipc://チャネル名/RemoteTransObject。コントローラのチャネル名は CONTROLLER_CHANNEL 固定。
    /// </summary>
    public class ClsRemoteObject : MarshalByRefObject
    {
        public const string CONTROLLER_CHANNEL = "ASM970.controller";
        public const string OBJECT_URI = "RemoteTransObject";

        private readonly CallEventHandler received;

        internal ClsRemoteObject(CallEventHandler received)
        {
            this.received = received;
        }

        /// <summary>メッセージを1件受け取る</summary>
        public void SendMessage(EventObj eventMsg)
        {
            received(eventMsg);
        }

        public override object InitializeLifetimeService()
        {
            // Returning null gives the object an infinite lease, so the remoting runtime never
            // disconnects it for being idle.
            return null;
        }
    }
}
