/*
 * Routes requests for video-wall gateways (Vmg units) to one network session per gateway and
 * passes the gateways' replies and events back to the system interface. VmgCtrlMan takes each
 * RequestObj from ISystemInputSink and keeps the object model in DataCenter. It asks SessionCenter
 * to create, reconnect or drop a VmgSession for each Vmg, and forwards wall-scoped commands to the
 * session of the wall's parent Vmg. An ADD_OBJECT request is parked in RequestQueue and its reply
 * is sent only when Res_LogIn pops it with the sequence ID of a successful login response.
 * AcceptInput must install the system sink before any event arrives, because OnEvent forwards
 * through it.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using CommonLib;
using NetworkLib;
using CommonLib.Channels;
using CommonLib.SVM;
using CommonLib.Control;
using CommonLib.IManager;

namespace DllVmgCtrlMan
{
    /// <summary>
    /// Pending-request entry, matched to its reply by sequence ID plus command and aged from its
    /// creation tick.
    /// </summary>
    public class ReqToken
    {
        public UInt32 m_nSeqID = 0;
        public REQ_TYPE m_nCommand;
        public RequestObj m_ReqObj = null;
        /// <summary>
        /// Set when PushRequest builds the token; GetTickCount gives milliseconds since boot as a
        /// UInt32 that wraps around.
        /// </summary>
        public UInt32 m_tRegTick = Win32API.GetTickCount();
    }

    /// <summary>
    /// List of requests waiting for a reply, guarded by a lock on the list itself so pushes and
    /// pops from different threads don't interleave.
    /// </summary>
    class RequestQueue
    {
        List<ReqToken> m_lstToken = new List<ReqToken>();

        public RequestQueue()
        {
        }

        ~RequestQueue()
        {
            Clear();
        }

        public void Clear()
        {
            lock (m_lstToken)
            {
                m_lstToken.Clear();
            }
        }

        public void PushRequest(RequestObj ReqObj)
        {
            ReqToken token = new ReqToken();
            // The matching keys are copied at push time, so later changes to ReqObj's own fields
            // don't change how this entry is found.
            token.m_nSeqID = ReqObj.m_nSeqID;
            token.m_nCommand = ReqObj.m_nCommand;
            token.m_ReqObj = ReqObj;

            lock (m_lstToken)
            {
                m_lstToken.Add(token);
            }
        }

        /// <summary>
        /// Scans in insertion order and removes and returns the first entry matching both keys, or
        /// null if none matches; expired entries passed before the match are pruned on the way,
        /// while entries after it are not checked on this call.
        /// </summary>
        public RequestObj PopRequest(UInt32 nSeqID, REQ_TYPE nCommand)
        {
            UInt32 nCurTick = Win32API.GetTickCount();
            lock (m_lstToken)
            {
                for (int i = 0; i < m_lstToken.Count; i++)
                {
                    ReqToken token = m_lstToken[i];
                    if (token.m_nSeqID == nSeqID && token.m_nCommand == nCommand)
                    {
                        m_lstToken.RemoveAt(i);
                        return token.m_ReqObj;
                    }

                    // Default lifetime is 120000 ms (two minutes); VMG_LOCK and VMG_UNLOCK entries
                    // get 600000 ms (ten minutes).
                    int nDelay = 120000;
                    if (token.m_nCommand == REQ_TYPE.VMG_LOCK || token.m_nCommand == REQ_TYPE.VMG_UNLOCK)
                        nDelay = 600000;
                    // Unsigned subtraction stays correct across the tick counter's wrap:
                    // registered at 4294967000 and checked at 704 gives an age of 1000 ms.
                    if (nCurTick - token.m_tRegTick > nDelay)
                    {
                        // Stepping i back keeps the element that slides into slot i from being
                        // skipped.
                        m_lstToken.RemoveAt(i); i--;
                    }
                }
            }

            return null;
        }


    }

    /// <summary>
    /// Owns the network client manager and the list of sessions, looked up by gateway Uuid; the
    /// three callbacks given at construction are handed to every VmgSession it creates.
    /// </summary>
    class SessionCenter
    {
        NetClientMan m_ClientMan = null;
        List<BaseSession> m_lstSession = new List<BaseSession>();

        CommonLib.IManager.DeleOnResponse D_OnResponse;
        CommonLib.IManager.DeleOnEvent D_OnEvent;
        CommonLib.IManager.DeleOnMedia D_OnMedia;

        public SessionCenter(CommonLib.IManager.DeleOnResponse _OnResponse, CommonLib.IManager.DeleOnEvent _OnEvent, CommonLib.IManager.DeleOnMedia _OnMedia)
        {
            // Started once here and stopped only by the finalizer.
            m_ClientMan = new NetClientMan();
            m_ClientMan.Start();

            D_OnResponse = _OnResponse;
            D_OnEvent = _OnEvent;
            D_OnMedia = _OnMedia;
        }

        ~SessionCenter()
        {
            m_ClientMan.Stop();
        }

        #region Events from NetMan

        public void OnConnected(int nErrCode, BaseSession session)
        {
            if (session.GetType() != typeof(VmgSession))
                return;
        }

        /// <summary>
        /// A lost VmgSession becomes a CLIENTINTERFACE down event tagged with the gateway's Uuid
        /// and sent through the event callback.
        /// </summary>
        public void OnDisConnected(BaseSession session)
        {
            if (session.GetType() != typeof(VmgSession))
                return;

            EventObj NetEvtObj = new EventObj(EVENT_TYPE.CLIENTINTERFACE, SUB_EVENT_TYPE.CLINET_INTERFACE_DOWN);
            NetEvtObj.m_Uuid = session.Uuid;
            D_OnEvent(NetEvtObj);
        }

        #endregion Events from NetMan

        #region Session Management

        /// <summary>
        /// Creates at most one session per Vmg Uuid; if one already exists this returns without
        /// reconnecting, which is why callers delete first when they need a fresh connection.
        /// </summary>
        public void AddSession(RequestObj ReqObj, Vmg vmg)
        {
            BaseSession session = GetSession(vmg.Uuid);
            if (session != null)
                return;

            session = new VmgSession(vmg.Uuid, D_OnResponse, D_OnEvent, D_OnMedia);
            ((VmgSession)session).SetSessionEvent(OnConnected, OnDisConnected);
            ((VmgSession)session).m_nLoginSeqID = ReqObj.m_nSeqID;
            // The session joins the list before Connect, so a login response that Res_LogIn
            // resolves through GetSession can find it.
            AddSession(session);
            ((VmgSession)session).Connect(vmg.NetInfo.GetAddress(ADDRESS_TYPE.REMOTE), vmg.NetInfo.GetPort(ADDRESS_TYPE.REMOTE));
        }

        /// <summary>
        /// Reconnects an existing session to the Vmg's current remote address and port, or creates
        /// one if none exists.
        /// </summary>
        public void UpdateSession(RequestObj ReqObj, Vmg vmg)
        {
            BaseSession session = GetSession(vmg.Uuid);
            if (session == null)
            {
                AddSession(ReqObj, vmg);
            }
            else
            {
                ((VmgSession)session).Connect(vmg.NetInfo.GetAddress(ADDRESS_TYPE.REMOTE), vmg.NetInfo.GetPort(ADDRESS_TYPE.REMOTE));
            }
        }

        public void AddSession(BaseSession session)
        {
            lock (m_lstSession)
            {
                m_lstSession.Add(session);
            }
        }

        /// <summary>
        /// Walks backward so RemoveAt doesn't shift entries not yet visited; every matching entry
        /// is disconnected, disposed and removed.
        /// </summary>
        public void DeleteSession(Guid uuid)
        {
            lock (m_lstSession)
            {
                for (int i = m_lstSession.Count - 1; i >= 0; i--)
                {
                    BaseSession session = m_lstSession[i];
                    if (session.GetType() == typeof(VmgSession) && session.Uuid == uuid)
                    {
                        ((VmgSession)session).DisConnect(false);
                        session.Dispose();
                        m_lstSession.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first VmgSession with this session number, or null.
        /// </summary>
        public BaseSession GetSessionBySessID(uint nSessID)
        {
            lock (m_lstSession)
            {
                foreach (BaseSession session in m_lstSession)
                {
                    if (session.GetType() != typeof(VmgSession))
                        continue;

                    if (session.nSessID == nSessID)
                        return session;
                }
            }

            return null;
        }

        /// <summary>
        /// Matches the exact runtime type, so only VmgSession entries with this Uuid are found;
        /// returns the first one, or null.
        /// </summary>
        public BaseSession GetSession(Guid uuid)
        {
            lock (m_lstSession)
            {
                foreach (BaseSession session in m_lstSession)
                {
                    if (session.GetType() == typeof(VmgSession) && session.Uuid == uuid)
                        return session;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a new list, so callers can iterate it without holding the lock.
        /// </summary>
        public List<BaseSession> GetSessionList(Guid uuid)
        {
            List<BaseSession> lstSession = new List<BaseSession>();
            lock (m_lstSession)
            {
                for (int i = 0; i < m_lstSession.Count; i++)
                {
                    BaseSession session = m_lstSession[i];
                    if (session.GetType() == typeof(VmgSession) && session.Uuid == uuid)
                        lstSession.Add(session);
                }
            }

            return lstSession;
        }

        /// <summary>
        /// Collects every entry whose runtime type is exactly VmgSession into a new list.
        /// </summary>
        public List<BaseSession> GetSessionList(Type nSessionType)
        {
            List<BaseSession> lstSession = new List<BaseSession>();
            lock (m_lstSession)
            {
                foreach (BaseSession session in m_lstSession)
                {
                    if (session.GetType() == typeof(VmgSession))
                        lstSession.Add(session);
                }
            }

            return lstSession;
        }
        #endregion Session Management
    }

    public class VmgCtrlMan : BaseMan
    {
        /// <summary>
        /// Set by AcceptInput; OnEvent forwards every event through it.
        /// </summary>
        CommonLib.IManager.IManInputSink m_ISystemSink = null;

        SessionCenter m_SessCenter = null;
        DataCenter m_DataCenter = null;
        /// <summary>
        /// True after a SYSTEM_LOGIN_INCOMING ADD_OBJECT and false after SYSTEM_LOGIN_OUTGOING;
        /// while false, INSERT_OBJECT requests are acknowledged but ignored.
        /// </summary>
        bool m_bAuthority = false;

        /// <summary>
        /// Holds ADD_OBJECT requests until a gateway login with the same sequence ID succeeds.
        /// </summary>
        RequestQueue m_ReqQueueEx = null;

        public VmgCtrlMan() : base()
        {
            m_DataCenter = new DataCenter();
            m_ReqQueueEx = new RequestQueue();
            m_nManType = MAN_TYPE.NETWORKINTERFACE;
            // Sessions get this manager's handlers, so gateway replies, events and media come back
            // through OnResponse, OnEvent and OnMedia.
            m_SessCenter = new SessionCenter(OnResponse, OnEvent, OnMedia);
        }

        ~VmgCtrlMan()
        {
            Release();
        }

        public void Release()
        {
            StopService();
        }

        /// <summary>
        /// Only records the status; no sessions are opened here.
        /// </summary>
        public override int StartService()
        {
            m_nStatus = SERVICE_STATUS.STARTING;
            return Result.OK;
        }

        public override int StopService()
        {
            m_nStatus = SERVICE_STATUS.STOPPING;
            return Result.OK;
        }

        /// <summary>
        /// Only SYSTEMINTERFACE input is accepted, and each call builds a new sink that replaces
        /// m_ISystemSink; any other type returns -1.
        /// </summary>
        public override int AcceptInput(CommonLib.IManager.IManInput Input)
        {
            MAN_TYPE nManType = Input.ManType;
            switch (nManType)
            {
                case MAN_TYPE.SYSTEMINTERFACE:
                    m_ISystemSink = new ISystemInputSink(this);
                    AddInputSink(m_ISystemSink);

                    m_ISystemSink.AcceptInput(Input);
                    break;
                default: return -1;
            }
            return Result.OK;
        }

        public override int Request(ref RequestObj ReqObj)
        {
            switch (ReqObj.m_nCommand)
            {
                case REQ_TYPE.SERVICE_START: return Req_ServiceStart(ReqObj);
                case REQ_TYPE.SERVICE_STOP: return Req_ServiceStop(ReqObj);
                // An incoming system login loads the objects and opens gateway sessions; an
                // outgoing one tears down all sessions and data through Req_DeleteObject. Other
                // subcommands fall through to an OK result.
                case REQ_TYPE.ADD_OBJECT:
                    {
                        if (ReqObj.m_nSubCommand == SUB_REQ_TYPE.SYSTEM_LOGIN_INCOMING)
                        {
                            m_bAuthority = true;
                            return Req_AddObject(ref ReqObj);
                        }
                        else if (ReqObj.m_nSubCommand == SUB_REQ_TYPE.SYSTEM_LOGIN_OUTGOING)
                        {
                            m_bAuthority = false;
                            return Req_DeleteObject(ref ReqObj);
                        }
                    }
                    break;
                case REQ_TYPE.INSERT_OBJECT:
                    {
                        // Before the incoming login, inserts get OK but nothing is stored or
                        // connected.
                        if (m_bAuthority == false)
                            return Result.OK;

                        return Req_AddObject(ref ReqObj);
                    }
                case REQ_TYPE.DELETE_OBJECT: return Req_DeleteObject(ref ReqObj);
                case REQ_TYPE.UPDATE_OBJECT: return Req_UpdateObject(ReqObj);

                // The subcommand decides which type the first data item is cast to for its wall
                // Uuid, so m_lstData[0] must exist and be of that type or the cast throws.
                case REQ_TYPE.VMG_GETCAMERA_LIST:
                case REQ_TYPE.VMG_SETCAMERA_LIST:
                case REQ_TYPE.VMG_GETCAMERA_LIST_EX:
                    {

                        if (ReqObj.m_nSubCommand == SUB_REQ_TYPE.VMG_GETCAMERA_LIST_WALL)
                            return RequestEx(ref ReqObj, ((WallInfo)ReqObj.m_lstData[0]).m_WallUuid);
                        else if (ReqObj.m_nSubCommand == SUB_REQ_TYPE.VMG_GETCAMERA_LIST_WALLEX)
                            return RequestEx(ref ReqObj, ((WallInfoEx)ReqObj.m_lstData[0]).m_WallUuid);
                        else if (ReqObj.m_nSubCommand == SUB_REQ_TYPE.VMG_GETCAMERA_LIST_WALLEX2)
                            return RequestEx(ref ReqObj, ((WallInfoEx2)ReqObj.m_lstData[0]).m_WallUuid);
                        else
                            return RequestEx(ref ReqObj, ((WallInfo)ReqObj.m_lstData[0]).m_WallUuid);
                    }
                case REQ_TYPE.VMG_GETMONITOR_LAYOUT:
                case REQ_TYPE.VMG_SETMONITOR_LAYOUT:
                    {
                        // The INST subcommand carries a VmgPattern; any other subcommand is read
                        // as VmgMonitorLayoutInfo.
                        if (ReqObj.m_nSubCommand == SUB_REQ_TYPE.VMG_GETMONITOR_LAYOUT_WALL)
                            return RequestEx(ref ReqObj, ((VmgMonitorLayoutInfo)ReqObj.m_lstData[0]).m_WallUuid);
                        else if (ReqObj.m_nSubCommand == SUB_REQ_TYPE.VMG_GETMONITOR_LAYOUT_WALLEX)
                            return RequestEx(ref ReqObj, ((VmgMonitorLayoutInfoEx)ReqObj.m_lstData[0]).m_WallUuid);
                        else if (ReqObj.m_nSubCommand == SUB_REQ_TYPE.VMG_GETMONITOR_LAYOUT_INST)
                            return RequestEx(ref ReqObj, ((VmgPattern)ReqObj.m_lstData[0]).m_WallUuid);

                        return RequestEx(ref ReqObj, ((VmgMonitorLayoutInfo)ReqObj.m_lstData[0]).m_WallUuid);
                    }
                case REQ_TYPE.VMG_SET_MON_PLAY:
                case REQ_TYPE.VMG_SET_MON_STOP:
                case REQ_TYPE.VMG_SET_MON_PLAY_EX:
                    return RequestEx(ref ReqObj, ((VmgCameraItem)ReqObj.m_lstData[0]).m_WallUuid);
                // The VMD option's UUID is the lookup key here, resolved to its parent Vmg like a
                // wall Uuid.
                case REQ_TYPE.VMG_VIDEO_CHANGE: return RequestEx(ref ReqObj, ((VmdOption)ReqObj.m_lstData[0]).m_nVmdUUID);
                case REQ_TYPE.VMG_SET_USER_DEF_TEXT:
                    {
                        return RequestEx(ref ReqObj, ((VmgMonitorOsdInfo)ReqObj.m_lstData[0]).m_WallUuid);
                    }
                case REQ_TYPE.VMG_GETMONITORINFO:
                    {
                        // A subcommand not listed here reaches the break and gets OK without
                        // contacting a gateway.
                        if (ReqObj.m_nSubCommand == SUB_REQ_TYPE.VMG_GET_DYNAMICMON_INFO)
                            return RequestEx(ref ReqObj, ((VmgMonitorLayoutInfoEx)ReqObj.m_lstData[0]).m_WallUuid);
                        else if (ReqObj.m_nSubCommand == SUB_REQ_TYPE.VMG_GET_WALLINFO)
                            return RequestEx(ref ReqObj, ((WallInfoEx)ReqObj.m_lstData[0]).m_WallUuid);
                        else if (ReqObj.m_nSubCommand == SUB_REQ_TYPE.VMG_GET_WALLINFO_INST)
                            return RequestEx(ref ReqObj, ((WallInfoEx2)ReqObj.m_lstData[0]).m_WallUuid);
                    }
                    break;
                case REQ_TYPE.VMG_SET_WALL_MODE:
                    {
                        if (ReqObj.m_nSubCommand == SUB_REQ_TYPE.VMG_SET_WALL_MODE_WALL)
                            return RequestEx(ref ReqObj, ((WallInfo)ReqObj.m_lstData[0]).m_WallUuid);
                    }
                    break;
                default: break;
            }

            // Commands not handled above are acknowledged with OK and never reach a gateway.
            return Result.OK;
        }

        /// <summary>
        /// Resolves the Uuid to its parent Vmg in DataCenter and then to that gateway's session.
        /// With no Vmg, an ERR_NO_OBJECT response is also sent back through OnResponseEx; with no
        /// session, only the error code is returned.
        /// </summary>
        int RequestEx(ref RequestObj ReqObj, Guid uuid)
        {
            //Get Vmg
            Vmg vmg = null;
            vmg = (Vmg)m_DataCenter.FindParentChannel(uuid, CHANNEL_TYPE.VMG);
            if (vmg == null)
            {
                Trace.WriteLine("[EXCEPTION] ERR_NO_OBJECT 1");
                ReqObj.m_nResCode = RES_CODE.ERR_NO_OBJECT;
                OnResponseEx(ReqObj);
                return (int)RES_CODE.ERR_NO_OBJECT;
            }

            //Get VmgSession
            VmgSession session = null;
            session = (VmgSession)m_SessCenter.GetSession(vmg.Uuid);
            if (session == null)
            {
                Trace.WriteLine("[EXCEPTION] ERR_NO_OBJECT 2");
                return (int)RES_CODE.ERR_NO_OBJECT;
            }

            return session.Request(ref ReqObj);
        }

        /// <summary>
        /// Login replies go to Res_LogIn; all other replies, including released ADD_OBJECT
        /// requests, go to OnResponseEx.
        /// </summary>
        public override int OnResponse(RequestObj ResObj)
        {
            switch (ResObj.m_nCommand)
            {
                case REQ_TYPE.VMG_LOGIN:
                    {
                        return Res_LogIn(ResObj);
                    }
                default:
                    return OnResponseEx(ResObj);
            }
        }

        public override int OnEvent(EventObj EvtObj)
        {
            switch (EvtObj.m_nCommand)
            {
                default: break;
            }

            // m_ISystemSink starts null, so AcceptInput must have run before the first event.
            return m_ISystemSink.OnEvent(EvtObj);
        }

        int Req_ServiceStart(RequestObj ReqObj)
        {
            return Result.OK;
        }

        int Req_ServiceStop(RequestObj ReqObj)
        {
            return Result.OK;
        }

        /// <summary>
        /// Vmg, DecoderServer and VideoWall objects are stored as channels; each Vmg also gets a
        /// new session.
        /// </summary>
        int Req_AddObject(ref RequestObj ReqObj)
        {
            bool bQueued = false;
            foreach (BaseObj obj in ReqObj.m_lstData)
            {
                if (obj.GetType() == typeof(Vmg) || obj.GetType() == typeof(DecoderServer) || obj.GetType() == typeof(VideoWall))
                {
                    BaseUnit unit = obj as BaseUnit;
                    m_DataCenter.AddChannel(ref unit);
                }

                if (obj.GetType() == typeof(Vmg))
                {
                    Vmg vmg = (Vmg)obj;

                    // An existing session is dropped first because AddSession does nothing when
                    // one exists, and the new Vmg data needs a new connection.
                    if (m_SessCenter.GetSession(vmg.Uuid) != null)
                        m_SessCenter.DeleteSession(vmg.Uuid);

                    // Only ADD_OBJECT is queued, once for all its gateways. Its response is held
                    // back until a gateway's login succeeds, and INSERT_OBJECT gets no deferred reply.
                    if (ReqObj.m_nCommand == REQ_TYPE.ADD_OBJECT && !bQueued)
                    {
                        m_ReqQueueEx.PushRequest(ReqObj);
                        bQueued = true;
                    }

                    // Each gateway's session takes ReqObj.m_nSeqID as its login ID. With two Vmg
                    // objects and sequence ID 7, the first login success for 7 pops the request
                    // and the second finds nothing.
                    m_SessCenter.AddSession(ReqObj, vmg);
                }
            }
            // The caller gets OK at once; the ADD_OBJECT reply itself is sent later from
            // Res_LogIn.
            return Result.OK;
        }

        int Res_LogIn(RequestObj ResObj)
        {
            // A failed login sends nothing, and the queued ADD_OBJECT stays until a later pop
            // prunes it after two minutes.
            if (ResObj.m_nResCode != CommonLib.RES_CODE.OK)
                return 0;

            // The first data item must be the LogInMedia whose Uuid names the gateway's session.
            LogInMedia LoginMedia = (LogInMedia)ResObj.m_lstData[0];
            VmgSession session = (VmgSession)m_SessCenter.GetSession(LoginMedia.Uuid);
            if (session == null)
            {
                throw new Exception("SocketError.OperationAborted");

            }

            // The gateway asked for SSL but the session is still plain: it is dropped and
            // reconnected on the SSL port with the given host name. The exception ends handling
            // before the pop, so a later successful login with the same sequence ID can still
            // release the queued request.
            if (LoginMedia.m_bUseSSL == true && session.IsAuthenticated == false)
            {
                session.DisConnect(false);
                session.nProtocolType = PROTOCOL_TYPE.SSL;
                session.nSSLPort = LoginMedia.m_nSSLPort;
                session.ConnectSSL(session.strAddress, LoginMedia.m_nSSLPort, LoginMedia.m_strHostName);
                throw new Exception("SocketError.OperationAborted");
            }

            // Clearing the stored login ID marks this session's login as complete.
            session.m_nLoginSeqID = 0;
            // The login response's sequence ID picks out the ADD_OBJECT that opened this session;
            // re-entering OnResponse with OK sends it on through OnResponseEx.
            RequestObj req = m_ReqQueueEx.PopRequest(ResObj.m_nSeqID, CommonLib.REQ_TYPE.ADD_OBJECT);
            if (req != null)
            {
                req.m_nResCode = RES_CODE.OK;
                return this.OnResponse(req);
            }
            return Result.OK;
        }

        int Req_DeleteObject(ref RequestObj ReqObj)
        {
            // An ADD_OBJECT arriving here is the outgoing system login: every gateway session and
            // all stored data are dropped before the reply.
            if (ReqObj.m_nCommand == REQ_TYPE.ADD_OBJECT)
            {
                // Iterates a copy because DeleteSession removes entries from the live list.
                List<BaseSession> lstSession = m_SessCenter.GetSessionList(typeof(VmgSession));
                foreach (BaseSession session in lstSession)
                {
                    m_SessCenter.DeleteSession(session.Uuid);
                }

                m_DataCenter.Clear();
                return OnResponseEx(ReqObj);
            }
            else if (ReqObj.m_nCommand == REQ_TYPE.DELETE_OBJECT)
            {
                // Units lose their channel, and Vmg units also their session; configs are removed
                // by Uuid. This path returns OK without calling OnResponseEx.
                foreach (BaseObj obj in ReqObj.m_lstData)
                {
                    if (obj is BaseUnit)
                    {
                        if (obj.GetType() == typeof(Vmg))
                            m_SessCenter.DeleteSession(obj.Uuid);

                        m_DataCenter.DeleteChannel(obj.Uuid);
                    }
                    else if (obj is BaseConfig)
                    {
                        m_DataCenter.DeleteConfig(obj.Uuid);
                    }
                }
            }

            return Result.OK;
        }

        /// <summary>
        /// Items are handled in order until the first one that is not a BaseUnit, which ends the
        /// call with OK and no reply. For [Vmg, config, Vmg] only the first Vmg is updated.
        /// </summary>
        int Req_UpdateObject(RequestObj ReqObj)
        {
            for (int i = 0; i < ReqObj.m_lstData.Count; i++)
            {
                if ((ReqObj.m_lstData[i] is BaseUnit) == false)
                    return Result.OK;

                BaseUnit unit = (BaseUnit)ReqObj.m_lstData[i];
                if (unit.GetType() == typeof(Vmg) || (unit.GetType() == typeof(DecoderServer)) || (unit.GetType() == typeof(VideoWall)))
                {
                    m_DataCenter.UpdateChannel(unit);
                }

                if (unit.GetType() == typeof(Vmg))
                {
                    Vmg vmg = (Vmg)unit;

                    // Only gateways that already have a session are reconnected, so an update
                    // never opens a new one.
                    if (m_SessCenter.GetSession(vmg.Uuid) != null)
                        m_SessCenter.UpdateSession(ReqObj, vmg);
                }
            }

            // The reply goes out only after every item has been processed.
            return OnResponseEx(ReqObj);
        }
    }
    #region SystemInterface Sink

    /// <summary>
    /// Adapter that hands system-interface requests to the owning manager's Request, marked as
    /// going from the network interface to the system interface.
    /// </summary>
    class ISystemInputSink : CommonLib.IManager.IManInputSink
    {
        public ISystemInputSink(BaseMan baseMan)
        {
            m_nManType = MAN_TYPE.NETWORKINTERFACE;
            m_nDestManType = MAN_TYPE.SYSTEMINTERFACE;
            m_BaseMan = baseMan;
        }

        public override int Request(ref RequestObj ReqObj)
        {
            return m_BaseMan.Request(ref ReqObj);
        }

    }

    #endregion SystemInterface Sink
}
