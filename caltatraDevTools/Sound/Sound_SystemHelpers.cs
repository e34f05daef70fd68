/*
 * Declares a P/Invoke binding to the Windows User32 MessageBeep function, which takes a beep type
 * and returns whether the call succeeded.
 */
using System.Runtime.InteropServices;

namespace caltatra.DevTools.Sound
{
    /// <summary>
    /// https://msdn.microsoft.com/en-us/library/z1bh49sh(v=vs.90).aspx
    /// </summary>
    internal static class PC_Func
    {
        #region MessageBeep Function (User32)
        [DllImport("User32.dll", SetLastError = true)]
        public static extern bool MessageBeep(BeepFunction.MessageBeepType type);
        #endregion
    }
}
