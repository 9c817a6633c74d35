/*
 * Contract for querying pending OS updates and installing them, with the outcome reported as an
 * InstallRequestResult.
 */
namespace RENSAREN.Platform.Operations.Update;

public interface IOperatingSystemUpdateInformation
{
    #region Operations
    InstallRequestResult InstallUpdates();
    #endregion

    #region Properties
    bool IsRebootRequired { get; }
    bool Available { get; }

    int AvailableCount { get; }

    bool IsInstallInProgress { get; }
    #endregion
}
