/*
 * Presents one systemd service unit through the common service interface by running systemctl. It
 * starts from a row parsed out of the unit list and keeps that row as state. Refresh overwrites
 * the row's states and the cached property map with fresh systemctl show output. The first
 * property read triggers that Refresh lazily. Control verbs do not update the cached state, so
 * callers use Refresh or WaitForStatus to see their effect.
 */
using System.Diagnostics;

namespace RENSAREN.Platform.Operations.Service
{
    internal class LinuxOSServiceDetailsFacade : IOSServiceDetailsFacade
    {
        private const int WAIT_POLL_INTERVAL_MS = 250;

        private RawLinuxServiceInformation information;
        // systemctl show's Key=Value lines, read on the first Refresh
        private Dictionary<string, string> properties;

        internal LinuxOSServiceDetailsFacade(RawLinuxServiceInformation information)
        {
            this.information = information;
        }

        #region Properties
        public string ServiceName => information.Name;
        public string DisplayName => information.Description;

        public ServiceStatus Status
        {
            get
            {
                // The freezer check runs before the ActiveState mapping, so a frozen unit reports
                // Paused whatever its active state.
                if (Property("FreezerState") == "frozen")
                {
                    return ServiceStatus.Paused;
                }

                // Any unlisted state, such as "failed" or "inactive", falls to Stopped;
                // ActiveState comes from the unit list until the first Refresh replaces it.
                return information.ActiveState switch
                {
                    "active" or "reloading" => ServiceStatus.Running,
                    "activating" => ServiceStatus.StartPending,
                    "deactivating" => ServiceStatus.StopPending,
                    _ => ServiceStatus.Stopped,
                };
            }
        }

        // systemd stops every active unit at shutdown
        public bool CanStop => information.ActiveState == "active";
        public bool CanPauseAndContinue => Property("CanFreeze") == "yes";
        public bool CanShutdown => CanStop;
        #endregion

        #region Operations
        public void Stop()
        {
            // RunSystemctl throws InvalidOperationException on a non-zero exit; the cached state
            // is left as it was.
            LinuxServiceUtility.RunSystemctl($"stop '{ServiceName}'");
        }
        public void Close()
        {
            // nothing is held open for a systemd unit
        }
        public void Continue()
        {
            LinuxServiceUtility.RunSystemctl($"thaw '{ServiceName}'");
        }
        public void Pause()
        {
            LinuxServiceUtility.RunSystemctl($"freeze '{ServiceName}'");
        }
        public void Refresh()
        {
            Dictionary<string, string> shown = new Dictionary<string, string>();
            foreach (string line in LinuxServiceUtility.RunSystemctl($"show '{ServiceName}'").Split('\n'))
            {
                // Splitting at the first '=' keeps values that contain '=', e.g. "Environment=A=1"
                // gives key Environment and value "A=1"; lines without '=', such as the trailing
                // empty line, are dropped.
                string[] pair = line.Split('=', 2);
                if (pair.Length == 2)
                {
                    shown[pair[0]] = pair[1];
                }
            }

            properties = shown;
            // Keys missing from the output keep the previously known value instead of becoming
            // empty.
            information.LoadState = shown.GetValueOrDefault("LoadState", information.LoadState);
            information.ActiveState = shown.GetValueOrDefault("ActiveState", information.ActiveState);
            information.SubState = shown.GetValueOrDefault("SubState", information.SubState);
            information.Description = shown.GetValueOrDefault("Description", information.Description);
        }
        public void Start()
        {
            LinuxServiceUtility.RunSystemctl($"start '{ServiceName}'");
        }
        public void Start(string[] args)
        {
            // systemd takes no start arguments
            Start();
        }
        public void WaitForStatus(ServiceStatus desiredStatus)
        {
            WaitForStatus(desiredStatus, TimeSpan.MaxValue);
        }
        /// <summary>
        /// The timeout is checked before each sleep, so a wait can overrun by about one poll
        /// interval plus one systemctl call; TimeSpan.MaxValue is never exceeded, so that overload
        /// waits indefinitely.
        /// </summary>
        public void WaitForStatus(ServiceStatus desiredStatus, TimeSpan timeout)
        {
            Stopwatch waited = Stopwatch.StartNew();
            Refresh();
            while (Status != desiredStatus)
            {
                if (waited.Elapsed > timeout)
                {
                    throw new System.TimeoutException($"Service {ServiceName} did not reach status {desiredStatus} within {timeout}.");
                }

                Thread.Sleep(WAIT_POLL_INTERVAL_MS);
                Refresh();
            }
        }
        #endregion

        private string Property(string key)
        {
            // properties stays null until the first Refresh; unknown keys read as an empty string.
            if (properties == null)
            {
                Refresh();
            }

            return properties.GetValueOrDefault(key, string.Empty);
        }
    }
}
