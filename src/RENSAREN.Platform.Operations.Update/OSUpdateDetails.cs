/*
 * Chooses an update backend once, in the constructor, from the host's reported operating system
 * and vendor, then forwards every call to it. Windows gets WindowsUpdateDetails; Linux from Red
 * Hat, CentOS or Fedora gets LinuxRPMUpdateDetails; other Linux gets LinuxAPTUpdateDetails.
 * Anything else throws NotSupportedException.
 */
using RENSAREN.Platform.Operations.Host;

namespace RENSAREN.Platform.Operations.Update
{
    public class OSUpdateDetails : IOperatingSystemUpdateInformation
    {
        private IOperatingSystemUpdateInformation updateInformation;

        public OSUpdateDetails()
        {
            // Logic to determine which OS is being used and initialize the appropriate class
            HostDetails hostDetails = HostDetailsSource.GetHostDetails();

            // Matching is a case-sensitive substring search on the reported strings, so "Windows"
            // must appear with exactly that casing.
            if (hostDetails.OperatingSystem.Contains("Windows"))
            {
                updateInformation = new WindowsUpdateDetails();
            }
            else if (hostDetails.OperatingSystem.Contains("Linux"))
            {

                // If Red Hat, then use LinuxRPMUpdateDetails
                if (hostDetails.OSVendor.Contains("Red Hat") || hostDetails.OSVendor.Contains("CentOS") || hostDetails.OSVendor.Contains("Fedora"))
                {
                    // LinuxRPMUpdateDetails' constructor always throws NotSupportedException, so
                    // constructing this class on those vendors fails with that exception.
                    updateInformation = new LinuxRPMUpdateDetails();
                }
                else // Else use LinuxAPTUpdateDetails
                {
                    updateInformation = new LinuxAPTUpdateDetails();
                }
            }
            else
            {
                throw new NotSupportedException("Unsupported operating system.");
            }
        }

        public InstallRequestResult InstallUpdates()
        {
            InstallRequestResult requestResult = InstallRequestResult.NoResult;

            // Call the InstallUpdates method of the initialized class
            if (updateInformation != null)
            {
                // The backend's result is returned unchanged; NoResult is only the starting value.
                requestResult = updateInformation.InstallUpdates();
            }
            else
            {
                throw new InvalidOperationException("Update information is not available.");
            }

            return requestResult;
        }

        public bool IsRebootRequired => updateInformation != null && updateInformation.IsRebootRequired;
        public bool Available => updateInformation != null && updateInformation.Available;
        public int AvailableCount => updateInformation == null ? 0 : updateInformation.AvailableCount;
        public bool IsInstallInProgress => updateInformation != null && updateInformation.IsInstallInProgress;
    }
}
