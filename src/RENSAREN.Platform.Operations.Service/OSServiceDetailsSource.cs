/*
 * Builds a list of the services on the host and wraps each native entry in a platform facade
 * inside an OSServiceDetails. On Linux the static constructor runs LinuxServiceUtility.Initialize
 * once, before the first call; on Windows no setup is done. GetServiceDetails checks the platform
 * on every call and fills a fresh list through the matching loader. Any other platform throws
 * NotImplementedException.
 */
using System.Runtime.InteropServices;
using System.ServiceProcess;

namespace RENSAREN.Platform.Operations.Service
{
    public static class OSServiceDetailsSource
    {
        /// <summary>
        /// A static constructor runs at most once per process. If Initialize throws, the runtime
        /// wraps the error in TypeInitializationException, and any later use of this class fails
        /// the same way.
        /// </summary>
        static OSServiceDetailsSource()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                LinuxServiceUtility.Initialize();
            }
        }

        public static List<OSServiceDetails> GetServiceDetails()
        {
            List<OSServiceDetails> serviceDetailsList = new List<OSServiceDetails>();

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                LoadWindowsServices(serviceDetailsList);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                LoadLinuxServices(serviceDetailsList);
            }
            else
            {
                throw new NotImplementedException("OS service details retrieval is not implemented for this operating system.");
            }

            return serviceDetailsList;
        }

        private static void LoadWindowsServices(List<OSServiceDetails> serviceDetailsList)
        {
            ServiceController[] services = ServiceController.GetServices();

            foreach (ServiceController service in services)
            {
                WindowsOSServiceDetailsFacade osDetails = new WindowsOSServiceDetailsFacade(service);
                serviceDetailsList.Add(new OSServiceDetails(osDetails));
            }
        }

        private static void LoadLinuxServices(List<OSServiceDetails> serviceDetailsList)
        {
            List<RawLinuxServiceInformation> services = LinuxServiceUtility.GetServices();

            foreach (RawLinuxServiceInformation serviceInfo in services)
            {
                LinuxOSServiceDetailsFacade facade = new LinuxOSServiceDetailsFacade(serviceInfo);
                serviceDetailsList.Add(new OSServiceDetails(facade));
            }
        }
    }
}
