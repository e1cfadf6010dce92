using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Lorsalia.CloudConnect.RemoteAgentContract;
using Lorsalia.CloudConnect.RemoteAgentNRA;
using Lorsalia.CloudConnect.Utilities;
using Lorsalia.MegaConnect.Runtime.XapApi;
using Lorsalia.Utilities.Generic;
using ManagementServer;
using Newtonsoft.Json.Linq;
using RemoteAgentCoreNRA;
using Xunit;

namespace RemoteAgentServiceNRA.Tests
{
    /// <summary>
    /// Runs the agent as the service runs it, against the management-service stand-in and the xrdp stand-in.
    /// </summary>
    public sealed class AgentTests : IDisposable
    {
        private const string PipePath = "/tmp/.xrdp/session_info_pipe";
        /// <summary>
        /// Upper bound for every wait; a condition still false after 30 seconds fails the test.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);
        private readonly ManagementServerStub m_Server = new ManagementServerStub();
        private readonly Process m_Xrdp;
        private readonly string m_Url;
        /// <summary>
        /// Stays null until StartAgent, which is why Dispose uses ?. on it.
        /// </summary>
        private LorsaliaCloudConnectRemoteAgentServiceNRA m_Service;

        public AgentTests()
        {
            // Shortens the keep-alive interval for the whole process to 200 ms, so queued requests
            // reach the agent quickly.
            CloudConnectDefaultSettings.DefaultStandaloneServerKeepAliveFrequencySecondsRemoteAgent = TimeSpan.FromMilliseconds(200);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            m_Url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            listener.Stop();
            m_Server.Start(m_Url);

            // A new pipe for each agent: readers of an earlier one keep theirs.
            Directory.CreateDirectory(Path.GetDirectoryName(PipePath));
            // Removes any pipe left by an earlier test before the script makes a new one.
            File.Delete(PipePath);
            // Standard input is redirected so that Xrdp() can write event lines to the script.
            m_Xrdp = Process.Start(new ProcessStartInfo("bash", FindInRepository("stubs/xrdp/xrdp-session-pipe.sh")) { RedirectStandardInput = true });
            // Waits for the pipe to exist so that the agent finds it when it starts.
            ThreadUtilities.PollUntil(() => File.Exists(PipePath), Timeout);
        }

        public void Dispose()
        {
            m_Service?.Stop();
            m_Xrdp.Kill();
            m_Xrdp.WaitForExit();
            m_Server.Stop();
        }

        /// <summary>
        /// CallerFilePath gives this source file's path at compile time; going up two folders from
        /// tests/RemoteAgentServiceNRA.Tests reaches the repository root.
        /// </summary>
        private static string FindInRepository(string relativePath, [CallerFilePath] string thisFile = "")
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "../..", relativePath));
        }

        private void WaitFor(Func<bool> condition)
        {
            ThreadUtilities.PollUntil(condition, Timeout, TimeSpan.FromMilliseconds(50));
        }

        /// <summary>
        /// Filters the recorded calls by action name and casts each request to T; a wrong T throws
        /// InvalidCastException. GetConfiguration records a host id string, so callers use object
        /// for it.
        /// </summary>
        private T[] Requests<T>(string action)
        {
            return m_Server.Calls.Where(c => c.Action == action).Select(c => (T)c.Request).ToArray();
        }

        /// <summary>
        /// The first SetRemoteHostStatus shows registration is done. Single() throws if more than
        /// one host registered.
        /// </summary>
        private string StartAgent()
        {
            m_Service = new LorsaliaCloudConnectRemoteAgentServiceNRA();
            m_Service.StartForInProcessTest(new[] { "/run", "/server:" + m_Url });
            WaitFor(() => Requests<SetRemoteHostStatusRequest>("SetRemoteHostStatus").Length > 0);
            return m_Server.Hosts.Single().RemoteHostId;
        }

        private KeepAliveResponseMessageRequest Ask(string hostId, RemoteHostRequestType type, string requestObject = null)
        {
            var id = m_Server.QueueRequest(hostId, new SetRemoteHostStatusResponseResData { RequestType = type, RequestObjectString = requestObject, ReplyExpected = true });
            KeepAliveResponseMessageRequest reply = null;
            WaitFor(() => (reply = Requests<KeepAliveResponseMessageRequest>("KeepAliveResponseMessage").FirstOrDefault(r => r.MessageId == id)) != null);
            return reply;
        }

        private void Xrdp(string state, string user, int pid, int clientBuild)
        {
            // Without the flush, the line can sit in the writer's buffer and never reach the
            // script.
            m_Xrdp.StandardInput.WriteLine($"++ {state} session: UserName {user}, Pid {pid}, ClientBuild {clientBuild}");
            m_Xrdp.StandardInput.Flush();
        }

        [Fact]
        public void RegistersThenReportsItsStateWithTheSystemInformationOnce()
        {
            var hostId = StartAgent();
            // Three or more reports show the agent keeps reporting, but only the first is checked
            // for system information.
            WaitFor(() => Requests<SetRemoteHostStatusRequest>("SetRemoteHostStatus").Length >= 3);

            var register = Requests<RegisterRemoteHostRequest>("RegisterRemoteHostWs").Single();
            Assert.Equal(Environment.MachineName, register.SystemInformation.ComputerName);
            Assert.Equal(HostType.RemoteHost2, register.HostType);
            Assert.Equal(3389, register.RemoteHostInfo.RdpPort);
            Assert.Equal(HostOsType.Linux, register.RemoteHostInfo.HostOsType);
            var statuses = Requests<SetRemoteHostStatusRequest>("SetRemoteHostStatus");
            Assert.All(statuses, s => Assert.Equal(hostId, s.RemoteHostId));
            Assert.All(statuses, s => Assert.Equal(RemoteHostState.Running, s.CurrentStatus));
            Assert.NotNull(statuses[0].RemoteHostInformation);
            Assert.NotNull(statuses[0].AvailableResources);
        }

        [Fact]
        public void LoadsTheConfigurationAndReportsTheResourcesThatExist()
        {
            // One file exists and one does not, so the test can show that missing resources are
            // left out.
            var dir = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(dir, "tool"), "");
            Environment.SetEnvironmentVariable("RA_TEST_DIR", dir);
            // Set before the agent starts, so its first GetConfiguration returns this.
            m_Server.SetConfiguration(JObject.FromObject(new
            {
                LoggingConfiguration = new CcLogFilter(PriorityLevel.Verbose),
                ResourcesToCheck = new ResourcesToCheck
                {
                    ResourcesOfInterest =
                    {
                        new ResourceCheckRequest { ResourceDefinitionId = "b", ResourceAppPath = "%RA_TEST_DIR%/tool" },
                        new ResourceCheckRequest { ResourceDefinitionId = "c", ResourceAppPath = "%RA_TEST_DIR%/missing" },
                        new ResourceCheckRequest { ResourceDefinitionId = "a", IsRemoteDesktop = true },
                    }
                }
            }));

            StartAgent();

            var resources = Requests<SetRemoteHostStatusRequest>("SetRemoteHostStatus")[0].AvailableResources.AvailableResources;
            // Resource c is absent because its file does not exist, and a comes before b.
            Assert.Equal(new[] { "a", "b" }, resources.Select(r => r.ResourceDefinitionId));
            // %RA_TEST_DIR% in the configured path is replaced by the real directory.
            Assert.Equal(Path.Combine(dir, "tool"), resources[1].ExeFilePath);
            // The log filter came with the configuration: the agent's Info message on registration reaches the service.
            WaitFor(() => Requests<LogMessageMessageLogEntryRequest>("LogMessageMessageLogEntry").Any(l => l.Message.Priority == PriorityLevel.Info));
        }

        [Fact]
        public void CarriesOutEachRequestAndAnswersIt()
        {
            var hostId = StartAgent();

            var find = Ask(hostId, RemoteHostRequestType.HostAgentFindApplication, "/bin/sh");
            Assert.Equal("/bin/sh", find.ServerResponse.ReplyObjectApplicationInfo.AbsolutPathName);
            Assert.Equal(StandaloneServerRequestType.HostAgentFindApplication, find.ServerResponse.RequestType);

            var operation = new RemoteSessionOperationInfo { OperationType = RemoteSessionOperationType.SessionLogOff, RdpSessionId = 7 };
            var session = Ask(hostId, RemoteHostRequestType.HostSessionOperation, operation.ToRequestObjectString());
            // Session operations are answered as not processed, with the NotImplementedException
            // message as the reply string.
            Assert.False(session.ServerResponse.Processed);
            Assert.Equal(new NotImplementedException().Message, session.ServerResponse.ReplyString);

            var xap = Ask(hostId, RemoteHostRequestType.RestartXapGlobal);
            Assert.Contains("not supported", xap.ServerResponse.ReplyString);
            Assert.False(Ask(hostId, RemoteHostRequestType.HostApplicationSharing, "/bin/sh").ServerResponse.ReplyObjectApplicationSharingOnHost.Succeeded);
            Assert.Empty(Ask(hostId, RemoteHostRequestType.HostAgentApplications).ServerResponse.ReplyObjectBrowsingFolder);

            // ConfigChanged must trigger exactly one more GetConfiguration before its reply
            // arrives.
            int configurations = Requests<object>("GetConfiguration").Length;
            Ask(hostId, RemoteHostRequestType.ConfigChanged);
            Assert.Equal(configurations + 1, Requests<object>("GetConfiguration").Length);

            Ask(hostId, RemoteHostRequestType.Restart);
            // Restart makes the agent register again, passing its earlier host id as
            // PreviousRemoteHostId.
            WaitFor(() => Requests<RegisterRemoteHostRequest>("RegisterRemoteHostWs").Length == 2);
            Assert.Equal(hostId, Requests<RegisterRemoteHostRequest>("RegisterRemoteHostWs")[1].PreviousRemoteHostId);
        }

        [Fact]
        public void ShutdownRequestEndsRunAgentAfterReportingTheStop()
        {
            // Drives CCagentNRA.RunAgent on a pool thread instead of the service, so the test can
            // see RunAgent itself return.
            using (var agent = new CCagentNRA())
            {
                Assert.True(agent.ParseCommandLine(new[] { "/run", "/server:" + m_Url }));
                var run = Task.Run(agent.RunAgent);
                WaitFor(() => Requests<SetRemoteHostStatusRequest>("SetRemoteHostStatus").Length > 0);

                Ask(m_Server.Hosts.Single().RemoteHostId, RemoteHostRequestType.Shutdown);

                Assert.True(run.Wait(Timeout));
                // The last report before RunAgent returns must be Stopped.
                Assert.Equal(RemoteHostState.Stopped, Requests<SetRemoteHostStatusRequest>("SetRemoteHostStatus").Last().CurrentStatus);
            }
        }

        [Fact]
        public void StopThroughTheShutdownPipeEndsARunningAgent()
        {
            StartAgent();

            // The stop goes through the static StopNow rather than m_Service.Stop.
            LorsaliaCloudConnectRemoteAgentServiceNRA.StopNow();

            WaitFor(() => Requests<SetRemoteHostStatusRequest>("SetRemoteHostStatus").Last().CurrentStatus == RemoteHostState.Stopped);
            WaitFor(() => m_Service.RemoteAgent == null);
        }

        [Fact]
        public void ReportsRemoteDesktopSessionsFromTheXrdpPipe()
        {
            StartAgent();

            // Pid becomes the session id and ClientBuild is passed through; a started session is
            // reported as a new session, not as a status change.
            Xrdp("started", "alice", 4242, 33123);
            Xrdp("started", "bob", 5555, 33124);
            WaitFor(() => Requests<NewRdpSessionRequest>("NewRdpSessionCcId").Length == 2);
            Xrdp("disconnected", "alice", 4242, 33123);
            Xrdp("reconnected", "alice", 4242, 33123);
            Xrdp("terminated", "alice", 4242, 33123);
            Xrdp("terminated", "bob", 5555, 33124);
            // Disconnect, reconnect and two terminations make four status changes.
            WaitFor(() => Requests<RdpSessionStatusChangedRequest>("RdpSessionStatusChanged").Length == 4);

            var sessions = Requests<NewRdpSessionRequest>("NewRdpSessionCcId");
            Assert.Equal(new[] { "alice", "bob" }, sessions.Select(s => s.RdpSessionInfo.User));
            Assert.Equal(new[] { 33123, 33124 }, sessions.Select(s => s.RdpSessionInfo.ClientBuild));
            Assert.Equal(new[] { 4242, 5555 }, sessions.Select(s => s.RdpSessionInfo.SessionId));
            var changes = Requests<RdpSessionStatusChangedRequest>("RdpSessionStatusChanged");
            Assert.Equal(new[] { WTS_CONNECTSTATE_CLASS.WTSDisconnected, WTS_CONNECTSTATE_CLASS.WTSActive, WTS_CONNECTSTATE_CLASS.WTSLoggedOff, WTS_CONNECTSTATE_CLASS.WTSLoggedOff },
                changes.Select(c => c.RdpState));
            // The first three changes share alice's RemoteSessionId, and bob's termination carries
            // a different one.
            Assert.Equal(3, changes.Count(c => c.RemoteSessionId == changes[0].RemoteSessionId));
            Assert.NotEqual(changes[0].RemoteSessionId, changes[3].RemoteSessionId);
        }
    }
}
