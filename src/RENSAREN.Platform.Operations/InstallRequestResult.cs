/*
 * Outcome of an update install request; NoResult is 0 and the default.
 */
namespace RENSAREN.Platform.Operations.Update;

public enum InstallRequestResult
{
    NoResult,
    Succeeded,
    AnotherInstallInProgress,
    Failed,
}
