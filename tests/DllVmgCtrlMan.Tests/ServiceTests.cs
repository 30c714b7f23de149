/*
 * Checks that the manager accepts a system-interface input and rejects a network-interface one
 * with -1. It also checks that service start and stop, whether called directly or sent as
 * requests, return OK and set m_nStatus.
 */
using CommonLib;
using CommonLib.IManager;
using Xunit;

namespace DllVmgCtrlMan.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void HostAttachesAndRunsTheService()
        {
            VmgCtrlMan man = new VmgCtrlMan();
            Assert.Equal(-1, man.AcceptInput(new TestInput(MAN_TYPE.NETWORKINTERFACE)));
            Assert.Equal(Result.OK, man.AcceptInput(new TestInput()));

            Assert.Equal(Result.OK, man.StartService());
            // Right after StartService the status is STARTING; the test does not wait for it to
            // change.
            Assert.Equal(SERVICE_STATUS.STARTING, man.m_nStatus);
            RequestObj start = new RequestObj(REQ_TYPE.SERVICE_START);
            Assert.Equal(Result.OK, man.Request(ref start));
            RequestObj stop = new RequestObj(REQ_TYPE.SERVICE_STOP);
            Assert.Equal(Result.OK, man.Request(ref stop));
            Assert.Equal(Result.OK, man.StopService());
            Assert.Equal(SERVICE_STATUS.STOPPING, man.m_nStatus);
        }
    }
}
