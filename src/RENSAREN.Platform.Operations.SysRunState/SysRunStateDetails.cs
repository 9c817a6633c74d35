using System.Runtime.InteropServices;

namespace RENSAREN.Platform.Operations.SysRunState
{
    public class SysRunStateDetails : IOperatingSystemSysRunStateInformation
    {
        private IOperatingSystemSysRunStateInformation focus;

        public SysRunStateDetails()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                focus = new WindowsSysRunStateDetails();
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                focus = new LinuxSysRunStateDetails();
            }
            else
            {
                throw new NotSupportedException("Unsupported operating system.");
            }
        }

        public void Reboot()
        {
            focus.Reboot();
        }

        public void Shutdown()
        {
            focus.Shutdown();
        }

        public void Refresh()
        {
            focus.Refresh();
        }

        public TimeSpan Uptime => focus.Uptime;
        public DateTime BootTime => focus.BootTime;
    }
}
