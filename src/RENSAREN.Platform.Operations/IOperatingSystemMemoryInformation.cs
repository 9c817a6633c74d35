using System;

namespace RENSAREN.Platform.Operations.Memory;

/// <summary>
/// Memory figures are in bytes, and they match the ulong input of FormatUtility.AutoFormatMemory.
/// Refresh re-reads the values that the properties report.
/// </summary>
internal interface IOperatingSystemMemoryInformation
{
    #region Operations
    void Refresh();
    #endregion

    #region Properties
    /// <summary>
    /// The total amount of physical memory available in bytes
    /// </summary> 
    ulong TotalPhysicalMemory { get; }

    /// <summary>
    /// The amount of physical memory currently available in bytes
    /// </summary>
    ulong CurrentFreeMemory { get; }

    /// <summary>
    /// The amount of physical memory currently in use(TotalPhysicalMemory − CurrentFreeMemory)
    /// </summary>
    ulong CurrentUsedMemory { get; }

    ulong TotalSwapMemory { get; }

    ulong CurrentFreeSwapMemory { get; }

    ulong CurrentUsedSwapMemory { get; }

    #endregion
}
