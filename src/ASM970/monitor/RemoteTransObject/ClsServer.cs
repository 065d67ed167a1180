/*
 * Receiving side of the IPC link. create_server_channel opens an IPC server channel under the
 * given name and publishes a ClsRemoteObject whose calls come back to OnReceive. OnReceive
 * forwards each message to SendReceiveMessage subscribers, and Delete_server undoes both steps.
 */
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using ASM970.Lib.RemoteTransObject;

namespace ASM970.monitor.RemoteTransObject
{
    /// <summary>
    /// 受信側チャネル。受信したメッセージごとに SendReceiveMessage を発生させる(受信スレッド上)。
    /// </summary>
    public class ClsServer
    {
        private IpcServerChannel channel;
        private ClsRemoteObject remoteObj;

        public event CallEventHandler SendReceiveMessage;

        public ClsServer()
        {
        }

        /// <summary>チャネル name を開き、リモートオブジェクトをシングルトンとして公開する</summary>
        public void create_server_channel(string name)
        {
            channel = new IpcServerChannel(name, name);
            ChannelServices.RegisterChannel(channel, false);
            remoteObj = new ClsRemoteObject(OnReceive);
            RemotingServices.Marshal(remoteObj, ClsRemoteObject.OBJECT_URI);
        }

        private void OnReceive(EventObj eventMsg)
        {
            // Copying the delegate first means a subscriber removed on another thread between the
            // check and the call cannot cause a null invoke. With no subscribers the message is
            // simply dropped.
            CallEventHandler handler = SendReceiveMessage;
            if (handler != null)
            {
                handler(eventMsg);
            }
        }

        /// <summary>公開を止めてチャネルを閉じる</summary>
        public void Delete_server()
        {
            RemotingServices.Disconnect(remoteObj);
            ChannelServices.UnregisterChannel(channel);
            remoteObj = null;
            channel = null;
        }
    }
}
