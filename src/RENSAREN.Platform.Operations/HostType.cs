/*
 * Host classifications; Unknown is 0 and the default value.
 */
namespace RENSAREN.Platform.Operations.Host;

public enum HostType
{
    Unknown,
    Physical,
    Virtual,
    Container,
    WSL2
}
