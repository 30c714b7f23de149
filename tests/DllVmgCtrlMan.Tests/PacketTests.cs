/*
 * Checks how the manager splits its incoming TCP byte stream into packets, using a loopback
 * listener in place of the gateway. xUnit builds a new instance for each test, so each test gets
 * its own listener, manager and connection. The constructor sends a login through the manager,
 * accepts its connection, reads and checks the login request, and keeps a matching reply as bytes.
 * Each test then writes those bytes in a different way and watches what the manager passes to the
 * host.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using CommonLib;
using CommonLib.Channels;
using CommonLib.Network;
using CommonLib.NetworkSVM;
using Xunit;

namespace DllVmgCtrlMan.Tests
{
    /// <summary>
    /// Packet assembly, against a gateway whose bytes the test writes itself.
    /// </summary>
    public class PacketTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS pick a free port; the constructor reads the actual port back from
        /// LocalEndpoint.
        /// </summary>
        TcpListener m_Listener = new TcpListener(IPAddress.Loopback, 0);
        NetworkStream m_Stream;
        TestInput m_Input = TestInput.Attach();
        RequestObj m_Login;
        byte[] m_abtLoginReply;

        public PacketTests()
        {
            m_Listener.Start();
            Vmg vmg = TestInput.NewVmg(((IPEndPoint)m_Listener.LocalEndpoint).Port);
            m_Login = m_Input.NewRequest(REQ_TYPE.ADD_OBJECT, SUB_REQ_TYPE.SYSTEM_LOGIN_INCOMING, vmg);
            m_Input.Request(m_Login);

            TcpClient client = m_Listener.AcceptTcpClient();
            m_Stream = client.GetStream();
            // With a 5 s read timeout, a missing request fails the test instead of blocking
            // forever.
            m_Stream.ReadTimeout = 5000;
            byte[] abtHeader = new byte[Marshal.SizeOf(typeof(SC_HEADER_PACKET))];
            m_Stream.ReadExactly(abtHeader);
            SC_HEADER_PACKET header = SC_HEADER_PACKET.Read_BytesToHeader(abtHeader);
            // The request body is read and discarded so the stream is left at the end of the login
            // packet.
            m_Stream.ReadExactly(new byte[header.nBodySize]);
            Assert.Equal(REQ_TYPE.WebsvrLogIn, (REQ_TYPE)header.nCommand);
            Assert.Equal(m_Login.m_nSeqID, header.nSeqID);

            SC_SVM_LOGIN_PACKET body = new SC_SVM_LOGIN_PACKET();
            body.m_Uuid = vmg.Uuid;
            // The request header is reused so the reply carries the same command and sequence id;
            // only the body size changes to fit the reply struct.
            header.nBodySize = Marshal.SizeOf(body);
            m_abtLoginReply = SC_HEADER_PACKET.Binary_StructuresToBytes(header, body);
        }

        public void Dispose()
        {
            m_Listener.Stop();
        }

        [Fact]
        public void PacketSplitAcrossReadsIsHandedOnWhole()
        {
            int nHeaderSize = Marshal.SizeOf(typeof(SC_HEADER_PACKET));
            // The writes stop at 10 + nHeaderSize bytes, so the body is still incomplete; the
            // sleeps give the manager time to act on each partial read.
            m_Stream.Write(m_abtLoginReply, 0, 10);
            Thread.Sleep(200);
            m_Stream.Write(m_abtLoginReply, 10, nHeaderSize);
            Thread.Sleep(200);
            Assert.False(m_Input.Replied(m_Login));

            m_Stream.Write(m_abtLoginReply, 10 + nHeaderSize, m_abtLoginReply.Length - 10 - nHeaderSize);
            Assert.True(m_Input.WaitReply(m_Login));
        }

        [Fact]
        public void TwoPacketsInOneReadAreBothHandedOn()
        {
            // The login reply's header is parsed again and changed into a NOTIFY for
            // WallModeChanged, so both packets share all other header fields.
            SC_HEADER_PACKET header = SC_HEADER_PACKET.Read_BytesToHeader(m_abtLoginReply);
            header.nBodyType = CS_PACKET_TYPE.NOTIFY;
            header.nCommand = (uint)EVENT_TYPE.WallModeChanged;
            SC_VMG_WALLMODE_PACKET body = new SC_VMG_WALLMODE_PACKET();
            body.m_WallMode = 7;
            header.nBodySize = Marshal.SizeOf(body);
            byte[] abtNotify = SC_HEADER_PACKET.Binary_StructuresToBytes(header, body);

            byte[] abtBoth = new byte[m_abtLoginReply.Length + abtNotify.Length];
            m_abtLoginReply.CopyTo(abtBoth, 0);
            abtNotify.CopyTo(abtBoth, m_abtLoginReply.Length);
            // Both packets go out in a single write, so the manager can receive them in one read
            // and must split them.
            m_Stream.Write(abtBoth, 0, abtBoth.Length);

            Assert.True(m_Input.WaitReply(m_Login));
            EventObj evt = m_Input.WaitEvent(EVENT_TYPE.WallModeChanged);
            Assert.Equal(7, ((CommonLib.SVM.WallInfo)evt.m_lstData[0]).m_nWallMode);
        }

        [Fact]
        public void BadDelimiterClosesTheConnection()
        {
            // The first header byte is overwritten before sending.
            m_abtLoginReply[0] = (byte)'X';
            m_Stream.Write(m_abtLoginReply, 0, m_abtLoginReply.Length);

            // A read that returns 0 bytes means the manager has closed its end of the connection.
            Assert.Equal(0, m_Stream.Read(new byte[1], 0, 1));
            Assert.False(m_Input.Replied(m_Login));
        }
    }
}
