// Replacement for NetworkLib, the larger program's network library: a client session over TCP,
// optionally SSL, with one receive loop per connection that hands on whole packets.
using System;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading;

namespace NetworkLib
{
    public enum PROTOCOL_TYPE
    {
        SVM,
        PTCL_SSL,
        SSL = PTCL_SSL,
    }

    /// <summary>
    /// Received bytes. Buffer starts at the first byte of the packet being gathered; Length is the
    /// capacity the session asks for, RecvLength what has come, PacketLength the size of the
    /// packet once it is whole.
    /// </summary>
    public class RecvPacket
    {
        public byte[] Buffer = new byte[4096];
        public int Length = 4096;
        public int RecvLength = 0;
        public int PacketLength = 0;
    }

    public class SendPacket : IDisposable
    {
        public TcpClient Client;
        public byte[] Buffer;

        public SendPacket(TcpClient client, byte[] abtBuffer)
        {
            Client = client;
            Buffer = abtBuffer;
        }

        public void Dispose()
        {
            Client = null;
            Buffer = null;
        }
    }

    /// <summary>
    /// Stand-in: the larger program's client manager drives sessions it is handed; nothing hands
    /// it one here, so it only records whether it runs.
    /// </summary>
    public class NetClientMan
    {
        bool m_bRunning = false;

        public void Start()
        {
            m_bRunning = true;
        }

        public void Stop()
        {
            m_bRunning = false;
        }
    }

    public abstract class BaseSession : IDisposable
    {
        class Connection
        {
            public TcpClient m_Client = new TcpClient();
            public Stream m_Stream = null;
            public bool m_bConnected = false;
            public bool m_bClosed = false;
            public bool m_bQuiet = false;

            public void Close()
            {
                m_bClosed = true;
                m_bConnected = false;
                m_Client.Close();
            }
        }

        protected Guid m_Uuid = Guid.Empty;
        protected uint m_nSessID = 0;
        protected string m_strAddress = "";
        protected int m_nPort = 0;
        protected int m_nSSLPort = 0;
        protected PROTOCOL_TYPE m_nPtclType = PROTOCOL_TYPE.SVM;
        protected bool m_bThreadPool = true;

        Connection m_Conn = null;
        int m_nConnectPort = 0;
        readonly object m_ConnLock = new object();

        public Guid Uuid { get { return m_Uuid; } }
        public uint nSessID { get { return m_nSessID; } }
        public string strAddress { get { return m_strAddress; } }
        public int nPort { get { return m_nPort; } set { m_nPort = value; } }
        public int nSSLPort { get { return m_nSSLPort; } set { m_nSSLPort = value; } }
        public PROTOCOL_TYPE nProtocolType { get { return m_nPtclType; } set { m_nPtclType = value; } }

        public bool IsConnected
        {
            get { Connection conn = m_Conn; return conn != null && conn.m_bConnected; }
        }

        public bool IsAuthenticated
        {
            get { Connection conn = m_Conn; return conn != null && conn.m_bConnected && conn.m_Stream is SslStream && ((SslStream)conn.m_Stream).IsAuthenticated; }
        }

        public TcpClient Client
        {
            get { Connection conn = m_Conn; return conn == null ? null : conn.m_Client; }
        }

        public int GetConnectPort()
        {
            return m_nConnectPort;
        }

        /// <summary>
        /// Connects in plain TCP. Returns at once; OnConnected tells the result. A connection that
        /// a new Connect or ConnectSSL supersedes ends as a dropped one does: OnDisConnected when
        /// it was up, else OnConnected with an error.
        /// </summary>
        public int Connect(string strAddress, int nPort, object state)
        {
            m_nPort = nPort;
            return BeginConnect(strAddress, nPort, null, state);
        }

        /// <summary>
        /// Connects in plain TCP to nPort, or over SSL to nSSLPort when the protocol is SSL.
        /// </summary>
        public int Connect(string strAddress, int nPort, int nSSLPort, object state)
        {
            m_nPort = nPort;
            m_nSSLPort = nSSLPort;
            if (m_nPtclType == PROTOCOL_TYPE.PTCL_SSL)
                return BeginConnect(strAddress, nSSLPort, strAddress, state);

            return BeginConnect(strAddress, nPort, null, state);
        }

        /// <summary>
        /// Connects over SSL to nPort, keeping the plain port. The gateway's own certificate is
        /// taken as it is.
        /// </summary>
        public int ConnectSSL(string strAddress, int nPort, string strHostName, object state)
        {
            return BeginConnect(strAddress, nPort, strHostName, state);
        }

        /// <summary>
        /// Closes the connection without calling OnDisConnected or OnConnected, and without
        /// waiting for its receive loop.
        /// </summary>
        public void Close()
        {
            lock (m_ConnLock)
            {
                if (m_Conn != null)
                {
                    m_Conn.m_bQuiet = true;
                    m_Conn.Close();
                }
                m_Conn = null;
            }
        }

        public virtual void Dispose()
        {
            Close();
        }

        /// <summary>
        /// Writes the packet on its connection; a packet of a closed connection is dropped. Sends
        /// on one connection do not interleave.
        /// </summary>
        public void BeginSend(SendPacket packet, bool bOnSent)
        {
            Connection conn = m_Conn;
            if (conn == null || conn.m_Client != packet.Client || !conn.m_bConnected)
                return;

            try
            {
                lock (conn)
                {
                    conn.m_Stream.Write(packet.Buffer, 0, packet.Buffer.Length);
                }
            }
            catch (Exception)
            {
                // 끊어진 연결은 수신 루프가 알림
                return;
            }

            if (bOnSent) OnSent(packet);
        }

        int BeginConnect(string strAddress, int nPort, string strHostName, object state)
        {
            Connection conn = new Connection();
            lock (m_ConnLock)
            {
                // 밀려난 연결은 끊어진 연결처럼 알림
                if (m_Conn != null) m_Conn.Close();
                m_Conn = conn;
                m_strAddress = strAddress;
                m_nConnectPort = nPort;
            }

            ThreadStart run = delegate { Run(conn, strAddress, nPort, strHostName, state); };
            if (m_bThreadPool)
                ThreadPool.QueueUserWorkItem(delegate { run(); });
            else
                new Thread(run) { IsBackground = true }.Start();
            return 0;
        }

        void Run(Connection conn, string strAddress, int nPort, string strHostName, object state)
        {
            try
            {
                conn.m_Client.Connect(strAddress, nPort);
                Stream stream = conn.m_Client.GetStream();
                if (strHostName != null)
                {
                    SslStream sslStream = new SslStream(stream, false, delegate { return true; });
                    sslStream.AuthenticateAsClient(strHostName);
                    stream = sslStream;
                }

                lock (m_ConnLock)
                {
                    if (conn.m_bClosed) throw new SocketException((int)SocketError.OperationAborted);
                    conn.m_Stream = stream;
                    conn.m_bConnected = true;
                }
            }
            catch (Exception e)
            {
                if (EndConnection(conn)) OnConnected(e is SocketException ? (int)((SocketException)e).SocketErrorCode : -1, state);
                return;
            }

            OnConnected(0, state);
            Receive(conn);
        }

        /// <summary>
        /// Gathers bytes until IsDoneRecvPacket finds a whole packet, hands it to OnReceived and
        /// keeps the bytes after it.
        /// </summary>
        void Receive(Connection conn)
        {
            RecvPacket packet = new RecvPacket();
            try
            {
                while (!conn.m_bClosed)
                {
                    if (packet.Buffer.Length < packet.Length)
                        Array.Resize(ref packet.Buffer, packet.Length);

                    int nRead = conn.m_Stream.Read(packet.Buffer, packet.RecvLength, packet.Buffer.Length - packet.RecvLength);
                    if (nRead <= 0) break;
                    packet.RecvLength += nRead;

                    while (!conn.m_bClosed && IsDoneRecvPacket(packet))
                    {
                        OnReceived(packet);

                        int nRest = packet.RecvLength - packet.PacketLength;
                        Array.Copy(packet.Buffer, packet.PacketLength, packet.Buffer, 0, nRest);
                        packet.RecvLength = nRest;
                        packet.PacketLength = 0;
                    }
                }
            }
            catch (Exception e)
            {
                if (e.Message == "SocketError.OperationAborted")
                {
                    conn.Close();
                    return;
                }
            }

            if (EndConnection(conn)) OnDisConnected();
        }

        /// <summary>
        /// Closes the connection at its end; true when it ended as a dropped one, not by Close().
        /// </summary>
        bool EndConnection(Connection conn)
        {
            lock (m_ConnLock)
            {
                conn.Close();
                return !conn.m_bQuiet;
            }
        }

        protected abstract bool IsDoneRecvPacket(RecvPacket packet);
        public abstract void OnConnected(int nErrCode, object state);
        public abstract void OnDisConnected();
        public abstract void OnReceived(RecvPacket packet);
        public abstract void OnSent(SendPacket packet);
        public abstract void OnBlockSendBuffer();
    }
}
