using System;

namespace RENSAREN.Platform.Operations.SysRunState;

/// <summary>
/// Reboot and Shutdown act on the whole machine, not on this process.
/// </summary>
internal interface IOperatingSystemSysRunStateInformation
{
    #region Operations
    void Reboot();
    void Shutdown();
    void Refresh();
    #endregion

    #region Properties
    /// <summary>
    /// Duration the system has been running
    /// </summary>
    TimeSpan Uptime { get; }


    DateTime BootTime { get; }
    #endregion
}
