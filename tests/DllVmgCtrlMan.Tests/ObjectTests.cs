/*
 * Runs gateway objects through add, insert, delete and update against two plain-TCP VmgGateway
 * instances, judging each result by whether a wall-mode request reaches a gateway, and checks
 * FindParentChannel on a vmg, wall and decoder chain with no network.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CommonLib;
using CommonLib.Channels;
using CommonLib.Control;
using CommonLib.SVM;
using Xunit;

namespace DllVmgCtrlMan.Tests
{
    public class ObjectTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test and disposes it afterwards, so every test gets
        /// two fresh gateways on free ports.
        /// </summary>
        VmgGateway.VmgGateway m_GatewayA = new VmgGateway.VmgGateway(0, -1);
        VmgGateway.VmgGateway m_GatewayB = new VmgGateway.VmgGateway(0, -1);
        TestInput m_Input = TestInput.Attach();

        public ObjectTests()
        {
            m_GatewayA.Start();
            m_GatewayB.Start();
        }

        public void Dispose()
        {
            // Logs out before the gateways stop, closing the sessions the test opened.
            m_Input.Request(m_Input.NewRequest(REQ_TYPE.ADD_OBJECT, SUB_REQ_TYPE.SYSTEM_LOGIN_OUTGOING));
            m_GatewayA.Stop();
            m_GatewayB.Stop();
        }

        /// <summary>
        /// The wall request's result: 0 once the gateway's reply has come, else what Request
        /// returned.
        /// </summary>
        int WallMode(VideoWall wall)
        {
            RequestObj ReqObj = m_Input.NewRequest(REQ_TYPE.VMG_SET_WALL_MODE, SUB_REQ_TYPE.VMG_SET_WALL_MODE_WALL, new WallInfo { m_WallUuid = wall.Uuid });
            int nResult = m_Input.Request(ReqObj);
            if (nResult != 0) return nResult;
            // A result of 0 needs both the request accepted and the reply received.
            Assert.True(m_Input.WaitReply(ReqObj));
            return 0;
        }

        void WaitConnected(Vmg vmg)
        {
            // Polls up to 100 times, 50 ms apart, about 5 s, and returns quietly on timeout; the
            // wall-mode assertion that follows then reports the failure.
            for (int i = 0; i < 100 && !(m_Input.Session(vmg) is VmgSession session && session.IsConnected); i++)
                Thread.Sleep(50);
        }

        [Fact]
        public void InsertAfterLoginAddsGatewaysWithoutReply()
        {
            Vmg vmgB = TestInput.NewVmg(m_GatewayB.Port);
            VideoWall wallB = TestInput.NewUnit<VideoWall>(vmgB);
            Vmg vmgA = TestInput.NewVmg(m_GatewayA.Port);
            Assert.True(m_Input.Call(m_Input.NewRequest(REQ_TYPE.ADD_OBJECT, SUB_REQ_TYPE.SYSTEM_LOGIN_INCOMING, vmgA)));
            RequestObj insert = m_Input.NewRequest(REQ_TYPE.INSERT_OBJECT, SUB_REQ_TYPE.SYSTEM_LOGIN_INCOMING, vmgB, wallB);
            // Request and not Call, because an insert after login gets no reply.
            m_Input.Request(insert);
            WaitConnected(vmgB);
            Assert.Equal(0, WallMode(wallB));
            Assert.False(m_Input.Replied(insert));
        }

        [Fact]
        public void DeleteRemovesGatewaysAndWalls()
        {
            Vmg vmgA = TestInput.NewVmg(m_GatewayA.Port);
            Vmg vmgB = TestInput.NewVmg(m_GatewayB.Port);
            VideoWall wallA = TestInput.NewUnit<VideoWall>(vmgA);
            VideoWall wallB = TestInput.NewUnit<VideoWall>(vmgB);
            VideoWall wallB2 = TestInput.NewUnit<VideoWall>(vmgB);
            RequestObj login = m_Input.NewRequest(REQ_TYPE.ADD_OBJECT, SUB_REQ_TYPE.SYSTEM_LOGIN_INCOMING, vmgA, vmgB, wallA, wallB, wallB2);
            Assert.True(m_Input.Call(login));
            WaitConnected(vmgB);

            // Deleting vmgA must take its wall with it, while wallB2 goes alone and wallB, on the
            // same gateway, keeps working.
            m_Input.Request(m_Input.NewRequest(REQ_TYPE.DELETE_OBJECT, SUB_REQ_TYPE.SYSTEM_LOGIN_INCOMING, vmgA, wallB2, new BaseConfig()));
            Assert.Null(m_Input.Session(vmgA));
            Assert.Equal((int)RES_CODE.ERR_NO_OBJECT, WallMode(wallA));
            Assert.Equal((int)RES_CODE.ERR_NO_OBJECT, WallMode(wallB2));
            Assert.Equal(0, WallMode(wallB));
        }

        [Fact]
        public void UpdateMovesAGatewaysSessionToItsNewAddress()
        {
            Vmg vmg = TestInput.NewVmg(m_GatewayA.Port);
            VideoWall wall = TestInput.NewUnit<VideoWall>(vmg);
            Assert.True(m_Input.Call(m_Input.NewRequest(REQ_TYPE.ADD_OBJECT, SUB_REQ_TYPE.SYSTEM_LOGIN_INCOMING, vmg, wall)));

            vmg.NetInfo.SetAddress(ADDRESS_TYPE.REMOTE, "127.0.0.1", (ushort)m_GatewayB.Port);
            Assert.True(m_Input.Call(m_Input.NewRequest(REQ_TYPE.UPDATE_OBJECT, SUB_REQ_TYPE.SYSTEM_LOGIN_INCOMING, vmg)));
            // With gateway A stopped, a working wall request proves the session moved to B's port.
            m_GatewayA.Stop();
            WaitConnected(vmg);
            Assert.Equal(0, WallMode(wall));
            Assert.Equal(m_GatewayB.Port, m_Input.Session(vmg).nPort);

            int nPort = m_GatewayB.Port;
            m_GatewayB.Stop();
            // Waits up to 5 s for the drop to be seen before B comes back on the same port, so the
            // later connect is a reconnection.
            for (int i = 0; i < 100 && m_Input.Session(vmg).IsConnected; i++)
                Thread.Sleep(50);
            m_GatewayB = new VmgGateway.VmgGateway(nPort, -1);
            m_GatewayB.Start();
            WaitConnected(vmg);
            Assert.Equal(0, WallMode(wall));
        }

        [Fact]
        public async Task UpdateConnectsAGatewayAddedWithoutAnAddress()
        {
            Vmg vmg = TestInput.NewVmg(m_GatewayA.Port);
            VideoWall wall = TestInput.NewUnit<VideoWall>(vmg);
            vmg.NetInfo.SetAddress(ADDRESS_TYPE.REMOTE, "0.0.0.0", (ushort)m_GatewayA.Port);
            m_Input.Request(m_Input.NewRequest(REQ_TYPE.ADD_OBJECT, SUB_REQ_TYPE.SYSTEM_LOGIN_INCOMING, vmg, wall));

            vmg.NetInfo.SetAddress(ADDRESS_TYPE.REMOTE, "127.0.0.1", (ushort)m_GatewayA.Port);
            RequestObj update = m_Input.NewRequest(REQ_TYPE.UPDATE_OBJECT, SUB_REQ_TYPE.SYSTEM_LOGIN_INCOMING, vmg);
            // WaitAsync fails the test with a TimeoutException if the update request has not
            // returned within 10 s.
            await Task.Run(() => m_Input.Request(update)).WaitAsync(TimeSpan.FromSeconds(10));
            WaitConnected(vmg);
            Assert.Equal(0, WallMode(wall));
        }

        [Fact]
        public void FindParentChannelWalksUpToTheFirstOfTheType()
        {
            DataCenter center = new DataCenter();
            Vmg vmg = new Vmg();
            VideoWall wall = TestInput.NewUnit<VideoWall>(vmg);
            DecoderServer decoder = TestInput.NewUnit<DecoderServer>(wall);
            foreach (BaseUnit unit in new BaseUnit[] { vmg, wall, decoder })
            {
                // A foreach variable cannot be passed by ref, so each unit is copied to a local
                // first.
                BaseUnit added = unit;
                center.AddChannel(ref added);
            }

            // The walk skips the wall between decoder and vmg, starts at the unit itself when its
            // type matches, and gives null when no unit on the chain or no unit at all matches.
            Assert.Same(vmg, center.FindParentChannel(decoder.Uuid, CHANNEL_TYPE.VMG));
            Assert.Same(wall, center.FindParentChannel(wall.Uuid, CHANNEL_TYPE.VIDEOWALL));
            Assert.Null(center.FindParentChannel(wall.Uuid, CHANNEL_TYPE.DECODERSERVER));
            Assert.Null(center.FindParentChannel(Guid.NewGuid(), CHANNEL_TYPE.VMG));
            center.DeleteChannel(wall.Uuid);
            // Once the wall is deleted, the decoder no longer reaches the vmg.
            Assert.Null(center.FindParentChannel(decoder.Uuid, CHANNEL_TYPE.VMG));
        }
    }
}
