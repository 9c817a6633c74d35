using Microsoft.Win32;
using RENSAREN.Platform.Operations.Common;
using WUApiLib;

namespace RENSAREN.Platform.Operations.Update
{
    /// <summary>
    /// Counts, downloads and installs software updates through the Windows Update Agent COM API.
    /// </summary>
    internal class WindowsUpdateDetails : IOperatingSystemUpdateInformation
    {
        /// <summary>
        /// Only whether the key exists matters; none of its values are read.
        /// </summary>
        const string RebootRequiredRegistryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update\RebootRequired";
        bool rebootRequired = false;

        private IReadOnlyList<IUpdate>? cachedAvailableUpdates;
        private DateTime lastCacheTime = DateTime.MinValue;
        /// <summary>
        /// Search results are reused for five minutes. An install that reaches the installer clears
        /// them.
        /// </summary>
        private readonly TimeSpan cacheDuration = TimeSpan.FromMinutes(5);

        public WindowsUpdateDetails()
        {
        }

        public InstallRequestResult InstallUpdates()
        {
            InstallRequestResult requestResult = InstallRequestResult.NoResult;
            IInstallationResult? installResult = null;

            // While Windows Update reports its installer busy, no search or download is started.
            if (!IsInstallInProgress)
            {
                // Perform the installation of updates on Windows
                installResult = DownloadAndInstallAvailableUpdates();

                // Null means nothing was found or nothing finished downloading, so the result
                // stays NoResult.
                if (installResult != null)
                {
                    // Any result code other than orcSucceeded, including partial success, is
                    // reported as Failed.
                    if (installResult.ResultCode == OperationResultCode.orcSucceeded)
                    {
                        rebootRequired = installResult.RebootRequired;
                        requestResult = InstallRequestResult.Succeeded;
                    }
                    else
                    {
                        rebootRequired = false;
                        requestResult = InstallRequestResult.Failed;
                    }
                }
            }
            else
            {
                requestResult = InstallRequestResult.AnotherInstallInProgress;
            }

            return requestResult;
        }

        public bool IsRebootRequired
        {
            get
            {
                using RegistryKey key = Registry.LocalMachine.OpenSubKey(RebootRequiredRegistryKey);
                // OpenSubKey returns null when the key is absent.
                return key != null;
            }
        }

        public bool Available => AvailableCount > 0;
        public int AvailableCount => GetCachedAvailableSoftwareUpdates().Count;
        public bool IsInstallInProgress
        {
            get
            {
                // Use COM object type for Using WUApiLib
                var updateSession = new UpdateSession();

                IUpdateInstaller updateInstaller = updateSession.CreateUpdateInstaller();

                // Check if the update installer is busy
                bool isBusy = updateInstaller.IsBusy;

                return isBusy;
            }
        }

        private IReadOnlyList<IUpdate> GetCachedAvailableSoftwareUpdates()
        {
            if (cachedAvailableUpdates != null && (DateTime.Now - lastCacheTime) < cacheDuration)
            {
                return cachedAvailableUpdates;
            }

            cachedAvailableUpdates = GetAvailableSoftwareUpdates();
            lastCacheTime = DateTime.Now;

            return cachedAvailableUpdates;
        }

        private IReadOnlyList<IUpdate> GetAvailableSoftwareUpdates()
        {

            var updateSession = new UpdateSession();

            // Get the update searcher object
            IUpdateSearcher updateSearcher = updateSession.CreateUpdateSearcher();
            // An offline search uses only the update metadata already on the machine. The count
            // can therefore lag behind the online search that the install path runs.
            updateSearcher.Online = false;

            // Search for updates
            var searchResult = updateSearcher.Search("IsInstalled=0 and IsHidden=0 and Type='Software'");

            // Access the Updates property from the search result
            IUpdateCollection updateCollection = searchResult.Updates;

            // Copied into a list, so the cache holds a fixed set of IUpdate objects.
            List<IUpdate> updates = new List<IUpdate>();

            // Traverse updates
            for (int i = 0; i < updateCollection.Count; i++)
            {
                updates.Add(updateCollection[i]);
            }

            return updates;
        }

        private IInstallationResult DownloadAndInstallAvailableUpdates()
        {
            // Use COM object type for Using WUApiLib
            var updateSession = new UpdateSession();

            // Get the update searcher object
            IUpdateSearcher updateSearcher = updateSession.CreateUpdateSearcher();
            updateSearcher.Online = true;

            // Search for updates excluding drivers and resources
            var searchResult = updateSearcher.Search("IsInstalled=0 and IsHidden=0 and Type='Software'");

            // Prepare the update collection for download and installation
            IUpdateCollection updatesToDownload = new UpdateCollection();
            for (int i = 0; i < searchResult.Updates.Count; i++)
            {
                IUpdate update = searchResult.Updates[i];

                // Accept the EULA for the update
                if (!update.EulaAccepted)
                {
                    // EULAs are accepted automatically, because an update whose EULA is not
                    // accepted cannot be installed.
                    update.AcceptEula();
                }

                // Add the update to the download list
                updatesToDownload.Add(update);
            }

            // If no updates to download, exit
            if (updatesToDownload.Count == 0)
            {
                return null;
            }

            // Download the updates
            IUpdateDownloader updateDownloader = updateSession.CreateUpdateDownloader();
            updateDownloader.Updates = updatesToDownload;
            updateDownloader.Download();

            // Ensure updates are ready for installation
            IUpdateCollection updatesToInstall = new UpdateCollection();
            for (int i = 0; i < updatesToDownload.Count; i++)
            {
                IUpdate update = updatesToDownload[i];
                // Updates that did not finish downloading are dropped without any report.
                if (update.IsDownloaded)
                {
                    updatesToInstall.Add(update);
                }
            }

            // If no updates are ready to install, exit
            if (updatesToInstall.Count == 0)
            {
                return null;
            }

            // Install the downloaded updates
            IUpdateInstaller updateInstaller = updateSession.CreateUpdateInstaller();
            updateInstaller.Updates = updatesToInstall;
            // Install runs synchronously and returns once installation ends.
            var installResult = updateInstaller.Install();

            // Clear the cache since updates have been processed
            cachedAvailableUpdates = null;

            return installResult;
        }
    }
}
