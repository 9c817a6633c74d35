/*
 * Wraps one operating-system service behind a platform facade and forwards every control call and
 * property read to that facade, with no caching, so each read shows what the facade reports at
 * that moment. Only code inside this assembly can create instances, and OSServiceDetailsSource
 * pairs each one with a Windows or Linux facade. ToString gathers six of those properties into one
 * comma-separated line for display or logging.
 */
using System.Text;

namespace RENSAREN.Platform.Operations.Service
{
    public class OSServiceDetails : IOSServiceDetailsFacade
    {
        private IOSServiceDetailsFacade facade;

        /// <summary>
        /// Internal, so callers get instances only from the source class; the facade is stored as
        /// given and used for every later call.
        /// </summary>
        internal OSServiceDetails(IOSServiceDetailsFacade facade)
        {
            this.facade = facade;
        }

        public override string ToString()
        {
            // The output looks like "Service Name: app,Display Name: App Service,Status: ...,Can
            // Stop: True,Can Shutdown: False,Can Pause and Continue: False", with no space after
            // each comma. Each value is read through the facade, so building the string makes six
            // separate lookups.
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Service Name: {0}", ServiceName);
            sb.Append(",");
            sb.AppendFormat("Display Name: {0}", DisplayName);
            sb.Append(",");
            sb.AppendFormat("Status: {0}", Status);
            sb.Append(",");
            sb.AppendFormat("Can Stop: {0}", CanStop);
            sb.Append(",");
            sb.AppendFormat("Can Shutdown: {0}", CanShutdown);
            sb.Append(",");
            sb.AppendFormat("Can Pause and Continue: {0}", CanPauseAndContinue);
            return sb.ToString();
        }

        public void Stop()
        {
            facade.Stop();
        }
        public void Close()
        {
            facade.Close();
        }
        public void Continue()
        {
            facade.Continue();
        }
        public void Pause()
        {
            facade.Pause();
        }
        public void Refresh()
        {
            facade.Refresh();
        }
        public void Start()
        {
            facade.Start();
        }
        public void Start(string[] args)
        {
            facade.Start(args);
        }
        public void WaitForStatus(ServiceStatus desiredStatus)
        {
            facade.WaitForStatus(desiredStatus);
        }
        public void WaitForStatus(ServiceStatus desiredStatus, TimeSpan timeout)
        {
            facade.WaitForStatus(desiredStatus, timeout);
        }
        public string ServiceName => facade.ServiceName;
        public string DisplayName => facade.DisplayName;
        public ServiceStatus Status => facade.Status;
        public bool CanStop => facade.CanStop;
        public bool CanPauseAndContinue => facade.CanPauseAndContinue;
        public bool CanShutdown => facade.CanShutdown;
    }
}
