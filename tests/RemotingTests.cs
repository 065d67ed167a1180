/*
 * Sends an EventObj from ClsClient to ClsServer over the controller channel and checks that it
 * arrives as an equal but separate object. A send with no server listening must return false.
 */
using ASM970.Lib.RemoteTransObject;
using ASM970.monitor.RemoteTransObject;
using Xunit;

// IPC チャネルはプロセス単位の登録のため、両テストは同じクラスで順に実行し、Delete_* で解除する。
public class RemotingTests
{
    [Fact]
    public void Sendmessage_ReachesServerOnControllerChannel()
    {
        EventObj received = null;
        var ms = new ClsServer();
        ms.SendReceiveMessage += msg => received = msg;
        // The server is listening on the channel before the client sends.
        ms.create_server_channel(ClsRemoteObject.CONTROLLER_CHANNEL);
        var mc = new ClsClient();
        mc.make_client_channel();

        var ev = new EventObj();
        ev.FunctionNo = (int)Function.START;
        ev.StartNotice = new ClsStartNotice { PortNo = 8080, LocalIPAddress = "127.0.0.1" };
        bool result = mc.sendmessage(ev);
        // Both ends are torn down before the asserts, so the registrations are released before any
        // assertion can throw.
        mc.Delete_Client();
        ms.Delete_server();

        Assert.True(result);
        // A different instance shows the message crossed the channel as a copy.
        Assert.NotSame(ev, received);
        Assert.Equal((int)Function.START, received.FunctionNo);
        Assert.Equal(8080, received.StartNotice.PortNo);
        Assert.Equal("127.0.0.1", received.StartNotice.LocalIPAddress);
    }

    [Fact]
    public void Sendmessage_ReturnsFalseWhenControllerIsNotListening()
    {
        var mc = new ClsClient();
        mc.make_client_channel();
        // No server is registered here, so the send fails and reports false.
        bool result = mc.sendmessage(new EventObj());
        mc.Delete_Client();

        Assert.False(result);
    }
}
