/*
 * Runs the host agent until it is told to stop. ParseCommandLine takes the server address,
 * InitShutdownPipe waits on a named pipe for a stop request, and RunAgent hands MainProcessing to
 * ServerUtilities.MainThreadProcessing with ShutdownComponentEvent. MainProcessing loops:
 * register, load the configuration, start session and process watching, then KeepAlive reports the
 * state at each keep-alive interval and returns true to register again or false to stop, after
 * which Stopped is reported. ShutdownComponentEvent is the one stop signal, set by the pipe thread
 * or by a Shutdown request and read by ShuttingDown and KeepAlive.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using Lorsalia.CloudConnect.Common;
using Lorsalia.CloudConnect.RemoteAgentContract;
using Lorsalia.CloudConnect.RemoteAgentNRA;
using Lorsalia.CloudConnect.Utilities;
using Lorsalia.MegaConnect.RemoteAgentServiceNRA;
using Lorsalia.MegaConnect.Runtime.XapApi;
using Lorsalia.RemoteAgent;
using Lorsalia.Utilities.Generic;

namespace RemoteAgentCoreNRA
{
    /// <summary>
    /// The remote host agent: registers this host with the management web service, reports its state,
    /// carries out the requests that the service hands back and reports the remote desktop sessions.
    /// </summary>
    public class CCagentNRA : RemoteAgentBase
    {
        /// <summary>
        /// Any client that connects to a pipe of this name sets the shutdown event; nothing is read
        /// from it.
        /// </summary>
        public static string LorsaliaShutdownComponentPipeName = "LorsaliaConnectRemoteAgentShutdownPipe";

        private const string LogModule = LogModuleNames.RemoteAgentLogModule;
        /// <summary>
        /// System information is averaged over the last six samples, and idle time and free memory
        /// are reported again only when their averages move by at least this percent from the last
        /// values sent, as judged by SufficientPercentageChange.
        /// </summary>
        private const int SampleCount = 6;
        private const int ChangeThresholdPercent = 10;
        /// <summary>
        /// Both the access server monitor and the start menu monitor poll at this interval.
        /// </summary>
        private static readonly TimeSpan MonitorInterval = TimeSpan.FromSeconds(30);

        public ManualResetEvent ShutdownComponentEvent { get; } = new ManualResetEvent(false);
        public bool RegisterOnly { get; set; }
        /// <summary>
        /// Set only by ParseCommandLine after a /configonly run stored the address.
        /// </summary>
        public bool ConfigOnly { get; private set; }

        private string m_ServerAddress;
        private RemoteHostWebClient m_WebClient;
        private string m_ServerVersion;
        /// <summary>
        /// False from the start of each registration until LoadConfiguration has set the log
        /// filter; LogEvent is told this through its second argument.
        /// </summary>
        private bool m_LogReady;
        private AccessServerMonitor m_AccessServerMonitor;
        private MonitorStartMenuApps m_StartMenuMonitor;
        private readonly CancellationTokenSource m_PipeCancel = new CancellationTokenSource();
        private Thread m_PipeThread;
        /// <summary>
        /// Sliding window of at most SampleCount samples; it is kept across registrations.
        /// </summary>
        private readonly Queue<SystemInfoForResourceBinding> m_Samples = new Queue<SystemInfoForResourceBinding>();
        /// <summary>
        /// The averaged values last reported; null forces the next report to send system
        /// information.
        /// </summary>
        private SystemInfoForResourceBinding m_LastSentSample;
        /// <summary>
        /// JSON of the last resource reply sent; null forces the next report to send resources.
        /// </summary>
        private string m_LastSentResources;

        public bool ParseCommandLine(string[] args)
        {
            bool configOnly = false;
            // Arguments are read in order; an unknown one returns false at once, though a /server:
            // value read before it is already kept.
            foreach (var arg in args)
            {
                if (arg.Equals("/run", StringComparison.OrdinalIgnoreCase))
                    continue;
                if (arg.StartsWith("/server:", StringComparison.OrdinalIgnoreCase))
                    m_ServerAddress = arg.Substring("/server:".Length);
                else if (arg.Equals("/configonly", StringComparison.OrdinalIgnoreCase))
                    configOnly = true;
                else
                    return false;
            }
            // /configonly needs /server:. Example: /run /server:host1;host2 /configonly writes
            // host1;host2 as given to [General] Server; without /configonly the address is kept
            // only in this instance.
            if (configOnly)
            {
                if (StringUtilities.IsNullOrEmpty(m_ServerAddress))
                    return false;
                ConfigurationCapabilities.SetConfigValueString("General", "Server", m_ServerAddress);
                ConfigOnly = true;
            }
            return true;
        }

        public string Usage()
        {
            return "Usage: RemoteAgentServiceNRA <command>" + Environment.NewLine +
                   "  /run [/server:URL[;URL...]]      run the agent in the console until it is stopped;" + Environment.NewLine +
                   "                                   without /server: the address is [General] Server of the ini file" + Environment.NewLine +
                   "  /run /server:URL /configonly     store the server address in the ini file and end" + Environment.NewLine +
                   "  /stop                            stop a running agent" + Environment.NewLine +
                   "  /systeminfo                      print this host's system information as XML" + Environment.NewLine +
                   "  /version                         print the agent's version" + Environment.NewLine +
                   "  /help, /?                        print this text";
        }

        public void InitShutdownPipe()
        {
            // The pipe server allows one instance and waits on a background thread so the agent's
            // main work is not blocked.
            m_PipeThread = ThreadUtilities.StartOnBackgroundThread(() =>
            {
                try
                {
                    using (var pipe = new NamedPipeServerStream(LorsaliaShutdownComponentPipeName, PipeDirection.InOut, 1,
                        PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                    {
                        // Cancelling m_PipeCancel in DoDispose ends this wait; Wait then throws an
                        // AggregateException.
                        pipe.WaitForConnectionAsync(m_PipeCancel.Token).Wait();
                        VerboseDebugMessage("Shutdown requested through {0}", LorsaliaShutdownComponentPipeName);
                        ShutdownComponentEvent.Set();
                    }
                }
                catch (Exception ex) when (!m_PipeCancel.IsCancellationRequested)
                {
                    CriticalMessageLog.ProcessLog(CloudConnectDefaultSettings.CLOUD_CONNECT_LOG_DIR, "Shutdown pipe failed: {0}", ex);
                }
                catch
                {
                }
            }, "ShutdownPipe");
        }

        public void RunAgent()
        {
            // Any exception from MainProcessing is logged at Error level through LogException.
            ServerUtilities.MainThreadProcessing(LogModule, MainProcessing, ex => LogException(PriorityLevel.Error, ex), ShutdownComponentEvent);
        }

        private void MainProcessing()
        {
            if (ShuttingDown())
                return;
            // System information and both monitors are set up only when system information has not
            // been started, so they outlive re-registrations; the start menu monitor needs the OS
            // version, hence this order.
            if (m_AsyncSystemInfo == null)
            {
                StartAsyncSystemInfo();
                m_AccessServerMonitor = new AccessServerMonitor(RemoteHostName, MonitorInterval);
                m_StartMenuMonitor = new MonitorStartMenuApps(MonitorInterval, m_AsyncSystemInfo.SystemInformationEx.OSVersion);
            }
            // Each pass registers and reloads the configuration again; with RegisterOnly the agent
            // returns after one registration, without keep-alive or the Stopped report.
            do
            {
                Register();
                if (RegisterOnly)
                    return;
                LoadConfiguration();
                StartTerminalServerInfo(m_ServerVersion);
                if (!OperatingSystemVersionExtensions.IsLinux())
                    WmiProcessEventsCmd(RemoteHostName, null, null);
            }
            while (KeepAlive());
            // Reached only when KeepAlive returns false, that is once the shutdown event is set.
            SendStopped();
        }

        private void Register()
        {
            // Entries logged from here until LoadConfiguration are sent with the log not yet
            // ready, or queued.
            m_LogReady = false;
            // An address from the command line wins; the ini value is read only when none was
            // given and is then kept for later registrations.
            m_ServerAddress = m_ServerAddress ?? ConfigurationCapabilities.GetConfigValueString("General", "Server");
            if (StringUtilities.IsNullOrEmpty(m_ServerAddress))
                throw new InvalidOperationException("No management server address: give /run /server:URL or [General] Server in the ini file");
            // The web client is made once and reused, so later registrations keep the first
            // address.
            m_WebClient = m_WebClient ?? new RemoteHostWebClient(m_ServerAddress, LogModule);
            m_ServerVersion = m_WebClient.GetServerVersion();

            var sys = m_AsyncSystemInfo.SystemInformationEx;
            // The host is identified by its BIOS UUID, or by its DNS name when that is null; when
            // the monitor has no value yet the access server is probed directly, which can take
            // seconds.
            var reply = m_WebClient.RegisterRemoteHostWs(sys.BiosUuid ?? sys.DNSHostName, RemoteHostId, sys.SystemInfo,
                MakeRemoteHostInfo(sys), m_AccessServerMonitor.Value ?? AccessServerUtils.GetAccessServerInfo(RemoteHostName),
                HostType.RemoteHost2);
            if (reply == null)
                throw new InvalidOperationException("The management server refused the registration");
            RemoteHostId = reply.RemoteHostId;
            TenantId = reply.TenantId;
            // Clearing both makes the first keep-alive after registering send system information
            // and resources in full.
            m_LastSentSample = null;
            m_LastSentResources = null;
            LogMessage(PriorityLevel.Info, "Remote host {0} registered as {1} with server version {2}", sys.DNSHostName, RemoteHostId, m_ServerVersion);
        }

        internal static RemoteHostInfo MakeRemoteHostInfo(ISystemInformation sys)
        {
            var first = (sys.Adapters ?? new NetworkAdapter[0])
                .SelectMany(a => a.NetworkAddress ?? new IPAddresses[0], (a, ip) => new { Adapter = a, Ip = ip })
                .FirstOrDefault(x => x.Ip.Address?.AddressFamily == AddressFamily.InterNetwork && !System.Net.IPAddress.IsLoopback(x.Ip.Address));
            var adapter = first?.Adapter;
            var ip4 = first?.Ip;
            return new RemoteHostInfo(sys.ComputerName, sys.DNSHostName, ip4?.Address.ToString(), CloudConnectDefaultSettings.DEFAULT_RDP_PORT,
                null, CloudConnectDefaultSettings.CurrentBuildVersion,
                OperatingSystemVersionExtensions.IsLinux() ? HostOsType.Linux : HostOsType.Windows, null, null,
                adapter?.MACAddress, ip4?.Subnet?.ToString());
        }

        private void LoadConfiguration()
        {
            var config = m_WebClient.GetConfiguration(RemoteHostId);
            // Both casts throw if the service's configuration holds another type there, and the
            // error leaves this pass of MainProcessing.
            m_WebClient.ConfigureLog((CcLogFilter)config["LoggingConfiguration"]);
            m_ResourcesToCheck = (ResourcesToCheck)config["ResourcesToCheck"];
            m_LastSentResources = null;
            // From here entries go out normally, and those queued while the log was not ready are
            // flushed.
            m_LogReady = true;
            m_WebClient.SendQueuedMessages();
        }

        internal static ResourcesToCheckReply CheckResources(ResourcesToCheck resources)
        {
            var reply = new ResourcesToCheckReply();
            // A null argument or a null list gives an empty reply.
            foreach (var request in resources?.ResourcesOfInterest ?? new List<ResourceCheckRequest>())
            {
                // Environment variables are expanded before special folder names are mapped; a
                // null path becomes empty text.
                var path = FileUtilities.SpecialDirsPathToFile(Environment.ExpandEnvironmentVariables(request.ResourceAppPath ?? ""));
                // Remote desktop entries are always available and carry empty paths; others only
                // when the file exists.
                if (request.IsRemoteDesktop || File.Exists(path))
                {
                    reply.AvailableResources.Add(new ResourceCheckResult
                    {
                        ResourceDefinitionId = request.ResourceDefinitionId,
                        ResourceAbsolutePath = request.IsRemoteDesktop ? "" : path,
                        ExeFilePath = request.IsRemoteDesktop ? "" :
                            path.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase) ? FileUtilities.GetShortcutTargetPath(path) ?? "" : path,
                        IsRemoteDesktop = request.IsRemoteDesktop
                    });
                }
            }
            // Sorting gives a fixed order, so the JSON compared in KeepAlive changes only when the
            // resources do.
            reply.AvailableResources.Sort(new ResourceCheckResultComparer());
            return reply;
        }

        /// <summary>
        /// Reports the state until the agent is to stop (false) or to register again (true).
        /// </summary>
        private bool KeepAlive()
        {
            // Local to each call, so after registering again the first non-null monitor value is
            // sent again.
            AccessServerInfo lastAccessServerInfo = null;
            // Zero makes the first report go out right after registration; later passes wait the
            // keep-alive interval, and a set shutdown event ends the loop.
            var interval = TimeSpan.Zero;
            while (!ShutdownComponentEvent.WaitOne(interval))
            {
                interval = CloudConnectDefaultSettings.DefaultStandaloneServerKeepAliveFrequencySecondsRemoteAgent;
                var sys = m_AsyncSystemInfo.SystemInformationEx;
                var resources = CheckResources(m_ResourcesToCheck);
                m_lastResourcesToCheckReply = resources;
                var resourcesJson = resources.ObjectToJson();
                var accessServerInfo = m_AccessServerMonitor.Value;
                // A null monitor value is never sent; the first non-null one always is, later ones
                // only when AccessServerInfoChanged says so.
                bool accessServerChanged = accessServerInfo != null &&
                    (lastAccessServerInfo == null || AccessServerInfoChanged(lastAccessServerInfo, accessServerInfo));
                IList<BrowsingApplication> apps;
                bool appsChanged = m_StartMenuMonitor.TakeIfChanged(out apps);

                // Each part is null when unchanged, so the service receives only what changed.
                var response = m_WebClient.SetRemoteHostStatus(RemoteHostId, RemoteHostState.Running,
                    SystemInfoChanged(sys) ? sys.SystemInfo : null,
                    resourcesJson != m_LastSentResources ? resources : null,
                    accessServerChanged ? accessServerInfo : null,
                    appsChanged ? apps : null);
                // Recorded only after the call returns; if it throws, the resources count as
                // unsent.
                m_LastSentResources = resourcesJson;
                if (accessServerChanged)
                {
                    VerboseDebugMessage("Access server {0}, working ports {1}", accessServerInfo.AccessServerInfoState, CslString(accessServerInfo.WorkingPorts));
                    lastAccessServerInfo = accessServerInfo;
                }

                var data = response?.DATA;
                // Without a response or its data the agent just waits and reports again.
                if (data == null)
                    continue;
                // A handled request can ask to register again; RegisterExpected asks the same
                // without any request.
                if (data.RequestType.HasValue && data.RequestType != RemoteHostRequestType.None && HandleRequest(data))
                    return true;
                if (data.RegisterExpected == true)
                    return true;
            }
            return false;
        }

        internal bool SystemInfoChanged(ISystemInformation sys)
        {
            // Example: the seventh sample pushes the first out, so averages always cover the
            // latest six at most.
            var sample = new SystemInfoForResourceBinding(sys.IdlePercent, sys.FreePhysicalMemory, sys.NumberRemoteSessions, sys.SessionBrokerDrainMode);
            m_Samples.Enqueue(sample);
            if (m_Samples.Count > SampleCount)
                m_Samples.Dequeue();
            // Example: idle readings 40, 50 and 60 average to 50.
            double idle = GetAverage(m_Samples, s => s.IdlePercent);
            double freeMemory = GetAverage(m_Samples, s => s.FreePhysicalMemory);
            string reasons = "";
            // The first report after a registration always sends; later ones compare averages for
            // idle and memory but the newest raw values for session count and drain mode.
            if (m_LastSentSample == null)
                AppendNew(ref reasons, "first report;");
            else
            {
                if (SufficientPercentageChange(idle, m_LastSentSample.IdlePercent, ChangeThresholdPercent))
                    AppendNew(ref reasons, "idle percent;");
                if (SufficientPercentageChange(freeMemory, m_LastSentSample.FreePhysicalMemory, ChangeThresholdPercent))
                    AppendNew(ref reasons, "free memory;");
                if (sample.NumberRemoteSessions != m_LastSentSample.NumberRemoteSessions)
                    AppendNew(ref reasons, "session count;");
                if (sample.SessionBrokerDrainMode != m_LastSentSample.SessionBrokerDrainMode)
                    AppendNew(ref reasons, "drain mode;");
            }
            if (reasons.Length == 0)
                return false;
            VerboseDebugMessage("System information sent for: {0}", reasons);
            // The averages are stored truncated, e.g. 49.8 percent idle becomes 49, and the next
            // checks compare against these.
            m_LastSentSample = new SystemInfoForResourceBinding((int)idle, (ulong)freeMemory, sample.NumberRemoteSessions, sample.SessionBrokerDrainMode);
            return true;
        }

        /// <summary>
        /// Carries out one request and answers it; true when the agent is to register again.
        /// </summary>
        private bool HandleRequest(SetRemoteHostStatusResponseResData data)
        {
            var requestType = data.RequestType.Value;
            bool registerAgain = false;
            // The reply starts as processed; the request type is carried over to
            // StandaloneServerRequestType by its numeric value.
            var reply = new ServerResponse
            {
                RequestId = data.RequestId,
                ServerId = RemoteHostId,
                RequestType = (StandaloneServerRequestType)requestType,
                Processed = true
            };
            VerboseDebugMessage("Request {0} {1}", requestType, data.RequestId);
            try
            {
                switch (requestType)
                {
                    // KeepAlive's next wait then returns at once and the agent stops; the reply is
                    // still sent first.
                    case RemoteHostRequestType.Shutdown:
                        ShutdownComponentEvent.Set();
                        break;
                    // KeepAlive returns true and MainProcessing registers again.
                    case RemoteHostRequestType.Restart:
                        registerAgain = true;
                        break;
                    case RemoteHostRequestType.ConfigChanged:
                        // Reloading also flushes queued log entries, and logging stays ready.
                        LoadConfiguration();
                        break;
                    case RemoteHostRequestType.HostAgentApplications:
                        reply.ReplyObjectBrowsingFolder = BrowsingInfo.GetFlattenedStartMenuApplications(m_AsyncSystemInfo.SystemInformationEx.OSVersion);
                        break;
                    case RemoteHostRequestType.HostAgentBrowse:
                        reply.ReplyObjectBrowsingFolder = Browse(data.RequestObjectBrowsingInfoParameters);
                        break;
                    case RemoteHostRequestType.HostAgentFindApplication:
                        reply.ReplyObjectApplicationInfo = BrowsingInfo.GetApplicationInfo(data.RequestObjectString);
                        break;
                    case RemoteHostRequestType.HostSessionOperation:
                        // The request text is parsed as XML; a parse error lands in the catch
                        // below and its message goes back in the reply.
                        reply.ReplyString = RunSessionOperation(new RemoteSessionOperationInfo(XElement.Parse(data.RequestObjectString)));
                        break;
                    case RemoteHostRequestType.HostApplicationSharing:
                        reply.ReplyObjectApplicationSharingOnHost = new ApplicationSharingOnHostInfo();
                        // On Linux an empty sharing info is returned without Succeeded being set,
                        // though the request still counts as processed.
                        if (!OperatingSystemVersionExtensions.IsLinux())
                        {
                            TerminalServerInfoWindows.RegisterRemoteAppCmd(data.RequestObjectString);
                            reply.ReplyObjectApplicationSharingOnHost.Succeeded = true;
                        }
                        break;
                    default:
                        // Unknown request types are answered as not processed with a short text.
                        reply.Processed = false;
                        reply.ReplyString = $"{requestType} is not supported by this agent";
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any failure is answered and logged here and does not end the keep-alive loop.
                reply.Processed = false;
                reply.ReplyString = ex.Message;
                LogException(PriorityLevel.Error, ex);
            }
            // An answer is sent only when ReplyExpected is true; null or false sends none.
            if (data.ReplyExpected == true)
                m_WebClient.KeepAliveResponseMessage(RemoteHostId, data.RequestId, reply);
            return registerAgain;
        }

        internal static SortedList<string, BrowsingApplication> Browse(BrowsingInfoParameters parameters)
        {
            // Example: ".exe;.lnk" gives .exe and .lnk; without extensions the supported defaults
            // are used.
            var extensions = parameters.Extensions?.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries) ?? BrowsingInfo.SUPPORTED_APPLICATION_EXTENSIONS;
            var result = new SortedList<string, BrowsingApplication>();
            // Without roots the result is empty; entries from every root are merged into one
            // sorted list.
            foreach (var root in parameters.Roots ?? new string[0])
            {
                var rootPath = FileUtilities.SpecialDirsPathToFile(Environment.ExpandEnvironmentVariables(root));
                BrowsingInfo.AddToList(result, BrowsingInfo.GetTree(null, rootPath, parameters.Depth, extensions));
            }
            return result;
        }

        private string RunSessionOperation(RemoteSessionOperationInfo operation)
        {
            var results = new List<string>();
            // Each flag value of the enum is visited in ascending order, and each one set in
            // OperationType runs once; example: only SessionLogOff set gives "SessionLogOff=True".
            foreach (RemoteSessionOperationType type in Enum.GetValues(typeof(RemoteSessionOperationType)))
            {
                // None is skipped because HasFlag(None) is true for every value.
                if (type == RemoteSessionOperationType.None || !operation.OperationType.HasFlag(type))
                    continue;
                bool done;
                switch (type)
                {
                    case RemoteSessionOperationType.SessionDisconnect:
                        done = m_TerminalServerInfo.DisconnectSession(operation.RdpSessionId, true);
                        break;
                    case RemoteSessionOperationType.SessionLogOff:
                        done = m_TerminalServerInfo.LogoffSession(operation.RdpSessionId, true);
                        break;
                    case RemoteSessionOperationType.SessionReset:
                        done = m_TerminalServerInfo.ResetSession(operation.RdpSessionId, true);
                        break;
                    case RemoteSessionOperationType.SendMessage:
                        done = m_TerminalServerInfo.SendMessage(operation.RdpSessionId, operation.SendMessageInfo.Title,
                            operation.SendMessageInfo.Message, operation.SendMessageInfo.TimeoutSeconds, false);
                        break;
                    default:
                        // Operations already run are not undone; HandleRequest answers with this
                        // message instead of the results.
                        throw new NotSupportedException($"{type} is not supported by this agent");
                }
                results.Add($"{type}={done}");
            }
            return string.Join("; ", results);
        }

        private void SendStopped()
        {
            try
            {
                // Best effort: a failure is written only to the local critical log.
                m_WebClient.SetRemoteHostStatus(RemoteHostId, RemoteHostState.Stopped);
            }
            catch (Exception ex)
            {
                CriticalMessageLog.ProcessLog(CloudConnectDefaultSettings.CLOUD_CONNECT_LOG_DIR, "Could not report the stop: {0}", ex.Message);
            }
        }

        protected override bool ShuttingDown()
        {
            // Checks the event without waiting.
            return ShutdownComponentEvent.WaitOne(0);
        }

        protected override string NewProcess(string endUserId, string remoteSessionId, int sessionId, string[] resourceDefinitions)
        {
            return m_WebClient.NewProcess(endUserId, remoteSessionId, sessionId, RemoteHostId, resourceDefinitions);
        }

        protected override NewSessionInfo NewRdpSessionCcId(RdpSessionInfo rdpSessionInfo)
        {
            return m_WebClient.NewRdpSessionCcId(RemoteHostId, rdpSessionInfo);
        }

        protected override bool RdpSessionStatusChanged(string endUserId, string remoteSessionId, WTS_CONNECTSTATE_CLASS rdpState)
        {
            return m_WebClient.RdpSessionStatusChanged(endUserId, remoteSessionId, rdpState);
        }

        protected override void LogException(PriorityLevel level, Exception ex)
        {
            LogMessage(ServerUtilities.CreateExceptionEntry(level, ex, LogModule, HostContext()));
        }

        protected override bool LogMessage(PriorityLevel level, string fmt, params object[] args)
        {
            // The text is formatted here, so a bad format string throws FormatException to the
            // caller.
            return LogMessage(MessageLogEntry.Create(GenericMessageDescriptors.GenericMessage, string.Format(fmt, args), level, LogModule,
                HostContext()));
        }

        private LogMessageContext HostContext()
        {
            // Only host and tenant ids; user and session ids stay null.
            return new LogMessageContext { RemoteHostId = RemoteHostId, TenantId = TenantId };
        }

        /// <summary>
        /// Sends the entry to the service, or queues it while the host is not registered or the service cannot be reached.
        /// </summary>
        protected override bool LogMessage(MessageLogEntry message)
        {
            VerboseDebugMessage("Log {0}", message);
            var client = m_WebClient;
            // Before the first registration there is no client and the entry is dropped.
            if (client == null)
                return false;
            // An entry that already names a host keeps it.
            message.RemoteHostId = message.RemoteHostId ?? RemoteHostId;
            if (client.LogEvent(message, !m_LogReady))
                return true;
            // An entry the service did not take is queued; LoadConfiguration sends the queue.
            client.EnqueueEvent(message);
            return false;
        }

        protected override void DoDispose(bool disposing)
        {
            // The finalizer path releases nothing.
            if (!disposing)
                return;
            // The pipe wait is cancelled first so its thread can end; the join waits up to five
            // seconds before the monitors and the client are disposed.
            m_PipeCancel.Cancel();
            m_PipeThread?.Join(TimeSpan.FromSeconds(5));
            m_AccessServerMonitor?.Dispose();
            m_StartMenuMonitor?.Dispose();
            m_WebClient?.Dispose();
        }
    }
}
