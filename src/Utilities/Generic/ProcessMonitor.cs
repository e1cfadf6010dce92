/*
 * Watches process start and stop events on one Windows host through WMI's Win32_ProcessTrace and
 * raises Start and End for the processes that pass a command-line filter and an optional user
 * filter. Events arrive either through the watcher's own callback or from a background thread that
 * polls with a timeout; both paths hand each event to a separate task. A start builds a
 * ProcessStartInformation, which also queries the process's command line, and stores it by process
 * id. A stop looks up that record, briefly waiting for a start task still running, so both events
 * describe the same process. Dispose stops the polling thread and releases the watcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lorsalia.Utilities.Generic;
using System.Diagnostics;
using System.Management;
using System.Text.RegularExpressions;
using System.DirectoryServices.AccountManagement;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.ExceptionServices;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;

namespace Lorsalia.Utilities.Generic
{
    public class ProcessMonitor : IDisposable
    {
        /// <summary>
        /// Created and subscribed in the constructor, and set to null only by Dispose.
        /// </summary>
        private ManagementEventWatcher m_ProcessEvent;

        private string m_UserFilter;
        private IList<string> m_additionalDomains;
        private string m_AdUser;
        private string m_AdPassword;

        private string m_ProcessFilter;
        private ManagementScope m_Scope;
        private bool m_IncludeUser;

        private Action<string, Exception> m_BackgroundErrorHandler;
        /// <summary>
        /// Written by start tasks and read by stop tasks that may run at the same time and out of
        /// order, so a concurrent map is needed. A reused process id overwrites the older entry.
        /// </summary>
        private ConcurrentDictionary<int, ProcessStartInformation> m_ProcessDictionary = new ConcurrentDictionary<int, ProcessStartInformation>();
        
        public delegate void ProcessMonitorEventArgs(ProcessMonitor sender, ProcessStartInformation eventArgs);
        public event ProcessMonitorEventArgs Start;
        public event ProcessMonitorEventArgs End;

        public static bool DebugProcessMonitor => EnvironmentVariableUtils.GetSystemEnvironmentVariable("EC_DEBUG_PROCESS_MONITOR", false, true);

        public ProcessMonitor(string host,
            bool includeUser = false,
            string processFilter = null,
            string userFilter = null,
            string user = null,
            string password = null,
            IList<string> domains = null,
            string adUser = null,
            string adPassword = null,
            ProcessEventNotificationMode mode = ProcessEventNotificationMode.PreferAsync,
            Action<string, Exception> backgroundErrorHandler = null)
        {
            // A user filter other than ".*" only has an effect when user names are resolved, so
            // that combination is asserted against up front.
            DebuggingNoTranslate.AlwaysAssert(includeUser || userFilter == null || userFilter == ".*",
                "Must set includeUser if a non-default user filter is specified");

            // A null or empty filter becomes ".*", which matches everything.
            m_UserFilter = StringUtilities.EmptyAsNull(userFilter) ?? ".*";
            m_ProcessFilter = StringUtilities.EmptyAsNull(processFilter) ?? ".*";
            m_IncludeUser = includeUser;
            m_additionalDomains = domains;
            m_AdUser = adUser;
            m_AdPassword = adPassword;

            m_BackgroundErrorHandler = backgroundErrorHandler;

            ConnectionOptions connOpts = new ConnectionOptions();
            // Credentials are set only for a remote host, because WMI does not take explicit
            // credentials on a local connection.
            if (user != null && !NetworkUtilities2.IsLocalHost(host, true))
            {
                connOpts.Username = user;
                connOpts.Password = password;
            }
            if (mode == ProcessEventNotificationMode.AsyncLocalSyncRemote)
            {
                // This mode is resolved here into a plain Async or Sync, so the branches below
                // never see it.
                mode = NetworkUtilities2.IsLocalHost(host, true) ?
                    ProcessEventNotificationMode.Async : ProcessEventNotificationMode.Sync;
            }

            // An empty or null host counts as local and becomes ".", so the path is
            // \\.\root\cimv2. A remote name H gives \\H\root\cimv2.
            var hostInUse = NetworkUtilities2.IsLocalHost(StringUtilities.EmptyAsNull(host) ?? "localhost", true) ? "." : host;

            var path = @"\\" + hostInUse + @"\root\cimv2";
            m_Scope = new ManagementScope(path, connOpts);

            // Win32_ProcessTrace also covers the start and stop trace classes, so a single query
            // yields both kinds of event. The handlers branch on the event's class name.
            m_ProcessEvent = new ManagementEventWatcher(m_Scope, new EventQuery("SELECT * FROM Win32_ProcessTrace"));
            // The handler is attached before any mode starts, but it fires only when Start() has
            // been called. In Sync mode events come from WaitForNextEvent instead.
            m_ProcessEvent.EventArrived += ProcessEvent_EventArrived;

            if (mode == ProcessEventNotificationMode.Sync)
            {
                MonitorWithSync(m_ProcessEvent, host);
            }
            else if (mode == ProcessEventNotificationMode.Async)
            {
                m_ProcessEvent.Start();
            }
            else if (mode == ProcessEventNotificationMode.PreferAsync)
            {
                // If asynchronous delivery cannot be started for either of the two caught reasons,
                // monitoring falls back to the polling thread. Any other failure propagates out of
                // the constructor.
                try
                {
                    m_ProcessEvent.Start();
                }
                catch (UnauthorizedAccessException)
                {
                    MonitorWithSync(m_ProcessEvent, host);
                }
                catch (COMException ex) when (ex.HResult == unchecked((int)0x800706BA))
                {
                    MonitorWithSync(m_ProcessEvent, host);
                }
            }
            else
            {
                DebuggingNoTranslate.AlwaysAssert(false, $"Unexpected NotificationMode mode: {mode}");
            }
        }

        /// <summary>
        /// This is how long a stop event waits for the matching start record, which another task
        /// may still be building.
        /// </summary>
        private static TimeSpan s_TimeToWaitForStartEvent = TimeSpan.FromMilliseconds(250);

        private void MonitorWithSync(ManagementEventWatcher watcher, string host)
        {
            // The first short wait runs on the caller's thread, so connection or permission
            // failures surface from the constructor instead of inside the background thread. Only
            // a timeout is caught.
            watcher.Options.Timeout = TimeSpan.FromSeconds(0.1);
            try
            {
                watcher.WaitForNextEvent();
            }
            catch (ManagementException ex) when (ex.ErrorCode == ManagementStatus.Timedout)
            {
            }

            // This must be created before the thread starts, because the thread reads it to decide
            // when to exit.
            m_Shutdown = new ManualResetEvent(false);

            m_MonitorThread = ThreadUtilities.StartOnBackgroundThread(() => MonitorThreadMain(watcher, host), "Process Monitor", true);
        }
        private void MonitorThreadMain(ManagementEventWatcher watcher, string host)
        {
            try
            {
                // The one-second timeout is what lets the loop check for shutdown. A shutdown
                // request is seen at most about a second after Set, after each wait.
                watcher.Options.Timeout = TimeSpan.FromSeconds(1.0);
                while (true)
                {
                    ManagementBaseObject ev = null;
                    try
                    {
                        ev = watcher.WaitForNextEvent();
                    }
                    catch (ManagementException ex) when (ex.ErrorCode == ManagementStatus.Timedout)
                    {
                    }
                    if (ev != null)
                    {
                        if (ev.ClassPath.ClassName == "Win32_ProcessStartTrace")
                        {
                            // Each event is handed to its own task, so slow work such as the
                            // command-line query does not hold up the wait loop. As a result, a
                            // start and its stop may be handled in either order.
                            Task.Run(() => ProcessStartedHandler(ev));
                        }
                        else if (ev.ClassPath.ClassName == "Win32_ProcessStopTrace")
                        {
                            Task.Run(() => ProcessEndHandler(ev));
                        }
                    }
                    if (m_Shutdown.WaitOne(TimeSpan.Zero))
                    {
                        Debugging.DebugMessage(DebugProcessMonitor, "ProcessMonitor: shutdown");
                        break;
                    }
                }
            }
            catch (AccessViolationException ex)
            {
                // This exception is so unexpected that it may indicate that some native-code component 
                // is corrupted, so exit immediately.
                Console.WriteLine($"Access violation while monitoring {host}: {ex}");
                Environment.Exit(1);
            }
            catch (Exception ex)
            {
                // Any other exception ends the loop and the thread for good. Monitoring is not
                // restarted; the failure is only reported with the host name.
                m_BackgroundErrorHandler?.Invoke(host, ex);
                Debugging.DebugMessage(true, $"ProcessMonitor: Exception in monitor thread while monitoring {host}: {ex}");
            }
        }

        private bool CheckFilter(ProcessStartInformation info)
        {
            // Both regexes are case-insensitive and unanchored, so a filter like "notepad" matches
            // anywhere in the full command line. The user test is skipped unless user names were
            // resolved, and a null user is matched as an empty string.
            var result = (string.IsNullOrWhiteSpace(m_ProcessFilter) || Regex.IsMatch(info.FullCommandLine, m_ProcessFilter, RegexOptions.IgnoreCase))
                && (!m_IncludeUser || string.IsNullOrWhiteSpace(m_UserFilter) || Regex.IsMatch(info.User ?? "", m_UserFilter, RegexOptions.IgnoreCase));

            Debugging.DebugMessage(DebugProcessMonitor, $"ProcessMonitor: {m_ProcessFilter} {info.FullCommandLine} {m_IncludeUser} {m_UserFilter} {info.User} => {result}");

            return result;
        }

        /// <summary>
        /// In async mode this runs on WMI's callback thread and dispatches exactly like the polling
        /// loop does.
        /// </summary>
        void ProcessEvent_EventArrived(object sender, EventArrivedEventArgs e)
        {
            if (e.NewEvent.ClassPath.ClassName == "Win32_ProcessStartTrace")
            {
                Task.Run(() => ProcessStartedHandler(e.NewEvent));
            }
            else if (e.NewEvent.ClassPath.ClassName == "Win32_ProcessStopTrace")
            {
                Task.Run(() => ProcessEndHandler(e.NewEvent));
            }
        }

        private void ProcessStartedHandler(ManagementBaseObject e)
        {
            // Building the record queries WMI and may resolve the user. Exceptions from this
            // constructor are not caught, so they end this task without raising Start.
            ProcessStartInformation info = new ProcessStartInformation(e, m_Scope, m_IncludeUser, m_additionalDomains, m_AdUser, m_AdPassword);
            // The record is stored before filtering, so a stop event can find the record even for
            // processes that Start never reported.
            m_ProcessDictionary[info.ProcessId] = info;

            if (CheckFilter(info))
            {
                try
                {
                    // Exceptions from Start subscribers are swallowed so that one failing
                    // subscriber cannot fault this task.
                    Start?.Invoke(this, info);
                }
                catch
                {
                }
            }
        }

        private async Task ProcessEndHandler(ManagementBaseObject e)
        {
            var processName = e.Properties["ProcessName"].Value.ToString();
            var processID = (int)(uint)e.Properties["ProcessID"].Value;

            ProcessStartInformation info = null;
            // A missing entry, or one with a different name because the process id was reused,
            // means the start task may not have stored its record yet.
            if (!m_ProcessDictionary.TryGetValue(processID, out info) || info.ProcessName != processName)
            {
                TimeSpan pollingInterval = TimeSpan.FromMilliseconds(50);
                Stopwatch timer = Stopwatch.StartNew();
                // Polls every 50 ms for up to s_TimeToWaitForStartEvent. With 250 ms that gives
                // about five checks before giving up.
                while (timer.Elapsed < s_TimeToWaitForStartEvent)
                {
                    if (m_ProcessDictionary.TryGetValue(processID, out info) && info.ProcessName == processName)
                    {
                        m_ProcessDictionary.TryRemove(processID, out info);
                        break;
                    }
                    await Task.Delay(pollingInterval);
                }
            }
            if (info?.ProcessName != processName)
                info = null;
            else
                m_ProcessDictionary.TryRemove(new KeyValuePair<int, ProcessStartInformation>(processID, info));

            // Skipping the work when End has no subscribers avoids building a record, and its WMI
            // query, for nothing.
            if (End != null)
            {
                if (info == null)
                {
                    // The stop event carries the same properties that the constructor reads.
                    info = new ProcessStartInformation(e, m_Scope, m_IncludeUser, m_additionalDomains, m_AdUser, m_AdPassword);
                }
                if (CheckFilter(info))
                {
                    // Unlike Start, End is not wrapped in a catch: an exception from a subscriber
                    // ends this task, as one from a record constructor does.
                    End?.Invoke(this, info);
                }
            }
        }

        private Thread m_MonitorThread;
        private ManualResetEvent m_Shutdown;

        private bool m_Disposed;
        protected virtual void Dispose(bool disposing)
        {
            if (!m_Disposed)
            {
                if (disposing)
                {
                    if (m_MonitorThread?.IsAlive ?? false)
                    {
                        m_Shutdown?.Set();
                        // Waits up to two seconds. Given the one-second poll timeout, a quiet
                        // thread normally exits well within this limit.
                        var joined = m_MonitorThread.Join(TimeSpan.FromSeconds(2));
                        if (!joined)
                        {
                            // A thread that does not exit in time is reported and left running in
                            // the background; Dispose still continues.
                            m_BackgroundErrorHandler?.Invoke("cleanup", new Exception("Monitor thread did not exit in time"));
                        }
                    }

                    if (m_ProcessEvent != null)
                    {
                        // Detaching first stops further async callbacks from reaching this object
                        // while it is torn down.
                        m_ProcessEvent.EventArrived -= ProcessEvent_EventArrived;
                        if (m_MonitorThread == null)
                        {
                            m_ProcessEvent.Stop();
                        }
                        m_ProcessEvent.Dispose();
                        m_ProcessEvent = null;
                    }

                    if (m_Shutdown != null)
                    {
                        m_Shutdown.Dispose();
                        m_Shutdown = null;
                    }
                }
                // This is set even when called from the finalizer, so a later Dispose(true) skips
                // the cleanup.
                m_Disposed = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        ~ProcessMonitor()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }
    }

    public class ProcessStartInformation
    {
        /// <summary>
        /// This cache is shared by all monitors and hosts, keyed by the SID bytes, and lasts for
        /// the life of the process. A null result is cached too, so a SID that could not be
        /// resolved is not looked up again.
        /// </summary>
        static ConcurrentDictionary<string, string> s_UserMap = new ConcurrentDictionary<string, string>();

        public string ProcessName { get; set; }
        public int ProcessId { get; set; }
        public int ParentId { get; set; }
        public int SessionId { get; set; }
        public DateTime CreationTime { get; set; }
        public string CommandLine { get; set; }
        public string ExePath { get; set; }
        public string User { get; set; }
        /// <summary>
        /// Uses the Win32 two-call pattern. The first call uses the StringBuilders' default
        /// capacity; on an insufficient-buffer error they grow to the sizes it reported and the
        /// call is retried. The lookup runs on the given host; "." passes a null system name, which
        /// means the local machine.
        /// </summary>
        static string GetUsernameFromSID(string host, byte[] sid)
        {
            int error;
            StringBuilder name = new StringBuilder();
            uint cchName = (uint)name.Capacity;
            StringBuilder referencedDomainName = new StringBuilder();
            uint cchReferencedDomainName = (uint)referencedDomainName.Capacity;
            NativeMethods.SID_NAME_USE sidUse;
            string systemName = host == "." ? null : host;
            error = 0;
            if (!NativeMethods.LookupAccountSid(systemName, sid, name, ref cchName, referencedDomainName, ref cchReferencedDomainName, out sidUse))
            {
                error = Marshal.GetLastWin32Error();
                if (error == 122) // ERROR_INSUFFICIENT_BUFFER
                {
                    name.EnsureCapacity((int)cchName);
                    referencedDomainName.EnsureCapacity((int)cchReferencedDomainName);

                    error = 0;
                    if (!NativeMethods.LookupAccountSid(systemName, sid, name, ref cchName, referencedDomainName, ref cchReferencedDomainName, out sidUse))
                    {
                        error = Marshal.GetLastWin32Error();
                    }
                }

            }

            // Any error other than a buffer shortage, or a failed retry, leaves error non-zero and
            // gives null. Domain D and account A give "D\A"; an empty domain gives just "A".
            if (error == 0)
            {
                var acctname = name.ToString();
                var domainname = referencedDomainName.ToString();
                if (!string.IsNullOrEmpty(domainname))
                {
                    return domainname + @"\" + acctname;
                }
                else
                {
                    return acctname;
                }
            }

            return null;
        }

        public string FullCommandLine
        {
            get
            {
                // The full path is preferred and the process name is the fallback. A path with
                // spaces is quoted, so "C:\Program Files\x.exe" with no arguments yields the path
                // in quotes.
                var exe = ExePath ?? ProcessName ?? "";
                if (exe.Contains(" "))
                {
                    exe = '"' + exe + '"';
                }
                // The raw CommandLine is not appended as is; only what
                // CommandLineParser.CommandLineArgs returns for it follows the executable.
                return string.IsNullOrEmpty(CommandLine)
                    ? exe
                    : exe + " " + CommandLineParser.CommandLineArgs(CommandLine);
            }
        }

        public ProcessStartInformation(ManagementBaseObject e, ManagementScope scope, bool getUser = false, IList<string> domains = null, string adUser = null, string adPassword = null)
        {
            ProcessName = e.Properties["ProcessName"].Value.ToString();
            // WMI returns these values boxed as uint, so they must be unboxed as uint before
            // converting to int; a direct (int) cast would throw.
            ProcessId = (int)(uint)e.Properties["ProcessID"].Value;
            ParentId = (int)(uint)e.Properties["ParentProcessID"].Value;
            SessionId = (int)(uint)e.Properties["SessionId"].Value;
            byte[] sid = (byte[])e.Properties["Sid"].Value;
            var timeCreated = (ulong)e.Properties["TIME_CREATED"].Value;

            if (getUser)
            {
                // GetOrAdd may run this factory more than once for the same SID when two events
                // race, but only one result is kept.
                User = s_UserMap.GetOrAdd(sid.ByteArrayToString(), 
                    (k) => {
                        string user = GetUsernameFromSID(scope.Path.Server, sid);
                        
                        // The directory fallback is used only when the local lookup gave nothing
                        // and domains were given.
                        if (string.IsNullOrEmpty(user) && domains?.Any() == true)
                        {
                            // Converts the binary SID to its string form so that FindByIdentity
                            // can search for it.
                            var sidString = new SecurityIdentifier(sid, 0).ToString();
                            foreach (var domain in domains)
                            {
                                // Domains are tried in the order given, and the first match wins.
                                // Null adUser and adPassword make the context use the current
                                // process's credentials.
                                using (PrincipalContext context = new PrincipalContext(ContextType.Domain, domain, adUser, adPassword))
                                {
                                    UserPrincipal userPrincipal = UserPrincipal.FindByIdentity(context, sidString);
                                    if (userPrincipal != null)
                                    {
                                        // The name is built from the configured domain string, not
                                        // from any domain name returned by the directory.
                                        user = domain + @"\" + userPrincipal.SamAccountName;
                                        break;
                                    }
                                }
                            }
                        }
                        return user;

                    });
            }
            // TIME_CREATED counts 100-nanosecond intervals since 1601 (a UTC file time).
            CreationTime = DateTime.FromFileTimeUtc((long)timeCreated);

            // The callback fills both properties from the process's Win32_Process row. When it is
            // not called, they stay null and FullCommandLine falls back to ProcessName.
            WmiUtils.WithManagementQuery(scope,
                $"SELECT CommandLine,ExecutablePath FROM Win32_Process where ProcessID = {ProcessId}",
                (mo) =>
                {
                    CommandLine = (string)mo["CommandLine"];
                    ExePath = (string)mo["ExecutablePath"];
                });

            // The SID is converted to a SecurityIdentifier only when debug output is on, so normal
            // events skip that work.
            if (ProcessMonitor.DebugProcessMonitor)
            {
                var securityIdentifier = new SecurityIdentifier(sid, 0);
                Debugging.DebugMessage(ProcessMonitor.DebugProcessMonitor, $"ProcessMonitor: user from sid {ProcessName} {ProcessId} {securityIdentifier.ToString()} => {User} {ExePath}");
            }
        }

    }
}
