using System;

namespace RENSAREN.Platform.Operations.Service;

/// <summary>
/// Platform-neutral handle to an operating-system service. Property values may be cached, so call
/// Refresh before reading state that must be current. After Close the handle's resources are
/// released and it should not be used again. The WaitForStatus overload without a timeout sets no
/// bound of its own.
/// </summary>
public interface IOSServiceDetailsFacade
{
    #region Properties
    /// <summary>
    /// Gets the name of the service.
    /// </summary>
    string ServiceName { get; }


    /// <summary>
    /// Gets the friendly name of the service.
    /// </summary>
    string DisplayName { get; }

    /// <summary>
    /// Gets the service status.
    /// </summary>
    ServiceStatus Status { get; }

    /// <summary>
    /// Gets a value that indicates if the service can be stopped.
    /// </summary>
    bool CanStop { get; }

    /// <summary>
    /// Gets a value that indicates if the service can be paused and resumed.
    /// </summary>
    bool CanPauseAndContinue { get; }

    /// <summary>
    /// Gets a value that indicates if the service can be notified when the system shuts down.
    /// </summary>
    bool CanShutdown { get; }
    #endregion

    #region Operations 
    /// <summary>
    /// Stops the service and any other services that are dependent on it.
    /// </summary>
    void Stop();

    /// <summary>
    /// Releases all resources used by this service.
    /// </summary>
    void Close();

    /// <summary>
    /// Continues a service after it has been paused.
    /// </summary>
    void Continue();

    /// <summary>
    /// Pauses the service.
    /// </summary>
    void Pause();

    /// <summary>
    /// Refreshes all cached property values.
    /// </summary>
    void Refresh();

    /// <summary>
    /// Starts the service when implemented.
    /// </summary> 
    void Start();

    /// <summary>
    /// Starts the service, passing the specified startup arguments to the service when implemented.
    /// </summary>
    void Start(string[] args);

    /// <summary>
    /// Waits for the service to reach the requested status.
    /// </summary>
    void WaitForStatus(ServiceStatus desiredStatus);

    /// <summary>
    /// Waits for the service to reach the requested status for a given time interval.
    /// </summary>
    /// <param name="desiredStatus">The status to wait for.</param>
    /// <param name="timeout">A <see cref="System.TimeSpan"/> indicating the amount of time to wait for the service to reach the given status.</param>
    void WaitForStatus(ServiceStatus desiredStatus, TimeSpan timeout);
    #endregion
}
