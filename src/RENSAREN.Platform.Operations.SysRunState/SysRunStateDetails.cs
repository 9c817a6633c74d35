/*
 * Picks the Windows or Linux run-state implementation once, in the constructor, and forwards every
 * call and property to it. Other platforms throw NotSupportedException at construction. Both shown
 * implementations refresh inside their Uptime and BootTime getters, so calling Refresh first is
 * not required.
 */
using System.Runtime.InteropServices;

namespace RENSAREN.Platform.Operations.SysRunState
{
    public class SysRunStateDetails : IOperatingSystemSysRunStateInformation
    {
        private IOperatingSystemSysRunStateInformation sysRunStateInformation;

        /// <summary>
        /// The platform is detected with RuntimeInformation, so the choice stays fixed for the
        /// object's lifetime.
        /// </summary>
        public SysRunStateDetails()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                sysRunStateInformation = new WindowsSysRunStateDetails();
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                sysRunStateInformation = new LinuxSysRunStateDetails();
            }
            else
            {
                throw new NotSupportedException("Unsupported operating system.");
            }
        }

        public void Reboot()
        {
            sysRunStateInformation.Reboot();
        }

        public void Shutdown()
        {
            sysRunStateInformation.Shutdown();
        }

        public void Refresh()
        {
            sysRunStateInformation.Refresh();
        }

        public TimeSpan Uptime => sysRunStateInformation.Uptime;
        public DateTime BootTime => sysRunStateInformation.BootTime;
    }
}
