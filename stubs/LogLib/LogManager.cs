// Replacement for LogLib, the larger program's logging library: only what DllVmgCtrlMan calls.
using System.Diagnostics;

namespace LogLib
{
    public static class LogManager
    {
        /// <summary>
        /// Writes one trace line: the level, the sender's type and the text.
        /// </summary>
        public static void OutputDebugString(int nLevel, object sender, string strText)
        {
            Trace.WriteLine(string.Format("[{0}] {1} {2}", nLevel, sender == null ? "" : sender.GetType().Name, strText));
        }
    }
}
