using System;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using ASM970.Lib.RemoteTransObject;
using ASM970.Lib.WriteLog;
using ASM970.monitor.WriteLog;

namespace ASM970.monitor.RemoteTransObject
{
    /// <summary>
    /// 送信側チャネル。既定の宛先はコントローラ(ClsRemoteObject.CONTROLLER_CHANNEL)。
    /// </summary>
    public class ClsClient
    {
        private IpcClientChannel channel;
        private ClsRemoteObject remoteObj;
        private ClsOutputLog outputLog;

        public int MonitorWindowNumber { get; set; }

        /// <summary>宛先のチャネル名</summary>
        public string ChannelName { get; set; } = ClsRemoteObject.CONTROLLER_CHANNEL;

        /// <summary>チャネルを開き、宛先のプロキシを取得する(接続は送信時)</summary>
        public void make_client_channel()
        {
            outputLog = new ClsOutputLog(MonitorWindowNumber);
            channel = new IpcClientChannel();
            ChannelServices.RegisterChannel(channel, false);
            // Activator.GetObject only builds a proxy without contacting the server, so an absent
            // receiver shows up later as an exception from the first SendMessage.
            remoteObj = (ClsRemoteObject)Activator.GetObject(typeof(ClsRemoteObject),
                "ipc://" + ChannelName + "/" + ClsRemoteObject.OBJECT_URI);
        }

        /// <summary>1件送信する。宛先に届かなければ false</summary>
        public bool sendmessage(EventObj e)
        {
            try
            {
                remoteObj.SendMessage(e);
                return true;
            }
            catch (Exception ex)
            {
                outputLog.OutputLog("sendmessage FunctionNo:" + e.FunctionNo + " " + ex.Message, LogLevel.Error);
                return false;
            }
        }

        /// <summary>チャネルを閉じる</summary>
        public void Delete_Client()
        {
            ChannelServices.UnregisterChannel(channel);
            remoteObj = null;
            channel = null;
        }
    }
}
