using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace Lorsalia.Utilities.Generic
{
    public static partial class WtsUtils
    {
        /// <summary>
        /// WTS_SESSION_INFOW, the element of the WTSEnumerateSessions array.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct WTS_SESSION_INFO
        {
            public int SessionId;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pWinStationName;
            public WTS_CONNECTSTATE_CLASS State;
        }

        /// <summary>
        /// The zero handle stands for the local server and is never closed.
        /// </summary>
        public static void CloseServer(IntPtr serverHandle)
        {
            if (serverHandle != IntPtr.Zero)
            {
                NativeMethods.WTSCloseServer(serverHandle);
            }
        }

        /// <summary>
        /// Copies the session array out of the buffer that WTSEnumerateSessions allocated and frees it.
        /// </summary>
        internal static WTS_SESSION_INFO[] EnumerateSessions(IntPtr serverHandle)
        {
            IntPtr ppSessionInfo = IntPtr.Zero;
            int count = 0;
            if (NativeMethods.WTSEnumerateSessions(serverHandle, 0, 1, ref ppSessionInfo, ref count) == 0)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            try
            {
                var sessions = new WTS_SESSION_INFO[count];
                int size = Marshal.SizeOf(typeof(WTS_SESSION_INFO));
                for (int i = 0; i < count; i++)
                {
                    sessions[i] = (WTS_SESSION_INFO)Marshal.PtrToStructure(ppSessionInfo + i * size, typeof(WTS_SESSION_INFO));
                }
                return sessions;
            }
            finally
            {
                NativeMethods.WTSFreeMemory(ppSessionInfo);
            }
        }

        /// <summary>
        /// Counts the active and disconnected sessions that have a user, which leaves out the
        /// services session, listeners and an unused console. The console station is counted only
        /// when countConsoleSession is set.
        /// </summary>
        public static int GetSessionCount(IntPtr serverHandle, bool countConsoleSession, TextWriter debugLog = null)
        {
            int count = 0;
            foreach (WTS_SESSION_INFO session in EnumerateSessions(serverHandle))
            {
                if (session.State != WTS_CONNECTSTATE_CLASS.WTSActive && session.State != WTS_CONNECTSTATE_CLASS.WTSDisconnected)
                {
                    continue;
                }
                string user = WTSQuerySessionInformationString(serverHandle, session.SessionId, WTS_INFO_CLASS.WTSUserName);
                bool isConsole = string.Equals(session.pWinStationName, "Console", StringComparison.OrdinalIgnoreCase);
                bool counted = !string.IsNullOrEmpty(user) && (countConsoleSession || !isConsole);
                debugLog?.WriteLine("Session {0} '{1}' {2} user '{3}' counted {4}", session.SessionId, session.pWinStationName, session.State, user, counted);
                if (counted)
                {
                    count++;
                }
            }
            return count;
        }
    }
}
