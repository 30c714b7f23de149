// Replacement for CommonLib.Channels, the larger program's channel objects: the gateways, walls
// and decoder servers a host hands to its managers.
using System;
using System.Collections.Generic;

namespace CommonLib.Channels
{
    public enum CHANNEL_TYPE
    {
        VMG,
        VIDEOWALL,
        DECODERSERVER,
    }

    public enum ADDRESS_TYPE
    {
        REMOTE,
    }

    public class BaseObj
    {
        public Guid Uuid = Guid.NewGuid();
    }

    public class BaseConfig : BaseObj
    {
    }

    /// <summary>
    /// A channel: its type and the uuid of the channel it stands under.
    /// </summary>
    public class BaseUnit : BaseObj
    {
        public CHANNEL_TYPE m_nChannelType;
        public Guid m_ParentUuid = Guid.Empty;

        public BaseUnit(CHANNEL_TYPE nChannelType)
        {
            m_nChannelType = nChannelType;
        }
    }

    public class NetInfo
    {
        Dictionary<ADDRESS_TYPE, string> m_dicAddress = new Dictionary<ADDRESS_TYPE, string>();
        Dictionary<ADDRESS_TYPE, ushort> m_dicPort = new Dictionary<ADDRESS_TYPE, ushort>();

        public void SetAddress(ADDRESS_TYPE nType, string strAddress, ushort nPort)
        {
            m_dicAddress[nType] = strAddress;
            m_dicPort[nType] = nPort;
        }

        public string GetAddress(ADDRESS_TYPE nType)
        {
            string strAddress;
            return m_dicAddress.TryGetValue(nType, out strAddress) ? strAddress : "";
        }

        public ushort GetPort(ADDRESS_TYPE nType)
        {
            ushort nPort;
            return m_dicPort.TryGetValue(nType, out nPort) ? nPort : (ushort)0;
        }
    }

    public class Vmg : BaseUnit
    {
        public NetInfo NetInfo = new NetInfo();

        public Vmg() : base(CHANNEL_TYPE.VMG)
        {
        }
    }

    public class VideoWall : BaseUnit
    {
        public VideoWall() : base(CHANNEL_TYPE.VIDEOWALL)
        {
        }
    }

    public class DecoderServer : BaseUnit
    {
        public DecoderServer() : base(CHANNEL_TYPE.DECODERSERVER)
        {
        }
    }
}
