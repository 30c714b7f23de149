// Replacement for CommonLib, the larger program's common library: the request and event objects
// and the command names that DllVmgCtrlMan uses.
using System;
using System.Collections.Generic;

namespace CommonLib
{
    public static class Result
    {
        public const int OK = 0;
    }

    public enum RES_CODE
    {
        OK,
        ERR_NO_OBJECT,
    }

    /// <summary>
    /// Request commands. The manager speaks the host's names, the session the gateway's; one
    /// command under both names is one value.
    /// </summary>
    public enum REQ_TYPE : uint
    {
        SERVICE_START,
        SERVICE_STOP,
        ADD_OBJECT,
        INSERT_OBJECT,
        DELETE_OBJECT,
        UPDATE_OBJECT,
        VMG_LOCK,
        VMG_UNLOCK,

        // 게이트웨이 명령
        WebsvrLogIn,
        ImportSvm,
        RefreshMonitor,
        RefreshWall,
        RefreshWallLayout,
        ChangeMonitorImage,
        MonitorLayoutEventClear,
        ChangeCamera,
        TileEventClear,
        ChangePlayback,
        ChangeVmdOption,
        ShowOsd,
        ChangeWallMode,
        SnapSvm,
        GetDeviceStatus,
        HeartbeatPolling,

        // 호스트 명령
        VMG_LOGIN = WebsvrLogIn,
        VMG_GETMONITORINFO = ImportSvm,
        VMG_GETCAMERA_LIST = RefreshMonitor,
        VMG_SETCAMERA_LIST = RefreshWall,
        VMG_GETCAMERA_LIST_EX = RefreshWallLayout,
        VMG_GETMONITOR_LAYOUT = ChangeMonitorImage,
        VMG_SETMONITOR_LAYOUT = MonitorLayoutEventClear,
        VMG_SET_MON_PLAY = ChangeCamera,
        VMG_SET_MON_STOP = TileEventClear,
        VMG_SET_MON_PLAY_EX = ChangePlayback,
        VMG_VIDEO_CHANGE = ChangeVmdOption,
        VMG_SET_USER_DEF_TEXT = ShowOsd,
        VMG_SET_WALL_MODE = ChangeWallMode,
    }

    public enum SUB_REQ_TYPE : uint
    {
        SYSTEM_LOGIN_INCOMING,
        SYSTEM_LOGIN_OUTGOING,

        // 게이트웨이 명령
        ImportMonitor,
        ImportWallLayout,
        ImportWall,
        WallInfo,
        MonitorLayoutUpdateEx,
        MonitorLayoutUpdateEx2,
        MonitorImageUpdate,
        MonitorLayoutUpdate,
        ChangePattern,
        MonitorEventClear,
        TileSnap,
        CaptureListener,
        SnapMonitor,
        SnapWallLayout,
        SnapWall,
        VMG_SET_WALL_MODE_WALL,

        // 호스트 명령
        VMG_GET_DYNAMICMON_INFO = ImportMonitor,
        VMG_GET_WALLINFO = ImportWallLayout,
        VMG_GET_WALLINFO_INST = ImportWall,
        VMG_GETCAMERA_LIST_WALL = WallInfo,
        VMG_GETCAMERA_LIST_WALLEX = MonitorLayoutUpdateEx,
        VMG_GETCAMERA_LIST_WALLEX2 = MonitorLayoutUpdateEx2,
        VMG_GETMONITOR_LAYOUT_WALL = MonitorImageUpdate,
        VMG_GETMONITOR_LAYOUT_WALLEX = MonitorLayoutUpdate,
        VMG_GETMONITOR_LAYOUT_INST = ChangePattern,
    }

    public enum EVENT_TYPE : uint
    {
        CLIENTINTERFACE,
        TileEventClear,
        WallModeChanged,
        CaptureEventNotify,
    }

    public enum SUB_EVENT_TYPE : uint
    {
        CLINET_INTERFACE_DOWN,
    }

    /// <summary>
    /// A request of the host and, once answered, its reply. The host numbers its requests.
    /// </summary>
    public class RequestObj
    {
        public REQ_TYPE m_nCommand;
        public SUB_REQ_TYPE m_nSubCommand;
        public uint m_nSeqID = 0;
        public uint m_nSessID = 0;
        public RES_CODE m_nResCode = RES_CODE.OK;
        public List<object> m_lstData = new List<object>();

        public RequestObj(REQ_TYPE nCommand)
        {
            m_nCommand = nCommand;
        }
    }

    public class EventObj
    {
        public EVENT_TYPE m_nCommand;
        public SUB_EVENT_TYPE m_nSubCommand;
        public Guid m_Uuid = Guid.Empty;
        public List<object> m_lstData = new List<object>();

        public EventObj(EVENT_TYPE nCommand)
        {
            m_nCommand = nCommand;
        }

        public EventObj(EVENT_TYPE nCommand, SUB_EVENT_TYPE nSubCommand)
        {
            m_nCommand = nCommand;
            m_nSubCommand = nSubCommand;
        }
    }

    public static class Win32API
    {
        /// <summary>
        /// Milliseconds since the system started, wrapping at 32 bits as Windows' does.
        /// </summary>
        public static uint GetTickCount()
        {
            return (uint)Environment.TickCount;
        }
    }
}
