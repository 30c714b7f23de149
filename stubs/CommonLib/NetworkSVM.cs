// Replacement for CommonLib.NetworkSVM, the larger program's gateway packet bodies: each a
// sequential, byte-packed structure with the fields DllVmgCtrlMan uses. Guids are 16 bytes, strings
// fixed UTF-16 fields, arrays of the sizes the callers allocate (64 camera uuids, 128 monitor
// layouts).
using System;
using System.Runtime.InteropServices;
using CommonLib.SVM;

namespace CommonLib.NetworkSVM
{
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct SC_SVM_LOGIN_PACKET
    {
        public Guid m_Uuid;
        [MarshalAs(UnmanagedType.U1)]
        public bool m_bUseSSL;
        public ushort m_nSSLPort;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string m_strHostName;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct structMonitorLayoutInfoEx
    {
        public int m_nMonitorIndex;
        public MONITOR_ITEM_TYPE m_nMonitorItemType;
        public Guid m_nMonitorLayoutUUID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string m_strMonitorName;
        public Guid m_nWallLayoutUUID;
        public int m_nPattern;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public Guid[] m_arrCamUUID;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SC_VMG_MONITORLAYOUT_PACKET
    {
        public Guid m_WallUuid;
        public Guid m_WallLayoutUuid;
        public int m_nWMIndex;
        public Guid m_MonitorItemUuid;
        public uint m_nMonitorItemType;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SC_VMG_MONITORLAYOUT_EX_PACKET
    {
        public Guid m_WallUuid;
        public Guid m_WallLayoutUuid;
        public int m_nWMIndex;
        public int m_nVmdMonitorIndex;
        public Guid m_MonitorItemUuid;
        public int m_nPattern;
        public int m_nScreenMode;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
        public Guid[] m_CamUuid;
        public uint m_nMonitorItemType;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct SC_VMG_WALLLAYOUT_INFO_EX_PACKET
    {
        public Guid m_WallUuid;
        public Guid m_WallLayoutUuid;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string m_strWallPattern;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct SC_VMG_WALL_INFO_EX_PACKET
    {
        public Guid m_WallUuid;
        public Guid m_WallLayoutUuid;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string m_strWallPattern;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public structMonitorLayoutInfoEx[] m_listML;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SC_VMG_WALLLAYOUT_PACKET
    {
        public Guid m_WallUuid;
        public Guid m_WallItemUuid;
        public int m_WallMode;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct SC_VMG_WALLLAYOUT_EX_PACKET
    {
        public Guid m_WallUuid;
        public Guid m_WallLayoutUuid;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string strWallPattern;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public Guid[] m_MonitorLayoutUuid;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct SC_VMG_WALLLAYOUT_EX2_PACKET
    {
        public Guid m_WallUuid;
        public Guid m_WallLayoutUuid;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string strWallPattern;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)]
        public structMonitorLayoutInfoEx[] m_MonitorLayoutInfoEx;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SC_SET_PATTERN_PACKET
    {
        public Guid m_WallUuid;
        public Guid m_WallLayoutUuid;
        public int m_nWMIndex;
        public int m_nLayoutPattern;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SC_SHOW_CAMERA_PACKET
    {
        public Guid m_WallUuid;
        public Guid m_WallLayoutUuid;
        public int m_nWMIndex;
        public Guid m_MonitorLayoutUuid;
        public int m_nTileIndex;
        public Guid m_DeviceUuid;
        public Guid m_CameraUuid;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SC_VMG_TILE_SNAP_PACKET
    {
        public Guid m_WallUuid;
        public Guid m_WallLayoutUuid;
        public int m_nWMIndex;
        public Guid m_MonitorLayoutUuid;
        public int m_nTileIndex;
        public Guid m_DeviceUuid;
        public Guid m_CameraUuid;
        public int m_nPlaybackMediaID;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SC_VMG_TILE_SNAP_EX_PACKET
    {
        public Guid m_WallUuid;
        public Guid m_WallLayoutUuid;
        public int m_nWMIndex;
        public Guid m_MonitorLayoutUuid;
        public int m_nTileIndex;
        public Guid m_DeviceUuid;
        public Guid m_CameraUuid;
        public int m_nPlaybackMediaID;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SC_PLAYBACK_CAMERA_PACKET
    {
        public Guid m_WallUuid;
        public int m_nWMIndex;
        public int m_nTileIndex;
        public Guid m_DeviceUuid;
        public Guid m_CameraUuid;
        public int m_nPlaybackMediaID;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SC_VMG_CHANGE_PLAYBACK_RESULT_PACKET
    {
        public Guid m_WallUuid;
        public Guid m_WallLayoutUuid;
        public int m_nWMIndex;
        public Guid m_MonitorLayoutUuid;
        public int m_nTileIndex;
        public Guid m_DeviceUuid;
        public Guid m_CameraUuid;
        public int m_nPlaybackMediaID;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SC_VMG_WALLMODE_PACKET
    {
        public Guid m_WallUuid;
        public Guid m_WallItemUuid;
        public int m_WallMode;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SC_VMD_OPTION_PACKET
    {
        public Guid VmdUuid;
        public int nIFrame;
        public int nResolution;
        public int nVmdMCount;
        public int nGisMonitorIndex;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
    public struct SC_VMG_CONFIG_OSD_PACKET
    {
        public int m_nUID;
        public Guid m_WallUuid;
        public int m_nWMIndex;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string m_strWallOsdFlags;
        public int m_nOsdIconSize;
        public int m_nOsdTextSize;
        public int m_nMapTileSize;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SC_VMG_DEVICE_STATUS_PACKET
    {
        public int m_nLength;
    }
}
