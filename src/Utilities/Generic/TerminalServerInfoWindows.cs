/*
 * Wraps the Windows Remote Desktop Services API for one server. The constructor opens a server
 * handle through WtsUtils, and every per-session query and action passes that handle to Wtsapi32
 * or to WtsUtils helpers. Resetting a session runs the system reset.exe instead of a WTS call.
 * StartNotifier creates a SessionChangeNotifierWindowsForm bound to this instance. The internal
 * methods that register a window handle for WTS session notifications, and OnNotify, which raises
 * SessionChanged, are the entry points left for that form. Static helpers check over WMI whether a
 * host requires Network Level Authentication, log off sessions whose user matches patterns, and
 * add a program to the RemoteApp allow list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Lorsalia.Utilities.Generic;
using Lorsalia.CloudConnect.Utilities;
using System.Net.NetworkInformation;

namespace Lorsalia.Utilities.Generic
{
    public class TerminalServerInfoWindows : ITerminalServerInfo, IDisposable
    {
        // 0xffffffff is defined in Remote Data Structures which is defined 
        // in Remote Desktop Pluggable Protocol (rdpbase.dll)
        private static int WTS_CURRENT_SESSION = -1; 

        // Resets a session().
        private static readonly string RESET_EXE_PATH = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "reset.exe");

        [DllImport("Wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSLogoffSession(
            IntPtr hServer,
            int SessionId,
            bool bWait);

        [DllImport("Wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSDisconnectSession(
            IntPtr hServer,
            int sessionId,
            bool bWait);


        [DllImport("Wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSSendMessage(
            IntPtr hServer,
            [MarshalAs(UnmanagedType.I4)]
            int SessionId,
            String pTitle,
            [MarshalAs(UnmanagedType.U4)]
            int TitleLength,
            String pMessage,
            [MarshalAs(UnmanagedType.U4)]
            int MessageLength,
            [MarshalAs(UnmanagedType.U4)]
            int Style,
            [MarshalAs(UnmanagedType.U4)]
            int Timeout,
            [MarshalAs(UnmanagedType.U4)]
            out int pResponse,
            bool bWait);


        [DllImport("Wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSRegisterSessionNotificationEx(
            IntPtr hServer,
            IntPtr hWnd,
            [MarshalAs(UnmanagedType.U4)]
            int dwFlags);


        [DllImport("Wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSUnRegisterSessionNotificationEx(
            IntPtr hServer,
            IntPtr hWnd);

        [DllImport("Wtsapi32.dll", SetLastError = true)]
        public static extern bool WTSVirtualChannelWrite(
            IntPtr channelHandle,
            byte[] data,
            int length,
            ref int bytesWritten);


        [DllImport("Wtsapi32.dll", SetLastError = true)]
        public static extern bool WTSVirtualChannelRead(
        IntPtr channelHandle,
        uint TimeOut,
        byte[] data,
        int length,
        ref int bytesReaded);

        [DllImport("Wtsapi32.dll")]
        public static extern IntPtr WTSVirtualChannelOpen(
                IntPtr server,
                int sessionId
                , [MarshalAsAttribute(UnmanagedType.LPStr)] string virtualName
                );

        [DllImport("Wtsapi32.dll")]
        public static extern bool WTSVirtualChannelClose(
                IntPtr channelHandle
                );

        protected string m_ServerNameConfigured;
        protected string m_ServerName;

        private IntPtr m_CurrentServerHandle = IntPtr.Zero;
        /// <summary>
        /// Handle returned by WtsUtils.OpenServer, or zero when opening failed. Every per-session
        /// call passes it.
        /// </summary>
        private IntPtr m_serverHandle = IntPtr.Zero;
        /// <summary>
        /// Non-null only between StartNotifier and StopNotifier.
        /// </summary>
        private SessionChangeNotifierWindowsForm m_Form;

        //
        // Properties
        //

        public string Server
        {
            get
            {
                return m_ServerName;
            }
        }

        public event SessionChangedDelegate SessionChanged;

        public bool TryGetSession(int sessionId, out RdpSessionInfo sessionInfo)
        {
            // GetSession returns null for any failure other than ApplicationException, and that
            // null becomes false here.
            sessionInfo = GetSession(sessionId);
            return sessionInfo != null;
        }

        //
        // Notifier
        //

        internal void OnNotify(SessionChangeEvents ev, int sessionId)
        {
            // Forwards every event unchanged, with no filtering or counting. Nothing happens when
            // no handler is attached.
            if (SessionChanged != null)
            {
                SessionChanged(this, ev, sessionId);
            }
        }


        /// <summary>
        /// Reads UserAuthenticationRequired from the Win32_TSGeneralSetting class over WMI. The
        /// result comes from the last instance the callback sees, and stays false if the callback
        /// never runs.
        /// </summary>
        public static bool RequiresNla(string hostname, string user = null, string password = null)
        {
            ManagementScope scope = WmiUtils.ConnectToManagementScope(@"\\{0}\root\cimv2\TerminalServices", hostname, user, password);

            bool nlaRequired = false;

            using (var wmiTsClass = new ManagementClass(scope, new ManagementPath("Win32_TSGeneralSetting"), null))
            {
                WmiUtils.WithManagementCollection(wmiTsClass, (mo) =>
                {
                    nlaRequired = (uint)mo["UserAuthenticationRequired"] == 1; 
                });
            }

            return nlaRequired;
        }

        public TerminalServerInfoWindows() : this(serverName: null) { }

        /// <summary>
        /// OpenServer returns a zero handle for the local host only: Server becomes null and the
        /// local DNS host name is kept as the configured name. The zero handle then stays in use,
        /// and the WTS API treats a zero handle as the local server.
        /// </summary>
        public TerminalServerInfoWindows(string serverName)
        {
            m_CurrentServerHandle = IntPtr.Zero;
            m_serverHandle = IntPtr.Zero;
             

            m_serverHandle = WtsUtils.OpenServer(serverName);
            if (m_serverHandle == IntPtr.Zero)
            {
                m_ServerName = null;
                m_ServerNameConfigured = NetworkUtilities.DnsGetHostName();
                return;
            }

            this.m_ServerName = serverName;
            this.m_ServerNameConfigured = serverName;
        }

        public int GetCurrentSessionId()
        {
            return WtsUtils.WTSQuerySessionInformationInt(m_serverHandle, WTS_CURRENT_SESSION, WTS_INFO_CLASS.WTSSessionId);
        }

        public int GetSessionCount(bool countConsoleSession)
        {
            return WtsUtils.GetSessionCount(m_serverHandle, countConsoleSession);
        }

        public Dictionary<int, RdpSessionInfo> GetSessions()
        {
            // Every enumerated session that GetSession can read, keyed by its id.
            Dictionary<int, RdpSessionInfo> res = new Dictionary<int, RdpSessionInfo>();
            foreach (WtsUtils.WTS_SESSION_INFO session in WtsUtils.EnumerateSessions(m_serverHandle))
            {
                RdpSessionInfo info = GetSession(session.SessionId);
                if (info != null)
                {
                    res[session.SessionId] = info;
                }
            }
            return res;
        }

        #region Per-session methods

        /// <summary>
        /// Gathers the WTSSessionInfo record, client name, client build and protocol type into one
        /// RdpSessionInfo. An ApplicationException is rethrown, and any other failure returns null.
        /// </summary>
        public RdpSessionInfo GetSession(int sessionId)
        {
            try
            {
                WTSINFO wtsInfo = WtsUtils.WTSQuerySessionInformationWtsInfo(
                      m_serverHandle, sessionId, WTS_INFO_CLASS.WTSSessionInfo);

                // The listener session may report id 0 instead of the id asked for, so that case
                // passes the check.
                DebuggingNoTranslate.AlwaysAssertNoStack(sessionId == wtsInfo.SessionId  ||
                                                         (wtsInfo.SessionId == 0 && wtsInfo.State == WTS_CONNECTSTATE_CLASS.WTSListen));

                RdpSessionInfo sessionInfo = new RdpSessionInfo(sessionId);
                // Server is null when the handle could not be opened, and the configured host name
                // is used instead.
                sessionInfo.Host = this.Server ?? this.m_ServerNameConfigured;
                sessionInfo.Status = wtsInfo.State;
                sessionInfo.StationName = wtsInfo.WinStationName;
                // FromFileTime converts the raw file time to local time.
                sessionInfo.ConnectTime = DateTime.FromFileTime(wtsInfo.ConnectTime);

                sessionInfo.ClientName = WtsUtils.WTSQuerySessionInformationString(m_serverHandle, sessionId, WTS_INFO_CLASS.WTSClientName);
                sessionInfo.ClientBuild = WtsUtils.WTSQuerySessionInformationInt(m_serverHandle, sessionId, WTS_INFO_CLASS.WTSClientBuildNumber);
                // User is null for a session without a user name, domain and name joined by a
                // backslash when a domain is reported, and otherwise the bare name.
                if (string.IsNullOrEmpty(wtsInfo.UserName))
                {
                    sessionInfo.User = null;
                }
                else if (!string.IsNullOrEmpty(wtsInfo.Domain))
                {
                    sessionInfo.User = wtsInfo.Domain + @"\" + wtsInfo.UserName;
                }
                else
                {
                    sessionInfo.User = wtsInfo.UserName;
                }
                // A failed protocol query is not fatal: the session is still returned, with
                // WTSUnknown as its protocol type.
                try
                {
                    sessionInfo.ProtocolType = (WTS_PROTOCOL_TYPE)WtsUtils.WTSQuerySessionInformationUshort(
                        m_serverHandle, sessionId, WTS_INFO_CLASS.WTSClientProtocolType);
                }
                catch
                {
                    sessionInfo.ProtocolType = WTS_PROTOCOL_TYPE.WTSUnknown;
                }
                // A console protocol type is kept only for the station named console, compared
                // case-insensitively. Any other station that reports it is marked WTSUnknown.
                if (sessionInfo.ProtocolType == WTS_PROTOCOL_TYPE.WTSProtocolTypeConsole
                    && !StringUtilities.EqualsInvariantIgnoreCase(sessionInfo.StationName, "console"))
                {
                    sessionInfo.ProtocolType = WTS_PROTOCOL_TYPE.WTSUnknown;
                }

                return sessionInfo;
            }
            catch (ApplicationException)
            {
                throw;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns true on success. On failure it either throws a Win32Exception built from the
        /// error code the P/Invoke saved (SetLastError) or returns false, depending on
        /// throwIfError.
        /// </summary>
        public bool LogoffSession(int sessionId, bool wait, bool throwIfError = true)
        {
            if (WTSLogoffSession(m_serverHandle, sessionId, wait))
            {
                return true;
            }
            else if (throwIfError)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            return false;
        }

        public bool DisconnectSession(int sessionId, bool wait, bool throwIfError = true)
        {
            // Same success and error handling as LogoffSession.
            if (WTSDisconnectSession(m_serverHandle, sessionId, wait))
            {
                return true;
            }
            else if (throwIfError)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            return false;
        }

        /// <summary>
        /// Example: session 3 with Server set to HOST runs reset.exe with the arguments session 3
        /// /server:HOST. When Server is null, the /server part is left out. A missing reset.exe
        /// returns false even when throwIfError is true.
        /// </summary>
        public bool ResetSession(int sessionId, bool wait, bool throwIfError = true)
        {
            if (!File.Exists(RESET_EXE_PATH))
            {
                // Return false if not exists.
                return false;
            }

            string arguments = string.Format("session {0}", sessionId);
            if (this.m_ServerName != null)
            {
                arguments += string.Format(" /server:{0}", this.m_ServerName);
            }
            using Process resetProcess = new Process();
            try
            {
                resetProcess.StartInfo.FileName = RESET_EXE_PATH;
                resetProcess.StartInfo.Arguments = arguments;
                resetProcess.StartInfo.UseShellExecute = false;
                resetProcess.StartInfo.CreateNoWindow = true;
                resetProcess.Start();
                // With wait set, the process gets 5 seconds. A timeout returns false and leaves
                // the process running; otherwise an exit code of 0 means success. Without wait, a
                // successful start counts as success.
                if (wait)
                {
                    if (!resetProcess.WaitForExit((int)TimeSpan.FromSeconds(5).TotalMilliseconds))
                    {
                        return false;
                    }
                    return (resetProcess.ExitCode == 0);
                }
                return true;
            }
            catch
            {
                // Failures to start reset.exe either propagate or become false, depending on
                // throwIfError.
                if (throwIfError)
                {
                    throw;
                }
                return false;
            }
        }

        /// <summary>
        /// Opens its own instance for hostname and disposes it afterwards. Each pattern is a
        /// case-insensitive regular expression that can match anywhere in the user name, and a
        /// missing user is tested as an empty string. Any match logs the session off without
        /// waiting or throwing. The user is added to the result whatever the logoff returned.
        /// </summary>
        public static List<string> LogoffMatchingUsers(string hostname, params string[] userPatterns)
        {
            List<string> loggedOffUsers = new List<string>();
            using (ITerminalServerInfo tsInfo = new TerminalServerInfoWindows(hostname))
            {
                foreach (RdpSessionInfo session in tsInfo.GetSessions().Values)
                {
                    if (userPatterns.Any(p => Regex.IsMatch(session.User ?? "", p, RegexOptions.IgnoreCase)))
                    {
                        // Logoff non-wait
                        tsInfo.LogoffSession(session.SessionId, wait: false, throwIfError: false);
                        loggedOffUsers.Add(session.User);
                    }
                }
            }
            return loggedOffUsers;
        }

        public static void LogoffSession(string host, int sessionId, bool wait)
        {
            // Uses a short-lived instance for host. A failed WTS call surfaces as a
            // Win32Exception.
            using (ITerminalServerInfo tsInfo = new TerminalServerInfoWindows(host))
            {
                tsInfo.LogoffSession(sessionId, wait, throwIfError: true);
            }
        }

        public bool SendMessage(int sessionId, String title, String message, int timeout, bool wait, bool throwIfError = true)
        {
            // The lengths are taken from the strings, so a null title or message throws before the
            // call is made. Style 0 is passed and the reply written to dummy is discarded.
            // Failures follow the same throwIfError rule as LogoffSession.
            int dummy = 0;
            if (WTSSendMessage(m_serverHandle, sessionId,
                        title, title.Length,
                        message, message.Length,
                        0, timeout, out dummy, wait))
            {
                return true;
            }
            else
            {
                if (throwIfError)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                return false;
            }
        }

        #endregion

        public IntPtr WTSVirtualChannelOpen(int sessionId, string virtualName)
        {
            // Opens the channel on this instance's server handle. A zero result means the channel
            // was not opened.
            return TerminalServerInfoWindows.WTSVirtualChannelOpen(this.m_serverHandle, sessionId, virtualName);
        }

        //
        // IDisposable
        //

        protected bool m_Disposed;

        ~TerminalServerInfoWindows()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #region True/False flavors not needed

        public WTS_CONNECTSTATE_CLASS GetSessionStatus(int sessionId)
        {
            // Nothing is caught here, so any exception from WtsUtils reaches the caller, unlike in
            // GetSession.
            return (WTS_CONNECTSTATE_CLASS)WtsUtils.WTSQuerySessionInformationInt(m_serverHandle, sessionId, WTS_INFO_CLASS.WTSConnectState);
        }

        internal void UpdateStatus(RdpSessionInfo info)
        {
            // Refreshes only Status on an existing RdpSessionInfo, using its SessionId.
            info.Status = (WTS_CONNECTSTATE_CLASS)WtsUtils.WTSQuerySessionInformationInt(m_serverHandle, info.SessionId, WTS_INFO_CLASS.WTSConnectState);
        }


        /// <summary>
        /// Call in a console/gui application - not in a background service.
        /// </summary>
        public static WTS_CONNECTSTATE_CLASS CurrentSessionConnectionState()
        {
            // Passes the zero handle and the current session, so the answer describes the calling
            // process's own session on the local machine.
            return (WTS_CONNECTSTATE_CLASS)WtsUtils.WTSQuerySessionInformationInt(
                IntPtr.Zero, WTS_CURRENT_SESSION, WTS_INFO_CLASS.WTSConnectState);
        }

        #endregion

        #region Session change notifier
        public void StartNotifier()
        {
            // Only one form may exist per instance, and the form is given this instance.
            DebuggingNoTranslate.AlwaysAssert(m_Form == null);
            m_Form = new SessionChangeNotifierWindowsForm(this);
        }

        internal void WTSRegisterSessionNotificationEx(IntPtr handle)
        {
            // A parameterless Win32Exception takes its code from the last Win32 error, which the
            // import saves with SetLastError.
            if (!WTSRegisterSessionNotificationEx(m_serverHandle, handle, 1))
            {
                throw new Win32Exception();
            }
        }

        internal void WTSUnRegisterSessionNotificationEx(IntPtr handle)
        {
            // Reports failure the same way as registration.
            if (!WTSUnRegisterSessionNotificationEx(m_serverHandle, handle))
            {
                throw new Win32Exception();
            }
        }

        public void StopNotifier()
        {
            if (m_Form != null)
            {
                //
                // Send the message to the monitor
                //
                m_Form.Shutdown();
            }
            // Clearing m_Form lets StartNotifier be called again after a stop.
            m_Form = null;
        }
        #endregion

        /// <summary>
        /// Registers the given program as an allowed RemoteApp, replacing any existing registration with the same name.
        /// </summary>
        /// <param name="prog"></param>
        public static void RegisterRemoteAppCmd(string prog)
        {
            // The program's file name without its extension names the subkey. Example:
            // C:\Apps\tool.exe gives the subkey tool, with Path set to C:\Apps\tool.exe and Name
            // set to tool.
            string appName = Path.GetFileNameWithoutExtension(prog);
            var subkeyPath = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Terminal Server\TSAppAllowList\Applications";
            using (var key = Registry.LocalMachine.OpenSubKey(subkeyPath, true))
            {
                // Returns without doing anything when the Applications allow-list key is absent.
                if (key == null)
                    return;
                // Passing false makes the delete do nothing when the subkey is missing, so a fresh
                // program and a re-registered one go through the same steps.
                key.DeleteSubKeyTree(appName, false);//it might have already existed
                using (var remoteKey = key.CreateSubKey(appName))
                {
                    remoteKey.SetValue("CommandLineSetting", 1, RegistryValueKind.DWord);
                    remoteKey.SetValue("Path", prog, RegistryValueKind.String);
                    remoteKey.SetValue("ShowInTSWA", 0, RegistryValueKind.DWord);
                    remoteKey.SetValue("Name", appName, RegistryValueKind.String);
                }
            }
        }

        /// <summary>
        /// An explicit Dispose stops the notifier, ignoring any failure while doing so, and closes
        /// the server handle. The finalizer path only marks the instance disposed.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!m_Disposed)
            {
                if (disposing)
                {
                    //
                    // Shut what's allocated
                    //
                    try
                    {
                        StopNotifier();
                    }
                    catch (Exception)
                    {
                        // Ignore
                    }
                    WtsUtils.CloseServer(m_serverHandle);
                    m_serverHandle = IntPtr.Zero;
                }
                m_Disposed = true;
            }
        }
    }
}
