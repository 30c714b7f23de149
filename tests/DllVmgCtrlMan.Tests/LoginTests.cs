using System;
using System.Reflection;
using CommonLib;
using CommonLib.Channels;
using CommonLib.SVM;
using Xunit;

namespace DllVmgCtrlMan.Tests
{
    public class LoginTests
    {
        internal static VmgSession SessionOf(TestInput input, Vmg vmg)
        {
            object center = typeof(VmgCtrlMan).GetField("m_SessCenter", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(input.m_Man);
            return (VmgSession)((SessionCenter)center).GetSession(vmg.Uuid);
        }

        [Fact]
        public void LoginRepliesOnceTheGatewayHasLoggedIn()
        {
            VmgGateway.VmgGateway gateway = new VmgGateway.VmgGateway(0, -1);
            gateway.Start();
            TestInput input = TestInput.Attach();
            Vmg vmg = TestInput.NewVmg(gateway.Port);

            RequestObj login = input.NewRequest(REQ_TYPE.ADD_OBJECT, SUB_REQ_TYPE.SYSTEM_LOGIN_INCOMING, vmg, TestInput.NewUnit<VideoWall>(vmg), TestInput.NewUnit<DecoderServer>(vmg));
            Assert.True(input.Call(login));
            Assert.Equal(RES_CODE.OK, login.m_nResCode);
            Assert.True(SessionOf(input, vmg).IsConnected);
            Assert.Equal(gateway.Port, SessionOf(input, vmg).GetConnectPort());
            gateway.Stop();
        }

        [Fact]
        public void GatewayAskingForSslGetsASecureLoginBeforeTheReply()
        {
            VmgGateway.VmgGateway gateway = new VmgGateway.VmgGateway(0, 0);
            gateway.Start();
            TestInput input = TestInput.Attach();
            Vmg vmg = TestInput.NewVmg(gateway.Port);

            RequestObj login = input.NewRequest(REQ_TYPE.ADD_OBJECT, SUB_REQ_TYPE.SYSTEM_LOGIN_INCOMING, vmg);
            Assert.True(input.Call(login));
            VmgSession session = SessionOf(input, vmg);
            Assert.True(session.IsAuthenticated);
            Assert.Equal(gateway.SslPort, session.GetConnectPort());
            gateway.Stop();
        }

        [Fact]
        public void LogoutClosesSessionsClearsDataAndIgnoresInsertsUntilNextLogin()
        {
            VmgGateway.VmgGateway gateway = new VmgGateway.VmgGateway(0, -1);
            gateway.Start();
            TestInput input = TestInput.Attach();
            Vmg vmg = TestInput.NewVmg(gateway.Port);
            VideoWall wall = TestInput.NewUnit<VideoWall>(vmg);
            Assert.True(input.Call(input.NewRequest(REQ_TYPE.ADD_OBJECT, SUB_REQ_TYPE.SYSTEM_LOGIN_INCOMING, vmg, wall)));
            VmgSession session = SessionOf(input, vmg);

            RequestObj logout = input.NewRequest(REQ_TYPE.ADD_OBJECT, SUB_REQ_TYPE.SYSTEM_LOGIN_OUTGOING);
            input.Request(logout);
            Assert.True(input.Replied(logout));
            Assert.False(session.IsConnected);

            WallInfo info = new WallInfo();
            info.m_WallUuid = wall.Uuid;
            RequestObj mode = input.NewRequest(REQ_TYPE.VMG_SET_WALL_MODE, SUB_REQ_TYPE.VMG_SET_WALL_MODE_WALL, info);
            Assert.Equal((int)RES_CODE.ERR_NO_OBJECT, input.Request(mode));
            Assert.Equal(RES_CODE.ERR_NO_OBJECT, mode.m_nResCode);

            Assert.Equal(Result.OK, input.Request(input.NewRequest(REQ_TYPE.INSERT_OBJECT, SUB_REQ_TYPE.SYSTEM_LOGIN_INCOMING, vmg, wall)));
            Assert.Null(SessionOf(input, vmg));
            mode = input.NewRequest(REQ_TYPE.VMG_SET_WALL_MODE, SUB_REQ_TYPE.VMG_SET_WALL_MODE_WALL, info);
            Assert.Equal((int)RES_CODE.ERR_NO_OBJECT, input.Request(mode));
            gateway.Stop();
        }
    }
}
