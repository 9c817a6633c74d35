using System.ServiceProcess;

namespace RENSAREN.Platform.Operations.Service;

public enum ServiceStatus
{
    //
    // Summary:
    //     The service is not running.
    Stopped = 1,
    //
    // Summary:
    //     The service is starting.
    StartPending = 2,
    //
    // Summary:
    //     The service is stopping.
    StopPending = 3,
    //
    // Summary:
    //     The service is running.
    Running = 4,
    //
    // Summary:
    //     The service continue is pending.
    ContinuePending = 5,
    //
    // Summary:
    //     The service pause is pending.
    PausePending = 6,
    //
    // Summary:
    //     The service is paused.
    Paused = 7
}
