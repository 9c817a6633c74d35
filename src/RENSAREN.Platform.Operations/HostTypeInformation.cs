/*
 * Pairs a host classification with a readable description. ToString joins both, as in "HostType:
 * Physical, MoreDetails: Running on a physical machine".
 */
namespace RENSAREN.Platform.Operations.Host;

public class HostTypeInformation
{
    #region Constructors
    /// <summary>
    /// Internal, so only this assembly creates instances.
    /// </summary>
    internal HostTypeInformation(HostType hostType, string moreDetails)
    {
        this.HostType = hostType;
        this.MoreDetails = moreDetails;
    }
    #endregion

    #region Properties
    public HostType HostType { get; internal set; }

    public string MoreDetails { get; internal set; }
    #endregion

    #region Methods
    public override string ToString()
    {
        return $"HostType: {this.HostType}, MoreDetails: {MoreDetails}";
    }
    #endregion
}
