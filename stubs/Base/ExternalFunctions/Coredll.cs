// Stands in for the client framework library Base: the device (coredll) calls, done as far as a desktop can.
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace Base.ExternalFunctions
{
    /// <summary>
    /// The handheld's native calls. On a desktop no native call is made: a window is found among
    /// this machine's processes, the key hook and the idle timer have nothing to do, and the clock
    /// is not set (that needs rights a terminal client doesn't have here).
    /// </summary>
    public static class Coredll
    {
        /// <summary>Handle of another process's main window with this title, 0 if none.</summary>
        public static int FindWindow(string className, string windowName)
        {
            int own = Process.GetCurrentProcess().Id;
            foreach (Process p in Process.GetProcesses())
            {
                try
                {
                    if (p.Id != own && p.MainWindowTitle == windowName)
                        return p.MainWindowHandle.ToInt32();
                }
                catch (InvalidOperationException) { }
                catch (NotSupportedException) { }
            }
            return 0;
        }

        /// <summary>Grabbing all keys is a device feature; the desktop keeps its keys and answers false.</summary>
        public static bool AllKeys(bool enable)
        {
            return false;
        }

        public static void SystemIdleTimerReset()
        {
        }

        /// <summary>Records the wanted time; the desktop clock is left as the system keeps it.</summary>
        public static void SetSystemDateTime(DateTime time)
        {
            Auditlog.AddToAuditlog("SetSystemDateTime " + time.ToString("yyyy-MM-dd HH:mm:ss.fff") + " (not set on this machine)");
        }
    }
}
