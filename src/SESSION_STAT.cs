/*
 * Defines five named session states, numbered 0 to 4 in declaration order.
 */
namespace DllVmgCtrlMan
{
    /// <summary>
    /// 세션 상태
    /// </summary>
    internal enum SESSION_STAT
    {
        STAT_INIT,
        STAT_CONNECTING,
        STAT_CONNECTED,
        STAT_DISCONNECTING,
        STAT_DISCONNECTED,
    }
}
