// Stand-in for the video-wall gateway (VMG), the device that drives a wall's monitors; it is not
// rebuilt. It listens on 127.0.0.1, optionally also on an SSL port with a self-signed certificate
// made at start, and answers each request with the body that DllVmgCtrlMan reads for it, filled
// from the request's fields of the same name (the request's body back where the two are one).
// Its login reply asks for SSL on the plain port when it has an SSL port. It prints one line per
// packet it receives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using CommonLib;
using CommonLib.Network;
using CommonLib.NetworkSVM;

namespace VmgGateway
{
    public class VmgGateway
    {
        TcpListener m_Listener;
        TcpListener m_SslListener = null;
        X509Certificate2 m_Certificate = null;
        List<TcpClient> m_lstClient = new List<TcpClient>();
        int m_nLastSessID = 0;

        /// <summary>
        /// Port 0 takes a free port; an SSL port below 0 means no SSL port.
        /// </summary>
        public VmgGateway(int nPort, int nSslPort)
        {
            m_Listener = new TcpListener(IPAddress.Loopback, nPort);
            if (nSslPort >= 0)
            {
                m_SslListener = new TcpListener(IPAddress.Loopback, nSslPort);
                using (RSA rsa = RSA.Create(2048))
                {
                    CertificateRequest request = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                    using (X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1)))
                    {
                        m_Certificate = X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
                    }
                }
            }
        }

        public int Port { get { return ((IPEndPoint)m_Listener.LocalEndpoint).Port; } }
        public int SslPort { get { return m_SslListener == null ? 0 : ((IPEndPoint)m_SslListener.LocalEndpoint).Port; } }

        public void Start()
        {
            m_Listener.Start();
            new Thread(delegate () { Accept(m_Listener, false); }) { IsBackground = true }.Start();
            if (m_SslListener != null)
            {
                m_SslListener.Start();
                new Thread(delegate () { Accept(m_SslListener, true); }) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Stops listening and drops every connection.
        /// </summary>
        public void Stop()
        {
            m_Listener.Stop();
            if (m_SslListener != null) m_SslListener.Stop();
            lock (m_lstClient)
            {
                foreach (TcpClient client in m_lstClient) client.Close();
                m_lstClient.Clear();
            }
        }

        void Accept(TcpListener listener, bool bSsl)
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    lock (m_lstClient) m_lstClient.Add(client);
                    new Thread(delegate () { Serve(client, bSsl); }) { IsBackground = true }.Start();
                }
            }
            catch (Exception)
            {
                // Stop()
            }
        }

        void Serve(TcpClient client, bool bSsl)
        {
            uint nSessID = (uint)Interlocked.Increment(ref m_nLastSessID);
            int nHeaderSize = Marshal.SizeOf(typeof(SC_HEADER_PACKET));
            try
            {
                Stream stream = client.GetStream();
                if (bSsl)
                {
                    SslStream sslStream = new SslStream(stream);
                    sslStream.AuthenticateAsServer(m_Certificate);
                    stream = sslStream;
                }

                byte[] abtHeader = new byte[nHeaderSize];
                while (true)
                {
                    stream.ReadExactly(abtHeader);
                    SC_HEADER_PACKET header = SC_HEADER_PACKET.Read_BytesToHeader(abtHeader);
                    if (header.delimeter[0] != 'S' || header.delimeter[1] != 'V' || header.delimeter[2] != 'M' || header.delimeter[3] != 0)
                        break;

                    byte[] abtBody = new byte[header.nBodySize];
                    stream.ReadExactly(abtBody);
                    Console.WriteLine("[VmgGateway{0}] {1} {2}/{3} seq={4} sess={5} body={6} bytes", bSsl ? " SSL" : "", header.nBodyType,
                                      (REQ_TYPE)header.nCommand, (SUB_REQ_TYPE)header.nSubCommand, header.nSeqID, header.nSessID, header.nBodySize);

                    if (header.nBodyType == CS_PACKET_TYPE.REQUEST)
                        Reply(stream, header, abtBody, bSsl, nSessID);
                }
            }
            catch (Exception)
            {
                // 연결 종료
            }
            client.Close();
        }

        void Reply(Stream stream, SC_HEADER_PACKET header, byte[] abtBody, bool bSsl, uint nSessID)
        {
            REQ_TYPE nCommand = (REQ_TYPE)header.nCommand;
            SUB_REQ_TYPE nSubCommand = (SUB_REQ_TYPE)header.nSubCommand;
            header.nSessID = nSessID;

            object body = null;
            object notify = null;
            EVENT_TYPE nEvent = EVENT_TYPE.CLIENTINTERFACE;
            if (nCommand == REQ_TYPE.WebsvrLogIn)
            {
                SC_SVM_LOGIN_PACKET login = SC_HEADER_PACKET.Read_BytesToStructure<SC_SVM_LOGIN_PACKET>(abtBody, 0);
                login.m_bUseSSL = !bSsl && m_SslListener != null;
                login.m_nSSLPort = (ushort)SslPort;
                login.m_strHostName = "localhost";
                body = login;
            }
            else if (nCommand == REQ_TYPE.ChangeCamera || nCommand == REQ_TYPE.TileEventClear)
            {
                SC_SHOW_CAMERA_PACKET camera = SC_HEADER_PACKET.Read_BytesToStructure<SC_SHOW_CAMERA_PACKET>(abtBody, 0);
                if (nSubCommand == SUB_REQ_TYPE.CaptureListener)
                    body = Fill(new SC_VMG_TILE_SNAP_EX_PACKET(), camera);
                else
                    body = Fill(new SC_VMG_TILE_SNAP_PACKET(), camera);

                if (nCommand == REQ_TYPE.TileEventClear)
                {
                    nEvent = EVENT_TYPE.TileEventClear;
                    notify = Fill(new SC_VMG_TILE_SNAP_PACKET(), camera);
                }
                else if (nSubCommand == SUB_REQ_TYPE.CaptureListener)
                {
                    nEvent = EVENT_TYPE.CaptureEventNotify;
                    notify = body;
                }
            }
            else if (nCommand == REQ_TYPE.ChangePlayback)
            {
                body = Fill(new SC_VMG_CHANGE_PLAYBACK_RESULT_PACKET(), SC_HEADER_PACKET.Read_BytesToStructure<SC_PLAYBACK_CAMERA_PACKET>(abtBody, 0));
            }
            else if (nCommand == REQ_TYPE.ChangeWallMode)
            {
                nEvent = EVENT_TYPE.WallModeChanged;
                notify = SC_HEADER_PACKET.Read_BytesToStructure<SC_VMG_WALLMODE_PACKET>(abtBody, 0);
            }

            Send(stream, header, body == null ? abtBody : ToBytes(body));
            if (notify != null)
            {
                header.nBodyType = CS_PACKET_TYPE.NOTIFY;
                header.nCommand = (uint)nEvent;
                header.nSubCommand = 0;
                header.nSeqID = 0;
                Send(stream, header, ToBytes(notify));
            }
        }

        static void Send(Stream stream, SC_HEADER_PACKET header, byte[] abtBody)
        {
            header.nBodySize = abtBody.Length;
            byte[] abtHeader = ToBytes(header);
            byte[] abtPacket = new byte[abtHeader.Length + abtBody.Length];
            abtHeader.CopyTo(abtPacket, 0);
            abtBody.CopyTo(abtPacket, abtHeader.Length);
            stream.Write(abtPacket, 0, abtPacket.Length);
        }

        /// <summary>
        /// Copies the source's fields into the target's fields of the same name and type.
        /// </summary>
        static object Fill(object target, object source)
        {
            foreach (FieldInfo field in target.GetType().GetFields())
            {
                FieldInfo sourceField = source.GetType().GetField(field.Name);
                if (sourceField != null && sourceField.FieldType == field.FieldType)
                    field.SetValue(target, sourceField.GetValue(source));
            }
            return target;
        }

        static byte[] ToBytes(object structure)
        {
            byte[] abtBuffer = new byte[Marshal.SizeOf(structure)];
            IntPtr pBuffer = Marshal.AllocHGlobal(abtBuffer.Length);
            Marshal.StructureToPtr(structure, pBuffer, false);
            Marshal.Copy(pBuffer, abtBuffer, 0, abtBuffer.Length);
            Marshal.FreeHGlobal(pBuffer);
            return abtBuffer;
        }

        /// <summary>
        /// VmgGateway port [sslPort]
        /// </summary>
        static void Main(string[] args)
        {
            int nPort = args.Length > 0 ? int.Parse(args[0]) : 0;
            int nSslPort = args.Length > 1 ? int.Parse(args[1]) : -1;
            VmgGateway gateway = new VmgGateway(nPort, nSslPort);
            gateway.Start();
            if (nSslPort >= 0)
                Console.WriteLine("[VmgGateway] listening on 127.0.0.1:{0}, SSL on {1}", gateway.Port, gateway.SslPort);
            else
                Console.WriteLine("[VmgGateway] listening on 127.0.0.1:{0}", gateway.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
