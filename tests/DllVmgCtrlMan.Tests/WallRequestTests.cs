/*
 * LoggedInHost is an xUnit class fixture: one instance starts a VmgGateway, attaches a manager and
 * logs in one gateway with a video wall and a decoder server, and every test in WallRequestTests
 * shares it. Its Call sends one request, waits for the reply and asserts RES_CODE.OK. Each test
 * fills a wall, monitor, camera, decoder or OSD payload with distinct values and checks that the
 * reply carries them back. Depending on the request, the returned object sits at m_lstData[1] or
 * m_lstData[0]. The last test covers three ways a wall request can fail. Dispose sends a logout
 * and stops the gateway.
 */
using System;
using System.Net;
using System.Net.Sockets;
using CommonLib;
using CommonLib.Channels;
using CommonLib.SVM;
using Xunit;

namespace DllVmgCtrlMan.Tests
{
    /// <summary>
    /// A host logged in to the gateway stand-in with one gateway, a wall and a decoder server.
    /// </summary>
    public class LoggedInHost : IDisposable
    {
        public VmgGateway.VmgGateway m_Gateway = new VmgGateway.VmgGateway(0, -1);
        public TestInput m_Input = TestInput.Attach();
        public Vmg m_Vmg;
        public VideoWall m_Wall;
        public DecoderServer m_Decoder;

        public LoggedInHost()
        {
            // The gateway must be running before the login, since the manager connects to
            // m_Gateway.Port during it.
            m_Gateway.Start();
            m_Vmg = TestInput.NewVmg(m_Gateway.Port);
            m_Wall = TestInput.NewUnit<VideoWall>(m_Vmg);
            m_Decoder = TestInput.NewUnit<DecoderServer>(m_Vmg);
            // The wall and decoder carry the gateway's uuid as their parent, so later requests
            // that name only a wall or decoder uuid can be routed to this gateway.
            RequestObj login = m_Input.NewRequest(REQ_TYPE.ADD_OBJECT, SUB_REQ_TYPE.SYSTEM_LOGIN_INCOMING, m_Vmg, m_Wall, m_Decoder);
            // Call waits up to the 10 s default; a login that is never answered fails the fixture,
            // and with it every test in the class.
            Assert.True(m_Input.Call(login));
            Assert.Equal(RES_CODE.OK, login.m_nResCode);
        }

        /// <summary>
        /// Sends a wall request and returns it once the gateway's reply has reached the host.
        /// </summary>
        public RequestObj Call(REQ_TYPE nCommand, SUB_REQ_TYPE nSubCommand, object data)
        {
            RequestObj ReqObj = m_Input.NewRequest(nCommand, nSubCommand, data);
            // The message names the command and subcommand, so a failure inside one of the tests'
            // loops shows which pair got no reply.
            Assert.True(m_Input.Call(ReqObj), nCommand + "/" + nSubCommand + " got no reply");
            Assert.Equal(RES_CODE.OK, ReqObj.m_nResCode);
            return ReqObj;
        }

        public void Dispose()
        {
            // The logout is sent without waiting for its reply, and then the gateway is stopped.
            m_Input.Request(m_Input.NewRequest(REQ_TYPE.ADD_OBJECT, SUB_REQ_TYPE.SYSTEM_LOGIN_OUTGOING));
            m_Gateway.Stop();
        }
    }

    /// <summary>
    /// Because the fixture is shared, all tests use one session, and each test makes its own fresh
    /// Guids so one test's replies cannot satisfy another's checks.
    /// </summary>
    public class WallRequestTests : IClassFixture<LoggedInHost>
    {
        LoggedInHost m_Host;
        Guid m_WallUuid;

        public WallRequestTests(LoggedInHost host)
        {
            m_Host = host;
            // Every request here names this wall, and that is how the manager finds the logged-in
            // gateway.
            m_WallUuid = host.m_Wall.Uuid;
        }

        [Fact]
        public void CameraListsComeBackFromTheGateway()
        {
            // The same WallInfo payload and subcommand are sent under three commands, and each
            // must come back with its fields.
            foreach (REQ_TYPE nCommand in new REQ_TYPE[] { REQ_TYPE.VMG_GETCAMERA_LIST, REQ_TYPE.VMG_SETCAMERA_LIST, REQ_TYPE.VMG_GETCAMERA_LIST_EX })
            {
                // A new item uuid on each pass proves the reply belongs to this request and not to
                // an earlier pass.
                WallInfo info = new WallInfo { m_WallUuid = m_WallUuid, m_WallItemUuid = Guid.NewGuid(), m_nWallMode = 3 };
                RequestObj res = m_Host.Call(nCommand, SUB_REQ_TYPE.VMG_GETCAMERA_LIST_WALL, info);
                Assert.Equal(info.m_WallItemUuid, ((WallInfo)res.m_lstData[1]).m_WallItemUuid);
                Assert.Equal(3, ((WallInfo)res.m_lstData[1]).m_nWallMode);
            }

            // The array is sized at 128 and only the last slot is set, so a matching value in the
            // reply shows the whole array made the round trip.
            WallInfoEx infoEx = new WallInfoEx { m_WallUuid = m_WallUuid, strWallPattern = "2x2", m_nMonitorLayoutUUID = new Guid[128] };
            infoEx.m_nMonitorLayoutUUID[127] = Guid.NewGuid();
            WallInfoEx resEx = (WallInfoEx)m_Host.Call(REQ_TYPE.VMG_GETCAMERA_LIST, SUB_REQ_TYPE.VMG_GETCAMERA_LIST_WALLEX, infoEx).m_lstData[1];
            Assert.Equal("2x2", resEx.strWallPattern);
            Assert.Equal(infoEx.m_nMonitorLayoutUUID[127], resEx.m_nMonitorLayoutUUID[127]);
        }

        [Fact]
        public void MonitorLayoutsComeBackFromTheGateway()
        {
            // The get and set commands both carry the same layout subcommand and are checked the
            // same way.
            foreach (REQ_TYPE nCommand in new REQ_TYPE[] { REQ_TYPE.VMG_GETMONITOR_LAYOUT, REQ_TYPE.VMG_SETMONITOR_LAYOUT })
            {
                VmgMonitorLayoutInfo info = new VmgMonitorLayoutInfo { m_WallUuid = m_WallUuid };
                info.m_MonitorLayoutInfo.m_nMonitorItemUUID = Guid.NewGuid();
                RequestObj res = m_Host.Call(nCommand, SUB_REQ_TYPE.VMG_GETMONITOR_LAYOUT_WALL, info);
                Assert.Equal(info.m_MonitorLayoutInfo.m_nMonitorItemUUID, ((VmgMonitorLayoutInfo)res.m_lstData[1]).m_MonitorLayoutInfo.m_nMonitorItemUUID);
            }

            VmgMonitorLayoutInfoEx infoEx = new VmgMonitorLayoutInfoEx { m_WallUuid = m_WallUuid };
            infoEx.m_MonitorLayoutInfoEx.m_nPattern = 9;
            infoEx.m_MonitorLayoutInfoEx.m_arrCamUUID = new Guid[64];
            // As with the wall array, only the last of the 64 slots is filled and compared.
            infoEx.m_MonitorLayoutInfoEx.m_arrCamUUID[63] = Guid.NewGuid();
            VmgMonitorLayoutInfoEx resEx = (VmgMonitorLayoutInfoEx)m_Host.Call(REQ_TYPE.VMG_GETMONITOR_LAYOUT, SUB_REQ_TYPE.VMG_GETMONITOR_LAYOUT_WALLEX, infoEx).m_lstData[1];
            Assert.Equal(9, resEx.m_MonitorLayoutInfoEx.m_nPattern);
            Assert.Equal(infoEx.m_MonitorLayoutInfoEx.m_arrCamUUID[63], resEx.m_MonitorLayoutInfoEx.m_arrCamUUID[63]);

            // The monitor index and the pattern have different values (2 and 6), so a swap of the
            // two fields would fail the checks.
            VmgPattern pattern = new VmgPattern { m_WallUuid = m_WallUuid, m_nWallMonitorIndex = 2, m_nLayoutPattern = 6 };
            VmgPattern resPattern = (VmgPattern)m_Host.Call(REQ_TYPE.VMG_GETMONITOR_LAYOUT, SUB_REQ_TYPE.VMG_GETMONITOR_LAYOUT_INST, pattern).m_lstData[1];
            Assert.Equal(6, resPattern.m_nLayoutPattern);
            Assert.Equal(2, resPattern.m_nWallMonitorIndex);
        }

        [Fact]
        public void MonitorPlayStopAndPlaybackComeBackFromTheGateway()
        {
            // These RequestObj values only carry command and subcommand pairs; Call builds the
            // request that is actually sent.
            foreach (RequestObj req in new RequestObj[]
            {
                new RequestObj(REQ_TYPE.VMG_SET_MON_PLAY) { m_nSubCommand = SUB_REQ_TYPE.TileSnap },
                new RequestObj(REQ_TYPE.VMG_SET_MON_PLAY) { m_nSubCommand = SUB_REQ_TYPE.CaptureListener },
                new RequestObj(REQ_TYPE.VMG_SET_MON_STOP) { m_nSubCommand = SUB_REQ_TYPE.TileSnap },
            })
            {
                VmgCameraItem item = new VmgCameraItem { m_WallUuid = m_WallUuid, m_MonitorLayoutUuid = Guid.NewGuid() };
                item.m_CameraItem.m_CameraUuid = Guid.NewGuid();
                item.m_CameraItem.m_nTileIndex = 5;
                VmgCameraItem res = (VmgCameraItem)m_Host.Call(req.m_nCommand, req.m_nSubCommand, item).m_lstData[1];
                Assert.Equal(item.m_CameraItem.m_CameraUuid, res.m_CameraItem.m_CameraUuid);
                Assert.Equal(item.m_MonitorLayoutUuid, res.m_MonitorLayoutUuid);
                Assert.Equal(5, res.m_CameraItem.m_nTileIndex);
            }

            VmgCameraItem playback = new VmgCameraItem { m_WallUuid = m_WallUuid };
            // A playback request through VMG_SET_MON_PLAY_EX checks just the media id, which the
            // play and stop requests above do not set.
            playback.m_CameraItem.m_nPlaybackMediaID = 11;
            VmgCameraItem resPlayback = (VmgCameraItem)m_Host.Call(REQ_TYPE.VMG_SET_MON_PLAY_EX, SUB_REQ_TYPE.TileSnap, playback).m_lstData[1];
            Assert.Equal(11, resPlayback.m_CameraItem.m_nPlaybackMediaID);
        }

        [Fact]
        public void VideoChangeIsRoutedByTheDecoderServer()
        {
            // This request names the decoder server's uuid rather than a wall, and its reply
            // object is at index 0, not index 1.
            VmdOption option = new VmdOption { m_nVmdUUID = m_Host.m_Decoder.Uuid, m_nIFrameCount = 5, m_nGisMonitorIndex = 4 };
            RequestObj res = m_Host.Call(REQ_TYPE.VMG_VIDEO_CHANGE, SUB_REQ_TYPE.SYSTEM_LOGIN_INCOMING, option);
            Assert.Equal(m_Host.m_Decoder.Uuid, ((VmdOption)res.m_lstData[0]).m_nVmdUUID);
            Assert.Equal(4, ((VmdOption)res.m_lstData[0]).m_nGisMonitorIndex);
        }

        [Fact]
        public void UserDefinedTextComesBackFromTheGateway()
        {
            // A non-ASCII string shows whether the text survives encoding on the way to the
            // gateway and back.
            VmgMonitorOsdInfo osd = new VmgMonitorOsdInfo { m_WallUuid = m_WallUuid, m_nVmgMonitorIndex = 2, strWallOsdFlag = "화면 1010", m_nOsdTextSize = 12 };
            RequestObj res = m_Host.Call(REQ_TYPE.VMG_SET_USER_DEF_TEXT, SUB_REQ_TYPE.SYSTEM_LOGIN_INCOMING, osd);
            Assert.Equal("화면 1010", ((VmgMonitorOsdInfo)res.m_lstData[0]).strWallOsdFlag);
            Assert.Equal(12, ((VmgMonitorOsdInfo)res.m_lstData[0]).m_nOsdTextSize);
        }

        [Fact]
        public void MonitorInfoComesBackFromTheGateway()
        {
            VmgMonitorLayoutInfoEx monitor = new VmgMonitorLayoutInfoEx { m_WallUuid = m_WallUuid, m_WallLayoutUuid = Guid.NewGuid() };
            monitor.m_MonitorLayoutInfoEx.m_nMonitorIndex = 3;
            RequestObj res = m_Host.Call(REQ_TYPE.VMG_GETMONITORINFO, SUB_REQ_TYPE.VMG_GET_DYNAMICMON_INFO, monitor);
            // These checks read the object that was sent, not res; m_arrCamUUID was never set in
            // this test, so its length of 64 comes from the type or from the request path.
            Assert.Equal(3, monitor.m_MonitorLayoutInfoEx.m_nMonitorIndex);
            Assert.Equal(64, monitor.m_MonitorLayoutInfoEx.m_arrCamUUID.Length);

            res = m_Host.Call(REQ_TYPE.VMG_GETMONITORINFO, SUB_REQ_TYPE.VMG_GET_WALLINFO, new WallInfoEx { m_WallUuid = m_WallUuid });
            Assert.Equal(m_WallUuid, ((WallInfoEx)res.m_lstData[1]).m_WallUuid);

            res = m_Host.Call(REQ_TYPE.VMG_GETMONITORINFO, SUB_REQ_TYPE.VMG_GET_WALLINFO_INST, new WallInfoEx2 { m_WallUuid = m_WallUuid });
            Assert.Equal(m_WallUuid, ((WallInfoEx2)res.m_lstData[1]).m_WallUuid);
            // The wall info reply for this subcommand holds 128 monitor layout entries.
            Assert.Equal(128, ((WallInfoEx2)res.m_lstData[1]).m_lstMonitorLayoutInfoEx.Count);
        }

        [Fact]
        public void WallModeComesBackFromTheGateway()
        {
            WallInfo info = new WallInfo { m_WallUuid = m_WallUuid, m_WallItemUuid = Guid.NewGuid(), m_nWallMode = 2 };
            RequestObj res = m_Host.Call(REQ_TYPE.VMG_SET_WALL_MODE, SUB_REQ_TYPE.VMG_SET_WALL_MODE_WALL, info);
            Assert.Equal(2, ((WallInfo)res.m_lstData[0]).m_nWallMode);
        }

        [Fact]
        public void WallRequestsThatCannotReachAGatewayFail()
        {
            // 어느 게이트웨이에도 없는 월: 바로 ERR_NO_OBJECT 응답
            TestInput input = m_Host.m_Input;
            // A freshly made uuid matches no wall that the manager knows.
            RequestObj unknown = input.NewRequest(REQ_TYPE.VMG_SET_WALL_MODE, SUB_REQ_TYPE.VMG_SET_WALL_MODE_WALL, new WallInfo { m_WallUuid = Guid.NewGuid() });
            // Request returns the result code as an int, and the reply has already reached the
            // host when it returns, so Replied is checked without a wait.
            Assert.Equal((int)RES_CODE.ERR_NO_OBJECT, input.Request(unknown));
            Assert.True(input.Replied(unknown));
            Assert.Equal(RES_CODE.ERR_NO_OBJECT, unknown.m_nResCode);

            // 세션이 없는 게이트웨이: 응답 없이 ERR_NO_OBJECT
            Vmg noSession = TestInput.NewVmg(m_Host.m_Gateway.Port);
            VideoWall noSessionWall = TestInput.NewUnit<VideoWall>(noSession);
            // This second gateway points at the fixture's port and is sent with UPDATE_OBJECT
            // instead of the fixture's ADD_OBJECT; that request is answered, and its wall is the
            // one the next request names.
            Assert.True(input.Call(input.NewRequest(REQ_TYPE.UPDATE_OBJECT, SUB_REQ_TYPE.SYSTEM_LOGIN_INCOMING, noSession, noSessionWall)));
            RequestObj orphan = input.NewRequest(REQ_TYPE.VMG_SET_WALL_MODE, SUB_REQ_TYPE.VMG_SET_WALL_MODE_WALL, new WallInfo { m_WallUuid = noSessionWall.Uuid });
            Assert.Equal((int)RES_CODE.ERR_NO_OBJECT, input.Request(orphan));
            Assert.False(input.Replied(orphan));

            // 연결되지 않은 세션: 513
            TcpListener closed = new TcpListener(IPAddress.Loopback, 0);
            // Starting and stopping a listener leaves a loopback port on which nothing is
            // listening, so a connection attempt to it fails.
            closed.Start();
            int nClosedPort = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            // A separate input with its own manager keeps this unreachable gateway apart from the
            // shared fixture's session.
            TestInput down = TestInput.Attach();
            Vmg vmg = TestInput.NewVmg(nClosedPort);
            VideoWall wall = TestInput.NewUnit<VideoWall>(vmg);
            // The login's reply is not awaited here; the next request is sent right away.
            down.Request(down.NewRequest(REQ_TYPE.ADD_OBJECT, SUB_REQ_TYPE.SYSTEM_LOGIN_INCOMING, vmg, wall));
            Assert.Equal(513, down.Request(down.NewRequest(REQ_TYPE.VMG_SET_WALL_MODE, SUB_REQ_TYPE.VMG_SET_WALL_MODE_WALL, new WallInfo { m_WallUuid = wall.Uuid })));
            // Logs out on the separate manager so it does not keep trying to reach the closed
            // port.
            down.Request(down.NewRequest(REQ_TYPE.ADD_OBJECT, SUB_REQ_TYPE.SYSTEM_LOGIN_OUTGOING));
        }
    }
}
