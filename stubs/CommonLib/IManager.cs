// Replacement for CommonLib.IManager, the larger program's manager interfaces: a host attaches to
// a manager through its input sinks and gets the manager's replies and events back through them.
using System.Collections.Generic;

namespace CommonLib.IManager
{
    public enum MAN_TYPE
    {
        NETWORKINTERFACE,
        SYSTEMINTERFACE,
    }

    public enum SERVICE_STATUS
    {
        STARTING,
        STOPPING,
    }

    public delegate int DeleOnResponse(RequestObj ResObj);
    public delegate int DeleOnEvent(EventObj EvtObj);
    public delegate int DeleOnMedia(object MediaObj);

    /// <summary>
    /// The host's side of a connection to a manager. The host implements it.
    /// </summary>
    public interface IManInput
    {
        MAN_TYPE ManType { get; }
        int OnResponse(RequestObj ResObj);
        int OnEvent(EventObj EvtObj);
    }

    /// <summary>
    /// The manager's side of a connection to one host input.
    /// </summary>
    public abstract class IManInputSink
    {
        public MAN_TYPE m_nManType;
        public MAN_TYPE m_nDestManType;
        public BaseMan m_BaseMan = null;
        protected IManInput m_Input = null;

        public virtual int AcceptInput(IManInput Input)
        {
            m_Input = Input;
            return Result.OK;
        }

        public abstract int Request(ref RequestObj ReqObj);

        public virtual int OnResponse(RequestObj ResObj)
        {
            return m_Input.OnResponse(ResObj);
        }

        public virtual int OnEvent(EventObj EvtObj)
        {
            return m_Input.OnEvent(EvtObj);
        }
    }

    public abstract class BaseMan
    {
        public MAN_TYPE m_nManType;
        public SERVICE_STATUS m_nStatus;
        List<IManInputSink> m_lstInputSink = new List<IManInputSink>();

        public abstract int StartService();
        public abstract int StopService();
        public abstract int AcceptInput(IManInput Input);
        public abstract int Request(ref RequestObj ReqObj);
        public abstract int OnResponse(RequestObj ResObj);
        public abstract int OnEvent(EventObj EvtObj);

        public virtual int OnMedia(object MediaObj)
        {
            return Result.OK;
        }

        protected void AddInputSink(IManInputSink Sink)
        {
            lock (m_lstInputSink)
            {
                m_lstInputSink.Add(Sink);
            }
        }

        /// <summary>
        /// Hands a reply to every input sink.
        /// </summary>
        protected int OnResponseEx(RequestObj ResObj)
        {
            List<IManInputSink> lstSink;
            lock (m_lstInputSink)
            {
                lstSink = new List<IManInputSink>(m_lstInputSink);
            }

            foreach (IManInputSink sink in lstSink)
            {
                sink.OnResponse(ResObj);
            }
            return Result.OK;
        }
    }
}
