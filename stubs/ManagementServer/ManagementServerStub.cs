/*
 * Serves HTTP through an HttpListener whose listen thread hands each request to the thread pool.
 * Handle reads the body, and Dispatch routes it by path to the action switch, the configuration
 * query or the queue and configuration endpoints. The reply goes back as JSON, with 404 for an
 * unknown path and 400 with the message when handling throws. Calls, hosts and end-user ids are
 * shared across those pool threads under one lock. A host is created the first time its id
 * appears, and each SetRemoteHostStatus call returns at most one queued request. Start must run
 * before Stop, which ends the listen loop by closing the listener.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Lorsalia.CloudConnect.RemoteAgentContract;
using Lorsalia.CloudConnect.RemoteAgentNRA;
using Lorsalia.MegaConnect.Runtime.XapApi;
using Lorsalia.Utilities.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ManagementServer
{
    /// <summary>
    /// Stand-in for the management web service that the remote agent talks to through RemoteHostWebClient.
    /// It answers each action from what it was sent, with the project's contract classes, and prints every
    /// call as one line. POST /stub/requests queues a request for a host; PUT /stub/configuration sets the
    /// property set that GetConfiguration returns.
    /// </summary>
    public class ManagementServerStub
    {
        private static readonly string s_BasePath = WebHelper.BaseURL("");

        private readonly object m_Lock = new object();
        private readonly List<ReceivedCall> m_Calls = new List<ReceivedCall>();
        private readonly Dictionary<string, StubRemoteHost> m_Hosts = new Dictionary<string, StubRemoteHost>();
        private readonly Dictionary<string, string> m_EndUserIds = new Dictionary<string, string>();
        private readonly string m_TenantId = Guid.NewGuid().ToString();
        private IDictionary<string, object> m_Configuration = MakeConfiguration(new JObject());
        private HttpListener m_Listener;
        private Thread m_ListenThread;

        public string Version
        {
            get { return typeof(ManagementServerStub).Assembly.GetName().Version.ToString(); }
        }

        public IList<ReceivedCall> Calls
        {
            get { lock (m_Lock) return m_Calls.ToList(); }
        }

        public IList<StubRemoteHost> Hosts
        {
            get { lock (m_Lock) return m_Hosts.Values.ToList(); }
        }

        /// <summary>
        /// Listens on the prefix, for example "http://127.0.0.1:8090/".
        /// </summary>
        public void Start(string prefix)
        {
            m_Listener = new HttpListener();
            m_Listener.Prefixes.Add(prefix.EndsWith("/") ? prefix : prefix + "/");
            m_Listener.Start();
            m_ListenThread = new Thread(Listen) { IsBackground = true, Name = "ManagementServerStub" };
            m_ListenThread.Start();
        }

        public void Stop()
        {
            m_Listener.Stop();
            m_Listener.Close();
            m_ListenThread.Join();
        }

        /// <summary>
        /// Queues a request that the next status reply for the host carries; returns its RequestId.
        /// </summary>
        public string QueueRequest(string remoteHostId, SetRemoteHostStatusResponseResData request)
        {
            request.Succeed = true;
            request.RequestId = request.RequestId ?? Guid.NewGuid().ToString();
            lock (m_Lock)
                GetHost(remoteHostId).QueuedRequests.Enqueue(request);
            return request.RequestId;
        }

        /// <summary>
        /// Sets the property set that GetConfiguration returns: LoggingConfiguration (a CcLogFilter) and
        /// ResourcesToCheck, each as an object or as JSON text, and any other property as given.
        /// </summary>
        public void SetConfiguration(JObject propertySet)
        {
            var configuration = MakeConfiguration(propertySet);
            lock (m_Lock)
                m_Configuration = configuration;
        }

        private static IDictionary<string, object> MakeConfiguration(JObject propertySet)
        {
            var result = propertySet.Properties().ToDictionary(p => p.Name, p => (object)p.Value);
            result["LoggingConfiguration"] = Response.ToJson(ReadProperty<CcLogFilter>(propertySet, "LoggingConfiguration"));
            result["ResourcesToCheck"] = Response.ToJson(ReadProperty<ResourcesToCheck>(propertySet, "ResourcesToCheck"));
            return result;
        }

        private static T ReadProperty<T>(JObject propertySet, string name) where T : new()
        {
            var token = propertySet[name];
            if (token == null || token.Type == JTokenType.Null)
                return new T();
            var json = token.Type == JTokenType.String ? (string)token : token.ToString();
            return JsonConvert.DeserializeObject<T>(json,
                new JsonSerializerSettings { MissingMemberHandling = MissingMemberHandling.Error });
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = m_Listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var statusCode = (int)HttpStatusCode.OK;
            string reply;
            try
            {
                string body;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    body = reader.ReadToEnd();
                reply = Dispatch(context.Request.HttpMethod, context.Request.Url.AbsolutePath,
                    context.Request.QueryString, body);
                if (reply == null)
                {
                    statusCode = (int)HttpStatusCode.NotFound;
                    reply = "";
                }
            }
            catch (Exception ex)
            {
                statusCode = (int)HttpStatusCode.BadRequest;
                reply = ex.Message;
                Console.Error.WriteLine(context.Request.Url.AbsolutePath + " failed: " + ex.Message);
            }
            try
            {
                var buffer = Encoding.UTF8.GetBytes(reply);
                context.Response.StatusCode = statusCode;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = buffer.Length;
                context.Response.OutputStream.Write(buffer, 0, buffer.Length);
                context.Response.Close();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Reply failed: " + ex.Message);
            }
        }

        private string Dispatch(string method, string path, NameValueCollection query, string body)
        {
            if (path.StartsWith(s_BasePath + "/action/"))
                return Action(path.Substring(s_BasePath.Length + "/action/".Length), body)?.ToJson();
            if (path == s_BasePath + "/data/GetConfiguration")
            {
                var remoteHostId = query["remoteHostId"];
                Record("GetConfiguration", new JObject { ["remoteHostId"] = remoteHostId }.ToString(Formatting.None), remoteHostId);
                var response = new GetConfigurationResponse();
                lock (m_Lock)
                    response.DATA.PropertySet = m_Configuration;
                return response.ToJson();
            }
            if (path == "/stub/requests" && method == "POST")
            {
                var fields = JObject.Parse(body);
                var requestId = QueueRequest((string)fields["RemoteHostId"], fields.ToObject<SetRemoteHostStatusResponseResData>());
                return new JObject { ["RequestId"] = requestId }.ToString();
            }
            if (path == "/stub/configuration" && method == "PUT")
            {
                SetConfiguration(JObject.Parse(body));
                return "{}";
            }
            return null;
        }

        private Response Action(string name, string body)
        {
            switch (name)
            {
                case "GetServerVersion":
                    Record(name, body, null);
                    var version = new GetServerVersionResponse();
                    version.DATA.Version = Version;
                    return version;
                case "RegisterRemoteHostWs":
                    return Register(Read<RegisterRemoteHostRequest>(name, body));
                case "GetRemoteHostStatus":
                    var getStatus = Read<GetRemoteHostStatusRequest>(name, body);
                    var state = new GetRemoteHostStatusResponse();
                    lock (m_Lock)
                        state.DATA.RemoteHostState = GetHost(getStatus.RemoteHostId).State;
                    return state;
                case "SetRemoteHostStatus":
                    return SetStatus(Read<SetRemoteHostStatusRequest>(name, body));
                case "KeepAliveResponseMessage":
                    Read<KeepAliveResponseMessageRequest>(name, body);
                    return new Response.EmptyResponse();
                case "FindEndUserForNewRdpSession":
                    var find = Read<FindEndUserForNewRdpSessionRequest>(name, body);
                    var endUser = new FindEndUserForNewRdpSessionResponse();
                    endUser.DATA.UserId = EndUserId(find.UserId);
                    return endUser;
                case "NewRdpSession":
                case "NewRdpSessionCcId":
                    var session = Read<NewRdpSessionRequest>(name, body);
                    var newSession = new NewRdpSessionResponse();
                    newSession.DATA.NewSessionInfo = new NewSessionInfo
                    {
                        EndUserId = session.EndUserId ?? EndUserId(session.RdpSessionInfo?.User),
                        EndUserSessionId = Guid.NewGuid().ToString(),
                        RemoteSessionId = Guid.NewGuid().ToString(),
                        RemoteHostId = session.RemoteHostId,
                    };
                    return newSession;
                case "NewProcess":
                    var process = Read<NewProcessRequest>(name, body);
                    var newProcess = new NewProcessResponse();
                    newProcess.DATA.RemoteSessionId = process.RemoteSessionId ?? Guid.NewGuid().ToString();
                    return newProcess;
                case "RdpSessionStatusChanged":
                    var changed = Read<RdpSessionStatusChangedRequest>(name, body);
                    var kept = new RdpSessionStatusChangedResponse();
                    kept.DATA.SessionKept = changed.RdpState != WTS_CONNECTSTATE_CLASS.WTSLoggedOff;
                    return kept;
                case "LogMessageMessageLogEntry":
                    Read<LogMessageMessageLogEntryRequest>(name, body);
                    var logged = new LogResponse();
                    logged.DATA.Succeed = true;
                    return logged;
                default:
                    return null;
            }
        }

        private RegisterRemoteHostResponse Register(RegisterRemoteHostRequest request)
        {
            var response = new RegisterRemoteHostResponse();
            lock (m_Lock)
            {
                var host = m_Hosts.Values.FirstOrDefault(h => request.DisambiguationId != null && h.DisambiguationId == request.DisambiguationId)
                    ?? GetHost(Guid.NewGuid().ToString());
                host.DisambiguationId = request.DisambiguationId;
                host.State = RemoteHostState.Registered;
                response.DATA.RemoteHostId = host.RemoteHostId;
                response.DATA.TenantId = host.TenantId;
            }
            return response;
        }

        private SetRemoteHostStatusResponse SetStatus(SetRemoteHostStatusRequest request)
        {
            var response = new SetRemoteHostStatusResponse();
            lock (m_Lock)
            {
                var host = GetHost(request.RemoteHostId);
                host.State = request.CurrentStatus;
                if (host.QueuedRequests.Count > 0)
                    response.DATA = host.QueuedRequests.Dequeue();
            }
            response.DATA.Succeed = true;
            return response;
        }

        private StubRemoteHost GetHost(string remoteHostId)
        {
            StubRemoteHost host;
            if (!m_Hosts.TryGetValue(remoteHostId, out host))
            {
                host = new StubRemoteHost { RemoteHostId = remoteHostId, TenantId = m_TenantId };
                m_Hosts[remoteHostId] = host;
            }
            return host;
        }

        private string EndUserId(string userName)
        {
            lock (m_Lock)
            {
                string id;
                if (!m_EndUserIds.TryGetValue(userName ?? "", out id))
                {
                    id = Guid.NewGuid().ToString();
                    m_EndUserIds[userName ?? ""] = id;
                }
                return id;
            }
        }

        private T Read<T>(string action, string body)
        {
            var request = JsonConvert.DeserializeObject<T>(body);
            Record(action, JToken.Parse(body).ToString(Formatting.None), request);
            return request;
        }

        private void Record(string action, string json, object request)
        {
            lock (m_Lock)
            {
                m_Calls.Add(new ReceivedCall { Action = action, Request = request });
                Console.WriteLine(action + " " + json);
            }
        }
    }
}
