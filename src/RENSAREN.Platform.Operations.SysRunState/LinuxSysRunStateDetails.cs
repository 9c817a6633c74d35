/*
 * Reports how long a Linux host has been up and asks the kernel to restart or power off. Uptime
 * comes from the first field of /proc/uptime: Refresh parses it and subtracts it from the local
 * clock to get the boot time, and both property getters call Refresh, so every read re-reads the
 * file. Reboot and Shutdown flush file-system buffers with sync before calling libc reboot. A
 * failing call's errno is then mapped to an exception.
 */
using System.Globalization;
using System.Runtime.InteropServices;

namespace RENSAREN.Platform.Operations.SysRunState
{
    internal class LinuxSysRunStateDetails : IOperatingSystemSysRunStateInformation
    {
        private const string UptimeFilePath = "/proc/uptime";
        private const int LINUX_REBOOT_CMD_RESTART = 0x01234567; // 19088743
        private const int LINUX_REBOOT_CMD_POWER_OFF = 0x4321FEDC; // 1126301404

        private TimeSpan uptime;
        private DateTime bootTime;


        [DllImport("libc", EntryPoint = "reboot", SetLastError = true)]
        private static extern int NativeReboot(int cmd);

        [DllImport("libc", EntryPoint = "sync")]
        private static extern void NativeSync();

        public void Refresh()
        {
            // A missing file throws. A first field that does not parse leaves uptime and bootTime
            // at their previous values, which are zero and DateTime.MinValue before the first
            // successful read.
            if (File.Exists(UptimeFilePath))
            {
                string[] parts = File.ReadAllText(UptimeFilePath).Split(' ');
                // For example, the content "3600.50 7100.20" gives parts[0] = "3600.50", an uptime
                // of 1 h 0.5 s. Invariant culture keeps the dot as the decimal separator whatever
                // the process locale is.
                if (parts.Length > 0 && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds))
                {
                    uptime = TimeSpan.FromSeconds(seconds);
                    bootTime = DateTime.Now - uptime;
                }
            }
            else
            {
                throw new InvalidOperationException("Unable to retrieve uptime information from /proc/uptime.");
            }
        }

        public void Reboot()
        {
            NativeSync();
            int result = NativeReboot(LINUX_REBOOT_CMD_RESTART);
            // Only -1 is treated as failure. errno 1 becomes UnauthorizedAccessException, and any
            // other errno is reported by number in an InvalidOperationException.
            if (result == -1)
            {
                int errorCode = Marshal.GetLastPInvokeError();
                if (errorCode == 1) // EPERM
                {
                    throw new UnauthorizedAccessException("Reboot failed: Application must run with root/administrative privileges.");
                }
                else
                {
                    throw new InvalidOperationException($"Reboot system call failed with libc error code: {errorCode}");
                }
            }
        }

        public void Shutdown()
        {
            NativeSync();
            int result = NativeReboot(LINUX_REBOOT_CMD_POWER_OFF);
            if (result == -1)
            {
                int errorCode = Marshal.GetLastPInvokeError();
                if (errorCode == 1) // EPERM
                {
                    throw new UnauthorizedAccessException("Shutdown failed: Application must run with root/administrative privileges.");
                }
                else
                {
                    throw new InvalidOperationException($"Shutdown system call failed with libc error code: {errorCode}");
                }
            }
        }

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
