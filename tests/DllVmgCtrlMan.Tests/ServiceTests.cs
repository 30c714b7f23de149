using System.Collections.Generic;
using CommonLib;
using CommonLib.IManager;
using Xunit;

namespace DllVmgCtrlMan.Tests
{
    /// <summary>
    /// The host's side: keeps every reply and event the manager hands it.
    /// </summary>
    public class TestInput : IManInput
    {
        MAN_TYPE m_nManType;
        public List<RequestObj> m_lstResponse = new List<RequestObj>();
        public List<EventObj> m_lstEvent = new List<EventObj>();

        public TestInput(MAN_TYPE nManType)
        {
            m_nManType = nManType;
        }

        public MAN_TYPE ManType { get { return m_nManType; } }

        public int OnResponse(RequestObj ResObj)
        {
            lock (this) m_lstResponse.Add(ResObj);
            return Result.OK;
        }

        public int OnEvent(EventObj EvtObj)
        {
            lock (this) m_lstEvent.Add(EvtObj);
            return Result.OK;
        }
    }

    public class ServiceTests
    {
        [Fact]
        public void HostAttachesAndRunsTheService()
        {
            VmgCtrlMan man = new VmgCtrlMan();
            Assert.Equal(-1, man.AcceptInput(new TestInput(MAN_TYPE.NETWORKINTERFACE)));
            Assert.Equal(Result.OK, man.AcceptInput(new TestInput(MAN_TYPE.SYSTEMINTERFACE)));

            Assert.Equal(Result.OK, man.StartService());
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
