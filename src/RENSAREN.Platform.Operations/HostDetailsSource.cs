/*
 * Gathers a snapshot of the current machine: host name, DNS domain, resolved IPv4 and IPv6
 * addresses, OS family, version, vendor, distribution version and a host-type classification.
 * GetHostDetails drives the work and calls private helpers that each probe one source, such as
 * /etc/os-release, /proc files, CPUID or the Windows registry. Nothing is cached, so every call
 * repeats the DNS lookup and the file reads. Exceptions raised by these probes are not caught here
 * and reach the caller.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

namespace RENSAREN.Platform.Operations.Host;

public static class HostDetailsSource
{
    /// <summary>
    /// Linux distribution metadata file made of KEY=value lines, read by both GetOSVendor and
    /// GetOSDistroVersion.
    /// </summary>
    private const string osReleaseFile = "/etc/os-release";

    /// <summary>
    /// Builds a new HostDetails on each call by combining DNS results with the platform probes
    /// below.
    /// </summary>
    public static HostDetails GetHostDetails()
    {
        string hostname = Dns.GetHostName();
        // The DNS domain reported by the network stack, which is an empty string when none is
        // configured.
        string domainname = IPGlobalProperties.GetIPGlobalProperties().DomainName;

        List<string> ip4Addresses = new List<string>();
        List<string> ip6Addresses = new List<string>();
        // Resolves the machine's own name and sorts each returned address by family. Addresses of
        // any other family are dropped, and a failed resolution throws out of this method.
        Dns.GetHostEntry(hostname).AddressList.ToList().ForEach(ip =>
        {
            if (ip.AddressFamily == AddressFamily.InterNetwork)
            {
                ip4Addresses.Add(ip.ToString());
            }
            else if (ip.AddressFamily == AddressFamily.InterNetworkV6)
            {
                ip6Addresses.Add(ip.ToString());
            }
        });

        HostDetails hostDetails = new()
        {
            Hostname = hostname,
            DomainName = domainname,
            IP4Addresses = ip4Addresses,
            IP6Addresses = ip6Addresses,
        };

        // The platform checks run in Windows, Linux, OSX order and the first match wins. Any other
        // platform gives "Unknown".
        hostDetails.OperatingSystem = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "Windows" :
            RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? "Linux" :
            RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? "MacOS" :
            "Unknown";

        hostDetails.OSVersion = Environment.OSVersion.Version.ToString();
        hostDetails.DistributionVersion = Environment.OSVersion.Version.ToString();
        hostDetails.OSVendor = GetOSVendor();
        hostDetails.DistributionVersion = GetOSDistroVersion();
        // This can throw NotImplementedException through IsHyperVGuestVm on a platform other than
        // Windows or Linux, when the hypervisor probe reaches that check.
        hostDetails.HostTypeInformation = GetHostTypeInformation();

        return hostDetails;
    }

    /// <summary>
    /// Tests run in priority order and the first that holds decides the type. A WSL2 host that also
    /// reports a hypervisor is classed as WSL2, and a container inside a VM is classed as Virtual.
    /// Every branch overwrites the initial value, so HostType.Unknown never leaves this method.
    /// </summary>
    private static HostTypeInformation GetHostTypeInformation()
    {
        HostTypeInformation hostType = new(HostType.Unknown, "The host type is unknown.");
        if (IsRunningInWSL2())
        {
            hostType = new(HostType.WSL2, "Running inside a Windows Subsystem for Linux 2 (WSL 2) instance");
        }
        else if (IsRunningUnderHypervisor())
        {
            hostType = new(HostType.Virtual, "Running under a hypervisor");
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux) && File.Exists("/.dockerenv"))
        {
            hostType = new(HostType.Container, "Running inside a Docker container");
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux) && File.Exists("/run/.containerenv"))
        {
            hostType = new(HostType.Container, "Running inside a containerized environment");
        }
        else
        {
            hostType = new(HostType.Physical, "Running on a physical machine");
        }

        return hostType;
    }

    /// <summary>
    /// Returns a fixed vendor for Windows and macOS. On Linux it takes the NAME value from
    /// /etc/os-release, e.g. NAME="Example Linux" gives Example Linux. A line such as PRETTY_NAME=
    /// does not match, because the key must start the line. A missing file or key, or any other
    /// platform, yields "Unknown".
    /// </summary>
    private static string GetOSVendor()
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            return "Microsoft";
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            return "Apple";
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            if (File.Exists(osReleaseFile))
            {
                string name = File.ReadLines(osReleaseFile).FirstOrDefault(l => l.StartsWith("NAME=", StringComparison.OrdinalIgnoreCase));
                if (name != null)
                {
                    // Trim('"') strips double quotes from both ends only, so unquoted values pass
                    // through and single-quoted values keep their quotes.
                    return name.Substring("NAME=".Length).Trim('"');
                }
            }
        }

        return "Unknown";
    }

    /// <summary>
    /// On non-Linux platforms this returns Environment.OSVersion.Version as text. On Linux it
    /// returns VERSION_ID from /etc/os-release, e.g. VERSION_ID="22.04" gives 22.04, or an empty
    /// string when the file or the key is missing.
    /// </summary>
    private static string GetOSDistroVersion()
    {
        string distroVersion = string.Empty;
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            distroVersion = Environment.OSVersion.Version.ToString();
        }
        else
        {
            if (File.Exists(osReleaseFile))
            {
                string versionId = File.ReadLines(osReleaseFile).FirstOrDefault(l => l.StartsWith("VERSION_ID=", StringComparison.OrdinalIgnoreCase));
                if (versionId != null)
                {
                    return versionId.Substring("VERSION_ID=".Length).Trim('"');
                }
            }
        }

        return distroVersion;
    }

    /// <summary>
    /// Detects WSL2 by a case-insensitive search for "WSL2" in the kernel release string, and then
    /// in /proc/version. Non-Linux hosts return false at once, and a string containing "WSL"
    /// without the 2 does not match.
    /// </summary>
    private static bool IsRunningInWSL2()
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            return false;
        }

        if (File.Exists("/proc/sys/kernel/osrelease") &&
            File.ReadAllText("/proc/sys/kernel/osrelease").IndexOf("WSL2", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return true;
        }

        if (File.Exists("/proc/version") &&
            File.ReadAllText("/proc/version").IndexOf("WSL2", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Uses CPUID, where leaf 1 ECX bit 31 is the hypervisor-present bit. Without x86 support the
    /// method returns false, so non-x86 hosts are never classed as Virtual by this check.
    /// </summary>
    private static bool IsRunningUnderHypervisor()
    {
        int[] cpuInfo = new int[4];
        string vendorId = string.Empty;

        if (!System.Runtime.Intrinsics.X86.X86Base.IsSupported)
        {
            return false;
        }

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            var (eax, ebx, ecx, edx) = System.Runtime.Intrinsics.X86.X86Base.CpuId(1, 0);
            cpuInfo[0] = eax;
            cpuInfo[1] = ebx;
            cpuInfo[2] = ecx;
            cpuInfo[3] = edx;
            // 1 << 31 is int.MinValue, so the mask keeps only the top bit of ECX and the test is
            // nonzero exactly when that bit is set.
            bool hypervisorPresent = (cpuInfo[2] & (1 << 31)) != 0;
            if (!hypervisorPresent)
            {
                return false;
            }

            // Leaf 0x40000000 is queried only after the present bit is set. Its EBX, ECX and EDX
            // hold a 12-byte vendor signature in that order.
            var (_, ebx2, ecx2, edx2) = System.Runtime.Intrinsics.X86.X86Base.CpuId(0x40000000, 0);
            byte[] vendorIdBytes = new byte[12];
            // BitConverter uses machine byte order, which is little-endian on x86, so each
            // register's bytes are copied in the order the signature characters are stored.
            Buffer.BlockCopy(BitConverter.GetBytes(ebx2), 0, vendorIdBytes, 0, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(ecx2), 0, vendorIdBytes, 4, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(edx2), 0, vendorIdBytes, 8, 4);
            vendorId = Encoding.ASCII.GetString(vendorIdBytes);
        }
        else
        {
            var (eax, ebx, ecx, edx) = System.Runtime.Intrinsics.X86.X86Base.CpuId(1, 0);
            cpuInfo[0] = eax;
            cpuInfo[1] = ebx;
            cpuInfo[2] = ecx;
            cpuInfo[3] = edx;
            bool hypervisorPresent = (cpuInfo[2] & (1 << 31)) != 0;
            if (!hypervisorPresent)
            {
                return false;
            }

            var (_, ebx2, ecx2, edx2) = System.Runtime.Intrinsics.X86.X86Base.CpuId(0x40000000, 0);
            byte[] vendorIdBytes = new byte[12];
            Buffer.BlockCopy(BitConverter.GetBytes(ebx2), 0, vendorIdBytes, 0, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(ecx2), 0, vendorIdBytes, 4, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(edx2), 0, vendorIdBytes, 8, 4);
            vendorId = Encoding.ASCII.GetString(vendorIdBytes);
        }

        // With this signature the host counts as virtual only when the product name also says so.
        // Any other signature counts as virtual directly.
        if (vendorId == "Microsoft Hv")
        {
            if (IsHyperVGuestVm())
            {
                return true;
            }

            return false;
        }

        return true;
    }

    /// <summary>
    /// Reads the system product name from the BIOS registry key on Windows, or from the DMI
    /// product_name file on Linux, and searches it case-insensitively for "Virtual Machine". A
    /// missing value or file leaves an empty string and gives false. Other platforms throw
    /// NotImplementedException.
    /// </summary>
    private static bool IsHyperVGuestVm()
    {
        string result = string.Empty;
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            // GetValue returns null when the key or value is missing. The as-cast and ?? turn
            // that, or a value that is not a string, into an empty string.
            result = Microsoft.Win32.Registry.GetValue(
                @"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS",
                "SystemProductName",
                null) as string ?? string.Empty;
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            if (File.Exists("/sys/class/dmi/id/product_name"))
            {
                result = File.ReadAllText("/sys/class/dmi/id/product_name").Trim();
            }
        }
        else
        {
            throw new NotImplementedException("IsHyperVGuestVm is not supported on this platform.");
        }

        return result.IndexOf("Virtual Machine", StringComparison.OrdinalIgnoreCase) >= 0;
    }
}
