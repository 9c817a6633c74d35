/*
 * Reads uptime and boot time on Windows and starts a forced local restart or shutdown. Uptime is
 * the GetTickCount64 count of milliseconds since startup, and boot time is derived from the local
 * clock; the getters refresh on every read. Reboot and Shutdown run the same sequence: call the
 * administrator check, open the process token, look up the shutdown privilege's LUID, enable it on
 * the token, and call InitiateSystemShutdownEx. Once the token is open, its handle is closed on
 * every path, and each failing step throws UnauthorizedAccessException.
 */
using RENSAREN.Platform.Operations.Common;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace RENSAREN.Platform.Operations.SysRunState
{
    internal class WindowsSysRunStateDetails : IOperatingSystemSysRunStateInformation
    {

        /// <summary>
        /// Mirrors the Win32 LUID layout, so LookupPrivilegeValue can write into it directly.
        /// </summary>
        private struct LUID
        {
            public int LowPart;
            public int HighPart;
        }

        private struct LUID_AND_ATTRIBUTES
        {
            public LUID Luid;
            public int Attributes;
        }

        /// <summary>
        /// Holds a single privilege entry inline, matching a TOKEN_PRIVILEGES with one element, so
        /// PrivilegeCount must stay 1.
        /// </summary>
        private struct TOKEN_PRIVILEGES
        {
            public int PrivilegeCount;
            public LUID_AND_ATTRIBUTES Privileges;
        }

        /// <summary>
        /// Last values written by Refresh; both getters overwrite them before returning.
        /// </summary>
        private TimeSpan uptime;
        private DateTime bootTime;

        private const string SeShutdownName = "SeShutdownPrivilege";
        private const int SePrivilegeEnabled = 0x00000002;
        /// <summary>
        /// Access rights requested from OpenProcessToken: adjust rights to enable the privilege,
        /// plus query rights.
        /// </summary>
        private const int TokenAdjustPrivileges = 0x0020;
        private const int TokenQuery = 0x0008;

        [DllImport("kernel32.dll")]
        private static extern ulong GetTickCount64();

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr ProcessHandle, int DesiredAccess, out IntPtr TokenHandle);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool LookupPrivilegeValue(string lpSystemName, string lpName, out LUID lpLuid);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr TokenHandle, bool DisableAllPrivileges, ref TOKEN_PRIVILEGES NewState, int BufferLength, IntPtr PreviousState, IntPtr ReturnLength);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern bool InitiateSystemShutdownEx(string lpMachineName, string lpMessage, uint dwTimeout, bool bForceAppsClosed, bool bRebootAfterShutdown, uint dwReason);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        public void Refresh()
        {
            ulong tickCount = GetTickCount64();
            // For example, a count of 90,000,000 ms gives an uptime of 1 day 1 hour. The 64-bit
            // count does not wrap the way the 32-bit tick counter does.
            uptime = TimeSpan.FromMilliseconds(tickCount);
            // Boot time is in local time, and it can shift slightly between reads because each
            // read uses the current clock.
            bootTime = DateTime.Now - uptime;
        }

        public void Reboot()
        {
            string? machineName = null; // Local machine

            // Called with the message for the non-elevated case before any token is opened.
            PrivilegeChecker.AssertAdministratorPrivileges("Rebooting the system requires elevated privileges. Please run the application as an administrator user with elevated privileges.");

            // Get token for current process
            if (!OpenProcessToken(Process.GetCurrentProcess().Handle, TokenAdjustPrivileges | TokenQuery, out nint token))
            {
                // The token is opened before the try block, so a failure here leaves no handle to
                // close.
                throw new UnauthorizedAccessException("OpenProcessToken failed.");
            }

            try
            {
                // Lookup privilege LUID
                if (!LookupPrivilegeValue(null, SeShutdownName, out LUID shutdownLuid))
                {
                    // A null system name looks the privilege up on the local system.
                    throw new UnauthorizedAccessException($"LookupPrivilegeValue failed.");
                }

                // Prepare privilege structure
                TOKEN_PRIVILEGES tp = new()
                {
                    PrivilegeCount = 1,
                    Privileges = new LUID_AND_ATTRIBUTES
                    {
                        Luid = shutdownLuid,
                        Attributes = SePrivilegeEnabled
                    }
                };

                // Enable privilege
                if (!AdjustTokenPrivileges(token, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero))
                {
                    // A zero length and null pointers mean the token's earlier privilege state is
                    // not returned.
                    throw new UnauthorizedAccessException("AdjustTokenPrivileges failed.");
                }

                // Reboot: timeout=10s, force=true, reboot=true, reason code 4
                if (!InitiateSystemShutdownEx(machineName, "Rebooting...", 10, true, true, 0x00000004))
                {
                    // The error number comes from Marshal.GetLastWin32Error, which reads the code
                    // saved because the import sets SetLastError.
                    throw new UnauthorizedAccessException("InitiateSystemShutdownEx failed. Error: " + Marshal.GetLastWin32Error());
                }
            }
            finally
            {
                // Always close handle
                CloseHandle(token);
            }
        }

        /// <summary>
        /// Same steps as Reboot. Only the message text and the false reboot-after-shutdown flag
        /// differ, so the system shuts down instead of restarting.
        /// </summary>
        public void Shutdown()
        {
            string? machineName = null; // Local machine

            PrivilegeChecker.AssertAdministratorPrivileges("Shutting down the system requires elevated privileges. Please run the application as an administrator user with elevated privileges.");

            // Get token for current process
            if (!OpenProcessToken(Process.GetCurrentProcess().Handle, TokenAdjustPrivileges | TokenQuery, out nint token))
            {
                throw new UnauthorizedAccessException("OpenProcessToken failed.");
            }

            try
            {
                // Lookup privilege LUID
                if (!LookupPrivilegeValue(null, SeShutdownName, out LUID shutdownLuid))
                {
                    throw new UnauthorizedAccessException($"LookupPrivilegeValue failed.");
                }

                // Prepare privilege structure
                TOKEN_PRIVILEGES tp = new()
                {
                    PrivilegeCount = 1,
                    Privileges = new LUID_AND_ATTRIBUTES
                    {
                        Luid = shutdownLuid,
                        Attributes = SePrivilegeEnabled
                    }
                };

                // Enable privilege
                if (!AdjustTokenPrivileges(token, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero))
                {
                    throw new UnauthorizedAccessException("AdjustTokenPrivileges failed.");
                }

                // Shutdown: timeout=10s, force=true, reboot=false, reason code 4
                if (!InitiateSystemShutdownEx(machineName, "Shutting down...", 10, true, false, 0x00000004))
                {
                    throw new UnauthorizedAccessException("InitiateSystemShutdownEx failed. Error: " + Marshal.GetLastWin32Error());
                }
            }
            finally
            {
                // Always close handle
                CloseHandle(token);
            }
        }

        /// <summary>
        /// Each read calls Refresh, so reading Uptime and then BootTime uses two separate tick
        /// counts.
        /// </summary>
        public TimeSpan Uptime
        {
            get
            {
                Refresh();
                return uptime;
            }
        }
        public DateTime BootTime
        {
            get
            {
                Refresh();
                return bootTime;
            }
        }
    }
}
