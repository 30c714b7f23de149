/*
 * Checks that packets the gateway sends unasked reach the host as events, and that a gateway lost
 * by Stop is reported as CLINET_INTERFACE_DOWN and is logged into again once a new gateway listens
 * on the same port.
 */
using System;
using CommonLib;
using CommonLib.Channels;
using CommonLib.SVM;
using Xunit;

namespace DllVmgCtrlMan.Tests
{
    public class NotificationTests
    {
        [Fact]
        public void GatewayNotificationsReachTheHostAsEvents()
        {
            using (LoggedInHost host = new LoggedInHost())
            {
                Guid wallItem = Guid.NewGuid();
                // The gateway answers a wall-mode request by echoing its body as a WallModeChanged
                // notify, so the event carries back this wall item and mode 4.
                host.Call(REQ_TYPE.VMG_SET_WALL_MODE, SUB_REQ_TYPE.VMG_SET_WALL_MODE_WALL, new WallInfo { m_WallUuid = host.m_Wall.Uuid, m_WallItemUuid = wallItem, m_nWallMode = 4 });
                WallInfo mode = (WallInfo)host.m_Input.WaitEvent(EVENT_TYPE.WallModeChanged).m_lstData[0];
                Assert.Equal(wallItem, mode.m_WallItemUuid);
                Assert.Equal(4, mode.m_nWallMode);

                // Reply sends a notify only for a TileEventClear command or a CaptureListener
                // sub-command, so each event arrives only if the host's request reached the
                // gateway in that form; Fill carries the camera uuid from request to notify.
                foreach (EVENT_TYPE nEvent in new EVENT_TYPE[] { EVENT_TYPE.TileEventClear, EVENT_TYPE.CaptureEventNotify })
                {
                    VmgCameraItem item = new VmgCameraItem { m_WallUuid = host.m_Wall.Uuid };
                    item.m_CameraItem.m_CameraUuid = Guid.NewGuid();
                    if (nEvent == EVENT_TYPE.TileEventClear)
                        host.Call(REQ_TYPE.VMG_SET_MON_STOP, SUB_REQ_TYPE.TileSnap, item);
                    else
                        host.Call(REQ_TYPE.VMG_SET_MON_PLAY, SUB_REQ_TYPE.CaptureListener, item);

                    VmgCameraItem notified = (VmgCameraItem)host.m_Input.WaitEvent(nEvent).m_lstData[0];
                    Assert.Equal(item.m_CameraItem.m_CameraUuid, notified.m_CameraItem.m_CameraUuid);
                }
            }
        }

        [Fact]
        public void LostGatewayIsReportedAndLoggedInAgainOnceBack()
        {
            // An SSL port of -1 means no SSL listener.
            VmgGateway.VmgGateway gateway = new VmgGateway.VmgGateway(0, -1);
            gateway.Start();
            int nPort = gateway.Port;
            TestInput input = TestInput.Attach();
            Vmg vmg = TestInput.NewVmg(nPort);
            VideoWall wall = TestInput.NewUnit<VideoWall>(vmg);
            Assert.True(input.Call(input.NewRequest(REQ_TYPE.ADD_OBJECT, SUB_REQ_TYPE.SYSTEM_LOGIN_INCOMING, vmg, wall)));

            // Stop closes every accepted connection, which ends the session's receive loop and
            // leads to the down event for this Vmg's uuid.
            gateway.Stop();
            EventObj down = input.WaitEvent(EVENT_TYPE.CLIENTINTERFACE);
            Assert.Equal(SUB_EVENT_TYPE.CLINET_INTERFACE_DOWN, down.m_nSubCommand);
            Assert.Equal(vmg.Uuid, down.m_Uuid);

            // Reusing the old port lets the host reconnect to the same address.
            gateway = new VmgGateway.VmgGateway(nPort, -1);
            gateway.Start();
            RequestObj mode = null;
            // Reconnection happens on its own thread, so the request is retried up to 100 times,
            // 100 ms apart, about 10 s, until Request returns 0.
            for (int i = 0; i < 100; i++)
            {
                mode = input.NewRequest(REQ_TYPE.VMG_SET_WALL_MODE, SUB_REQ_TYPE.VMG_SET_WALL_MODE_WALL, new WallInfo { m_WallUuid = wall.Uuid });
                if (input.Request(mode) == 0) break;
                System.Threading.Thread.Sleep(100);
            }
            Assert.True(input.WaitReply(mode));
            input.Request(input.NewRequest(REQ_TYPE.ADD_OBJECT, SUB_REQ_TYPE.SYSTEM_LOGIN_OUTGOING));
            gateway.Stop();
        }
    }
}
