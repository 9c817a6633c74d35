/*
 * Reports and installs apt package updates on Debian-style hosts. AvailableCount runs a simulated
 * upgrade through bash, parses the count from its summary line, and caches it for 500 ms;
 * Available builds on that count. IsInstallInProgress probes four apt and dpkg lock files with
 * non-blocking fcntl write locks. InstallUpdates refuses to start while that probe reports busy;
 * otherwise it runs a non-interactive upgrade and maps its exit code to a result. A reboot is
 * reported as needed while the reboot-required marker file exists.
 */
using RENSAREN.Platform.Operations.Host;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace RENSAREN.Platform.Operations.Update
{
    internal class LinuxAPTUpdateDetails : IOperatingSystemUpdateInformation
    {
        /// <summary>
        /// Result of one lock probe. IsLocked is true when another process holds any path, and
        /// InaccessiblePaths lists paths that exist but could not be opened or probed.
        /// IsAptOrDpkgBusy always supplies both lists.
        /// </summary>
        public struct AptLockStatus
        {
            private bool isLocked;
            private List<string> lockedPaths;
            private List<string> inaccessiblePaths;

            public AptLockStatus(bool IsLocked, List<string> LockedPaths, List<string> InaccessiblePaths)
            {
                this.isLocked = IsLocked;
                this.lockedPaths = LockedPaths;
                this.inaccessiblePaths = InaccessiblePaths;
            }

            public bool IsLocked { get => isLocked; }
            public List<string> LockedPaths { get => lockedPaths; }
            public List<string> InaccessiblePaths { get => inaccessiblePaths; }
        }
        private TimeSpan cacheDuration = TimeSpan.FromMilliseconds(500);
        /// <summary>
        /// -s simulates the upgrade and Debug::NoLocking=1 keeps apt-get from taking its locks, so
        /// this query does not compete with a running install.
        /// </summary>
        private const string QUERY_AVAILABLE_UPDATES = "apt-get -s -o Debug::NoLocking=1 upgrade";
        private const string ASSUMED_SHELL = "/bin/bash";
        private const string INSTALL_UPDATES_COMMAND = "apt-get -y upgrade";
        private const string DPKG_FRONTEND_LOCK_FILE = "/var/lib/dpkg/lock-frontend";
        private const string DPKG_LOCK_FILE = "/var/lib/dpkg/lock";
        private const string APT_LISTS_LOCK_FILE = "/var/lib/apt/lists/lock";
        private const string APT_ARCHIVES_LOCK_FILE = "/var/cache/apt/archives/lock";

        private const string REBOOT_REQUIRED_FILE = "/var/run/reboot-required";

        // System calls:
        [DllImport("libc", SetLastError = true)]
        private static extern int open(string pathname, int flags, uint mode);

        [DllImport("libc", SetLastError = true)]
        private static extern int close(int fd);

        [DllImport("libc", SetLastError = true)]
        private static extern int fcntl(int fd, int cmd, ref Flock flock);

        /// <summary>
        /// open flags: read-write access is needed because fcntl grants a write lock only on a
        /// descriptor opened for writing. Close-on-exec keeps the descriptor out of child
        /// processes.
        /// </summary>
        private const int O_RDWR = 0x0002;
        private const int O_CLOEXEC = 0x80000;

        private const short F_RDLCK = 0; // read lock
        private const short F_WRLCK = 1; // write lock
        private const short F_UNLCK = 2; // unlock
        private const int F_SETLK = 6; // apply the lock as described if possible

        private const short SEEK_SET = 0;
        /// <summary>
        /// errno values checked after failing calls. EACCES or EAGAIN from F_SETLK mean another
        /// process holds the lock; ENOENT from open means the lock file does not exist.
        /// </summary>
        private const int EACCES = 13;
        private const int EAGAIN = 11;
        private const int ENOENT = 2;

        private static readonly string[] DefaultAptLockPaths = { DPKG_FRONTEND_LOCK_FILE, DPKG_LOCK_FILE, APT_LISTS_LOCK_FILE, APT_ARCHIVES_LOCK_FILE };

        private int cachedAvailableUpdatesCount = -1;
        private DateTime lastCacheTime = DateTime.MinValue;

        public LinuxAPTUpdateDetails()
        {
        }

        public InstallRequestResult InstallUpdates()
        {
            InstallRequestResult requestResult = InstallRequestResult.NoResult;

            // Busy also covers lock files that could not be opened read-write, so in that case the
            // method returns AnotherInstallInProgress and apt-get never starts.
            if (!IsInstallInProgress)
            {
                try
                {
                    Process process = new Process();
                    ProcessStartInfo startInfo = new ProcessStartInfo
                    {
                        FileName = ASSUMED_SHELL,
                        Arguments = $"-c \"{INSTALL_UPDATES_COMMAND}\"",
                        RedirectStandardOutput = true,
                        UseShellExecute = false,
                        CreateNoWindow = true
                    };

                    process.StartInfo = startInfo;
                    process.Start();
                    // Output is read to the end before WaitForExit, so the child cannot block on a
                    // full pipe; standard error is not redirected.
                    process.StandardOutput.ReadToEnd();
                    process.WaitForExit();

                    // Exit code 0 gives Succeeded and any other code gives Failed. The count cache
                    // is not cleared, so AvailableCount can show the old value for up to 500 ms.
                    if (process.ExitCode == 0)
                    {
                        requestResult = InstallRequestResult.Succeeded;
                    }
                    else
                    {
                        requestResult = InstallRequestResult.Failed;
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("Error during installation of updates: " + ex.Message);
                    requestResult = InstallRequestResult.Failed;
                }
            }
            else
            {
                requestResult = InstallRequestResult.AnotherInstallInProgress;
            }

            return requestResult;
        }


        public bool IsRebootRequired => File.Exists(REBOOT_REQUIRED_FILE);

        public bool Available
        {
            get
            {
                bool result = false;

                if (AvailableCount > 0)
                {
                    result = true;
                }

                return result;
            }
        }

        public int AvailableCount
        {
            get
            {
                int result = 0;

                try
                {
                    // Any exception from the query is written to standard error and reported as
                    // zero, so a failed query and no updates both read as 0.
                    result = CachedQueryAvailableUpdates();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("Error retrieving available updates count: " + ex.Message);
                    result = 0;
                }

                return result;
            }
        }

        public bool IsInstallInProgress
        {
            get
            {
                bool result = false;

                AptLockStatus lockStatus = IsAptOrDpkgBusy();

                // Inaccessible lock files count as in progress, just as held ones do, so being
                // unable to check is treated as busy.
                if (lockStatus.IsLocked || lockStatus.InaccessiblePaths.Count > 0)
                {
                    result = true;
                }

                return result;

            }
        }

        protected virtual string GetAvailableUpdatesCommand()
        {
            return QUERY_AVAILABLE_UPDATES;
        }

        protected virtual int CachedQueryAvailableUpdates()
        {
            int result = 0;

            // A count of -1 means nothing is cached yet. For example, a count cached 200 ms ago is
            // returned as is; at 600 ms, or while the count is still -1, apt-get runs again and
            // the timestamp resets.
            if (DateTime.Now - lastCacheTime < cacheDuration && cachedAvailableUpdatesCount >= 0)
            {
                result = cachedAvailableUpdatesCount;
            }
            else
            {
                cachedAvailableUpdatesCount = QueryAvailableUpdates();
                lastCacheTime = DateTime.Now;
                result = cachedAvailableUpdatesCount;
            }

            return result;

        }

        protected virtual int QueryAvailableUpdates()
        {
            int result = 0;
            bool procOk = true;
            string output = string.Empty;

            Process process = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                FileName = ASSUMED_SHELL,
                Arguments = $"-c \"{GetAvailableUpdatesCommand()}\"",
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            try
            {
                process.StartInfo = startInfo;
                process.Start();
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();

                // A nonzero exit skips parsing and returns 0, the same as an exception while
                // starting or reading.
                procOk = process.ExitCode == 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Error executing command to query available updates: " + ex.Message);
                result = 0;
                procOk = false;
            }

            if (procOk)
            {
                string[] lines = output.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

                foreach (string line in lines)
                {
                    // apt-get's summary reads like "3 upgraded, 0 newly installed, 0 to remove and
                    // 1 not upgraded.", and splitting on spaces makes "3" the first token, so the
                    // result is 3. The first matching line whose first token parses wins; if none
                    // does, the result stays 0.
                    if (line.Contains("upgraded,"))
                    {
                        string[] parts = line.Split(' ');

                        if (parts.Length > 0 && int.TryParse(parts[0], out int count))
                        {
                            result = count;
                            break; // Break the loop once we find the count
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Static, so it needs no instance and uses no cache. Each call probes every path in
        /// DefaultAptLockPaths, even after one is found locked, and sorts each path into the locked
        /// or inaccessible list; a missing file counts as free.
        /// </summary>
        public static AptLockStatus IsAptOrDpkgBusy()
        {
            List<string> lockedPaths = new List<string>();
            List<string> inaccessiblePaths = new List<string>();
            ProbeResult result = ProbeResult.NotLocked;


            foreach (var p in DefaultAptLockPaths)
            {
                result = TryProbeLock(p);
                switch (result)
                {
                    case ProbeResult.NotLocked: break;
                    case ProbeResult.Locked: lockedPaths.Add(p); continue;
                    case ProbeResult.Inaccessible: inaccessiblePaths.Add(p); continue;
                    default: continue;
                }
            }

            bool locked = lockedPaths.Count > 0;

            AptLockStatus lockStatus = new AptLockStatus(locked, lockedPaths, inaccessiblePaths);

            return lockStatus;
        }

        /// <summary>
        /// A missing file gives NotLocked and any other open failure gives Inaccessible. A lock
        /// that can be acquired is released at once and gives NotLocked. EACCES or EAGAIN from
        /// F_SETLK gives Locked, and any other lock failure gives Inaccessible.
        /// </summary>
        private static ProbeResult TryProbeLock(string path)
        {
            int fd = -1;
            int errno = 0;

            fd = open(path, O_RDWR | O_CLOEXEC, 0);
            if (fd < 0)
            {
                errno = Marshal.GetLastWin32Error();
                if (errno == ENOENT)
                {
                    return ProbeResult.NotLocked;
                }
                else
                {
                    return ProbeResult.Inaccessible;
                }
            }

            try
            {
                // SEEK_SET with l_start 0 and l_len 0 covers the whole file. F_SETLK fails at once
                // instead of waiting when another process holds that range.
                Flock flock = new Flock
                {
                    l_type = F_WRLCK,
                    l_whence = SEEK_SET,
                    l_start = 0,
                    l_len = 0,
                    l_pid = 0,
                };

                // Try to acquire the lock (non-blocking)
                if (fcntl(fd, F_SETLK, ref flock) == 0)

                {
                    // Lock acquired. release it
                    flock.l_type = F_UNLCK;
                    // The unlock result is ignored. Closing the descriptor in finally also drops
                    // any lock this process holds on the file.
                    fcntl(fd, F_SETLK, ref flock);
                    return ProbeResult.NotLocked;
                }

                // failed to acquire lock. check the reason
                errno = Marshal.GetLastWin32Error();
                if (errno == EACCES || errno == EAGAIN)
                {
                    return ProbeResult.Locked; // Someone else holds it
                }
                return ProbeResult.Inaccessible;
            }
            finally
            {
                close(fd);
            }
        }

        /// <summary>
        /// Field order mirrors libc's struct flock, so fcntl can read and update it by reference.
        /// </summary>
        private struct Flock
        {
            public short l_type;
            public short l_whence;
            public long l_start;
            public long l_len;
            public int l_pid;
        }

        private enum ProbeResult
        {
            NotLocked, Locked, Inaccessible
        }
    }
}
