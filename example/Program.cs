/*
 * Prints a one-pass report of the local machine: host name and domain, OS and addresses, whether
 * the process runs elevated, uptime and boot time, pending OS updates, and then every service the
 * service source returns. Each section calls its own static source once, in order, and writes the
 * result straight to the console.
 */
using RENSAREN.Platform.Operations.Common;
using RENSAREN.Platform.Operations.Host;
using RENSAREN.Platform.Operations.Service;
using RENSAREN.Platform.Operations.SysRunState;
using RENSAREN.Platform.Operations.Update;

HostDetails host = HostDetailsSource.GetHostDetails();
Console.WriteLine($"Host: {host.Hostname} (domain '{host.DomainName}')");
Console.WriteLine($"OS: {host.OperatingSystem} {host.OSVersion}, {host.OSVendor} {host.DistributionVersion}");
Console.WriteLine($"IPv4: {FormatUtility.AutoFormatCollection(host.IP4Addresses)}, IPv6: {FormatUtility.AutoFormatCollection(host.IP6Addresses)}");
Console.WriteLine(host.HostTypeInformation);
Console.WriteLine($"Elevated: {PrivilegeChecker.HasElevatedPrivileged()}");

SysRunStateDetails runState = OSSysRunStateDetailsSource.GetCurrentSysRunStateDetails();
Console.WriteLine($"Uptime: {runState.Uptime}, booted at {runState.BootTime}");

OSUpdateDetails updates = OSUpdateDetailsSource.GetOSUpdateDetails();
Console.WriteLine($"Updates available: {updates.AvailableCount} ({updates.Available}), reboot required: {updates.IsRebootRequired}, install in progress: {updates.IsInstallInProgress}");

// Each service is printed through its own ToString.
foreach (OSServiceDetails service in OSServiceDetailsSource.GetServiceDetails())
{
    Console.WriteLine(service);
}
