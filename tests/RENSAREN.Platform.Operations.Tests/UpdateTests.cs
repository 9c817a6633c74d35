/*
 * Compares the update status the library reports with apt-get and the dpkg lock. A small subclass
 * replaces only the command that yields the available-update count, so the summary-line parsing
 * can be fed echoed text. The last test holds the dpkg frontend lock from another process to check
 * that installs are refused.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;
using RENSAREN.Platform.Operations.Update;

namespace RENSAREN.Platform.Operations.Tests;

public class UpdateTests
{
    private class CommandAptUpdateDetails : LinuxAPTUpdateDetails
    {
        private readonly string command;

        public CommandAptUpdateDetails(string command)
        {
            this.command = command;
        }

        protected override string GetAvailableUpdatesCommand() => command;
    }

    [Fact]
    public void UpdateStatusMatchesAptSimulation()
    {
        OSUpdateDetails updates = OSUpdateDetailsSource.GetOSUpdateDetails();
        using Process apt = Process.Start(new ProcessStartInfo("apt-get", "-s -o Debug::NoLocking=1 upgrade") { RedirectStandardOutput = true })!;
        // The upgrade is simulated without locking, and the expected count is the number before
        // "upgraded," on the line that begins with it.
        int expected = int.Parse(Regex.Match(apt.StandardOutput.ReadToEnd(), @"^(\d+) upgraded,", RegexOptions.Multiline).Groups[1].Value);

        Assert.Equal(expected, updates.AvailableCount);
        Assert.Equal(expected > 0, updates.Available);
        Assert.Equal(File.Exists("/var/run/reboot-required"), updates.IsRebootRequired);
    }

    [Fact]
    public void AvailableCountComesFromTheSummaryLineOfASucceedingCommand()
    {
        Assert.Equal(7, new CommandAptUpdateDetails("echo Reading package lists; echo 7 upgraded, 0 newly installed, 0 to remove and 2 not upgraded.").AvailableCount);
        // The same summary text gives 0 when the command exits with 100, so output from a failing
        // command is ignored.
        Assert.Equal(0, new CommandAptUpdateDetails("echo 7 upgraded, 0 newly installed; exit 100").AvailableCount);
    }

    [Fact]
    public void InstallRefusesWhileDpkgIsLocked()
    {
        using Process holder = Process.Start(new ProcessStartInfo("python3", new[] { "-c",
            "import fcntl, time; f = open('/var/lib/dpkg/lock-frontend', 'a'); fcntl.lockf(f, fcntl.LOCK_EX); print('locked', flush=True); time.sleep(60)" })
        { RedirectStandardOutput = true })!;
        try
        {
            // The helper prints locked only after it holds an exclusive lock on
            // /var/lib/dpkg/lock-frontend, so this read ensures the lock is held before the probe.
            Assert.Equal("locked", holder.StandardOutput.ReadLine());
            OSUpdateDetails updates = OSUpdateDetailsSource.GetOSUpdateDetails();

            // asserted first, so that no real upgrade can start when the probe fails
            Assert.True(updates.IsInstallInProgress);
            Assert.Equal(InstallRequestResult.AnotherInstallInProgress, updates.InstallUpdates());
        }
        finally
        {
            // Killing the helper releases the lock before its 60-second sleep ends.
            holder.Kill();
        }
    }
}
