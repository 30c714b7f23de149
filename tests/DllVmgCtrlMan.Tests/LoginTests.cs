/*
 * Drives the host through TestInput requests against VmgGateway instances on loopback and checks
 * the VmgSession that login leaves behind: a plain login, a login that the gateway's reply moves
 * to SSL, and a logout after which walls answer ERR_NO_OBJECT and inserts open no session.
 */
using CommonLib;
using CommonLib.Channels;
using CommonLib.SVM;
using Xunit;

namespace DllVmgCtrlMan.Tests
{
    public class LoginTests
    {
        [Fact]
        public void LoginRepliesOnceTheGatewayHasLoggedIn()
        {
            using (LoggedInHost host = new LoggedInHost())
            {
                VmgSession session = host.m_Input.Session(host.m_Vmg);
                Assert.True(session.IsConnected);
                // GetConnectPort gives the port of the session's latest connect, so an equal plain
                // port shows the session never moved to an SSL port.
                Assert.Equal(host.m_Gateway.Port, session.GetConnectPort());
            }
        }

        [Fact]
        public void GatewayAskingForSslGetsASecureLoginBeforeTheReply()
        {
            // An SSL port of 0 gives the gateway an SSL listener on a free port, so its login
            // reply on the plain port sets m_bUseSSL and carries SslPort; the session has to
            // reconnect there.
            VmgGateway.VmgGateway gateway = new VmgGateway.VmgGateway(0, 0);
            gateway.Start();
            TestInput input = TestInput.Attach();
            Vmg vmg = TestInput.NewVmg(gateway.Port);

            RequestObj login = input.NewRequest(REQ_TYPE.ADD_OBJECT, SUB_REQ_TYPE.SYSTEM_LOGIN_INCOMING, vmg);
            // The SSL state is checked as soon as Call returns, so the login reply must come only
            // once the secure connection is up.
            Assert.True(input.Call(login));
            VmgSession session = input.Session(vmg);
            Assert.True(session.IsAuthenticated);
            Assert.Equal(gateway.SslPort, session.GetConnectPort());
            gateway.Stop();
        }

        [Fact]
        public void LogoutClosesSessionsClearsDataAndIgnoresInsertsUntilNextLogin()
        {
            using (LoggedInHost host = new LoggedInHost())
            {
                TestInput input = host.m_Input;
                Vmg vmg = host.m_Vmg;
                VideoWall wall = host.m_Wall;
                VmgSession session = input.Session(vmg);

                // Logout is sent without a Vmg, yet it must close the session logged in above.
                RequestObj logout = input.NewRequest(REQ_TYPE.ADD_OBJECT, SUB_REQ_TYPE.SYSTEM_LOGIN_OUTGOING);
                input.Request(logout);
                Assert.True(input.Replied(logout));
                Assert.False(session.IsConnected);

                WallInfo info = new WallInfo();
                info.m_WallUuid = wall.Uuid;
                RequestObj mode = input.NewRequest(REQ_TYPE.VMG_SET_WALL_MODE, SUB_REQ_TYPE.VMG_SET_WALL_MODE_WALL, info);
                // The failure shows up twice, as Request's return value and as the request's
                // m_nResCode.
                Assert.Equal((int)RES_CODE.ERR_NO_OBJECT, input.Request(mode));
                Assert.Equal(RES_CODE.ERR_NO_OBJECT, mode.m_nResCode);

                // After logout an insert still answers OK but opens no session, and its wall stays
                // unknown.
                Assert.Equal(Result.OK, input.Request(input.NewRequest(REQ_TYPE.INSERT_OBJECT, SUB_REQ_TYPE.SYSTEM_LOGIN_INCOMING, vmg, wall)));
                Assert.Null(input.Session(vmg));
                mode = input.NewRequest(REQ_TYPE.VMG_SET_WALL_MODE, SUB_REQ_TYPE.VMG_SET_WALL_MODE_WALL, info);
                Assert.Equal((int)RES_CODE.ERR_NO_OBJECT, input.Request(mode));
            }
        }
    }
}
