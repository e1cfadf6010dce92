/*
 * P/Invoke declarations for kernel32, advapi32 and wtsapi32: debug output, file enumeration,
 * handle closing, SID-to-account lookup, and Terminal Services session enumeration and queries.
 * Imports marked SetLastError = true let callers read the Win32 error through
 * Marshal.GetLastWin32Error after a failed call.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Lorsalia.Utilities.Generic
{
    /// <summary>
    /// Windows API imports shared by the Windows-only helpers of this namespace.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// The Win32 error code that GetLastWin32Error gives when access is refused.
        /// </summary>
        internal const int ERROR_ACCESS_DENIED = 5;

        /// <summary>
        /// Mirrors the Windows SID_NAME_USE values that LookupAccountSid reports; the members after
        /// SidTypeUser count up from 1, so their order must match the Windows enumeration.
        /// </summary>
        internal enum SID_NAME_USE
        {
            SidTypeUser = 1,
            SidTypeGroup,
            SidTypeDomain,
            SidTypeAlias,
            SidTypeWellKnownGroup,
            SidTypeDeletedAccount,
            SidTypeInvalid,
            SidTypeUnknown,
            SidTypeComputer,
            SidTypeLabel,
            SidTypeLogonSession,
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        internal static extern void OutputDebugString(string lpOutputString);

        /// <summary>
        /// On failure it returns INVALID_HANDLE_VALUE; a handle it does return is closed with
        /// FindClose, not CloseHandle.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr FindFirstFile(string lpFileName, out WIN32_FIND_DATA lpFindFileData);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool FindNextFile(IntPtr hFindFile, out WIN32_FIND_DATA lpFindFileData);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool FindClose(IntPtr hFindFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// cchName and cchReferencedDomainName give the buffer sizes in characters; when a buffer
        /// is too small, the call fails and sets them to the size needed.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool LookupAccountSid(string lpSystemName, byte[] Sid, StringBuilder lpName, ref uint cchName,
            StringBuilder ReferencedDomainName, ref uint cchReferencedDomainName, out SID_NAME_USE peUse);

        /// <summary>
        /// The server handle it returns is released with WTSCloseServer.
        /// </summary>
        [DllImport("wtsapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr WTSOpenServer(string pServerName);

        [DllImport("wtsapi32.dll")]
        internal static extern void WTSCloseServer(IntPtr hServer);

        /// <summary>
        /// Returns non-zero on success; ppSessionInfo receives an array of WTS_SESSION_INFOW.
        /// </summary>
        [DllImport("wtsapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int WTSEnumerateSessions(IntPtr hServer, int Reserved, int Version,
            ref IntPtr ppSessionInfo, ref int pCount);

        /// <summary>
        /// Frees the buffers that WTSEnumerateSessions and WTSQuerySessionInformationW allocate.
        /// </summary>
        [DllImport("wtsapi32.dll")]
        internal static extern void WTSFreeMemory(IntPtr pMemory);

        /// <summary>
        /// ExactSpelling binds the Unicode W export by its exact name; the buffer in ppBuffer must
        /// be released with WTSFreeMemory.
        /// </summary>
        [DllImport("wtsapi32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern bool WTSQuerySessionInformationW(IntPtr hServer, int SessionId, WTS_INFO_CLASS WTSInfoClass,
            out IntPtr ppBuffer, out uint pBytesReturned);
    }
}
