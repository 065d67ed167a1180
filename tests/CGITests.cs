/*
 * Runs ClsCGIDecode as a real HTTP server on a free loopback port and sends it raw HTTP/1.0 GET
 * requests, checking which events it raises, in what order, and what they carry. StartServer
 * subscribes every event to a handler that appends the event's name to events and keeps its
 * argument in a field. Each test sends its requests, stops the server, and only then asserts.
 * xUnit builds a new instance for each test, so each test gets its own event list and its own
 * port.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using ASM970.Lib.RemoteTransObject;
using ASM970.monitor;
using ASM970.monitor.ImageWindow;
using Xunit;

public class CGITests
{
    /// <summary>
    /// Names of raised events in firing order; tests compare the whole list, so an extra or missing
    /// event fails them.
    /// </summary>
    private readonly List<string> events = new List<string>();
    private clsCGIParts div;
    private Dictionary<int, ClsPSAPISetting> psapi;
    private Dictionary<int, clsMonDisp> disp;
    private clsAVMDInfo avmd;
    private clsSyncPlayInfo sync;
    private EventObj error;
    private readonly int port = FreePort();

    /// <summary>
    /// Binding to port 0 lets the OS pick an unused port; the listener is stopped at once so the
    /// server can bind that number.
    /// </summary>
    private static int FreePort()
    {
        TcpListener l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int p = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return p;
    }

    /// <summary>opeStartServer と START コマンドと同じ手順で起動する</summary>
    private ClsCGIDecode StartServer()
    {
        ClsCGIDecode cgi = new ClsCGIDecode(0);
        cgi.CGIErrorEvent += (s, e) => { events.Add("Error"); error = e; };
        cgi.MonDivEvent += (s, e) => { events.Add("MonDiv"); div = e; };
        // The dictionaries are copied so the assertions see their contents as they were when the
        // event fired.
        cgi.MonInfoEvent += (s, e) => { events.Add("MonInfo"); disp = new Dictionary<int, clsMonDisp>(e); };
        cgi.PSAPISettingEvent += (s, e) => { events.Add("PSAPISetting"); psapi = new Dictionary<int, ClsPSAPISetting>(e); };
        cgi.SyncPlayInfoEvent += (s, e) => { events.Add("SyncPlayInfo"); sync = e; };
        cgi.AVMDInfoEvent += (s, e) => { events.Add("AVMDInfo"); avmd = e; };
        cgi.MonitorOffEvent += (s, e) => events.Add("MonitorOff");
        cgi.AudioEvent += (s, e) => events.Add("Audio");
        cgi.CGIServerPortNum = port;
        cgi.CGIServerLocalIPA = "127.0.0.1";
        cgi.CGIServerIPAddress = "127.0.0.1";
        cgi.CGIServerStart();
        return cgi;
    }

    /// <summary>要求を送り応答を返す(イベントは応答より前に発火済み)</summary>
    private string Send(string path)
    {
        using (TcpClient c = new TcpClient("127.0.0.1", port))
        {
            // ReadToEnd returns only once the connection closes, which HTTP/1.0 without keep-alive
            // allows after a single reply.
            byte[] req = Encoding.ASCII.GetBytes("GET " + path + " HTTP/1.0\r\nHost: 127.0.0.1\r\n\r\n");
            c.GetStream().Write(req, 0, req.Length);
            return new StreamReader(c.GetStream()).ReadToEnd();
        }
    }

    [Fact]
    public void LiveRequestSetsScreensAndTheirOsd()
    {
        ClsCGIDecode cgi = StartServer();
        cgi.setPlayState(0, cgi.CGIPLAYStatus[0]);
        // Screen 1 has a /ch2 suffix, a model and credentials; screen 2 has none of these, so its
        // asserts show the values used then.
        string res = Send("/cgi-bin/live.cgi?SCREEN=4&PATTERN=1&POS1IP4=127.0.0.1/ch2&PORT1=8081&VCODEC1=H264"
            + "&MODEL1=HD7&USR1=dXNlcg==&PASSWD1=cGFzcw==&TITLE1=Gate%20A&DISPINFO1=S1%0D%0ACam1"
            + "&POS2IP4=127.0.0.1&PORT2=8082&VCODEC2=JPEG&TITLE2=Gate%20B&DISPINFO2=S2%0D%0ACam2");
        cgi.CGIServerStop();

        Assert.StartsWith("HTTP/1.0 200 OK", res);
        // The reply body is LIVE followed by empty comma-separated fields.
        Assert.EndsWith("\r\n\r\nLIVE,,,,,,,,,,,,,,,", res);
        // MonDiv comes first, then MonInfo for TITLE and DISPINFO, then PSAPISetting; no other
        // event fires.
        Assert.Equal(new[] { "MonDiv", "MonInfo", "PSAPISetting" }, events);
        Assert.Equal("4", div.SCREEN);
        Assert.Equal("1", div.PATTERN);
        ClsPSAPISetting s0 = psapi[0], s1 = psapi[1];
        // CHNo comes from the /ch2 suffix; VCODEC H264 gives StreamFormat 3 and MODEL HD7 gives
        // DeviceType 4.
        Assert.Equal(new object[] { "127.0.0.1", 2, 8081, 3, 4, "user", "pass", "HD7" },
            new object[] { s0.IPAddress, s0.CHNo, s0.PortNo, s0.StreamFormat, s0.DeviceType, s0.USRName, s0.PassWD, s0.MODEL });
        // Without a suffix CHNo is 1; JPEG gives StreamFormat 0.
        Assert.Equal(new object[] { "127.0.0.1", 1, 8082, 0, 2 },
            new object[] { s1.IPAddress, s1.CHNo, s1.PortNo, s1.StreamFormat, s1.DeviceType });
        // A live request sets no play command.
        Assert.Null(s0.PLAYCMD);
        // DISPINFO is URL-decoded and split at the CRLF into ScreenID and CameraTitle.
        Assert.Equal(new[] { "Gate A", "S1", "Cam1", "Gate B", "S2", "Cam2" },
            new[] { disp[0].TITLE, disp[0].ScreenID, disp[0].CameraTitle, disp[1].TITLE, disp[1].ScreenID, disp[1].CameraTitle });
    }

    [Fact]
    public void LiveRequestWithTrailingSeparatorIsTaken()
    {
        ClsCGIDecode cgi = StartServer();
        // The trailing '&' yields an empty parameter, which must not make the decoder drop the
        // rest.
        Send("/cgi-bin/live.cgi?SCREEN=1&PATTERN=0&POS1IP4=127.0.0.1/ch2&");
        cgi.CGIServerStop();

        // There is no TITLE or DISPINFO here, so MonInfo is not raised.
        Assert.Equal(new[] { "MonDiv", "PSAPISetting" }, events);
        Assert.Equal(2, psapi[0].CHNo);
    }

    [Fact]
    public void PlayRequestCarriesCommandTimeAndStepToItsScreens()
    {
        ClsCGIDecode cgi = StartServer();
        // PLAYCMD, TIME and STEP appear once but must reach the settings of both PB_POS screens.
        Send("/cgi-bin/play.cgi?PB_POS1=127.0.0.1/ch3&PORT1=8081&PB_POS2=127.0.0.1&PORT2=8082&PLAYCMD=FF&TIME=240102030405&STEP=4");
        cgi.CGIServerStop();

        Assert.Equal(new[] { "PSAPISetting" }, events);
        Assert.Equal(2, psapi.Count);
        foreach (ClsPSAPISetting s in psapi.Values)
        {
            Assert.Equal(new object[] { "127.0.0.1", "FF", "240102030405", 4 }, new object[] { s.IPAddress, s.PLAYCMD, s.TIME, s.STEP });
        }
        // As in live requests, /ch3 gives CHNo 3, a bare address gives CHNo 1, and PORTn stays
        // with screen n.
        Assert.Equal(new[] { 3, 8081, 1, 8082 }, new[] { psapi[0].CHNo, psapi[0].PortNo, psapi[1].CHNo, psapi[1].PortNo });
    }

    [Fact]
    public void AvmdAndSyncPlayRequestsRaiseTheirEvents()
    {
        ClsCGIDecode cgi = StartServer();
        Send("/cgi-bin/avmd.cgi?ch=1&det1=TRUE&det3=TRUE");
        Send("/cgi-bin/asmctrl.cgi?targetmon=0110&SYNCPLAY=START");
        cgi.CGIServerStop();

        Assert.Equal(new[] { "AVMDInfo", "SyncPlayInfo" }, events);
        // ch=1 becomes chnl 0, so the channel is stored zero-based.
        Assert.Equal(0, avmd.chnl);
        // det has five entries; detN fills entry N-1, and entries that were not sent stay as empty
        // strings.
        Assert.Equal(new[] { "TRUE", "", "TRUE", "", "" }, avmd.det);
        Assert.Equal("0110", sync.targetMon);
        Assert.Equal("START", sync.SYNCPLAY);
    }

    [Fact]
    public void UnknownParameterRaisesNothing()
    {
        ClsCGIDecode cgi = StartServer();
        // ZOOM1 is not a known key, so no event is raised, not even for SCREEN, yet the server
        // still answers 200.
        string res = Send("/cgi-bin/live.cgi?SCREEN=4&ZOOM1=2");
        cgi.CGIServerStop();

        Assert.StartsWith("HTTP/1.0 200 OK", res);
        Assert.Empty(events);
    }

    [Fact]
    public void PortAlreadyTakenRaisesError()
    {
        // Holding the port makes CGIServerStart fail to bind.
        TcpListener taken = new TcpListener(IPAddress.Loopback, port);
        taken.Start();
        try
        {
            StartServer().CGIServerStop();
        }
        finally
        {
            // Released in finally so a failed start cannot leave the port held.
            taken.Stop();
        }

        // The failure arrives only through CGIErrorEvent, carrying the configured address and a
        // non-empty message.
        Assert.Equal(new[] { "Error" }, events);
        Assert.Equal("127.0.0.1", error.ErrorNotice.IPAddress);
        Assert.False(string.IsNullOrEmpty(error.ErrorNotice.ErrorMes));
    }
}
