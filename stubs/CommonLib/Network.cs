// Replacement for CommonLib.Network, the larger program's packet header: the gateway's wire format.
// A packet is a header and a body, each a sequential, byte-packed structure.
using System;
using System.Runtime.InteropServices;

namespace CommonLib.Network
{
    public enum CS_PACKET_TYPE
    {
        REQUEST,
        NOTIFY,
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SC_HEADER_PACKET
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] delimeter;                    // "SVM\0"
        public int nBodySize;
        public CS_PACKET_TYPE nBodyType;
        public uint nCommand;
        public uint nSubCommand;
        public uint nSeqID;
        public uint nSessID;

        /// <summary>
        /// Fills the header for a body of the given size; the command, sub-command and sequence id
        /// come from the request.
        /// </summary>
        public void SetHeader(uint _nSessID, CS_PACKET_TYPE _nBodyType, RequestObj ReqObj, int _nBodySize)
        {
            delimeter = new byte[] { (byte)'S', (byte)'V', (byte)'M', 0 };
            nBodySize = _nBodySize;
            nBodyType = _nBodyType;
            nCommand = (uint)ReqObj.m_nCommand;
            nSubCommand = (uint)ReqObj.m_nSubCommand;
            nSeqID = ReqObj.m_nSeqID;
            nSessID = _nSessID;
        }

        public static SC_HEADER_PACKET Read_BytesToHeader(byte[] abtBuffer)
        {
            return Read_BytesToStructure<SC_HEADER_PACKET>(abtBuffer, 0);
        }

        public static T Read_BytesToStructure<T>(byte[] abtBuffer, int nOffset) where T : struct
        {
            int nSize = Marshal.SizeOf(typeof(T));
            IntPtr pBuffer = Marshal.AllocHGlobal(nSize);
            try
            {
                Marshal.Copy(abtBuffer, nOffset, pBuffer, nSize);
                return Marshal.PtrToStructure<T>(pBuffer);
            }
            finally
            {
                Marshal.FreeHGlobal(pBuffer);
            }
        }

        /// <summary>
        /// The header's bytes followed by the body's.
        /// </summary>
        public static byte[] Binary_StructuresToBytes(SC_HEADER_PACKET Header, object Body)
        {
            int nHeaderSize = Marshal.SizeOf(typeof(SC_HEADER_PACKET));
            int nBodySize = Marshal.SizeOf(Body);
            byte[] abtBuffer = new byte[nHeaderSize + nBodySize];
            IntPtr pBuffer = Marshal.AllocHGlobal(abtBuffer.Length);
            try
            {
                Marshal.StructureToPtr(Header, pBuffer, false);
                Marshal.StructureToPtr(Body, pBuffer + nHeaderSize, false);
                Marshal.Copy(pBuffer, abtBuffer, 0, abtBuffer.Length);
            }
            finally
            {
                Marshal.FreeHGlobal(pBuffer);
            }
            return abtBuffer;
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CS_HEART_BEAT_PACKET
    {
        public uint nTime;
        public int nHeartbeatType;
    }
}
