/*
 * Implements IManInput, so a VmgCtrlMan hands this object every reply and event it produces.
 * OnResponse and OnEvent add to lists while holding this instance's monitor and pulse it.
 * WaitReply and WaitEvent block on the same monitor until their check passes or the timeout runs
 * out. NewRequest numbers requests from a counter kept per instance. Attach builds an input,
 * attaches it to its own manager and starts the service, which gives each caller a ready manager.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using CommonLib;
using CommonLib.Channels;
using CommonLib.IManager;

namespace DllVmgCtrlMan.Tests
{
    /// <summary>
    /// The host's side: attaches to a VmgCtrlMan and keeps every reply and event it hands back.
    /// </summary>
    public class TestInput : IManInput
    {
        /// <summary>
        /// Returned through ManType; ServiceTests shows the manager rejects NETWORKINTERFACE.
        /// </summary>
        MAN_TYPE m_nManType;
        public VmgCtrlMan m_Man = new VmgCtrlMan();
        List<RequestObj> m_lstResponse = new List<RequestObj>();
        List<EventObj> m_lstEvent = new List<EventObj>();
        /// <summary>
        /// Pre-incremented in NewRequest, so the first request gets sequence id 1.
        /// </summary>
        uint m_nSeqID = 0;

        public TestInput(MAN_TYPE nManType = MAN_TYPE.SYSTEMINTERFACE)
        {
            m_nManType = nManType;
        }

        public static TestInput Attach()
        {
            TestInput input = new TestInput();
            input.m_Man.AcceptInput(input);
            input.m_Man.StartService();
            return input;
        }

        public MAN_TYPE ManType { get { return m_nManType; } }

        public int OnResponse(RequestObj ResObj)
        {
            // PulseAll wakes every waiter, because each one re-checks its own condition and may be
            // waiting for a different reply or event.
            lock (this) { m_lstResponse.Add(ResObj); Monitor.PulseAll(this); }
            return Result.OK;
        }

        public int OnEvent(EventObj EvtObj)
        {
            lock (this) { m_lstEvent.Add(EvtObj); Monitor.PulseAll(this); }
            return Result.OK;
        }

        public RequestObj NewRequest(REQ_TYPE nCommand, SUB_REQ_TYPE nSubCommand, params object[] data)
        {
            RequestObj ReqObj = new RequestObj(nCommand);
            ReqObj.m_nSubCommand = nSubCommand;
            ReqObj.m_nSeqID = ++m_nSeqID;
            ReqObj.m_lstData.AddRange(data);
            return ReqObj;
        }

        public int Request(RequestObj ReqObj)
        {
            return m_Man.Request(ref ReqObj);
        }

        /// <summary>
        /// Sends the request and waits for its reply; false when none comes in time.
        /// </summary>
        public bool Call(RequestObj ReqObj)
        {
            Request(ReqObj);
            return WaitReply(ReqObj);
        }

        public bool WaitReply(RequestObj ReqObj, int nTimeout = 10000)
        {
            return Wait(delegate { return m_lstResponse.Contains(ReqObj); }, nTimeout);
        }

        public bool Replied(RequestObj ReqObj)
        {
            lock (this) return m_lstResponse.Contains(ReqObj);
        }

        public EventObj WaitEvent(EVENT_TYPE nCommand, int nTimeout = 10000)
        {
            EventObj found = null;
            // found is assigned inside the check, under the lock, so it holds the first matching
            // event, or null if the wait timed out.
            Wait(delegate { found = m_lstEvent.Find(e => e.m_nCommand == nCommand); return found != null; }, nTimeout);
            return found;
        }

        bool Wait(Func<bool> done, int nTimeout)
        {
            // The deadline is fixed once, so a wakeup for an unrelated reply does not reset the
            // total wait.
            DateTime end = DateTime.Now.AddMilliseconds(nTimeout);
            lock (this)
            {
                while (!done())
                {
                    TimeSpan left = end - DateTime.Now;
                    if (left <= TimeSpan.Zero) return false;
                    // Monitor.Wait releases the lock, which lets OnResponse and OnEvent add items,
                    // and takes it back before the loop checks again.
                    Monitor.Wait(this, left);
                }
            }
            return true;
        }

        /// <summary>
        /// The manager's session to this gateway, null where it has none.
        /// </summary>
        internal VmgSession Session(Vmg vmg)
        {
            // Reads the manager's private m_SessCenter field through reflection; the string must
            // match that field's name.
            object center = typeof(VmgCtrlMan).GetField("m_SessCenter", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_Man);
            return (VmgSession)((SessionCenter)center).GetSession(vmg.Uuid);
        }

        public static Vmg NewVmg(int nPort)
        {
            Vmg vmg = new Vmg();
            // The manager later connects to this REMOTE address, so the port must be one that
            // something on loopback is listening on.
            vmg.NetInfo.SetAddress(ADDRESS_TYPE.REMOTE, "127.0.0.1", (ushort)nPort);
            return vmg;
        }

        public static T NewUnit<T>(BaseUnit parent) where T : BaseUnit, new()
        {
            T unit = new T();
            // Only the parent uuid is set, and it ties the unit to that gateway when both are sent
            // in a login request.
            unit.m_ParentUuid = parent.Uuid;
            return unit;
        }
    }
}
