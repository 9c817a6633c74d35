/*
 * Presents a Windows service through the common service interface by forwarding every member to a
 * wrapped ServiceController. Behaviour and exceptions therefore follow that class, including its
 * cached status, which changes only on Refresh.
 */
using System.ServiceProcess;

namespace RENSAREN.Platform.Operations.Service
{
    internal class WindowsOSServiceDetailsFacade : IOSServiceDetailsFacade
    {
        private ServiceController service;

        internal WindowsOSServiceDetailsFacade(ServiceController service)
        {
            this.service = service;
        }

        #region Properties
        public string ServiceName => service.ServiceName;
        public string DisplayName => service.DisplayName;
        /// <summary>
        /// The cast converts by numeric value, so ServiceStatus members must carry the same numbers
        /// as ServiceControllerStatus.
        /// </summary>
        public ServiceStatus Status => (ServiceStatus)service.Status;
        public bool CanStop => service.CanStop;
        public bool CanPauseAndContinue => service.CanPauseAndContinue;
        public bool CanShutdown => service.CanShutdown;
        #endregion

        #region Operations
        public void Stop()
        {
            service.Stop();
        }
        public void Close()
        {
            service.Close();
        }
        public void Continue()
        {
            service.Continue();
        }
        public void Pause()
        {
            service.Pause();
        }
        public void Refresh()
        {
            service.Refresh();
        }
        public void Start()
        {
            service.Start();
        }
        public void Start(string[] args)
        {
            service.Start(args);
        }
        public void WaitForStatus(ServiceStatus desiredStatus)
        {
            // With no timeout, this blocks until the status is reached, however long that takes.
            service.WaitForStatus((ServiceControllerStatus)desiredStatus);
        }
        public void WaitForStatus(ServiceStatus desiredStatus, TimeSpan timeout)
        {
            // On expiry ServiceController throws System.ServiceProcess.TimeoutException, not the
            // System.TimeoutException the Linux facade throws.
            service.WaitForStatus((ServiceControllerStatus)desiredStatus, timeout);
        }
        #endregion
    }
}
