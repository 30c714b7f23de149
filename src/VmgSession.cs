/*
 * Keeps one client connection to a server whose messages are a fixed-size header, beginning with
 * the bytes 'S','V','M' and a zero, followed by a body of the size that header names. Connect or
 * ConnectSSL opens the link, then OnConnected sends a WebsvrLogIn request. Request turns each
 * RequestObj into header and body bytes, queues it in m_ReqQueue and sends it. IsDoneRecvPacket
 * frames incoming bytes, and OnReceived either matches a reply to its queued request for
 * Fire_OnResponse or turns a notification into an EventObj for Fire_OnEvent. m_bStart and
 * m_nConnectRef are shared with these callbacks and decide whether a dropped link is retried
 * through ReConnect.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Diagnostics;

using CommonLib;
using CommonLib.Control;
using CommonLib.SVM;
using CommonLib.Network;
using CommonLib.NetworkSVM;
using LogLib;
using NetworkLib;

namespace DllVmgCtrlMan
{
    #region ::[ class VmgSession ]::
    /// <summary>
    /// Each instance serves the Guid given to its constructor, and that Guid goes into the login
    /// body and every log line. Methods called by the owner (Connect, DisConnect, Request) and the
    /// overridden callbacks (OnConnected, OnDisConnected, OnReceived) share the fields below. Every
    /// change to m_nConnectRef is made under lock (this) so that updates from both sides stay
    /// consistent.
    /// </summary>
    class VmgSession : BaseSession
    {
        /// <summary>
        /// True from a Connect or ConnectSSL call until the next DisConnect or Dispose. While it is
        /// false, OnConnected returns early. The failure path of OnConnected and OnDisConnected
        /// call ReConnect only while it is true, so clearing it is what ends the retry cycle.
        /// </summary>
        bool m_bStart = false;
        /// <summary>
        /// Phase reported by nSessionStatus. Connect, ConnectSSL and ReConnect set CONNECTING, a
        /// successful OnConnected sets CONNECTED, and DisConnect sets DISCONNECTED. It is written
        /// without a lock.
        /// </summary>
        SESSION_STAT m_nSessStatus;
        /// <summary>
        /// Gate against overlapping connection attempts. Connect and ConnectSSL wait on it and then
        /// reset it, so a second attempt blocks until OnConnected, DisConnect or the
        /// invalid-address return sets it again.
        /// </summary>
        System.Threading.ManualResetEvent m_hConnectEvent;

        /// <summary>
        /// Count of connection attempts in progress, changed only under lock (this). Connect and
        /// ConnectSSL add one. A failed connect or a disconnect seen after m_bStart was cleared
        /// removes one. ReConnect removes one and stops when more than one is counted. DisConnect
        /// polls for zero and then forces the count to 0.
        /// </summary>
        int m_nConnectRef = 0;
        /// <summary>
        /// Filled by SetLogInInfo with separate string instances; both start as empty strings.
        /// </summary>
        string m_strID = "";
        string m_strPassword = "";

        /// <summary>
        /// Callbacks from the constructor. Fire_OnResponse receives a RequestObj after its reply
        /// has been parsed into it, and Fire_OnEvent receives a new EventObj for each handled
        /// notification. OnReceived calls both without a null check, so a null delegate throws
        /// there and ends in its outer catch.
        /// </summary>
        IManager.DeleOnResponse Fire_OnResponse;
        IManager.DeleOnEvent Fire_OnEvent;
        IManager.DeleOnMedia Fire_OnMedia;

        /// <summary>
        /// Optional connection callbacks set by SetSessionEvent. Unlike the constructor callbacks,
        /// each is tested for null before it is called.
        /// </summary>
        DeleOnConnected Fire_OnConnected;
        DeleOnDisConnected Fire_OnDisConnected;


        /// <summary>
        /// Requests sent and not yet answered. Request pushes each built request here, and
        /// OnReceived pops the one whose sequence ID and command match a reply. Connect,
        /// ConnectSSL, ReConnect and DisConnect clear it, so replies meant for an earlier
        /// connection find no match and are dropped.
        /// </summary>
        RequestQueue m_ReqQueue;

        /// <summary>
        /// Tick count of the latest Request call that found the link up, taken before its message
        /// is built.
        /// </summary>
        uint m_nLastSentTick = 0;

        /// <summary>
        /// Set by the caller before connecting. OnConnected copies it into the WebsvrLogIn request,
        /// and OnReceived later looks that request up with the reply's sequence ID and command.
        /// </summary>
        public uint m_nLoginSeqID;                                                 // 로그인 요청의 SeqID

        /// <summary>
        /// Only stores the identity and callbacks and creates the queue and the connect gate; there
        /// is no network activity until Connect or ConnectSSL. SetSessionEvent can add the
        /// connection callbacks afterwards.
        /// </summary>
        public VmgSession(Guid uuid, IManager.DeleOnResponse _OnResponse, IManager.DeleOnEvent _OnEvent, IManager.DeleOnMedia _OnMedia)
        {
            m_bThreadPool = false;

            m_Uuid = uuid;
            // Created signaled, so the first Connect passes WaitOne at once; each later attempt
            // waits until the previous one has released the gate.
            m_hConnectEvent = new ManualResetEvent(true);

            m_ReqQueue = new RequestQueue();
            

            Fire_OnResponse = _OnResponse;
            Fire_OnEvent = _OnEvent;
            Fire_OnMedia = _OnMedia;
        }

        ~VmgSession()
        {
        }



        /// <summary>
        /// m_bStart is cleared before the base session is torn down. A disconnect callback raised
        /// during base.Dispose therefore only lowers m_nConnectRef instead of calling ReConnect and
        /// its three-second wait.
        /// </summary>
        public override void Dispose()
        {
            m_bStart = false;
            base.Dispose();

            if (m_hConnectEvent != null) m_hConnectEvent.Dispose();
        }

         /** 
         * @brief 로그인 정보 설정
         */
        public void SetLogInInfo(string strID, string strPassword)
        {
            // string.Copy gives the session its own string instances; a null argument makes it
            // throw ArgumentNullException.
            m_strID = string.Copy(strID);
            m_strPassword = string.Copy(strPassword);
        }


         /** 
         * @brief 서버와 접속
         */
        public int Connect(string strAddress, ushort   nPort)
        {
            // Set first, so that a failure or disconnect reported for this attempt is retried
            // through ReConnect rather than only lowering m_nConnectRef.
            m_bStart = true;
            m_nSessStatus = SESSION_STAT.STAT_CONNECTING;
            // WaitOne blocks while an earlier attempt still holds the gate, meaning it was reset
            // and not yet released by OnConnected or DisConnect. Reset then claims the gate for
            // this attempt, so two Connect or ConnectSSL calls cannot both be dialing at once.
            m_hConnectEvent.WaitOne();
            m_hConnectEvent.Reset();

            // 예약 명령을 초기화 
            m_ReqQueue.Clear();

            if (strAddress.Length == 0 || strAddress == "0.0.0.0")
            {
                LogManager.OutputDebugString(1, this, string.Format("[ERR] VmgSession.Connect() [IP:Port({0}:{1}), MgUID({2})] : Invalid IP Address", strAddress, nPort, m_Uuid));
                m_hConnectEvent.Set();
                return 1041;
            }

            // Counted under the lock because the callbacks and ReConnect change the same count.
            // Once counted, the attempt is later balanced in one of three ways: by a failure or
            // disconnect after m_bStart is cleared, by ReConnect seeing more than one attempt, or
            // by DisConnect's reset to 0.
            lock (this)
            {
                m_nConnectRef++;
            }

            LogManager.OutputDebugString(1, this, string.Format("[LOG] VmgSession.Connect() [IP:Port({0}:{1}), MgUID({2})]", strAddress, nPort, m_Uuid));
            // Returns what the base call returns. Whether the connection succeeded arrives later
            // through OnConnected, which also releases the gate.
            return base.Connect(strAddress, nPort, null);

        }

        /// <summary>
        /// Follows the same steps as Connect but dials through base.ConnectSSL with strHostName.
        /// Unless m_nPtclType is already PTCL_SSL, it returns -1 before touching any field.
        /// ReConnect sets the type to SVM, so after a retry this check fails until the type is set
        /// to PTCL_SSL again.
        /// </summary>
        public int ConnectSSL(string strAddress, ushort nPort, string strHostName)
        {
            if (m_nPtclType != PROTOCOL_TYPE.PTCL_SSL) return - 1;

            m_bStart = true;
            m_nSessStatus = SESSION_STAT.STAT_CONNECTING;
            m_hConnectEvent.WaitOne();
            m_hConnectEvent.Reset();

            // 예약 명령을 초기화 
            m_ReqQueue.Clear();

            // Same rejection as in Connect: the code 1041 is returned, the gate is set again and
            // nothing is counted.
            if (strAddress.Length == 0 || strAddress == "0.0.0.0")
            {
                LogManager.OutputDebugString(1, this, string.Format("[ERR] VmgSession.ConnectSSL() [IP:Port({0}:{1}), MgUID({2})] : Invalid IP Address", strAddress, nPort, m_Uuid));
                m_hConnectEvent.Set();
                return 1041;
            }

            lock (this)
            {
                m_nConnectRef++;
            }

            LogManager.OutputDebugString(1, this, string.Format("[LOG] VmgSession.ConnectSSL() [IP:Port({0}:{1}), HostName({2}), MgUID({3})]", strAddress, nPort, strHostName, m_Uuid));
            // OnConnected does not tell the two entry points apart, so success, failure and retry
            // are handled the same way as for Connect.
            return base.ConnectSSL(strAddress, nPort, strHostName, null);
        }
        

         /** 
         * @brief 서버와 연결을 해제
         */
        public void DisConnect(bool bCheckDisConnected)
        {
            // Only a started session writes the log line, so a second DisConnect in a row stays
            // silent.
            if (m_bStart)
            {
                LogManager.OutputDebugString(1, this, string.Format("[LOG] VmgSession.DisConnect() [IP:Port({0}:{1}), MgUID({2})]", strAddress, nPort, m_Uuid));
            }
            // Clearing m_bStart before Close makes the failure and disconnect callbacks triggered
            // by the close lower m_nConnectRef instead of calling ReConnect. The wait below
            // depends on that.
            m_bStart = false;
            m_nSessStatus = SESSION_STAT.STAT_DISCONNECTED;

            base.Close();

            // With bCheckDisConnected true, the caller blocks until those callbacks bring the
            // count to zero or the loop runs out.
            if (bCheckDisConnected)
            {
                // The condition tests i before incrementing it, so the body runs for i from 0
                // through 99. That is at most 100 checks with 10 ms sleeps, about one second in
                // all. The count is read without the lock because the loop only watches for it to
                // reach zero.
                for (int i = 0; i++ < 100; )
                {
                    if (m_nConnectRef <= 0) break;
                    Thread.Sleep(10);
                }
            }

            // 다른 스레드가 접속 아직 진행 중일 수 있으니 끝날 때까지 기다림

            m_ReqQueue.Clear();

            // Releases any Connect or ConnectSSL blocked in WaitOne. With m_bStart now false, a
            // pending attempt's OnConnected returns early and would never set the gate itself.
            m_hConnectEvent.Set();

            lock (this)
            {
                // Forces the count to zero whether or not the wait saw it drain, so the next
                // Connect starts counting from one.
                m_nConnectRef = 0;
            }
        }


         /** 
         * @brief 서버와 연결 시도
         */
        public int ReConnect()
        {
            // Called from OnConnected after a failed attempt and from OnDisConnected while
            // m_bStart is true. It spaces retries by about three seconds. If DisConnect or Dispose
            // clears m_bStart during the pause, it returns 0 without dialing.
            LogManager.OutputDebugString(1, this, string.Format("[LOG] VmgSession.ReConnect() [IP:Port({0}:{1}), MgUID({2})]", strAddress, nPort, m_Uuid));

            // 3초는 기다림
            uint nCheck = Win32API.GetTickCount();
            
            while (m_bStart)
            {
                uint nTick = Win32API.GetTickCount();

                // GetTickCount wraps around to zero, so a reading smaller than the start ends the
                // wait early. Example: nCheck 1000 and nTick 4000 give a difference of 3000, which
                // ends the loop. nCheck 4294967000 and nTick 200 end it at once because 200 is
                // below nCheck.
                if (nTick < nCheck || nTick - nCheck >= 3000) break;

                // Checking every 5 ms lets a cleared m_bStart end the pause within a few
                // milliseconds.
                System.Threading.Thread.Sleep(5);
            }

            if (m_bStart == false) return 0;

            // Pending requests are dropped as in Connect, so replies from the lost link find no
            // queued request.
            m_nSessStatus = SESSION_STAT.STAT_CONNECTING;
            m_ReqQueue.Clear();

            lock (this)
            {
                // More than one counted attempt means Connect or ConnectSSL was called again while
                // this retry chain was running. This chain then removes its own count and stops
                // with code 25, leaving the newer attempt to proceed. Example: Connect (count 1),
                // failure, a second Connect (count 2); this check sees 2, drops to 1 and does not
                // dial.
                if (m_nConnectRef > 1)
                {
                    m_nConnectRef--;
                    return 25;
                }
            }

            // The protocol type is forced to SVM whatever it was before. The four-argument
            // base.Connect also receives nSSLPort, so every retry goes through this call rather
            // than through ConnectSSL.
            m_nPtclType = PROTOCOL_TYPE.SVM;
            return base.Connect(m_strAddress, nPort, nSSLPort, null);
        }

        /** 
         * @brief 패킷 구조가 완성되었는지를 구하는 이벤트 (패킷 구조에 따라 구현)
         */
        protected override bool IsDoneRecvPacket(RecvPacket packet)
        {
            // Called with the bytes received so far. It returns true only once a whole message is
            // present, and then records that message's length in PacketLength. Nothing can be
            // decided until the fixed header, whose size comes from the struct layout, has fully
            // arrived.
            int nHeaderSize = Marshal.SizeOf(typeof(SC_HEADER_PACKET));

            if (packet.RecvLength < nHeaderSize)
            {
                return false;
            }

            try
            {
                // Any exception thrown while reading the header or the steps after it is traced,
                // and false is returned as if more data were needed.
                SC_HEADER_PACKET HeaderPacket = SC_HEADER_PACKET.Read_BytesToHeader(packet.Buffer);

                // The first four header bytes must be 'S', 'V', 'M' and a zero. Any other value
                // closes the connection, and no packet is reported.
                if (HeaderPacket.delimeter[0] != 'S' || HeaderPacket.delimeter[1] != 'V' || HeaderPacket.delimeter[2] != 'M' || HeaderPacket.delimeter[3] != 0) 
                {
                    Close();
                    return false;
                }

                // A full message is the header size plus nBodySize. While fewer bytes have
                // arrived, Length is raised to that total if it is smaller, and false waits for
                // the rest. Example: with a 40-byte header and nBodySize 100, 60 received bytes
                // return false and lift a Length of 64 to 140.
                if (packet.RecvLength < nHeaderSize + HeaderPacket.nBodySize)
                {
                    if (packet.Length < nHeaderSize + HeaderPacket.nBodySize)
                    {
                        packet.Length = nHeaderSize + HeaderPacket.nBodySize;
                    }

                    return false;
                }

                // Only header plus body is counted; any bytes received beyond that are not
                // included in PacketLength.
                packet.PacketLength = nHeaderSize + HeaderPacket.nBodySize;
            }

            catch (System.Exception e)
            {
                System.Diagnostics.Trace.WriteLine("[EXCEPTION] VmgSession.IsDoneRecvPacket " + e.Message);
                return false;
            }



            return true;
        }


        /** 
         * @brief 접속에 대한 응답
         */
        public override void OnConnected(int nErrCode, object state)
        {
            // Logged before any check, so every outcome leaves a line, including calls that are
            // ignored below.
            LogManager.OutputDebugString(1, this, string.Format("[LOG] VmgSession.OnConnected() [IP:Port({0}:{1}), MgUID({2}), ErrorCode({3})]", strAddress, nPort, m_Uuid.ToString(), nErrCode));

            // Once DisConnect or Dispose has cleared m_bStart, the result of a pending attempt is
            // ignored: no callback, no login and no retry. The gate is left for DisConnect to set.
            if (!m_bStart || m_hConnectEvent == null) return;

            try
            {
                // The gate is released as soon as the outcome is known, on success or failure, so
                // a waiting Connect or ConnectSSL can go ahead. On failure this happens before the
                // retry below starts its three-second pause.
                m_hConnectEvent.Set();

                if (nErrCode != 0)
                {
                    // Subscribers see the failure code before any retry. If the handler or another
                    // caller cleared m_bStart meanwhile, the attempt is only uncounted. Otherwise
                    // ReConnect runs inside this callback and holds it for about three seconds
                    // before dialing.
                    if (Fire_OnConnected != null) 
                        Fire_OnConnected(nErrCode, this);

                    if (!m_bStart)
                    {
                        lock (this)
                        {
                            if (m_nConnectRef > 0)
                            {
                                m_nConnectRef--;
                            }
                        }
                    }
                    else
                    {
                        ReConnect();
                    }

                    return;
                }

                // On success, the first message on the new link is the login request, built with
                // the caller's m_nLoginSeqID and this session's Guid. The connected callback fires
                // only after Request has returned.
                m_nSessStatus = SESSION_STAT.STAT_CONNECTED;

                RequestObj ReqObj = new RequestObj(REQ_TYPE.WebsvrLogIn);
                ReqObj.m_nSeqID = m_nLoginSeqID;

                LogInMedia LoginData = new LogInMedia();
                LoginData.Uuid = m_Uuid;
                ReqObj.m_lstData.Add(LoginData);

                LogManager.OutputDebugString(1, this,
                    string.Format("[REQ] DllVmgCtrlMan [CMD({0}, MgUID({1})]", ReqObj.m_nCommand, m_Uuid.ToString()));
                this.Request(ref ReqObj);

                if (Fire_OnConnected != null) Fire_OnConnected(nErrCode, this);
            }
            catch (System.Exception e)
            {
                // Exceptions from the callbacks or from sending the login are logged here and are
                // not passed on to whoever called OnConnected.
                LogManager.OutputDebugString(1, this, string.Format("[EXCEPTION] VmgSession.OnConnect() [IP({0}:{1}), MgUID({2})] : {3}", m_strAddress, GetConnectPort(), m_Uuid.ToString(), e.Message));
            }
        }


        /** 
         * @brief 서버와 연결이 끝어짐
         */
        public override void OnDisConnected()
        {
            LogManager.OutputDebugString(1, this,
                string.Format("[LOG] VmgSession.OnDisConnected() [IP({0}:{1}), MgUID({2}), SessID({3})]", m_strAddress, GetConnectPort(), m_Uuid.ToString(), m_nSessID));

            // The disconnected callback runs first. Then the same rule as a failed connect
            // applies: after m_bStart was cleared the attempt is only uncounted; otherwise
            // ReConnect pauses about three seconds and dials again.
            if (Fire_OnDisConnected != null) Fire_OnDisConnected(this);

            if (!m_bStart)
            {
                lock (this)
                {
                    // The count never goes below zero here, so a disconnect arriving after
                    // DisConnect has forced it to 0 leaves it at 0.
                    if (m_nConnectRef > 0)
                    {
                        m_nConnectRef--;
                    }
                }
            }
            else
            {
                ReConnect();
            }
        }

        /** 
         * @brief 패킷을 받은 경우 호출됨
         */
        public override void OnReceived(RecvPacket packet)
        {
            // The header is parsed outside the try, so an exception from Read_BytesToHeader leaves
            // this method. Every body starts nHeaderSize bytes into the buffer.
            SC_HEADER_PACKET HeaderPacket = SC_HEADER_PACKET.Read_BytesToHeader(packet.Buffer);
            int nHeaderSize = Marshal.SizeOf(typeof(SC_HEADER_PACKET));

            try
            {
                // REQUEST packets answer something this session sent and are matched to a queued
                // RequestObj. NOTIFY packets are pushed by the server and each creates a new
                // EventObj. Packets of any other body type are ignored.
                if (HeaderPacket.nBodyType == CS_PACKET_TYPE.REQUEST)
                {
                    // PopRequest looks up the queued request by the reply's sequence ID and
                    // command. A reply with no match produces no callback, for example one that
                    // arrives after a reconnect cleared the queue.
                    RequestObj ReqObj = m_ReqQueue.PopRequest(HeaderPacket.nSeqID, (REQ_TYPE)HeaderPacket.nCommand);

                    if (ReqObj == null)
                    {
                        return;
                    }

                    else if ((REQ_TYPE)HeaderPacket.nCommand == REQ_TYPE.WebsvrLogIn)
                    {
                        // m_nSessID follows the header of the latest reply in most branches below;
                        // the login reply is the first to set it.
                        m_nSessID = HeaderPacket.nSessID;

                        int nLoginPacketSize = Marshal.SizeOf(typeof(SC_SVM_LOGIN_PACKET));
                        // Every reply branch follows the same steps. It allocates unmanaged memory
                        // the size of the body struct, copies that many bytes from just after the
                        // header, and marshals them into the struct. It then moves the fields into
                        // a managed object, frees the memory and fires the callback. If the packet
                        // is shorter than header plus struct, Marshal.Copy throws and the outer
                        // catch drops the reply.
                        IntPtr pLoginPacket = Marshal.AllocHGlobal(nLoginPacketSize);
                        Marshal.Copy(packet.Buffer, nHeaderSize, pLoginPacket, nLoginPacketSize);
                        SC_SVM_LOGIN_PACKET ResLoginPacket = (SC_SVM_LOGIN_PACKET)Marshal.PtrToStructure(pLoginPacket, typeof(SC_SVM_LOGIN_PACKET));

                        // The login reply fills in the LogInMedia that OnConnected placed in the
                        // request. The subscriber reads the server's SSL flag, SSL port and host
                        // name from that same entry.
                        LogInMedia logInData = (LogInMedia)ReqObj.m_lstData[0];
                        logInData.m_bUseSSL = ResLoginPacket.m_bUseSSL;
                        logInData.m_nSSLPort = ResLoginPacket.m_nSSLPort;
                        logInData.m_strHostName = ResLoginPacket.m_strHostName;

                        Marshal.FreeHGlobal(pLoginPacket);


                        Fire_OnResponse(ReqObj);
                    }

                    // SVM 명령
                    else if ((REQ_TYPE)HeaderPacket.nCommand == REQ_TYPE.ImportSvm)
                    {
                        // ImportMonitor updates the VmgMonitorLayoutInfoEx already at index 0 of
                        // the request. ImportWallLayout and ImportWall instead append a new
                        // WallInfoEx or WallInfoEx2 after the request's own entries. An unlisted
                        // subcommand gets no callback, although its request has already been
                        // popped.
                        if ((SUB_REQ_TYPE)HeaderPacket.nSubCommand == SUB_REQ_TYPE.ImportMonitor)
                        {
                            m_nSessID = HeaderPacket.nSessID;

                            int nInfoPacketSize = Marshal.SizeOf(typeof(SC_VMG_MONITORLAYOUT_EX_PACKET));
                            IntPtr pInfoPacket = Marshal.AllocHGlobal(nInfoPacketSize);
                            Marshal.Copy(packet.Buffer, nHeaderSize, pInfoPacket, nInfoPacketSize);
                            SC_VMG_MONITORLAYOUT_EX_PACKET ResInfoPacket = (SC_VMG_MONITORLAYOUT_EX_PACKET)Marshal.PtrToStructure(pInfoPacket, typeof(SC_VMG_MONITORLAYOUT_EX_PACKET));

                            VmgMonitorLayoutInfoEx MonitorLayoutInfoEx = (VmgMonitorLayoutInfoEx)ReqObj.m_lstData[0];
                            
                            try
                            {
                                MonitorLayoutInfoEx.m_WallUuid = ResInfoPacket.m_WallUuid;
                                MonitorLayoutInfoEx.m_WallLayoutUuid = ResInfoPacket.m_WallLayoutUuid;

                                MonitorLayoutInfoEx.m_MonitorLayoutInfoEx.m_nMonitorIndex = ResInfoPacket.m_nWMIndex;
                                MonitorLayoutInfoEx.m_MonitorLayoutInfoEx.m_nMonitorLayoutUUID = ResInfoPacket.m_MonitorItemUuid;
                                MonitorLayoutInfoEx.m_MonitorLayoutInfoEx.m_nWallLayoutUUID = ResInfoPacket.m_WallLayoutUuid;
                                MonitorLayoutInfoEx.m_MonitorLayoutInfoEx.m_nPattern = ResInfoPacket.m_nPattern;
                                // A new 64-slot array receives the camera Guids. CopyTo throws if
                                // the packet array holds more than 64, and a null packet array
                                // raises the NullReferenceException handled below.
                                MonitorLayoutInfoEx.m_MonitorLayoutInfoEx.m_arrCamUUID = new Guid[64];
                                ResInfoPacket.m_CamUuid.CopyTo(MonitorLayoutInfoEx.m_MonitorLayoutInfoEx.m_arrCamUUID, 0);
                                MonitorLayoutInfoEx.m_MonitorLayoutInfoEx.m_nMonitorItemType = (MONITOR_ITEM_TYPE)ResInfoPacket.m_nMonitorItemType;

                            }

                            catch (System.NullReferenceException e)
                            {
                                // Returning here skips the callback, so the request has left the
                                // queue and its subscriber receives no response.
                                return;
                            }
                             

                            Marshal.FreeHGlobal(pInfoPacket);

                            Fire_OnResponse(ReqObj);
                        }

                        else if ((SUB_REQ_TYPE)HeaderPacket.nSubCommand == SUB_REQ_TYPE.ImportWallLayout)
                        {
                            m_nSessID = HeaderPacket.nSessID;


                            int nInfoPacketSize = Marshal.SizeOf(typeof(SC_VMG_WALLLAYOUT_INFO_EX_PACKET));
                            IntPtr pInfoPacket = Marshal.AllocHGlobal(nInfoPacketSize);
                            Marshal.Copy(packet.Buffer, nHeaderSize, pInfoPacket, nInfoPacketSize);
                            SC_VMG_WALLLAYOUT_INFO_EX_PACKET ResInfoPacket = (SC_VMG_WALLLAYOUT_INFO_EX_PACKET)Marshal.PtrToStructure(pInfoPacket, typeof(SC_VMG_WALLLAYOUT_INFO_EX_PACKET));

                            WallInfoEx WallInfo = new WallInfoEx();
                            try
                            {
                                WallInfo.m_WallUuid = ResInfoPacket.m_WallUuid;
                                WallInfo.m_WallLayoutUuid = ResInfoPacket.m_WallLayoutUuid;
                                // string.Copy throws on a null marshaled pattern string, which the
                                // catch below turns into a return without a callback.
                                WallInfo.strWallPattern = string.Copy(ResInfoPacket.m_strWallPattern);

                            }

                            catch (System.NullReferenceException e)
                            {
                                return;
                            }


                            ReqObj.m_lstData.Add(WallInfo);
                                                     
                            Marshal.FreeHGlobal(pInfoPacket);

                            Fire_OnResponse(ReqObj);
                        }

                        else if ((SUB_REQ_TYPE)HeaderPacket.nSubCommand == SUB_REQ_TYPE.ImportWall)
                        {
                            m_nSessID = HeaderPacket.nSessID;


                            int nInfoPacketSize = Marshal.SizeOf(typeof(SC_VMG_WALL_INFO_EX_PACKET));
                            IntPtr pInfoPacket = Marshal.AllocHGlobal(nInfoPacketSize);
                            Marshal.Copy(packet.Buffer, nHeaderSize, pInfoPacket, nInfoPacketSize);
                            SC_VMG_WALL_INFO_EX_PACKET ResInfoPacket = (SC_VMG_WALL_INFO_EX_PACKET)Marshal.PtrToStructure(pInfoPacket, typeof(SC_VMG_WALL_INFO_EX_PACKET));

                            WallInfoEx2 WallInfo = new WallInfoEx2();
                            
                            try
                            {
                                WallInfo.m_WallUuid = ResInfoPacket.m_WallUuid;
                                WallInfo.m_WallLayoutUuid = ResInfoPacket.m_WallLayoutUuid;
                                WallInfo.strWallPattern = string.Copy(ResInfoPacket.m_strWallPattern);

                                WallInfo.m_lstMonitorLayoutInfoEx = new List<MonitorLayoutInfoEx>();

                                // Each monitor entry of the packet becomes a MonitorLayoutInfoEx
                                // built with false as its last argument, and the list stores what
                                // its Copy() returns.
                                foreach(structMonitorLayoutInfoEx item in ResInfoPacket.m_listML)
                                {
                                     MonitorLayoutInfoEx MLInfo = new MonitorLayoutInfoEx(item.m_nMonitorIndex, 
                                                item.m_nMonitorItemType, item.m_nMonitorLayoutUUID, item.m_strMonitorName,
                                                item.m_nWallLayoutUUID, item.m_nPattern, item.m_arrCamUUID, false);

                                    WallInfo.m_lstMonitorLayoutInfoEx.Add(MLInfo.Copy());
                                }

                            }
                            catch (System.NullReferenceException e)
                            {
                                return;
                            }


                            ReqObj.m_lstData.Add(WallInfo);

                            Marshal.FreeHGlobal(pInfoPacket);

                            Fire_OnResponse(ReqObj);
                        }
                    }

                    // 화면 변경 명령 모니터웝 단위 갱신
                    else if ((REQ_TYPE)HeaderPacket.nCommand == REQ_TYPE.RefreshMonitor || (REQ_TYPE)HeaderPacket.nCommand == REQ_TYPE.RefreshWall || (REQ_TYPE)HeaderPacket.nCommand == REQ_TYPE.RefreshWallLayout)
                    {
                        // Refresh replies leave m_nSessID unchanged. MonitorLayoutUpdateEx returns
                        // a WallInfoEx with the monitor-layout Guids, and WallInfo returns the
                        // wall, item and mode. Any other subcommand gets no callback, though the
                        // request was already popped.
                        if ((SUB_REQ_TYPE)HeaderPacket.nSubCommand == SUB_REQ_TYPE.MonitorLayoutUpdateEx)
                        {
                            int nInfoPacketSize = Marshal.SizeOf(typeof(SC_VMG_WALLLAYOUT_EX_PACKET));
                            IntPtr pInfoPacket = Marshal.AllocHGlobal(nInfoPacketSize);
                            Marshal.Copy(packet.Buffer, nHeaderSize, pInfoPacket, nInfoPacketSize);
                            SC_VMG_WALLLAYOUT_EX_PACKET ResInfoPacket = (SC_VMG_WALLLAYOUT_EX_PACKET)Marshal.PtrToStructure(pInfoPacket, typeof(SC_VMG_WALLLAYOUT_EX_PACKET));

                            WallInfoEx WallInfo = new WallInfoEx();
                            WallInfo.m_WallUuid = ResInfoPacket.m_WallUuid;
                            WallInfo.m_WallLayoutUuid = ResInfoPacket.m_WallLayoutUuid;  
                            WallInfo.strWallPattern = string.Copy(ResInfoPacket.strWallPattern);
                            // The 128-slot array is created only if the new WallInfoEx has none.
                            // CopyTo needs room for every Guid in the packet array.
                            if (WallInfo.m_nMonitorLayoutUUID == null) WallInfo.m_nMonitorLayoutUUID = new Guid[128];
                            ResInfoPacket.m_MonitorLayoutUuid.CopyTo(WallInfo.m_nMonitorLayoutUUID, 0);
                            ReqObj.m_lstData.Add(WallInfo);

                            Marshal.FreeHGlobal(pInfoPacket);

                            Fire_OnResponse(ReqObj);
                        }
                        else if ((SUB_REQ_TYPE)HeaderPacket.nSubCommand == SUB_REQ_TYPE.WallInfo)
                        {
                            int nInfoPacketSize = Marshal.SizeOf(typeof(SC_VMG_WALLLAYOUT_PACKET));
                            IntPtr pInfoPacket = Marshal.AllocHGlobal(nInfoPacketSize);
                            Marshal.Copy(packet.Buffer, nHeaderSize, pInfoPacket, nInfoPacketSize);
                            SC_VMG_WALLLAYOUT_PACKET ResInfoPacket = (SC_VMG_WALLLAYOUT_PACKET)Marshal.PtrToStructure(pInfoPacket, typeof(SC_VMG_WALLLAYOUT_PACKET));

                            WallInfo WallInfo = new WallInfo();
                            WallInfo.m_WallUuid = ResInfoPacket.m_WallUuid;
                            WallInfo.m_WallItemUuid = ResInfoPacket.m_WallItemUuid;  
                            WallInfo.m_nWallMode = ResInfoPacket.m_WallMode;
                            ReqObj.m_lstData.Add(WallInfo);    

                            Marshal.FreeHGlobal(pInfoPacket);

                            Fire_OnResponse(ReqObj);
                        }
                    }

                    // 월 화면 이미지 명령
                    else if ((REQ_TYPE)HeaderPacket.nCommand == REQ_TYPE.ChangeMonitorImage || (REQ_TYPE)HeaderPacket.nCommand == REQ_TYPE.MonitorLayoutEventClear)
                    {
                        // Each of the three monitor-level subcommands builds a new object, appends
                        // it to the request and stamps the request with the current m_nSessID. A
                        // MonitorEventClear reply falls through with no callback.
                        if ((SUB_REQ_TYPE)HeaderPacket.nSubCommand == SUB_REQ_TYPE.MonitorImageUpdate)
                        {
                            m_nSessID = HeaderPacket.nSessID;

                            int nInfoPacketSize = Marshal.SizeOf(typeof(SC_VMG_MONITORLAYOUT_PACKET));
                            IntPtr pInfoPacket = Marshal.AllocHGlobal(nInfoPacketSize);
                            Marshal.Copy(packet.Buffer, nHeaderSize, pInfoPacket, nInfoPacketSize);
                            SC_VMG_MONITORLAYOUT_PACKET ResInfoPacket = (SC_VMG_MONITORLAYOUT_PACKET)Marshal.PtrToStructure(pInfoPacket, typeof(SC_VMG_MONITORLAYOUT_PACKET));

                            ReqObj.m_nSessID = m_nSessID;

                            VmgMonitorLayoutInfo VmgMonitorLayoutInfo = new VmgMonitorLayoutInfo();
                            VmgMonitorLayoutInfo.m_WallUuid = ResInfoPacket.m_WallUuid;
                            VmgMonitorLayoutInfo.m_WallLayoutUuid = ResInfoPacket.m_WallLayoutUuid;
                            VmgMonitorLayoutInfo.m_MonitorLayoutInfo.m_nMonitorIndex = ResInfoPacket.m_nWMIndex;
                            VmgMonitorLayoutInfo.m_MonitorLayoutInfo.m_nMonitorItemUUID = ResInfoPacket.m_MonitorItemUuid;
                            VmgMonitorLayoutInfo.m_MonitorLayoutInfo.m_nMonitorItemType = (MONITOR_ITEM_TYPE)ResInfoPacket.m_nMonitorItemType;

                            ReqObj.m_lstData.Add(VmgMonitorLayoutInfo);


                            Marshal.FreeHGlobal(pInfoPacket);

                            Fire_OnResponse(ReqObj);
                        }
                        else if ((SUB_REQ_TYPE)HeaderPacket.nSubCommand == SUB_REQ_TYPE.MonitorLayoutUpdate)
                        {
                            m_nSessID = HeaderPacket.nSessID;

                            int nInfoPacketSize = Marshal.SizeOf(typeof(SC_VMG_MONITORLAYOUT_EX_PACKET));
                            IntPtr pInfoPacket = Marshal.AllocHGlobal(nInfoPacketSize);
                            Marshal.Copy(packet.Buffer, nHeaderSize, pInfoPacket, nInfoPacketSize);
                            SC_VMG_MONITORLAYOUT_EX_PACKET ResInfoPacket = (SC_VMG_MONITORLAYOUT_EX_PACKET)Marshal.PtrToStructure(pInfoPacket, typeof(SC_VMG_MONITORLAYOUT_EX_PACKET));

                           
                            ReqObj.m_nSessID = m_nSessID;           

                            VmgMonitorLayoutInfoEx VmgMonitorLayoutInfoEx = new VmgMonitorLayoutInfoEx();
                            VmgMonitorLayoutInfoEx.m_WallUuid = ResInfoPacket.m_WallUuid;
                            VmgMonitorLayoutInfoEx.m_WallLayoutUuid = ResInfoPacket.m_WallLayoutUuid;
                            VmgMonitorLayoutInfoEx.m_MonitorLayoutInfoEx.m_nMonitorIndex = ResInfoPacket.m_nWMIndex;
                            VmgMonitorLayoutInfoEx.m_MonitorLayoutInfoEx.m_nMonitorLayoutUUID = ResInfoPacket.m_MonitorItemUuid;
                            VmgMonitorLayoutInfoEx.m_MonitorLayoutInfoEx.m_nPattern = ResInfoPacket.m_nPattern;
                            VmgMonitorLayoutInfoEx.m_MonitorLayoutInfoEx.m_arrCamUUID = new Guid[64];
                            ResInfoPacket.m_CamUuid.CopyTo(VmgMonitorLayoutInfoEx.m_MonitorLayoutInfoEx.m_arrCamUUID, 0);
                            VmgMonitorLayoutInfoEx.m_MonitorLayoutInfoEx.m_nMonitorItemType = (MONITOR_ITEM_TYPE)ResInfoPacket.m_nMonitorItemType;

                            ReqObj.m_lstData.Add(VmgMonitorLayoutInfoEx);


                            Marshal.FreeHGlobal(pInfoPacket);

                            Fire_OnResponse(ReqObj);

                        }

                        else if ((SUB_REQ_TYPE)HeaderPacket.nSubCommand == SUB_REQ_TYPE.ChangePattern)
                        {
                            m_nSessID = HeaderPacket.nSessID;

                            int nInfoPacketSize = Marshal.SizeOf(typeof(SC_SET_PATTERN_PACKET));
                            IntPtr pInfoPacket = Marshal.AllocHGlobal(nInfoPacketSize);
                            Marshal.Copy(packet.Buffer, nHeaderSize, pInfoPacket, nInfoPacketSize);
                            SC_SET_PATTERN_PACKET ResInfoPacket = (SC_SET_PATTERN_PACKET)Marshal.PtrToStructure(pInfoPacket, typeof(SC_SET_PATTERN_PACKET));


                            ReqObj.m_nSessID = m_nSessID;

                            // VmgPattern keeps the monitor index in m_nWallMonitorIndex, the same
                            // field Request reads to fill m_nWMIndex.
                            VmgPattern VmgPattern = new VmgPattern();
                            VmgPattern.m_WallUuid = ResInfoPacket.m_WallUuid;
                            VmgPattern.m_WallLayoutUuid = ResInfoPacket.m_WallLayoutUuid;
                            VmgPattern.m_nWallMonitorIndex = ResInfoPacket.m_nWMIndex;
                            VmgPattern.m_nLayoutPattern = ResInfoPacket.m_nLayoutPattern;



                            ReqObj.m_lstData.Add(VmgPattern);

                            Marshal.FreeHGlobal(pInfoPacket);

                            Fire_OnResponse(ReqObj);
                        }
 
                    }

                    // 셀 화면 명령
                    else if ((REQ_TYPE)HeaderPacket.nCommand == REQ_TYPE.ChangeCamera || (REQ_TYPE)HeaderPacket.nCommand == REQ_TYPE.TileEventClear)
                    {
                        // TileSnap reads SC_VMG_TILE_SNAP_PACKET and CaptureListener reads
                        // SC_VMG_TILE_SNAP_EX_PACKET, but both copy the same fields into a new
                        // VmgCameraItem appended to the request.
                        if ((SUB_REQ_TYPE)HeaderPacket.nSubCommand == SUB_REQ_TYPE.TileSnap)
                        {
                            m_nSessID = HeaderPacket.nSessID;

                            int nInfoPacketSize = Marshal.SizeOf(typeof(SC_VMG_TILE_SNAP_PACKET));
                            IntPtr pInfoPacket = Marshal.AllocHGlobal(nInfoPacketSize);
                            Marshal.Copy(packet.Buffer, nHeaderSize, pInfoPacket, nInfoPacketSize);
                            SC_VMG_TILE_SNAP_PACKET ResInfoPacket = (SC_VMG_TILE_SNAP_PACKET)Marshal.PtrToStructure(pInfoPacket, typeof(SC_VMG_TILE_SNAP_PACKET));


                            VmgCameraItem VmgCameraItem = new VmgCameraItem();

                            VmgCameraItem.m_WallUuid = ResInfoPacket.m_WallUuid;
                            VmgCameraItem.m_WallLayoutUuid = ResInfoPacket.m_WallLayoutUuid;
                            VmgCameraItem.m_CameraItem.m_nMonitorIndex = ResInfoPacket.m_nWMIndex;
                            VmgCameraItem.m_MonitorLayoutUuid = ResInfoPacket.m_MonitorLayoutUuid;

                            VmgCameraItem.m_CameraItem.m_nTileIndex = ResInfoPacket.m_nTileIndex;
                            VmgCameraItem.m_CameraItem.m_DeviceUuid = ResInfoPacket.m_DeviceUuid;
                            VmgCameraItem.m_CameraItem.m_CameraUuid = ResInfoPacket.m_CameraUuid;

                            VmgCameraItem.m_CameraItem.m_nPlaybackMediaID = ResInfoPacket.m_nPlaybackMediaID;

                            ReqObj.m_lstData.Add(VmgCameraItem);


                            // Here the callback runs before the unmanaged memory is freed. The
                            // camera item already holds copies of the Guid and number fields, so
                            // the order does not change what subscribers see.
                            Fire_OnResponse(ReqObj);


                            Marshal.FreeHGlobal(pInfoPacket);

                        }
                        else if ((SUB_REQ_TYPE)HeaderPacket.nSubCommand == SUB_REQ_TYPE.CaptureListener)
                        {
                            m_nSessID = HeaderPacket.nSessID;

                            int nInfoPacketSize = Marshal.SizeOf(typeof(SC_VMG_TILE_SNAP_EX_PACKET));
                            IntPtr pInfoPacket = Marshal.AllocHGlobal(nInfoPacketSize);
                            Marshal.Copy(packet.Buffer, nHeaderSize, pInfoPacket, nInfoPacketSize);
                            SC_VMG_TILE_SNAP_EX_PACKET ResInfoPacket = (SC_VMG_TILE_SNAP_EX_PACKET)Marshal.PtrToStructure(pInfoPacket, typeof(SC_VMG_TILE_SNAP_EX_PACKET));


                            VmgCameraItem VmgCameraItem = new VmgCameraItem();

                            VmgCameraItem.m_WallUuid = ResInfoPacket.m_WallUuid;
                            VmgCameraItem.m_WallLayoutUuid = ResInfoPacket.m_WallLayoutUuid;
                            VmgCameraItem.m_CameraItem.m_nMonitorIndex = ResInfoPacket.m_nWMIndex;
                            VmgCameraItem.m_MonitorLayoutUuid = ResInfoPacket.m_MonitorLayoutUuid;

                            VmgCameraItem.m_CameraItem.m_nTileIndex = ResInfoPacket.m_nTileIndex;
                            VmgCameraItem.m_CameraItem.m_DeviceUuid = ResInfoPacket.m_DeviceUuid;
                            VmgCameraItem.m_CameraItem.m_CameraUuid = ResInfoPacket.m_CameraUuid;

                            VmgCameraItem.m_CameraItem.m_nPlaybackMediaID = ResInfoPacket.m_nPlaybackMediaID;

                            ReqObj.m_lstData.Add(VmgCameraItem);


                            Fire_OnResponse(ReqObj);


                            Marshal.FreeHGlobal(pInfoPacket);

                        }
                    }

                    else if ((REQ_TYPE)HeaderPacket.nCommand == REQ_TYPE.ChangePlayback)
                    {
                        // The playback reply fills the same VmgCameraItem fields as the tile
                        // replies, including the playback media ID from the packet.
                        m_nSessID = HeaderPacket.nSessID;

                        int nInfoPacketSize = Marshal.SizeOf(typeof(SC_VMG_CHANGE_PLAYBACK_RESULT_PACKET));
                        IntPtr pInfoPacket = Marshal.AllocHGlobal(nInfoPacketSize);
                        Marshal.Copy(packet.Buffer, nHeaderSize, pInfoPacket, nInfoPacketSize);
                        SC_VMG_CHANGE_PLAYBACK_RESULT_PACKET ResInfoPacket = (SC_VMG_CHANGE_PLAYBACK_RESULT_PACKET)Marshal.PtrToStructure(pInfoPacket, typeof(SC_VMG_CHANGE_PLAYBACK_RESULT_PACKET));


                        VmgCameraItem VmgCameraItem = new VmgCameraItem();

                        VmgCameraItem.m_WallUuid = ResInfoPacket.m_WallUuid;
                        VmgCameraItem.m_WallLayoutUuid = ResInfoPacket.m_WallLayoutUuid;
                        VmgCameraItem.m_CameraItem.m_nMonitorIndex = ResInfoPacket.m_nWMIndex;
                        VmgCameraItem.m_MonitorLayoutUuid = ResInfoPacket.m_MonitorLayoutUuid;

                        VmgCameraItem.m_CameraItem.m_nTileIndex = ResInfoPacket.m_nTileIndex;
                        VmgCameraItem.m_CameraItem.m_DeviceUuid = ResInfoPacket.m_DeviceUuid;
                        VmgCameraItem.m_CameraItem.m_CameraUuid = ResInfoPacket.m_CameraUuid;

                        VmgCameraItem.m_CameraItem.m_nPlaybackMediaID = ResInfoPacket.m_nPlaybackMediaID;

                        ReqObj.m_lstData.Add(VmgCameraItem);

                        Fire_OnResponse(ReqObj);

                        Marshal.FreeHGlobal(pInfoPacket);
                    }

                    // 월모드 변경
                    else if ((REQ_TYPE)HeaderPacket.nCommand == REQ_TYPE.ChangeWallMode)
                    {
                        m_nSessID = HeaderPacket.nSessID;

                        int nInfoPacketSize = Marshal.SizeOf(typeof(SC_VMG_WALLMODE_PACKET));
                        IntPtr pInfoPacket = Marshal.AllocHGlobal(nInfoPacketSize);
                        Marshal.Copy(packet.Buffer, nHeaderSize, pInfoPacket, nInfoPacketSize);
                        SC_VMG_WALLMODE_PACKET ResInfoPacket = (SC_VMG_WALLMODE_PACKET)Marshal.PtrToStructure(pInfoPacket, typeof(SC_VMG_WALLMODE_PACKET));

                        // The wall-mode reply updates the WallInfo the request carried at index 0
                        // instead of appending. That object ends up holding the server's wall,
                        // mode and item values.
                        WallInfo WallInfo = (WallInfo)ReqObj.m_lstData[0];
                        WallInfo.m_WallUuid = ResInfoPacket.m_WallUuid;
                        WallInfo.m_nWallMode = ResInfoPacket.m_WallMode;
                        WallInfo.m_WallItemUuid = ResInfoPacket.m_WallItemUuid;


                        Marshal.FreeHGlobal(pInfoPacket);

                        Fire_OnResponse(ReqObj);
                    }

                    else if ((REQ_TYPE)HeaderPacket.nCommand == REQ_TYPE.ChangeVmdOption)
                    {
                        m_nSessID = HeaderPacket.nSessID;


                        int nInfoPacketSize = Marshal.SizeOf(typeof(SC_VMD_OPTION_PACKET));
                        IntPtr pInfoPacket = Marshal.AllocHGlobal(nInfoPacketSize);
                        Marshal.Copy(packet.Buffer, nHeaderSize, pInfoPacket, nInfoPacketSize);
                        SC_VMD_OPTION_PACKET ResInfoPacket = (SC_VMD_OPTION_PACKET)Marshal.PtrToStructure(pInfoPacket, typeof(SC_VMD_OPTION_PACKET));

                        // As with wall mode, the server's values overwrite the VmdOption sent with
                        // the request. Debug.WriteLine writes the log line only in builds that
                        // define DEBUG.
                        VmdOption VmdOption = (VmdOption)ReqObj.m_lstData[0];
                        VmdOption.m_nVmdUUID = ResInfoPacket.VmdUuid;
                        VmdOption.m_nIFrameCount = ResInfoPacket.nIFrame;
                        VmdOption.m_nLowResolutionCount = ResInfoPacket.nResolution;
                        VmdOption.m_nVmdMonitorCount = ResInfoPacket.nVmdMCount;
                        VmdOption.m_nGisMonitorIndex = ResInfoPacket.nGisMonitorIndex;

                        string strLog = string.Format("[SvmsSessionProxy:RecvThread] RES  nCommand = SET_VMD_OPTION, nSubCommand = {0}, nVmdUID = {1}, nIFrame = {2}, nResolution = {3}, nVmdMCount = {4}, nGisMonitorIndex = {5}"
                                                        , ReqObj.m_nSubCommand, VmdOption.m_nVmdUUID, VmdOption.m_nIFrameCount, VmdOption.m_nLowResolutionCount, VmdOption.m_nVmdMonitorCount, VmdOption.m_nGisMonitorIndex);
                        Debug.WriteLine(strLog);
                        Marshal.FreeHGlobal(pInfoPacket);

                        Fire_OnResponse(ReqObj);
                    }

                    else if ((REQ_TYPE)HeaderPacket.nCommand == REQ_TYPE.ShowOsd)
                    {
                        m_nSessID = HeaderPacket.nSessID;

                        int nInfoPacketSize = Marshal.SizeOf(typeof(SC_VMG_CONFIG_OSD_PACKET));
                        IntPtr pInfoPacket = Marshal.AllocHGlobal(nInfoPacketSize);
                        Marshal.Copy(packet.Buffer, nHeaderSize, pInfoPacket, nInfoPacketSize);
                        SC_VMG_CONFIG_OSD_PACKET ResInfoPacket = (SC_VMG_CONFIG_OSD_PACKET)Marshal.PtrToStructure(pInfoPacket, typeof(SC_VMG_CONFIG_OSD_PACKET));

                        // The OSD reply overwrites the request's VmgMonitorOsdInfo in place,
                        // including m_nUID, which Request does not send.
                        VmgMonitorOsdInfo ResOsdInfo = (VmgMonitorOsdInfo)ReqObj.m_lstData[0];
                        ResOsdInfo.m_nUID = ResInfoPacket.m_nUID;
                        ResOsdInfo.m_WallUuid = ResInfoPacket.m_WallUuid;
                        ResOsdInfo.m_nVmgMonitorIndex = ResInfoPacket.m_nWMIndex;
                        ResOsdInfo.strWallOsdFlag = string.Copy(ResInfoPacket.m_strWallOsdFlags);

                        ResOsdInfo.m_nOsdIconSize = ResInfoPacket.m_nOsdIconSize;
                        ResOsdInfo.m_nOsdTextSize = ResInfoPacket.m_nOsdTextSize;
                        ResOsdInfo.m_nMapTileSize = ResInfoPacket.m_nMapTileSize;

                        string strLog = string.Format("[SvmsSessionProxy:RecvThread] RES  nCommand = SHOW_OSD, nSubCommand = {0}, m_nWallUID = {1}, m_nWMIndex = {2}, m_strWallOsdFlags = {3}"
                                                        , ReqObj.m_nSubCommand, ResOsdInfo.m_WallUuid, ResOsdInfo.m_nVmgMonitorIndex, ResOsdInfo.strWallOsdFlag);
                        Debug.WriteLine(strLog);

                        Marshal.FreeHGlobal(pInfoPacket);
                        Fire_OnResponse(ReqObj);
                    }
                    else if ((REQ_TYPE)HeaderPacket.nCommand == REQ_TYPE.SnapSvm)
                    {
                        // Snap replies build new objects like the import ones and also stamp the
                        // request with m_nSessID. SnapWallLayout additionally hands the pattern
                        // string to VmgRequest.Parse_wallPattern.
                        if ((SUB_REQ_TYPE)HeaderPacket.nSubCommand == SUB_REQ_TYPE.SnapMonitor)
                        {
                            m_nSessID = HeaderPacket.nSessID;

                            int nInfoPacketSize = Marshal.SizeOf(typeof(SC_VMG_MONITORLAYOUT_EX_PACKET));
                            IntPtr pInfoPacket = Marshal.AllocHGlobal(nInfoPacketSize);
                            Marshal.Copy(packet.Buffer, nHeaderSize, pInfoPacket, nInfoPacketSize);
                            SC_VMG_MONITORLAYOUT_EX_PACKET ResInfoPacket = (SC_VMG_MONITORLAYOUT_EX_PACKET)Marshal.PtrToStructure(pInfoPacket, typeof(SC_VMG_MONITORLAYOUT_EX_PACKET));


                            ReqObj.m_nSessID = m_nSessID;

                            VmgMonitorLayoutInfoEx VmgMonitorLayoutInfoEx = new VmgMonitorLayoutInfoEx();
                            VmgMonitorLayoutInfoEx.m_WallUuid = ResInfoPacket.m_WallUuid;
                            VmgMonitorLayoutInfoEx.m_WallLayoutUuid = ResInfoPacket.m_WallLayoutUuid;
                            VmgMonitorLayoutInfoEx.m_MonitorLayoutInfoEx.m_nMonitorIndex = ResInfoPacket.m_nWMIndex;
                            VmgMonitorLayoutInfoEx.m_MonitorLayoutInfoEx.m_nMonitorLayoutUUID = ResInfoPacket.m_MonitorItemUuid;
                            VmgMonitorLayoutInfoEx.m_MonitorLayoutInfoEx.m_nPattern = ResInfoPacket.m_nPattern;
                            VmgMonitorLayoutInfoEx.m_MonitorLayoutInfoEx.m_arrCamUUID = new Guid[64];
                            ResInfoPacket.m_CamUuid.CopyTo(VmgMonitorLayoutInfoEx.m_MonitorLayoutInfoEx.m_arrCamUUID, 0);
                            VmgMonitorLayoutInfoEx.m_MonitorLayoutInfoEx.m_nMonitorItemType = (MONITOR_ITEM_TYPE)ResInfoPacket.m_nMonitorItemType;



                            ReqObj.m_lstData.Add(VmgMonitorLayoutInfoEx);

                            Marshal.FreeHGlobal(pInfoPacket);

                            Fire_OnResponse(ReqObj);
                        }
                        else if ((SUB_REQ_TYPE)HeaderPacket.nSubCommand == SUB_REQ_TYPE.SnapWallLayout)
                        {
                            m_nSessID = HeaderPacket.nSessID;

                            int nInfoPacketSize = Marshal.SizeOf(typeof(SC_VMG_WALLLAYOUT_INFO_EX_PACKET));
                            IntPtr pInfoPacket = Marshal.AllocHGlobal(nInfoPacketSize);
                            Marshal.Copy(packet.Buffer, nHeaderSize, pInfoPacket, nInfoPacketSize);
                            SC_VMG_WALLLAYOUT_INFO_EX_PACKET ResInfoPacket = (SC_VMG_WALLLAYOUT_INFO_EX_PACKET)Marshal.PtrToStructure(pInfoPacket, typeof(SC_VMG_WALLLAYOUT_INFO_EX_PACKET));
                            
                            
                            ReqObj.m_nSessID = m_nSessID;

                            WallInfoEx WallInfo = new WallInfoEx();
                            WallInfo.m_WallUuid = ResInfoPacket.m_WallUuid;
                            WallInfo.m_WallLayoutUuid = ResInfoPacket.m_WallLayoutUuid;
                            WallInfo.strWallPattern = string.Copy(ResInfoPacket.m_strWallPattern);


                            // Parse_wallPattern receives WallInfo by ref and a separate copy of
                            // its pattern text before the object is appended to the request.
                            VmgRequest.Parse_wallPattern(ref WallInfo, string.Copy(WallInfo.strWallPattern));


                            ReqObj.m_lstData.Add(WallInfo);


                            Marshal.FreeHGlobal(pInfoPacket);
                            
                            Fire_OnResponse(ReqObj);
                        }
                        else if ((SUB_REQ_TYPE)HeaderPacket.nSubCommand == SUB_REQ_TYPE.SnapWall)
                        {
                            m_nSessID = HeaderPacket.nSessID;

                            int nInfoPacketSize = Marshal.SizeOf(typeof(SC_VMG_WALL_INFO_EX_PACKET));
                            IntPtr pInfoPacket = Marshal.AllocHGlobal(nInfoPacketSize);
                            Marshal.Copy(packet.Buffer, nHeaderSize, pInfoPacket, nInfoPacketSize);
                            SC_VMG_WALL_INFO_EX_PACKET ResInfoPacket = (SC_VMG_WALL_INFO_EX_PACKET)Marshal.PtrToStructure(pInfoPacket, typeof(SC_VMG_WALL_INFO_EX_PACKET));

                            ReqObj.m_nSessID = m_nSessID;
                            WallInfoEx2 WallInfo = new WallInfoEx2();
                            WallInfo.m_WallUuid = ResInfoPacket.m_WallUuid;
                            WallInfo.m_WallLayoutUuid = ResInfoPacket.m_WallLayoutUuid;
                            WallInfo.strWallPattern = string.Copy(ResInfoPacket.m_strWallPattern);

                            WallInfo.m_lstMonitorLayoutInfoEx = new List<MonitorLayoutInfoEx>();

                            foreach (structMonitorLayoutInfoEx item in ResInfoPacket.m_listML)
                            {
                                MonitorLayoutInfoEx MLInfo = new MonitorLayoutInfoEx(item.m_nMonitorIndex,
                                            item.m_nMonitorItemType, item.m_nMonitorLayoutUUID, item.m_strMonitorName,
                                            item.m_nWallLayoutUUID, item.m_nPattern, item.m_arrCamUUID, false);
                                  

                                WallInfo.m_lstMonitorLayoutInfoEx.Add(MLInfo.Copy());
                            }
                            ReqObj.m_lstData.Add(WallInfo);

                            Marshal.FreeHGlobal(pInfoPacket);
                            
                            Fire_OnResponse(ReqObj);
                        }
                    }

                    else if ((REQ_TYPE)HeaderPacket.nCommand == REQ_TYPE.GetDeviceStatus)
                    {
                        // Nothing from the status packet is added to ReqObj; the callback receives
                        // the request with the data it was sent with.
                        m_nSessID = HeaderPacket.nSessID;

                        int nInfoPacketSize = Marshal.SizeOf(typeof(SC_VMG_DEVICE_STATUS_PACKET));
                        IntPtr pInfoPacket = Marshal.AllocHGlobal(nInfoPacketSize);
                        Marshal.Copy(packet.Buffer, nHeaderSize, pInfoPacket, nInfoPacketSize);
                        SC_VMG_DEVICE_STATUS_PACKET ResInfoPacket = (SC_VMG_DEVICE_STATUS_PACKET)Marshal.PtrToStructure(pInfoPacket, typeof(SC_VMG_DEVICE_STATUS_PACKET));

                        for (int i = 0; i < ResInfoPacket.m_nLength; ++i)
                        {
                           

                        }
                     
                        Marshal.FreeHGlobal(pInfoPacket);

                        Fire_OnResponse(ReqObj);
                    }
                 
                }

                // NOTIFY EVENT
                else if (HeaderPacket.nBodyType == CS_PACKET_TYPE.NOTIFY)
                {
                    // [ 라이브 ] 이벤트 클리어
                    if ((EVENT_TYPE)HeaderPacket.nCommand == EVENT_TYPE.TileEventClear)
                    {
                        // Notifications are not looked up in m_ReqQueue. Each handled command
                        // builds a new EventObj and passes it to Fire_OnEvent; unrecognized
                        // notification commands are dropped.
                        EventObj EventObj = new EventObj((EVENT_TYPE)HeaderPacket.nCommand);

                        m_nSessID = HeaderPacket.nSessID;
                        int nInfoPacketSize = Marshal.SizeOf(typeof(SC_VMG_TILE_SNAP_PACKET));
                        IntPtr pInfoPacket = Marshal.AllocHGlobal(nInfoPacketSize);
                        Marshal.Copy(packet.Buffer, nHeaderSize, pInfoPacket, nInfoPacketSize);
                        SC_VMG_TILE_SNAP_PACKET ResInfoPacket = (SC_VMG_TILE_SNAP_PACKET)Marshal.PtrToStructure(pInfoPacket, typeof(SC_VMG_TILE_SNAP_PACKET));


                        VmgCameraItem VmgCameraItem = new VmgCameraItem();

                        VmgCameraItem.m_WallUuid = ResInfoPacket.m_WallUuid;
                        VmgCameraItem.m_WallLayoutUuid = ResInfoPacket.m_WallLayoutUuid;
                        VmgCameraItem.m_CameraItem.m_nMonitorIndex = ResInfoPacket.m_nWMIndex;
                        VmgCameraItem.m_MonitorLayoutUuid = ResInfoPacket.m_MonitorLayoutUuid;

                        VmgCameraItem.m_CameraItem.m_nTileIndex = ResInfoPacket.m_nTileIndex;
                        VmgCameraItem.m_CameraItem.m_DeviceUuid = ResInfoPacket.m_DeviceUuid;
                        VmgCameraItem.m_CameraItem.m_CameraUuid = ResInfoPacket.m_CameraUuid;

                        // The playback media ID is set to 0 here, while the TileSnap reply branch
                        // reads the same struct field from the packet.
                        VmgCameraItem.m_CameraItem.m_nPlaybackMediaID = 0;

                        EventObj.m_lstData.Add(VmgCameraItem);

                        Marshal.FreeHGlobal(pInfoPacket);

                        Fire_OnEvent(EventObj);
                    }

                    else if ((EVENT_TYPE)HeaderPacket.nCommand == EVENT_TYPE.WallModeChanged)
                    {
                        // Uses the same body layout as the ChangeWallMode reply, but puts the
                        // values in a new WallInfo.
                        EventObj EventObj = new EventObj((EVENT_TYPE)HeaderPacket.nCommand);

                        m_nSessID = HeaderPacket.nSessID;
                        int nInfoPacketSize = Marshal.SizeOf(typeof(SC_VMG_WALLMODE_PACKET));
                        IntPtr pInfoPacket = Marshal.AllocHGlobal(nInfoPacketSize);
                        Marshal.Copy(packet.Buffer, nHeaderSize, pInfoPacket, nInfoPacketSize);
                        SC_VMG_WALLMODE_PACKET ResInfoPacket = (SC_VMG_WALLMODE_PACKET)Marshal.PtrToStructure(pInfoPacket, typeof(SC_VMG_WALLMODE_PACKET));

                        WallInfo WallInfo = new WallInfo();
                        WallInfo.m_WallUuid = ResInfoPacket.m_WallUuid;
                        WallInfo.m_nWallMode = ResInfoPacket.m_WallMode;
                        WallInfo.m_WallItemUuid = ResInfoPacket.m_WallItemUuid;

                        EventObj.m_lstData.Add(WallInfo);

                        Marshal.FreeHGlobal(pInfoPacket);
                        Fire_OnEvent(EventObj);

                    }

                    else if((EVENT_TYPE)HeaderPacket.nCommand == EVENT_TYPE.CaptureEventNotify)
                    {
                        // Capture notifications use the extended tile layout and keep the packet's
                        // playback media ID.
                        EventObj EventObj = new EventObj((EVENT_TYPE)HeaderPacket.nCommand);

                        m_nSessID = HeaderPacket.nSessID;
                        int nInfoPacketSize = Marshal.SizeOf(typeof(SC_VMG_TILE_SNAP_EX_PACKET));
                        IntPtr pInfoPacket = Marshal.AllocHGlobal(nInfoPacketSize);
                        Marshal.Copy(packet.Buffer, nHeaderSize, pInfoPacket, nInfoPacketSize);
                        SC_VMG_TILE_SNAP_EX_PACKET ResInfoPacket = (SC_VMG_TILE_SNAP_EX_PACKET)Marshal.PtrToStructure(pInfoPacket, typeof(SC_VMG_TILE_SNAP_EX_PACKET));

                        VmgCameraItem VmgCameraItem = new VmgCameraItem();

                        VmgCameraItem.m_WallUuid = ResInfoPacket.m_WallUuid;
                        VmgCameraItem.m_WallLayoutUuid = ResInfoPacket.m_WallLayoutUuid;
                        VmgCameraItem.m_CameraItem.m_nMonitorIndex = ResInfoPacket.m_nWMIndex;
                        VmgCameraItem.m_MonitorLayoutUuid = ResInfoPacket.m_MonitorLayoutUuid;

                        VmgCameraItem.m_CameraItem.m_nTileIndex = ResInfoPacket.m_nTileIndex;
                        VmgCameraItem.m_CameraItem.m_DeviceUuid = ResInfoPacket.m_DeviceUuid;
                        VmgCameraItem.m_CameraItem.m_CameraUuid = ResInfoPacket.m_CameraUuid;

                        VmgCameraItem.m_CameraItem.m_nPlaybackMediaID = ResInfoPacket.m_nPlaybackMediaID;

                        EventObj.m_lstData.Add(VmgCameraItem);

                        Marshal.FreeHGlobal(pInfoPacket);

                        Fire_OnEvent(EventObj);
                    }
                }
  
            }

             
            catch (System.Exception e)
            {
                // Only an exception whose message is exactly SocketError.OperationAborted leaves
                // this method, after a 30 ms pause, as a new exception with the same message.
                // Every other exception ends handling of the packet without a log line.
                if (e.Message == "SocketError.OperationAborted")
                {
                    System.Threading.Thread.Sleep(30);
                    throw new System.Exception("SocketError.OperationAborted");
                }
            }
        }


        /** 
         * @brief 메세지를 보낸 경우 호출됨
         */
        public override void OnSent(SendPacket packet)
        {
            // The send packet is disposed here once the send has completed, rather than in Request
            // after BeginSend.
            packet.Dispose();
        }


        /** 
         * @brief Send Buffer가 더 이상 메세지를 받을 수 없는 경우를 알려줌 
         */
        public override void OnBlockSendBuffer()
        {
        }

        public void SetSessionEvent(DeleOnConnected _OnConnected, DeleOnDisConnected _OnDisConnected)
        {
            // Replaces both connection callbacks. Passing null turns one off, because OnConnected
            // and OnDisConnected test for null before calling.
            Fire_OnConnected = _OnConnected;
            Fire_OnDisConnected = _OnDisConnected;
        }
        

        /** 
         * @brief 서버에 요청 전송
         */
        public int Request(ref RequestObj ReqObj)
        {
            // Builds the message for ReqObj, queues it and starts the send. It returns 0 when the
            // send started or the command is unknown, 513 when the link is down, and 65535 when
            // building or sending throws. Each branch reads its input from ReqObj.m_lstData[0],
            // cast to the type that command expects, so a missing or wrongly typed entry ends in
            // the catch.
            byte[] abtDataBuffer = null;
            SendPacket sendPacket = null;

            // A down link returns before anything is queued, so no later reply can match this
            // request.
            if (!base.IsConnected) return 513;

            m_nLastSentTick = Win32API.GetTickCount();

            try
            {
                switch (ReqObj.m_nCommand)
                {
                    // 타 장치, 서버와의 연결을 위한 명령
                    case REQ_TYPE.WebsvrLogIn:
                        {
                            SC_HEADER_PACKET HeaderPacket = new SC_HEADER_PACKET();
                            // Every header is given the request's session ID, the body type
                            // REQUEST and the byte size of the body struct.
                            // Binary_StructuresToBytes then joins header and body into one buffer.
                            HeaderPacket.SetHeader(ReqObj.m_nSessID, CS_PACKET_TYPE.REQUEST, ReqObj, Marshal.SizeOf(typeof(SC_SVM_LOGIN_PACKET)));

                            // 바디 구성
                            SC_SVM_LOGIN_PACKET LoginPacket = new SC_SVM_LOGIN_PACKET();
                            // The login body carries only the session Guid from the LogInMedia
                            // that OnConnected added.
                            LoginPacket.m_Uuid = ((LogInMedia)ReqObj.m_lstData[0]).Uuid;

                            abtDataBuffer = SC_HEADER_PACKET.Binary_StructuresToBytes(HeaderPacket, LoginPacket);

                        } break;


                    case REQ_TYPE.ImportSvm:
                        {

                            SC_HEADER_PACKET HeaderPacket = new SC_HEADER_PACKET();
                            // An ImportSvm subcommand other than the three below leaves
                            // abtDataBuffer null; the request is still queued but nothing is sent.
                            switch(ReqObj.m_nSubCommand)
                            {
                                case SUB_REQ_TYPE.ImportMonitor:
                                    {
                                        HeaderPacket.SetHeader(ReqObj.m_nSessID, CS_PACKET_TYPE.REQUEST, ReqObj, Marshal.SizeOf(typeof(SC_VMG_MONITORLAYOUT_EX_PACKET)));
                                        // 바디 구성
                                        SC_VMG_MONITORLAYOUT_EX_PACKET BodyData = new SC_VMG_MONITORLAYOUT_EX_PACKET();
                                        BodyData.m_WallUuid = ((VmgMonitorLayoutInfoEx)ReqObj.m_lstData[0]).m_WallUuid;
                                        BodyData.m_WallLayoutUuid = ((VmgMonitorLayoutInfoEx)ReqObj.m_lstData[0]).m_WallLayoutUuid;

                                        BodyData.m_nWMIndex = ((VmgMonitorLayoutInfoEx)ReqObj.m_lstData[0]).m_MonitorLayoutInfoEx.m_nMonitorIndex;
                                        // Both index fields are filled from the same monitor
                                        // index.
                                        BodyData.m_nVmdMonitorIndex = ((VmgMonitorLayoutInfoEx)ReqObj.m_lstData[0]).m_MonitorLayoutInfoEx.m_nMonitorIndex;

                                        string str = string.Format("[SvmsSessionProxy:Request] nCommand = IMPORT_SVM, nSubCommand = IMPORT_MONITOR, m_nWallUID = {0}, m_nWallLayoutUID = {1}, m_nWMIndex = {2}, m_nVmdMonitorIndex = {3}"
                                                        , BodyData.m_WallUuid, BodyData.m_WallLayoutUuid, BodyData.m_nWMIndex, BodyData.m_nVmdMonitorIndex);
                                        Debug.WriteLine(str);


                                        abtDataBuffer = SC_HEADER_PACKET.Binary_StructuresToBytes(HeaderPacket, BodyData);

                                    } break;

                                case SUB_REQ_TYPE.ImportWallLayout:
                                    {
                                        HeaderPacket.SetHeader(ReqObj.m_nSessID, CS_PACKET_TYPE.REQUEST, ReqObj, Marshal.SizeOf(typeof(SC_VMG_WALLLAYOUT_INFO_EX_PACKET)));

                                        // 바디 구성
                                        SC_VMG_WALLLAYOUT_INFO_EX_PACKET BodyData = new SC_VMG_WALLLAYOUT_INFO_EX_PACKET();
                                        // Only the wall Guid is sent; the reply carries the layout
                                        // Guid and pattern back.
                                        BodyData.m_WallUuid = ((WallInfoEx)ReqObj.m_lstData[0]).m_WallUuid;

                                        string str = string.Format("[SvmsSessionProxy:Request] nCommand = IMPORT_SVM, nSubCommand = IMPORT_WL, m_nWallUID = {0}",
                                                                    BodyData.m_WallUuid);
                                        Debug.WriteLine(str);
                                        abtDataBuffer = SC_HEADER_PACKET.Binary_StructuresToBytes(HeaderPacket, BodyData);

                                    } break;

                                case SUB_REQ_TYPE.ImportWall:
                                    {
                                        HeaderPacket.SetHeader(ReqObj.m_nSessID, CS_PACKET_TYPE.REQUEST, ReqObj, Marshal.SizeOf(typeof(SC_VMG_WALL_INFO_EX_PACKET)));

                                        // 바디 구성
                                        SC_VMG_WALL_INFO_EX_PACKET BodyData = new SC_VMG_WALL_INFO_EX_PACKET();
                                        BodyData.m_WallUuid = ((WallInfoEx2)ReqObj.m_lstData[0]).m_WallUuid;

                                        string str = string.Format("[SvmsSessionProxy:Request] nCommand = IMPORT_SVM, nSubCommand = IMPORT_WALL, m_nWallUID = {0}",
                                                                    BodyData.m_WallUuid);
                                        Debug.WriteLine(str);
                                        abtDataBuffer = SC_HEADER_PACKET.Binary_StructuresToBytes(HeaderPacket, BodyData);

                                    } break;
                                
                            }

                        } break;
                    
                        
                    case REQ_TYPE.RefreshMonitor:
                    case REQ_TYPE.RefreshWall:
                    case REQ_TYPE.RefreshWallLayout:
                        {
                            switch(ReqObj.m_nSubCommand)
                            {
                                case SUB_REQ_TYPE.MonitorLayoutUpdateEx:
                                    {
                                        SC_HEADER_PACKET HeaderPacket = new SC_HEADER_PACKET();
                                        HeaderPacket.SetHeader(ReqObj.m_nSessID, CS_PACKET_TYPE.REQUEST, ReqObj, Marshal.SizeOf(typeof(SC_VMG_WALLLAYOUT_EX_PACKET)));

                                        // 바디 구성
                                        SC_VMG_WALLLAYOUT_EX_PACKET BodyData = new SC_VMG_WALLLAYOUT_EX_PACKET();
                                        BodyData.m_WallUuid = ((WallInfoEx)ReqObj.m_lstData[0]).m_WallUuid;
                                        BodyData.m_WallLayoutUuid = ((WallInfoEx)ReqObj.m_lstData[0]).m_WallLayoutUuid;
                                        BodyData.strWallPattern = string.Copy( ((WallInfoEx)ReqObj.m_lstData[0]).strWallPattern);

                                        // The 128-slot array is created only if the new body has
                                        // none. CopyTo throws if the WallInfoEx array is null or
                                        // holds more than 128 Guids, and the request then fails
                                        // with 65535.
                                        if (BodyData.m_MonitorLayoutUuid == null) BodyData.m_MonitorLayoutUuid = new Guid[128];
                                        ((WallInfoEx)ReqObj.m_lstData[0]).m_nMonitorLayoutUUID.CopyTo(BodyData.m_MonitorLayoutUuid, 0);

                                        abtDataBuffer = SC_HEADER_PACKET.Binary_StructuresToBytes(HeaderPacket, BodyData);
                                    } break;

                                case SUB_REQ_TYPE.MonitorLayoutUpdateEx2:
                                    {
                                        SC_HEADER_PACKET HeaderPacket = new SC_HEADER_PACKET();
                                        HeaderPacket.SetHeader(ReqObj.m_nSessID, CS_PACKET_TYPE.REQUEST, ReqObj, Marshal.SizeOf(typeof(SC_VMG_WALLLAYOUT_EX2_PACKET)));

                                        // 바디 구성
                                        SC_VMG_WALLLAYOUT_EX2_PACKET BodyData = new SC_VMG_WALLLAYOUT_EX2_PACKET();
                                        BodyData.m_WallUuid = ((WallInfoEx2)ReqObj.m_lstData[0]).m_WallUuid;
                                        BodyData.m_WallLayoutUuid = ((WallInfoEx2)ReqObj.m_lstData[0]).m_WallLayoutUuid;
                                        BodyData.strWallPattern = string.Copy(((WallInfoEx)ReqObj.m_lstData[0]).strWallPattern);

                                        if (BodyData.m_MonitorLayoutInfoEx == null) BodyData.m_MonitorLayoutInfoEx = new structMonitorLayoutInfoEx[128];

                                        // nVmgIndex fills the 128 body slots in list order. A list
                                        // with more than 128 entries overruns the array and the
                                        // request fails with 65535. Slots past the last entry keep
                                        // their default value.
                                        int nVmgIndex = 0;
                                        foreach(MonitorLayoutInfoEx item in ((WallInfoEx2)ReqObj.m_lstData[0]).m_lstMonitorLayoutInfoEx)
                                        {
                                            structMonitorLayoutInfoEx tempMonitor = new structMonitorLayoutInfoEx();
                                            tempMonitor.m_strMonitorName = item.m_strMonitorName;
                                            tempMonitor.m_nMonitorIndex = item.m_nMonitorIndex;
                                            tempMonitor.m_nMonitorItemType = item.m_nMonitorItemType;
                                            tempMonitor.m_nMonitorLayoutUUID = item.m_nMonitorLayoutUUID;
                                            tempMonitor.m_nWallLayoutUUID = item.m_nWallLayoutUUID;
                                            tempMonitor.m_nPattern = item.m_nPattern;
                                            tempMonitor.m_arrCamUUID = new Guid[64];
                                            // Each monitor gets its own 64-slot camera array. A
                                            // null source leaves every slot Guid.Empty, and a
                                            // source longer than 64 makes CopyTo throw.
                                            if (item.m_arrCamUUID != null)
                                            {
                                                item.m_arrCamUUID.CopyTo(tempMonitor.m_arrCamUUID, 0);
                                            }

                                            BodyData.m_MonitorLayoutInfoEx[nVmgIndex++] = tempMonitor;

                                        }



                                        abtDataBuffer = SC_HEADER_PACKET.Binary_StructuresToBytes(HeaderPacket, BodyData);
                                    } break;
                                
                                case SUB_REQ_TYPE.WallInfo:
                                // WallInfo shares its branch with default, so any other refresh
                                // subcommand also sends a SC_VMG_WALLLAYOUT_PACKET and expects a
                                // WallInfo at index 0.
                                default:
                                    {
                                        SC_HEADER_PACKET HeaderPacket = new SC_HEADER_PACKET();
                                        HeaderPacket.SetHeader(ReqObj.m_nSessID, CS_PACKET_TYPE.REQUEST, ReqObj, Marshal.SizeOf(typeof(SC_VMG_WALLLAYOUT_PACKET)));

                                        // 바디 구성
                                        SC_VMG_WALLLAYOUT_PACKET BodyData = new SC_VMG_WALLLAYOUT_PACKET();
                                        BodyData.m_WallUuid = ((WallInfo)ReqObj.m_lstData[0]).m_WallUuid;
                                        BodyData.m_WallItemUuid = ((WallInfo)ReqObj.m_lstData[0]).m_WallItemUuid;
                                        BodyData.m_WallMode = ((WallInfo)ReqObj.m_lstData[0]).m_nWallMode;

                                        abtDataBuffer = SC_HEADER_PACKET.Binary_StructuresToBytes(HeaderPacket, BodyData);
                                    } break;
                            }

                        } break;

                    // 월 단위 화면 변경 명령
                    case REQ_TYPE.ChangeMonitorImage:
                    case REQ_TYPE.MonitorLayoutEventClear:
                        {
                            switch (ReqObj.m_nSubCommand)
                            {
                                // MonitorEventClear and MonitorImageUpdate send the same body and
                                // differ only in their log line. OnReceived handles a reply only
                                // for MonitorImageUpdate.
                                case SUB_REQ_TYPE.MonitorEventClear:
                                case SUB_REQ_TYPE.MonitorImageUpdate:
                                    {
                                        SC_HEADER_PACKET HeaderPacket = new SC_HEADER_PACKET();
                                        HeaderPacket.SetHeader(ReqObj.m_nSessID, CS_PACKET_TYPE.REQUEST, ReqObj, Marshal.SizeOf(typeof(SC_VMG_MONITORLAYOUT_PACKET)));

                                        // 바디 구성
                                        SC_VMG_MONITORLAYOUT_PACKET BodyData = new SC_VMG_MONITORLAYOUT_PACKET();
                                        BodyData.m_WallUuid = ((VmgMonitorLayoutInfo)ReqObj.m_lstData[0]).m_WallUuid;
                                        BodyData.m_WallLayoutUuid = ((VmgMonitorLayoutInfo)ReqObj.m_lstData[0]).m_WallLayoutUuid;
                                        BodyData.m_nWMIndex = ((VmgMonitorLayoutInfo)ReqObj.m_lstData[0]).m_MonitorLayoutInfo.m_nMonitorIndex;
                                        BodyData.m_MonitorItemUuid = ((VmgMonitorLayoutInfo)ReqObj.m_lstData[0]).m_MonitorLayoutInfo.m_nMonitorItemUUID;
                                        BodyData.m_nMonitorItemType = (uint)((VmgMonitorLayoutInfo)ReqObj.m_lstData[0]).m_MonitorLayoutInfo.m_nMonitorItemType;

                                        if(ReqObj.m_nSubCommand == SUB_REQ_TYPE.MonitorImageUpdate)
                                        {
                                            string str = string.Format("[SvmsSessionProxy:Request] nCommand = SVM_CHANGE_MONITOR_LAYOUT, nSubCommand = {0}, m_nWallUID = {1}, m_nWallLayoutUID = {2}, m_nWMIndex = {3}, m_nMonitorItemUID = {4}, m_nMonitorItemType = {5}"
                                                                        , ReqObj.m_nSubCommand, BodyData.m_WallUuid, BodyData.m_WallLayoutUuid,
                                                                        BodyData.m_nWMIndex, BodyData.m_MonitorItemUuid, BodyData.m_nMonitorItemType);
                                            Debug.WriteLine(str);
                                        }
                                        else if(ReqObj.m_nSubCommand == SUB_REQ_TYPE.MonitorEventClear)
                                        {
                                            string str = string.Format("[SvmsSessionProxy:Request] nCommand = SVM_MONITOR_LAYOUT_EVENT_CLEAR, nSubCommand = {0}, m_nWallUID = {1}, m_nWallLayoutUID = {2}, m_nWMIndex = {3}, m_nMonitorItemUID = {4}, m_nMonitorItemType = {5}"
                                                                        , ReqObj.m_nSubCommand, BodyData.m_WallUuid, BodyData.m_WallLayoutUuid,
                                                                        BodyData.m_nWMIndex, BodyData.m_MonitorItemUuid, BodyData.m_nMonitorItemType);
                                            Debug.WriteLine(str);
                                        }
                                        

                                        abtDataBuffer = SC_HEADER_PACKET.Binary_StructuresToBytes(HeaderPacket, BodyData);

                                    }break;

                                case SUB_REQ_TYPE.MonitorLayoutUpdate:
                                    {
                                        SC_HEADER_PACKET HeaderPacket = new SC_HEADER_PACKET();
                                        HeaderPacket.SetHeader(ReqObj.m_nSessID, CS_PACKET_TYPE.REQUEST, ReqObj, Marshal.SizeOf(typeof(SC_VMG_MONITORLAYOUT_EX_PACKET)));

                                        // 바디 구성
                                        SC_VMG_MONITORLAYOUT_EX_PACKET BodyData = new SC_VMG_MONITORLAYOUT_EX_PACKET();
                                        BodyData.m_WallUuid = ((VmgMonitorLayoutInfoEx)ReqObj.m_lstData[0]).m_WallUuid;
                                        BodyData.m_WallLayoutUuid = ((VmgMonitorLayoutInfoEx)ReqObj.m_lstData[0]).m_WallLayoutUuid;
                                        BodyData.m_nWMIndex = ((VmgMonitorLayoutInfoEx)ReqObj.m_lstData[0]).m_MonitorLayoutInfoEx.m_nMonitorIndex;
                                        BodyData.m_MonitorItemUuid = ((VmgMonitorLayoutInfoEx)ReqObj.m_lstData[0]).m_MonitorLayoutInfoEx.m_nMonitorLayoutUUID;
                                        BodyData.m_nPattern = ((VmgMonitorLayoutInfoEx)ReqObj.m_lstData[0]).m_MonitorLayoutInfoEx.m_nPattern;
                                        // A new 64-slot array takes the camera Guids; CopyTo
                                        // throws if the source array is null or longer than 64.
                                        BodyData.m_CamUuid = new Guid[64];
                                        ((VmgMonitorLayoutInfoEx)ReqObj.m_lstData[0]).m_MonitorLayoutInfoEx.m_arrCamUUID.CopyTo(BodyData.m_CamUuid, 0);
                                        BodyData.m_nMonitorItemType = (uint)((VmgMonitorLayoutInfoEx)ReqObj.m_lstData[0]).m_MonitorLayoutInfoEx.m_nMonitorItemType;

                                        string str = string.Format("[SvmsSessionProxy:Request] nCommand = SVM_CHANGE_MONITOR_LAYOUT, nSubCommand = {0}, m_nWallUID = {1}, m_nWallLayoutUID = {2}, m_nWMIndex = {3}, m_nUID = {4}, m_nPattern = {5}, m_nScreenMode = {6}, m_nMonitorItemType = {7}"
                                                                    , ReqObj.m_nSubCommand, BodyData.m_WallUuid, BodyData.m_WallLayoutUuid,
                                                                    BodyData.m_nWMIndex, BodyData.m_MonitorItemUuid, BodyData.m_nPattern,
                                                                    BodyData.m_nScreenMode, BodyData.m_nMonitorItemType);

                                        Debug.WriteLine(str);

                                        abtDataBuffer = SC_HEADER_PACKET.Binary_StructuresToBytes(HeaderPacket, BodyData);

                                    } break;

                                case SUB_REQ_TYPE.ChangePattern:
                                    {
                                        SC_HEADER_PACKET HeaderPacket = new SC_HEADER_PACKET();
                                        HeaderPacket.SetHeader(ReqObj.m_nSessID, CS_PACKET_TYPE.REQUEST, ReqObj, Marshal.SizeOf(typeof(SC_SET_PATTERN_PACKET)));

                                        // 바디 구성
                                        SC_SET_PATTERN_PACKET BodyData = new SC_SET_PATTERN_PACKET();
                                        BodyData.m_WallUuid = ((VmgPattern)ReqObj.m_lstData[0]).m_WallUuid;
                                        BodyData.m_WallLayoutUuid = ((VmgPattern)ReqObj.m_lstData[0]).m_WallLayoutUuid;
                                        BodyData.m_nWMIndex = ((VmgPattern)ReqObj.m_lstData[0]).m_nWallMonitorIndex;
                                        BodyData.m_nLayoutPattern = ((VmgPattern)ReqObj.m_lstData[0]).m_nLayoutPattern;

                                        string str = string.Format("[SvmsSessionProxy:Request] nCommand = SVM_CHANGE_MONITOR_LAYOUT, nSubCommand = {0}, m_nWallUID = {1}, m_nWallLayoutUID = {2}, m_nWMIndex = {3}, m_nLayoutPattern = {4}"
                                                                    , ReqObj.m_nSubCommand, BodyData.m_WallUuid, BodyData.m_WallLayoutUuid,
                                                                    BodyData.m_nWMIndex, BodyData.m_nLayoutPattern);
                                        Debug.WriteLine(str);

                                        abtDataBuffer = SC_HEADER_PACKET.Binary_StructuresToBytes(HeaderPacket, BodyData);
                                    } break; 
                            }
                           
                        } break;


                    // 셀단위 화면 변경 명령
                    case REQ_TYPE.ChangeCamera:
                    case REQ_TYPE.TileEventClear:
                        {

                            SC_HEADER_PACKET HeaderPacket = new SC_HEADER_PACKET();
                            // Both commands send the same SC_SHOW_CAMERA_PACKET body built from
                            // the VmgCameraItem, which does not include the playback media ID.
                            HeaderPacket.SetHeader(ReqObj.m_nSessID, CS_PACKET_TYPE.REQUEST, ReqObj, Marshal.SizeOf(typeof(SC_SHOW_CAMERA_PACKET)));

                            // 바디 구성
                            SC_SHOW_CAMERA_PACKET BodyData = new SC_SHOW_CAMERA_PACKET();
                            BodyData.m_WallUuid = ((VmgCameraItem)ReqObj.m_lstData[0]).m_WallUuid;
                            BodyData.m_WallLayoutUuid = ((VmgCameraItem)ReqObj.m_lstData[0]).m_WallLayoutUuid;
                            BodyData.m_nWMIndex = ((VmgCameraItem)ReqObj.m_lstData[0]).m_CameraItem.m_nMonitorIndex;
                            BodyData.m_MonitorLayoutUuid = ((VmgCameraItem)ReqObj.m_lstData[0]).m_MonitorLayoutUuid;
                            BodyData.m_nTileIndex = ((VmgCameraItem)ReqObj.m_lstData[0]).m_CameraItem.m_nTileIndex;
                            BodyData.m_DeviceUuid = ((VmgCameraItem)ReqObj.m_lstData[0]).m_CameraItem.m_DeviceUuid;
                            BodyData.m_CameraUuid = ((VmgCameraItem)ReqObj.m_lstData[0]).m_CameraItem.m_CameraUuid;


                            abtDataBuffer = SC_HEADER_PACKET.Binary_StructuresToBytes(HeaderPacket, BodyData);

                            

                        } break;
                    
                    // 배속
                    case REQ_TYPE.ChangePlayback:
                        {

                            SC_HEADER_PACKET HeaderPacket = new SC_HEADER_PACKET();
                            // The playback body carries the wall Guid, the monitor and tile
                            // indexes, the device and camera Guids and the media ID. It does not
                            // carry the wall-layout or monitor-layout Guids that ChangeCamera
                            // sends.
                            HeaderPacket.SetHeader(ReqObj.m_nSessID, CS_PACKET_TYPE.REQUEST, ReqObj, Marshal.SizeOf(typeof(SC_PLAYBACK_CAMERA_PACKET)));

                            // 바디 구성
                            SC_PLAYBACK_CAMERA_PACKET BodyData = new SC_PLAYBACK_CAMERA_PACKET();
                            BodyData.m_WallUuid = ((VmgCameraItem)ReqObj.m_lstData[0]).m_WallUuid;
                            BodyData.m_nWMIndex = ((VmgCameraItem)ReqObj.m_lstData[0]).m_CameraItem.m_nMonitorIndex;
                            BodyData.m_nTileIndex = ((VmgCameraItem)ReqObj.m_lstData[0]).m_CameraItem.m_nTileIndex;
                            BodyData.m_DeviceUuid = ((VmgCameraItem)ReqObj.m_lstData[0]).m_CameraItem.m_DeviceUuid;
                            BodyData.m_CameraUuid = ((VmgCameraItem)ReqObj.m_lstData[0]).m_CameraItem.m_CameraUuid;
                            BodyData.m_nPlaybackMediaID = ((VmgCameraItem)ReqObj.m_lstData[0]).m_CameraItem.m_nPlaybackMediaID;

                            abtDataBuffer = SC_HEADER_PACKET.Binary_StructuresToBytes(HeaderPacket, BodyData);

                            

                        } break;
                    case REQ_TYPE.ChangeWallMode:
                        {
                            SC_HEADER_PACKET HeaderPacket = new SC_HEADER_PACKET();
                            HeaderPacket.SetHeader(ReqObj.m_nSessID, CS_PACKET_TYPE.REQUEST, ReqObj, Marshal.SizeOf(typeof(SC_VMG_WALLMODE_PACKET)));

                            // 바디 구성
                            SC_VMG_WALLMODE_PACKET BodyData = new SC_VMG_WALLMODE_PACKET();
                            BodyData.m_WallUuid = ((WallInfo)ReqObj.m_lstData[0]).m_WallUuid;
                            BodyData.m_WallItemUuid = ((WallInfo)ReqObj.m_lstData[0]).m_WallItemUuid;
                            BodyData.m_WallMode = ((WallInfo)ReqObj.m_lstData[0]).m_nWallMode;

                            abtDataBuffer = SC_HEADER_PACKET.Binary_StructuresToBytes(HeaderPacket, BodyData);

                        } break;
                    
                    case REQ_TYPE.ChangeVmdOption:
                        {
                            SC_HEADER_PACKET HeaderPacket = new SC_HEADER_PACKET();
                            HeaderPacket.SetHeader(ReqObj.m_nSessID, CS_PACKET_TYPE.REQUEST, ReqObj, Marshal.SizeOf(typeof(SC_VMD_OPTION_PACKET)));

                            // 바디 구성
                            SC_VMD_OPTION_PACKET BodyData = new SC_VMD_OPTION_PACKET();
                            // The field names differ between VmdOption and the body, for example
                            // m_nLowResolutionCount goes to nResolution. OnReceived maps the reply
                            // back through the same pairs.
                            BodyData.VmdUuid = ((VmdOption)ReqObj.m_lstData[0]).m_nVmdUUID;
                            BodyData.nIFrame = ((VmdOption)ReqObj.m_lstData[0]).m_nIFrameCount;
                            BodyData.nResolution = ((VmdOption)ReqObj.m_lstData[0]).m_nLowResolutionCount;
                            BodyData.nVmdMCount = ((VmdOption)ReqObj.m_lstData[0]).m_nVmdMonitorCount;
                            BodyData.nGisMonitorIndex = ((VmdOption)ReqObj.m_lstData[0]).m_nGisMonitorIndex;

                            string str = string.Format("[SvmsSessionProxy:Request] nCommand = SET_VMD_OPTION, nSubCommand = {0}, nVmdUID = {1}, nIFrame = {2}, nResolution = {3}, nVmdMCount = {4}, nGisMonitorIndex = {5}"
                                                            ,ReqObj.m_nSubCommand, BodyData.VmdUuid, BodyData.nIFrame, BodyData.nResolution, BodyData.nVmdMCount, BodyData.nGisMonitorIndex);
                            Debug.WriteLine(str);

                            abtDataBuffer = SC_HEADER_PACKET.Binary_StructuresToBytes(HeaderPacket, BodyData);

                        } break;
                    case REQ_TYPE.ShowOsd:
                        {
                            SC_HEADER_PACKET HeaderPacket = new SC_HEADER_PACKET();
                            HeaderPacket.SetHeader(ReqObj.m_nSessID, CS_PACKET_TYPE.REQUEST, ReqObj, Marshal.SizeOf(typeof(SC_VMG_CONFIG_OSD_PACKET)));

                            // 바디 구성
                            SC_VMG_CONFIG_OSD_PACKET BodyData = new SC_VMG_CONFIG_OSD_PACKET();
                            BodyData.m_WallUuid = ((VmgMonitorOsdInfo)ReqObj.m_lstData[0]).m_WallUuid;
                            BodyData.m_nWMIndex = ((VmgMonitorOsdInfo)ReqObj.m_lstData[0]).m_nVmgMonitorIndex;
                            // string.Copy throws on a null strWallOsdFlag, so the OSD info must
                            // carry a flag string for the request to be sent.
                            BodyData.m_strWallOsdFlags = string.Copy(((VmgMonitorOsdInfo)ReqObj.m_lstData[0]).strWallOsdFlag);

                            BodyData.m_nOsdIconSize = ((VmgMonitorOsdInfo)ReqObj.m_lstData[0]).m_nOsdIconSize;
                            BodyData.m_nOsdTextSize = ((VmgMonitorOsdInfo)ReqObj.m_lstData[0]).m_nOsdTextSize;
                            BodyData.m_nMapTileSize = ((VmgMonitorOsdInfo)ReqObj.m_lstData[0]).m_nMapTileSize;


                            string str = string.Format("[SvmsSessionProxy:Request] nCommand = SHOW_OSD, nSubCommand = {0}, m_nWallUID = {1}, m_nWMIndex = {2}, m_strWallOsdFlags = {3}"
                                                            , ReqObj.m_nSubCommand, BodyData.m_WallUuid, BodyData.m_nWMIndex, BodyData.m_strWallOsdFlags);
                            Debug.WriteLine(str);


                            abtDataBuffer = SC_HEADER_PACKET.Binary_StructuresToBytes(HeaderPacket, BodyData);

                        } break;

                    case REQ_TYPE.GetDeviceStatus:
                        {
                            SC_HEADER_PACKET HeaderPacket = new SC_HEADER_PACKET();
                            HeaderPacket.SetHeader(ReqObj.m_nSessID, CS_PACKET_TYPE.REQUEST, ReqObj, Marshal.SizeOf(typeof(SC_VMG_DEVICE_STATUS_PACKET)));

                            // BodyData는 비어있는 채로 보냄
                            SC_VMG_DEVICE_STATUS_PACKET BodyData = new SC_VMG_DEVICE_STATUS_PACKET();


                            string str = "[SvmsSessionProxy:Request] nCommand = GETDEVICE_STATUS";
                            Debug.WriteLine(str);


                            abtDataBuffer = SC_HEADER_PACKET.Binary_StructuresToBytes(HeaderPacket, BodyData);

                        }break;
                    
                    case REQ_TYPE.HeartbeatPolling:
                        {
                            SC_HEADER_PACKET HeaderPacket = new SC_HEADER_PACKET();
                            // Heartbeats put session ID 0 in the header instead of
                            // ReqObj.m_nSessID, and stamp the body with the current tick count.
                            HeaderPacket.SetHeader(0, CS_PACKET_TYPE.REQUEST, ReqObj, Marshal.SizeOf(typeof(CS_HEART_BEAT_PACKET)));

                            CS_HEART_BEAT_PACKET BodyData = new CS_HEART_BEAT_PACKET();
                            BodyData.nTime = Win32API.GetTickCount();
                            BodyData.nHeartbeatType = 1;

                            abtDataBuffer = SC_HEADER_PACKET.Binary_StructuresToBytes(HeaderPacket, BodyData);
                    }break;

                    default:
                        // An unknown command returns 0 without queueing or sending, the same value
                        // a started send returns.
                        return 0;
                }

                // 명령을 큐에 넣음
                m_ReqQueue.PushRequest(ReqObj);

                // The request is queued before the send, so a quick reply can already find it. A
                // null buffer from an unmatched subcommand still leaves the request in the queue.
                if (abtDataBuffer != null)
                {
                    // The SendPacket wraps the built bytes and the base client; OnSent disposes it
                    // after the send completes.
                    sendPacket = new SendPacket(base.Client, abtDataBuffer);
                    base.BeginSend(sendPacket, true);
                }
            }

            catch (System.Exception e)
            {
                System.Diagnostics.Trace.WriteLine("[EXCEPTION] VmgSession.RequestObj : " + e.Message);
                // Any exception, including a failed cast of m_lstData[0], is traced and reported
                // as 65535. If it is thrown after PushRequest, the request stays queued.
                return 65535;
            }


            return 0;
        }

        #region ::[ property ]::
        /// <summary>
        /// Read without a lock. The value is whatever Connect, ConnectSSL, ReConnect, OnConnected
        /// or DisConnect wrote last.
        /// </summary>
        public SESSION_STAT nSessionStatus { get { return m_nSessStatus; } }
        #endregion
    }

    #endregion

 
}
