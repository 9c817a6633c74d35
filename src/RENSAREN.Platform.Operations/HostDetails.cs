/*
 * Plain data holder for one snapshot of a machine's identity, network addresses and OS details.
 * Setters are internal, so only code in this assembly can fill the values in.
 */
using System;
using System.Collections.Generic;

namespace RENSAREN.Platform.Operations.Host;

public class HostDetails
{
    #region Properties
    public string Hostname { get; internal set; }

    public string DomainName { get; internal set; }

    public string OperatingSystem { get; internal set; }

    public string OSVersion { get; internal set; }
    public string OSVendor { get; internal set; }

    public string DistributionVersion { get; internal set; }
    public List<string> IP4Addresses { get; internal set; }

    public List<string> IP6Addresses { get; internal set; }

    /// <summary>
    /// Defaults to Unknown with empty details, so the property is non-null even before host-type
    /// detection has run.
    /// </summary>
    public HostTypeInformation HostTypeInformation { get; internal set; } = new HostTypeInformation(HostType.Unknown, string.Empty);
    #endregion
}
