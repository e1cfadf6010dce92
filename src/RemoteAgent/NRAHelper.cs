/*
 * Watches a Windows host for remote desktop session changes and process starts, and reports to
 * derived classes when a process that matches an available resource starts in a tracked session.
 * RemoteAgentBase is abstract: subclasses supply shutdown checks, logging, creation of session
 * records (NewRdpSessionCcId), process reporting (NewProcess) and state notifications
 * (RdpSessionStatusChanged). SessionChangedHandler fills m_Sessions, keyed by RDP session id, and
 * HandleNewProcess reads it together with m_lastResourcesToCheckReply. StartTerminalServerInfo
 * starts session notifications, and WmiProcessEventsCmd starts process watching, either through
 * WMI events or a polling thread. The comparer, the sample class and the averaging helpers support
 * resource checks and load sampling.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using Lorsalia.CloudConnect;
using Lorsalia.Utilities.Generic;

using Newtonsoft.Json;
using System.IO;
using IniParser;
using IniParser.Model.Configuration;
using Lorsalia.MegaConnect.Runtime.XapApi;
using Lorsalia.MegaConnect.Runtime;
using static Lorsalia.Utilities.Generic.ThreadUtilities;
using static Lorsalia.MegaConnect.Runtime.XapApi.ResourceCheckResult;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;

namespace Lorsalia.RemoteAgent
{
    /// <summary>
    /// Orders results by ResourceDefinitionId, then puts remote desktop entries before others, then
    /// orders by ResourceAbsolutePath; each later key only breaks ties in the earlier ones.
    /// </summary>
    public class ResourceCheckResultComparer : IComparer<ResourceCheckResult>
    {
        public int Compare(ResourceCheckResult x, ResourceCheckResult y)
        {
            int comp = x.ResourceDefinitionId.CompareTo(y.ResourceDefinitionId);
            if (comp == 0)
            {
                // A true IsRemoteDesktop sorts first: x=true, y=false gives -1, x=false, y=true
                // gives 1, and equal flags give 0, so the path decides.
                comp = x.IsRemoteDesktop == y.IsRemoteDesktop ? 0 : x.IsRemoteDesktop ? -1 : 1;
                if (comp == 0)
                {
                    comp = x.ResourceAbsolutePath.CompareTo(y.ResourceAbsolutePath);
                }
            }

            return comp;
        }
    }

    [CppJsonQt]
    public class SystemInfoForResourceBinding
    {
        public int IdlePercent { get; set; }
        public int NumberRemoteSessions { get; set; }
        public ulong FreePhysicalMemory { get; set; }
        public Lorsalia.Utilities.Generic.DrainModes SessionBrokerDrainMode { get; set; }

        /// <summary>
        /// Leaves every property at its default value: zero for the numbers and the enum's default
        /// for the drain mode.
        /// </summary>
        public SystemInfoForResourceBinding() { }
        /// <summary>
        /// The parameter order differs from the property order: free memory is the second argument
        /// and the remote session count is the third, so callers must not swap them.
        /// </summary>
        public SystemInfoForResourceBinding(int idlePercent, ulong freePhysicalMemory, int remoteSessionsNum,
            Lorsalia.Utilities.Generic.DrainModes sessionBrokerDrainMode)
        {
            IdlePercent = idlePercent;
            FreePhysicalMemory = freePhysicalMemory;
            NumberRemoteSessions = remoteSessionsNum;
            SessionBrokerDrainMode = sessionBrokerDrainMode;
        }
    }

    /// <summary>
    /// Holds the shared state and event plumbing for the agent; only Dispose(true) reaches the
    /// cleanup helpers.
    /// </summary>
    public abstract class RemoteAgentBase : IDisposable
    {
        protected abstract bool ShuttingDown();

        public bool DebugMode
        {
            // Until a value is assigned, every read consults the EC_DEBUG_MODE system environment
            // variable. Once the setter runs, the stored bool is used and the variable is no
            // longer read.
            get => m_DebugMode ?? EnvironmentVariableUtils.GetSystemEnvironmentVariable("EC_DEBUG_MODE", false, true);
            set => m_DebugMode = value;
        }

        public void VerboseDebugMessage(string fmt, params object[] args)
        {
            // Passes DebugMode along with the message, unlike DebugMessage below, which calls the
            // overload without that flag.
            DebuggingNoTranslate.OutputDebugString(DebugMode, fmt, args);
        }

        static protected void DebugMessage(string fmt, params object[] args)
        {
            DebuggingNoTranslate.OutputDebugString(fmt, args);
        }

        public string RemoteHostId { get; set; }
        public string RemoteHostName { get; set; }

        /// <summary>
        /// The returned string is treated as a match marker: HandleNewProcess stops trying further
        /// resources once it is non-null.
        /// </summary>
        protected abstract string NewProcess(string endUserId, string remoteSessionId, int sessionId,
            string[] resourceDefinitions);

        /// <summary>
        /// Keyed by RDP session id. SessionChangedHandler adds and removes entries, and
        /// HandleNewProcess only reports processes from sessions found here.
        /// </summary>
        protected ConcurrentDictionary<int, NewSessionInfo> m_Sessions = new ConcurrentDictionary<int, NewSessionInfo>();

        protected AsyncSystemInfo m_AsyncSystemInfo { get; private set; }
        protected ManagementEventWatcher m_ProcessWatcher { get; private set; }
        protected ITerminalServerInfo m_TerminalServerInfo { get; private set; }

        protected abstract void LogException(PriorityLevel level, Exception ex);

        protected RemoteAgentBase()
        {
            // StartAsyncSystemInfo and StartTerminalServerInfo both use this name, so any change
            // must be made before they are called.
            RemoteHostName = "localhost";
        }

        /// <summary>
        /// With a monitor thread present, the watcher was never started asynchronously. The thread
        /// is signalled and then given up to two seconds, which is enough for its one-second
        /// polling to notice the signal. Exceptions are swallowed so that Dispose and the nulling
        /// always run.
        /// </summary>
        protected void CleanupProcessWatcher()
        {
            if (m_ProcessWatcher != null)
            {
                try
                {
                    if (m_MonitorThread == null)
                        m_ProcessWatcher.Stop();
                    else
                    {
                        m_StopMonitorThread.Set();
                        m_MonitorThread.Join(TimeSpan.FromSeconds(2));
                        m_MonitorThread = null;
                    }
                }
                catch { }

                m_ProcessWatcher.Dispose();
                m_ProcessWatcher = null;
            }
        }

        protected void CleanupTerminalServerInfo()
        {
            if (m_TerminalServerInfo != null)
            {
                m_TerminalServerInfo.Dispose();
                m_TerminalServerInfo = null;
            }
        }

        protected void WmiProcessEventsCmd(string remoteHostName, string user, string password)
        {
            // Disposes any earlier watcher first, so repeated calls do not leave two event sources
            // feeding HandleNewProcess.
            CleanupProcessWatcher();

            var path = "\\\\" + remoteHostName + "\\root\\cimv2";

            var connOptions = new ConnectionOptions();
            var isLocalHost = NetworkUtilities2.IsLocalHost(remoteHostName, true);

            // Credentials are only set for remote hosts, because WMI rejects user credentials on
            // local connections.
            if (user != null && !isLocalHost)
            {
                connOptions.Username = user;
                connOptions.Password = password;
            }

            var scope = new ManagementScope(path, connOptions);

            m_ProcessWatcher = new ManagementEventWatcher(scope,
                new EventQuery("SELECT * FROM Win32_ProcessStartTrace"));
            // The lambda captures scope, so each event can query further details about the process
            // through the same connection.
            m_ProcessWatcher.EventArrived += (s, e) => NewProcessStartedEventNew(e.NewEvent, scope);

            try
            {
                // The two catch filters only apply to remote hosts. On localhost, access and COM
                // errors propagate to the caller instead of falling back to polling.
                m_ProcessWatcher.Start();
            }
            catch (UnauthorizedAccessException) when (!isLocalHost)
            {
                // we hit this exception in Azure environment, when trying to monitor process creations via WMI.
                //
                // we presume that this is because we are not "remote-enabled" to access WMI, maybe because
                // we are routed via the Windows Firewall (which has exceptions for "Windows Management Instrumentation (WMI) Async"
                // and "Windows Management Instrumentation (WMI)", but we may not be accessing via those ports, depending on the
                // routing), so what we will do instead, is try obtaining process creation info via Win32 API. It should work 
                // without issue, because RemoteAgentService runs in System process, which is special, it has all rights granted.
                MonitorWithSync(scope, m_ProcessWatcher);
            }
            catch (COMException) when (!isLocalHost)
            {
                // because we got here, it is either because we do not have permissions,
                // or because 1) the firewall is blocking access to ports #135, #1025 - #5000 (meaning, normal routed ports),
                // or 2) the feature "Windows Management Instrumentation (WMI) Async" is not checked (in firewall settings).
                // we will use the thread-based option, in this case as well.
                MonitorWithSync(scope, m_ProcessWatcher);
            }

        }
        
        /// <summary>
        /// Fallback that polls the watcher synchronously on a background thread named "Process
        /// Monitor" instead of relying on asynchronous event delivery.
        /// </summary>
        void MonitorWithSync(ManagementScope scope, ManagementEventWatcher watcher)
        {
            // Clears any stop signal left over from an earlier thread; without this, a new thread
            // would exit after its first poll.
            m_StopMonitorThread.Reset();
            m_MonitorThread = StartOnBackgroundThread(() =>
            {
                try
                {
                    // The one-second timeout makes WaitForNextEvent return regularly, so the loop
                    // can check for shutdown and the stop signal even when no processes start.
                    watcher.Options.Timeout = TimeSpan.FromSeconds(1);

                    for (; ; )
                    {
                        ManagementBaseObject e = null;

                        try
                        {
                            e = watcher.WaitForNextEvent();
                        }
                        catch (ManagementException mx) when (mx.ErrorCode == ManagementStatus.Timedout)
                        {
                        }

                        if (e == null)
                        {
                            if (ShuttingDown())
                                break;

                            // WaitOne with a zero timeout only tests the event without blocking;
                            // an unset event means the loop polls again.
                            if (!m_StopMonitorThread.WaitOne(TimeSpan.Zero))
                                continue;

                            break;
                        }

                        // Other event classes are ignored but still fall through to the stop check
                        // below.
                        if (e.ClassPath.ClassName == "Win32_ProcessStartTrace")
                        {
                            try
                            {
                                // we use the new method of getting info, because the older method can no
                                // reliably provide details of a created process (like the executable filename)
                                // in our configured environment (where traffic needs to be routed via the
                                // Windows Firewall)
                                NewProcessStartedEventNew(e, scope);
                            }
                            catch
                            {
                            }
                        }

                        // Also checks the stop signal after each received event, so a steady
                        // stream of events cannot keep the thread alive after
                        // CleanupProcessWatcher signals it.
                        if (m_StopMonitorThread.WaitOne(TimeSpan.Zero))
                            break;
                    }
                }
                catch (Exception x)
                {
                    // Any unexpected exception ends the thread for good; it is written to the
                    // critical log rather than rethrown.
                    CriticalMessageLog.ProcessLog(Lorsalia.CloudConnect.Utilities.CloudConnectDefaultSettings
                        .CLOUD_CONNECT_LOG_DIR, "Exception in monitor thread: {0}", x);
                }
            }, "Process Monitor");
        }
        
        ~RemoteAgentBase()
        {
        }

        public string TenantId { get; set; }

        /// <summary>
        /// Builds a log context carrying the session's user and session ids plus this agent's
        /// TenantId.
        /// </summary>
        private LogMessageContext ContextForSession(NewSessionInfo info)
        {
            return new LogMessageContext
            {
                EndUserId = info.EndUserId,
                EndUserSessionId = info.EndUserSessionId,
                RemoteSessionId = info.RemoteSessionId,
                RemoteHostId = info.RemoteHostId,
                TenantId = TenantId,
            };
        }

        /// <summary>
        /// Runs for every terminal-server session event. Tracked sessions get their event turned
        /// into a connection state for RdpSessionStatusChanged. Untracked sessions are examined
        /// only on logon or connect, to try to create a tracked entry. All exceptions are caught
        /// and logged here.
        /// </summary>
        protected void SessionChangedHandler(ITerminalServerInfo server, SessionChangeEvents ev, int rdpSessionId,
            Version connectVersion)
        {
            try
            {
                if (ShuttingDown())
                {
                    VerboseDebugMessage("RemoteAgent exit because shutting down");
                    return;
                }

                VerboseDebugMessage("SessionChangedHandler: Enter {0} {1}", rdpSessionId, ev);

                // Default entry, logged when nothing more specific applies; later branches replace
                // it with a session-specific message.
                var logMsg = MessageLogEntry.Create(
                    GenericMessageDescriptors.GenericMessage,
                    $"Uninteresting session changed event rdpSessionId={rdpSessionId} event={ev}",
                    PriorityLevel.Verbose,
                    "Remote Agent Service",
                    new LogMessageContext
                    {
                        RemoteHostId = RemoteHostId,
                        TenantId = TenantId
                    });

                NewSessionInfo info;
                if (m_Sessions.TryGetValue(rdpSessionId, out info))
                {
                    WTS_CONNECTSTATE_CLASS rdpState;

                    // Whether the host is a terminal server. Reading it needs StartAsyncSystemInfo
                    // to have run; otherwise the exception is caught below and logged as an error.
                    var newState = m_AsyncSystemInfo.SystemInformationEx.IsTerminalServer;
                    switch (ev)
                    {
                        case SessionChangeEvents.WTS_CONSOLE_DISCONNECT:
                        case SessionChangeEvents.WTS_REMOTE_DISCONNECT:
                            rdpState =
                                WTS_CONNECTSTATE_CLASS.WTSDisconnected;

                            break;
                        case SessionChangeEvents.WTS_CONSOLE_CONNECT:
                            // On a host that is not a terminal server, a console connect means the
                            // tracked session is treated as logged off and dropped from
                            // m_Sessions.
                            rdpState = newState
                                ? WTS_CONNECTSTATE_CLASS.WTSActive
                                : WTS_CONNECTSTATE_CLASS.WTSLoggedOff;

                            if (!newState)
                                m_Sessions.TryRemove(rdpSessionId, out _);
                            break;

                        case SessionChangeEvents.WTS_SESSION_LOGOFF:
                            rdpState = WTS_CONNECTSTATE_CLASS.WTSLoggedOff;

                            // Removing the entry means later processes in this RDP session are no
                            // longer reported, and a later logon with the same id can be tracked
                            // afresh.
                            m_Sessions.TryRemove(rdpSessionId, out _);
                            break;

                        case SessionChangeEvents.WTS_REMOTE_CONNECT:
                            rdpState = WTS_CONNECTSTATE_CLASS.WTSActive;
                            break;

                        case SessionChangeEvents.WTS_SESSION_LOGON:
                            rdpState = WTS_CONNECTSTATE_CLASS.WTSActive;

                            break;

                        case SessionChangeEvents.WTS_SESSION_LOCK:
                        case SessionChangeEvents.WTS_SESSION_UNLOCK:
                        case SessionChangeEvents.WTS_SESSION_REMOTE_CONTROL:
                            // None marks events that change no connection state; it suppresses the
                            // RdpSessionStatusChanged call below and leaves the generic log
                            // message.
                            rdpState = WTS_CONNECTSTATE_CLASS.None;
                            break;

                        default:
                            // Any other event is reported as active.
                            rdpState = WTS_CONNECTSTATE_CLASS.WTSActive;
                            break;
                    }

                    VerboseDebugMessage(
                        "SessionChangedHandler: RdpSessionStatusChanged {0} {1} {2} => {3}",
                        info.EndUserId,
                        info.RemoteSessionId, ev, rdpState);
                    if (rdpState != WTS_CONNECTSTATE_CLASS.None)
                    {
                        logMsg = MessageLogEntry.Create(
                            RemoteAgentDescriptors.RdpSessionOfInterestStateChanged,
                            ev, rdpSessionId,
                            PriorityLevel.Debugging,
                            "Remote Agent Service",
                            ContextForSession(info));

                        RdpSessionStatusChanged(info.EndUserId, info.RemoteSessionId, rdpState);
                    }
                }
                else
                {
                    // Only events that can start a session of interest are examined; other events
                    // for untracked sessions just log the generic message.
                    if (ev == SessionChangeEvents.WTS_SESSION_LOGON ||
                        ev == SessionChangeEvents.WTS_REMOTE_CONNECT ||
                        ev == SessionChangeEvents.WTS_CONSOLE_CONNECT)
                    {
                        RdpSessionInfo rdpSessionInfo;

                        // Sessions with no user are skipped, since no end user can be matched to
                        // them.
                        if (server.TryGetSession(rdpSessionId, out rdpSessionInfo) && rdpSessionInfo?.User != null)
                        {
                            // Works out ccId. On Linux it is ClientBuild. Elsewhere it is the
                            // value parsed from ClientName when present; otherwise ClientBuild
                            // when no virtual channel check is needed; otherwise the value read
                            // from the virtual channel, with ClientBuild as the fallback if that
                            // read fails.
                            int ccId = -1;
                            if (OperatingSystemVersionExtensions.IsLinux())
                            {
                                ccId = rdpSessionInfo.ClientBuild;
                            }
                            else
                            {
                                var ccIdNamePart = RemoteHostProcessingUnitConstants.ParseCcId(rdpSessionInfo.ClientName);
                                if (ccIdNamePart != null) ccId = ccIdNamePart.Value;
                                else if(!RemoteHostProcessingUnitConstants.NeedToCheckVirtualChannelForCcid(
                                            rdpSessionInfo.ClientBuild, connectVersion))
                                    ccId = rdpSessionInfo.ClientBuild;
                                else 
                                if (!CcAgentUtilsWithNRA.ReadCcidFromVirtualChannel(rdpSessionId, m_TerminalServerInfo, DebugMode,
                                    rdpSessionInfo?.User, ref ccId))
                                    ccId = rdpSessionInfo.ClientBuild;
                            }

                            var sessionLogMsg = MessageLogEntry.Create(
                                RemoteAgentDescriptors.RdpSessionOfInterestStateChanged,
                                ev, rdpSessionId,
                                PriorityLevel.Debugging,
                                "Remote Agent Service",
                                new LogMessageContext
                                {
                                    RemoteHostId = RemoteHostId,
                                    TenantId = TenantId,
                                });

                            // Overwrites ClientBuild with the resolved ccId, so NewRdpSessionCcId
                            // receives the id in that field.
                            rdpSessionInfo.ClientBuild = ccId;

                            var newSessionInfo = NewRdpSessionCcId(rdpSessionInfo);

                            VerboseDebugMessage(
                                $"SessionChangedHandler: NewRdpSessionCcId for {ev} {rdpSessionId} " +
                                $"{rdpSessionInfo.User} is ClientName={rdpSessionInfo.ClientName}; " +
                                $"ClientBuild={rdpSessionInfo.ClientBuild}; " +
                                $"CcId={ccId} => {newSessionInfo?.RemoteSessionId}");

                            if (newSessionInfo != null)
                            {
                                // Only a non-null result is tracked; TryAdd leaves any existing
                                // entry for this session id unchanged.
                                m_Sessions.TryAdd(rdpSessionId, newSessionInfo);
                                sessionLogMsg.EndUserId = newSessionInfo.EndUserId;
                                sessionLogMsg.RemoteSessionId = newSessionInfo.RemoteSessionId;
                                sessionLogMsg.EndUserSessionId = newSessionInfo.EndUserSessionId;
                                sessionLogMsg.RemoteHostId = newSessionInfo.RemoteHostId;
                                logMsg = sessionLogMsg;
                            }

                            // Logs the session-specific message when a session was created, and
                            // the generic one otherwise, then returns so the message is not logged
                            // twice.
                            LogMessage(logMsg);
                            return;
                        }
                    }

                    // Reached for non-start events, or when the session lookup failed or the
                    // session had no user.
                    VerboseDebugMessage($"CCID not checked for {ev} {rdpSessionId}");
                }

                LogMessage(logMsg);
            }
            catch (Exception ex)
            {
                // The error is logged three ways: a formatted message, the exception through
                // LogException, and a verbose debug trace.
                LogMessage(PriorityLevel.Error, "Error processing rdpSessionId={0} event={1} error={2}", rdpSessionId,
                    ev, ex.Message);

                LogException(PriorityLevel.Error, ex);

                VerboseDebugMessage("SessionChangedHandler: Error {0}",
                    ex.ToString());
            }
        }

        protected abstract NewSessionInfo NewRdpSessionCcId(RdpSessionInfo rdpSessionInfo);
        protected abstract void DoDispose(bool disposing);

        protected abstract bool LogMessage(PriorityLevel level, string fmt, params object[] args);
        protected abstract bool LogMessage(MessageLogEntry message);

        /// <summary>
        /// Expects an event carrying a TargetInstance object. SessionId is unboxed as uint, so it
        /// must be stored with that type, and a null ExecutablePath is simply ignored by
        /// HandleNewProcess.
        /// </summary>
        protected void NewProcessStartedEvent(object sender, EventArrivedEventArgs e)
        {
            if (ShuttingDown()) return;

            var prop = (ManagementBaseObject) e.NewEvent.Properties["TargetInstance"].Value;
            
            uint sessionId = (uint) prop.Properties["SessionId"].Value;
            string exePath = (string) prop.Properties["ExecutablePath"].Value;
            HandleNewProcess((int) sessionId, exePath);
        }

        /// <summary>
        /// Matches a started process against the last reply's available resources by file name
        /// without extension, compared in lower case. For example, C:\Apps\Calc.EXE and calc.exe
        /// both become "calc". Processes outside tracked sessions are ignored.
        /// </summary>
        private void HandleNewProcess(int sessionId, string path)
        {
            try
            {
                if (!string.IsNullOrEmpty(path))
                {
                    VerboseDebugMessage("new process {0} {1} {2}", sessionId, path,
                        m_Sessions.ContainsKey(sessionId));

                    NewSessionInfo session;
                    if (m_Sessions.TryGetValue(sessionId, out session))
                    {
                        // A null reply or resource list throws here, and the exception is logged
                        // by the catch below.
                        foreach (var lookForMatch in m_lastResourcesToCheckReply.AvailableResources)
                        {
                            if (Path.GetFileNameWithoutExtension(lookForMatch.ExeFilePath).ToLower() ==
                                Path.GetFileNameWithoutExtension(path.ToLower()))
                            {
                                var resourceDefinitionId = NewProcess(session.EndUserId,
                                    session.RemoteSessionId, sessionId,
                                    new string[] {lookForMatch.ResourceDefinitionId});

                                VerboseDebugMessage("NewProcess {0} {1} => {2}", sessionId, path,
                                    resourceDefinitionId);

                                // A null result means NewProcess did not accept this resource, so
                                // later resources with the same executable name are still tried.
                                if (resourceDefinitionId != null) break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogException(PriorityLevel.Error, ex);
            }
        }

        protected void NewProcessStartedEventNew(ManagementBaseObject e, ManagementScope scope)
        {
            if (ShuttingDown()) return;

            // The process details are obtained through the same scope that delivered the event.
            var procInfo = new ProcessStartInformation(e, scope);

            // if on Vista or above, we will get a non null exePath.
            // when running on XP SP2/SP3, it will be null, and only processName will be returned.
            // Note there is no issue on XP SP1 and below. the WMI query in the constructor will
            // simply fail, and the backup timer-based process list will be used.

            HandleNewProcess(procInfo.SessionId, procInfo.ExePath ?? procInfo.ProcessName);
        }

        /// <summary>
        /// DoDispose runs first, so a subclass sees the watcher and terminal server info still in
        /// place during its own cleanup.
        /// </summary>
        private void Dispose(bool disposing)
        {
            DoDispose(disposing);

            if (disposing)
            {
                CleanupProcessWatcher();
                CleanupTerminalServerInfo();
            }
        }

        /// <summary>
        /// Reports a change when the state differs or the working port lists differ under a deep
        /// comparison.
        /// </summary>
        protected bool AccessServerInfoChanged(AccessServerInfo oldInfo, AccessServerInfo newInfo)
        {
            return oldInfo.AccessServerInfoState != newInfo.AccessServerInfoState ||
                   !DeepCompareUtils.DeepCompare(oldInfo.WorkingPorts, newInfo.WorkingPorts);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void StartAsyncSystemInfo()
        {
            // The sampling rates are read at this point, so subclasses must set
            // m_ResourceSamplingRateSec and m_StaticResourceSamplingRateSec before calling.
            m_AsyncSystemInfo = AsyncSystemInfo.GetReusableAsyncSystemInfo(RemoteHostName, null, null,
                m_ResourceSamplingRateSec, m_StaticResourceSamplingRateSec, true, true,
                ts =>
                {
                    CriticalMessageLog.ProcessLog(CloudConnect.Utilities.CloudConnectDefaultSettings
                        .CLOUD_CONNECT_LOG_DIR, $"WMI hung after {ts}");
                    // If WMI is detected as hung, the hang is logged and the whole process exits
                    // with code 1 instead of continuing with stale data.
                    Environment.Exit(1);
                });
        }

        protected void StartTerminalServerInfo(string connectVersion)
        {
            // Disposes the previous instance first, so repeated starts do not subscribe
            // SessionChangedHandler twice.
            CleanupTerminalServerInfo();

            m_TerminalServerInfo = TerminalServerInfoClassFactory.GetInstance(RemoteHostName);

            m_TerminalServerInfo.SessionChanged +=
                (server, ev, rdpSessionId) => SessionChangedHandler(server, ev, rdpSessionId,
                    new Version(connectVersion));

            // The handler is attached before the notifier starts, so no early event is missed.
            m_TerminalServerInfo.StartNotifier();
        }

        private Thread m_MonitorThread;

        /// <summary>
        /// Stays set once signalled until MonitorWithSync resets it for a new thread.
        /// </summary>
        ManualResetEvent m_StopMonitorThread = new ManualResetEvent(false);

        private bool? m_DebugMode;

        protected ResourcesToCheck m_ResourcesToCheck;
        /// <summary>
        /// Supplies AvailableResources to HandleNewProcess; it must be assigned before process
        /// events arrive.
        /// </summary>
        protected ResourcesToCheckReply m_lastResourcesToCheckReply;
        /// <summary>
        /// Default polling intervals are 15 seconds for dynamic data and 60 seconds for static
        /// data.
        /// </summary>
        protected int m_ResourceSamplingRateSec = DEFAULT_DYNAMIC_RESOURCE_SAMPLING_RATE_SECOND;
        protected int m_StaticResourceSamplingRateSec = DEFAULT_STATIC_RESOURCE_SAMPLING_RATE_SECOND;

        private const int DEFAULT_DYNAMIC_RESOURCE_SAMPLING_RATE_SECOND = 15; // seconds 
        private const int DEFAULT_STATIC_RESOURCE_SAMPLING_RATE_SECOND = 60; // seconds 

        protected abstract bool RdpSessionStatusChanged(string endUserId, string remoteSessionId,
            WTS_CONNECTSTATE_CLASS rdpState);

        protected delegate double GetSample(SystemInfoForResourceBinding from);

        /// <summary>
        /// Returns the mean of the accessor over all samples, or 0 for a null or empty queue. For
        /// example, IdlePercent values 10, 20 and 60 give 90 / 3 = 30.
        /// </summary>
        protected double GetAverage(Queue<SystemInfoForResourceBinding> samples, GetSample accessor)
        {
            double average = 0;
            if (samples != null && samples.Count > 0)
            {
                foreach (SystemInfoForResourceBinding info in samples)
                {
                    average += accessor(info);
                }

                average /= samples.Count;
            }

            return average;
        }

        protected bool SufficientPercentageChange(double current, double previous, int percentThreshold)
        {
            // Compares without dividing, so a zero previous value is safe. For example, previous
            // 50 with a 10 percent threshold: current 56 gives 600 > 500, which is true, and
            // current 54 gives 400 > 500, which is false. With a previous value of 0, any nonzero
            // change counts.
            return 100 * Math.Abs(current - previous) > previous * percentThreshold;
        }

        protected void AppendNew(ref string to, string data)
        {
            // Uses a substring test, so data already contained inside a longer entry is not
            // appended again. For example, "b" is not added to "abc".
            if (!to.Contains(data))
                to += data;
        }

        protected string CslString<T>(IEnumerable<T> ports)
        {
            // A null sequence gives an empty string; otherwise the items are joined with commas.
            return ports == null
                ? ""
                : StringUtilities.ConcatenateToString(ports, ",", Int32.MaxValue);
        }
    }
}
