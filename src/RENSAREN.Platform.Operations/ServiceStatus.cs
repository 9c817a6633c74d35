namespace RENSAREN.Platform.Operations.Service;

/// <summary>
/// Numbering matches System.ServiceProcess.ServiceControllerStatus, so a cast keeps its meaning.
/// Zero is not a member, so default(ServiceStatus) names no state.
/// </summary>
public enum ServiceStatus
{
    /// <summary>The service is not running.</summary>
    Stopped = 1,
    /// <summary>The service is starting.</summary>
    StartPending = 2,
    /// <summary>The service is stopping.</summary>
    StopPending = 3,
    /// <summary>The service is running.</summary>
    Running = 4,
    /// <summary>The service continue is pending.</summary>
    ContinuePending = 5,
    /// <summary>The service pause is pending.</summary>
    PausePending = 6,
    /// <summary>The service is paused.</summary>
    Paused = 7
}
