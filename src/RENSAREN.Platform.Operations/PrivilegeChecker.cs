/*
 * Reports whether the process runs with administrative rights, and can throw when it does not. On
 * Windows the current identity counts as privileged if it is in the Administrators role or its
 * token is elevated. On other platforms only a real user id of 0 counts.
 */
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace RENSAREN.Platform.Operations.Common;

public static class PrivilegeChecker
{
    #region Privilege Native Platform definitions
    /// <summary>
    /// getuid returns the real user id, so a process running setuid root under another real user
    /// still reports a non-zero id.
    /// </summary>
    [DllImport("libc")]
    private static extern uint getuid();

    [DllImport("advapi32.dll", SetLastError = true)]
    private static extern bool GetTokenInformation(
        IntPtr tokenHandle,
        TOKEN_INFORMATION_CLASS tokenInformationClass,
        IntPtr tokenInformation,
        uint tokenInformationLength,
        out uint returnLength
        );

    /// <summary>
    /// Sequential layout makes the managed struct match the four-byte native buffer that
    /// GetTokenInformation fills.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct TOKEN_ELEVATION
    {
        public uint TokenIsElevated;
    }
    private enum TOKEN_INFORMATION_CLASS
    {
        TokenElevation = 20,
    }
    #endregion

    #region Constants
    private const string AdminPrivilegeErrorMessage = "This operation requires elevated privileges. Please run the application as an administrator user with elevated privileges.";
    #endregion

    #region Method 
    /// <summary>
    /// Throws UnauthorizedAccessException with the given message, or the default text, when
    /// HasElevatedPrivileged is false. Otherwise it returns without effect.
    /// </summary>
    public static void AssertAdministratorPrivileges(string message = AdminPrivilegeErrorMessage)
    {
        if (!HasElevatedPrivileged())
        {
            throw new UnauthorizedAccessException(message);
        }
    }

    public static bool HasElevatedPrivileged()
    {
        bool isElevatedPrivileged = false;

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            WindowsIdentity windowsIdentity = WindowsIdentity.GetCurrent();
            bool isInAdministratorRole = new WindowsPrincipal(windowsIdentity).IsInRole(WindowsBuiltInRole.Administrator);
            // The token handle belongs to windowsIdentity, so it must be read before the Dispose
            // call below closes it.
            bool isElevated = IsTokenElevated(windowsIdentity.Token);
            windowsIdentity.Dispose();
            isElevatedPrivileged = isInAdministratorRole || isElevated;
        }
        else
        {
            isElevatedPrivileged = getuid() == 0;
        }

        return isElevatedPrivileged;
    }

    private static bool IsTokenElevated(IntPtr tokenHandle)
    {
        // Allocates an unmanaged buffer sized to TOKEN_ELEVATION and frees it in finally on every
        // path, including when the native call fails. A failed call reads as not elevated.
        int tokenInformationLength = Marshal.SizeOf<TOKEN_ELEVATION>();
        IntPtr tokenInformation = Marshal.AllocHGlobal(tokenInformationLength);

        try
        {
            if (GetTokenInformation(
                tokenHandle,
            TOKEN_INFORMATION_CLASS.TokenElevation,
                tokenInformation,
                (uint)tokenInformationLength,
            out _))
            {
                var tokenElevation = Marshal.PtrToStructure<TOKEN_ELEVATION>(tokenInformation);
                return tokenElevation.TokenIsElevated != 0;
            }
            return false;
        }
        finally
        {
            Marshal.FreeHGlobal(tokenInformation);
        }
    }
    #endregion
}
