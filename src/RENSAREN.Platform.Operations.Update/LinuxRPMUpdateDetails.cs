/*
 * Rpm-based update support whose constructor always throws NotSupportedException, so no instance
 * is ever created. Its members would return NoResult, false and 0.
 */
using RENSAREN.Platform.Operations.Host;

namespace RENSAREN.Platform.Operations.Update
{
    internal class LinuxRPMUpdateDetails : IOperatingSystemUpdateInformation
    {
        public LinuxRPMUpdateDetails()
        {
            throw new NotSupportedException("LinuxRPMUpdateDetails is not currently supported.");
        }

        public InstallRequestResult InstallUpdates()
        {
            return InstallRequestResult.NoResult;
        }

        public bool IsRebootRequired { get; }
        public bool Available { get; }
        public int AvailableCount { get; }
        public bool IsInstallInProgress => false;
    }
}
