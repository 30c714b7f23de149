// Replacement for CommonLib.SVM, the larger program's video-wall data objects: the fields that
// DllVmgCtrlMan reads and writes.
using System;
using System.Collections.Generic;

namespace CommonLib.SVM
{
    public enum MONITOR_ITEM_TYPE : uint
    {
        NONE,
    }

    public class LogInMedia
    {
        public Guid Uuid = Guid.Empty;
        public bool m_bUseSSL = false;
        public ushort m_nSSLPort = 0;
        public string m_strHostName = "";
    }

    public class WallInfo
    {
        public Guid m_WallUuid = Guid.Empty;
        public Guid m_WallItemUuid = Guid.Empty;
        public int m_nWallMode = 0;
    }

    public class WallInfoEx
    {
        public Guid m_WallUuid = Guid.Empty;
        public Guid m_WallLayoutUuid = Guid.Empty;
        public string strWallPattern = "";
        public Guid[] m_nMonitorLayoutUUID = null;
    }

    public class WallInfoEx2 : WallInfoEx
    {
        public List<MonitorLayoutInfoEx> m_lstMonitorLayoutInfoEx = new List<MonitorLayoutInfoEx>();
    }

    public class MonitorLayoutInfo
    {
        public int m_nMonitorIndex = 0;
        public Guid m_nMonitorItemUUID = Guid.Empty;
        public MONITOR_ITEM_TYPE m_nMonitorItemType = MONITOR_ITEM_TYPE.NONE;
    }

    public class MonitorLayoutInfoEx
    {
        public int m_nMonitorIndex = 0;
        public MONITOR_ITEM_TYPE m_nMonitorItemType = MONITOR_ITEM_TYPE.NONE;
        public Guid m_nMonitorLayoutUUID = Guid.Empty;
        public string m_strMonitorName = "";
        public Guid m_nWallLayoutUUID = Guid.Empty;
        public int m_nPattern = 0;
        public Guid[] m_arrCamUUID = null;
        public bool m_bChanged = false;

        public MonitorLayoutInfoEx()
        {
        }

        public MonitorLayoutInfoEx(int nMonitorIndex, MONITOR_ITEM_TYPE nMonitorItemType, Guid nMonitorLayoutUUID, string strMonitorName,
                                   Guid nWallLayoutUUID, int nPattern, Guid[] arrCamUUID, bool bChanged)
        {
            m_nMonitorIndex = nMonitorIndex;
            m_nMonitorItemType = nMonitorItemType;
            m_nMonitorLayoutUUID = nMonitorLayoutUUID;
            m_strMonitorName = strMonitorName;
            m_nWallLayoutUUID = nWallLayoutUUID;
            m_nPattern = nPattern;
            m_arrCamUUID = arrCamUUID;
            m_bChanged = bChanged;
        }

        public MonitorLayoutInfoEx Copy()
        {
            return new MonitorLayoutInfoEx(m_nMonitorIndex, m_nMonitorItemType, m_nMonitorLayoutUUID, m_strMonitorName,
                                           m_nWallLayoutUUID, m_nPattern, m_arrCamUUID == null ? null : (Guid[])m_arrCamUUID.Clone(), m_bChanged);
        }
    }

    public class VmgMonitorLayoutInfo
    {
        public Guid m_WallUuid = Guid.Empty;
        public Guid m_WallLayoutUuid = Guid.Empty;
        public MonitorLayoutInfo m_MonitorLayoutInfo = new MonitorLayoutInfo();
    }

    public class VmgMonitorLayoutInfoEx
    {
        public Guid m_WallUuid = Guid.Empty;
        public Guid m_WallLayoutUuid = Guid.Empty;
        public MonitorLayoutInfoEx m_MonitorLayoutInfoEx = new MonitorLayoutInfoEx();
    }

    public class VmgPattern
    {
        public Guid m_WallUuid = Guid.Empty;
        public Guid m_WallLayoutUuid = Guid.Empty;
        public int m_nWallMonitorIndex = 0;
        public int m_nLayoutPattern = 0;
    }

    public class CameraItem
    {
        public int m_nMonitorIndex = 0;
        public int m_nTileIndex = 0;
        public Guid m_DeviceUuid = Guid.Empty;
        public Guid m_CameraUuid = Guid.Empty;
        public int m_nPlaybackMediaID = 0;
    }

    public class VmgCameraItem
    {
        public Guid m_WallUuid = Guid.Empty;
        public Guid m_WallLayoutUuid = Guid.Empty;
        public Guid m_MonitorLayoutUuid = Guid.Empty;
        public CameraItem m_CameraItem = new CameraItem();
    }

    public class VmdOption
    {
        public Guid m_nVmdUUID = Guid.Empty;
        public int m_nIFrameCount = 0;
        public int m_nLowResolutionCount = 0;
        public int m_nVmdMonitorCount = 0;
        public int m_nGisMonitorIndex = 0;
    }

    public class VmgMonitorOsdInfo
    {
        public int m_nUID = 0;
        public Guid m_WallUuid = Guid.Empty;
        public int m_nVmgMonitorIndex = 0;
        public string strWallOsdFlag = "";
        public int m_nOsdIconSize = 0;
        public int m_nOsdTextSize = 0;
        public int m_nMapTileSize = 0;
    }

    public static class VmgRequest
    {
        /// <summary>
        /// Takes a wall pattern into the wall info; false for an empty pattern. The callers show
        /// no more of the pattern's format than that it is a string.
        /// </summary>
        public static bool Parse_wallPattern(ref WallInfoEx WallInfo, string strPattern)
        {
            if (string.IsNullOrEmpty(strPattern))
                return false;

            WallInfo.strWallPattern = strPattern;
            return true;
        }
    }
}
