using System.ComponentModel;
using System.Runtime.InteropServices;

namespace FBWF_Class.SJJEMS
{
    /// <summary>
    /// Calls of the Windows Embedded File-Based Write Filter library (fbwflib.dll).
    /// </summary>
    public static class FBWFAPI
    {
        [DllImport("fbwflib.dll")]
        private static extern uint FbwfIsFilterEnabled(out uint currentSession, out uint nextSession);

        [DllImport("fbwflib.dll", CharSet = CharSet.Unicode)]
        private static extern uint FbwfIsVolumeProtected(string volume, out uint currentSession, out uint nextSession);

        /// <summary>
        /// Two characters, the protection of the current session then the one after the next
        /// reboot, '1' protected and '0' not: "00", "01", "10" or "11". With a volume (e.g. "C:")
        /// the protection of that volume, else whether the filter is enabled. Throws when the
        /// filter library fails.
        /// </summary>
        public static string FBWFStatus(string volume = null)
        {
            uint currentSession, nextSession;
            uint result = (volume == null)
                ? FbwfIsFilterEnabled(out currentSession, out nextSession)
                : FbwfIsVolumeProtected(volume, out currentSession, out nextSession);
            if (result != 0)
            {
                throw new Win32Exception((int)result);
            }
            return (currentSession != 0 ? "1" : "0") + (nextSession != 0 ? "1" : "0");
        }
    }
}
