/*
 * Checks the host, privilege, formatting and run-state helpers against what the running Linux
 * machine reports about itself. The expected values are read directly from /etc/os-release,
 * /proc/self/status and /proc/uptime, so these tests need those files. The privilege test expects
 * different outcomes depending on whether it runs as root.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Net;
using RENSAREN.Platform.Operations.Common;
using RENSAREN.Platform.Operations.Host;
using RENSAREN.Platform.Operations.SysRunState;

namespace RENSAREN.Platform.Operations.Tests;

public class HostTests
{
    /// <summary>
    /// Returns the value of a KEY=value line with its double quotes trimmed, so NAME="Example"
    /// gives Example; Single throws when the key is missing or repeated.
    /// </summary>
    private static string OsRelease(string key)
    {
        return File.ReadLines("/etc/os-release").Single(l => l.StartsWith(key + "=")).Substring(key.Length + 1).Trim('"');
    }

    [Fact]
    public void HostDetailsDescribeThisMachine()
    {
        HostDetails host = HostDetailsSource.GetHostDetails();

        Assert.Equal(Dns.GetHostName(), host.Hostname);
        Assert.Equal("Linux", host.OperatingSystem);
        Assert.Equal(OsRelease("NAME"), host.OSVendor);
        Assert.Equal(OsRelease("VERSION_ID"), host.DistributionVersion);
        Assert.NotEmpty(host.IP4Addresses);
        Assert.NotEqual(HostType.Unknown, host.HostTypeInformation.HostType);
    }

    [Fact]
    public void PrivilegeCheckAgreesWithTheUid()
    {
        // The Uid line holds tab-separated real, effective, saved and filesystem ids; index 1 is
        // the real id, and 0 means root.
        bool root = File.ReadLines("/proc/self/status").First(l => l.StartsWith("Uid:")).Split('\t')[1] == "0";

        Assert.Equal(root, PrivilegeChecker.HasElevatedPrivileged());
        Exception thrown = Record.Exception(() => PrivilegeChecker.AssertAdministratorPrivileges("needs root"));
        if (root)
        {
            Assert.Null(thrown);
        }
        else
        {
            Assert.Equal("needs root", Assert.IsType<UnauthorizedAccessException>(thrown).Message);
        }
    }

    [Fact]
    public void FormatUtilityFormatsMemoryPercentagesAndCollections()
    {
        // Pins the culture so the expected strings use comma grouping and a dot as the decimal
        // point.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

        Assert.Equal("1,023 B", FormatUtility.AutoFormatMemory(1023));
        Assert.Equal("1.00 KB", FormatUtility.AutoFormatMemory(1024));
        // 3 << 29 is 1,610,612,736 bytes, which is 1.5 × 2^30, hence 1.50 GB; 1023 stays in bytes
        // because it is below 1024.
        Assert.Equal("1.50 GB", FormatUtility.AutoFormatMemory(3UL << 29));
        // A zero total gives N/A rather than a division.
        Assert.Equal("N/A", FormatUtility.UsedPercentage(5, 0));
        Assert.Equal("25.00 %", FormatUtility.UsedPercentage(1, 4));
        Assert.Equal("{\"a\", \"b\"}", FormatUtility.AutoFormatCollection(new Collection<string> { "a", "b" }));
        Assert.Equal("{'x', 'y'}", FormatUtility.AutoFormatCollection(new List<char> { 'x', 'y' }));
        Assert.Equal(string.Empty, FormatUtility.AutoFormatCollection(new List<int>()));
        // A null collection formats as an empty string, the same as an empty one.
        Assert.Equal(string.Empty, FormatUtility.AutoFormatCollection((Collection<int>)null!));
    }

    [Fact]
    public void UptimeAndBootTimeFollowProcUptime()
    {
        SysRunStateDetails runState = OSSysRunStateDetailsSource.GetCurrentSysRunStateDetails();
        // The first field of /proc/uptime is the number of seconds since boot.
        double seconds = double.Parse(File.ReadAllText("/proc/uptime").Split(' ')[0], CultureInfo.InvariantCulture);

        // The reported uptime may exceed the reference by up to five seconds, and the boot time
        // may differ from now minus uptime by five seconds either way.
        Assert.InRange(runState.Uptime.TotalSeconds, seconds, seconds + 5);
        Assert.InRange(runState.BootTime, DateTime.Now.AddSeconds(-seconds - 5), DateTime.Now.AddSeconds(-seconds + 5));
    }
}
