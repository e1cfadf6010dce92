/*
 * Acts as the client for a remote host management web service. Each service method builds an
 * action URL against the current address, posts a JSON request, parses the reply strictly and
 * reduces it to a single result. The Address setter takes a semicolon-separated list. After any
 * failed call the list is reshuffled and the exception is rethrown, so a later call may go to a
 * different address. Log entries go to the same service once they pass a process-wide filter,
 * which ConfigureLog must install first. Entries can also wait in a locked queue that is flushed
 * in order before the next direct send.
 */
using Lorsalia.CloudConnect.RemoteAgentContract;
using Lorsalia.CloudConnect.RemoteAgentWs;
using Lorsalia.MegaConnect.Runtime.XapApi;
using Lorsalia.Utilities.Generic;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using CT = Lorsalia.CloudConnect.RemoteAgentContract;

namespace Lorsalia.CloudConnect.RemoteAgentNRA
{
    /// <summary>
    /// Gives the class a fixed COM identity.
    /// </summary>
    [Guid("D56EF093-05D8-4BD3-A80B-6546178F9D91")]
    public class RemoteHostWebClient : IRemoteHostWebAPI, IDisposable
    {
        /// <summary>
        /// Created and disposed here, but the service calls below send through WebHelper rather
        /// than through this instance.
        /// </summary>
        private WebClient m_WebClient;

        /// <summary>
        /// Signature of the static supplier that MessageFilter calls to get the active log filter.
        /// </summary>
        public delegate CcLogFilter GetFilterFunc();

        /// <summary>
        /// Splits the Address value, so "a;b;;c" yields the three addresses a, b and c because
        /// empty entries are dropped.
        /// </summary>
        private static char[] s_AddressSeparator = new char[] { ';' };
        /// <summary>
        /// Every address parsed from the last Address assignment, kept in the order of the most
        /// recent shuffle. It is read and reordered only under m_AddressLocker.
        /// </summary>
        private List<string> m_AllAddresses;
        /// <summary>
        /// The address every request is built against. It is always the first entry of
        /// m_AllAddresses after a shuffle, or null if the list is empty.
        /// </summary>
        private string m_CurrentAddress;

        public string Address
        {
            // Read without taking the lock, so a call may see the address from just before or just
            // after a concurrent shuffle.
            get => m_CurrentAddress;
            set
            {
                lock (m_AddressLocker)
                {
                    // A null value throws here, because Split is called on it. An empty string
                    // gives an empty list and leaves the current address null.
                    m_AllAddresses = new List<string>(value.Split(s_AddressSeparator, StringSplitOptions.RemoveEmptyEntries));
                    // Picks the starting address at random, so several clients given the same list
                    // can start on different servers.
                    ShuffleAddresses();
                }

            }
        }

        /// <summary>
        /// Passed as the content type of every request in this class.
        /// </summary>
        private string m_ContentType = "text/plain";

        /// <summary>
        /// Reorders the address list and makes its first entry current. Returns true only when the
        /// current address actually changed, so a shuffle that puts the same address first returns
        /// false.
        /// </summary>
        public bool ShuffleAddresses(string avoidAddress = null)
        {
            lock (m_AddressLocker)
            {
                var originalAddress = m_CurrentAddress;
                // With zero or one address there is nothing to reorder. The current address is
                // just set again, and the method returns false unless it was unset before.
                if (m_AllAddresses.Count() > 1)
                {
                    if (avoidAddress != null)
                    {
                        // Takes the address out before the shuffle so that it cannot be picked as
                        // the new first entry. Remove only takes out the first matching
                        // occurrence.
                        m_AllAddresses.Remove(avoidAddress);
                    }
                    m_AllAddresses.ShuffleInPlace();
                    if (avoidAddress != null)
                    {
                        // Puts the avoided address back at the end, so it is tried last.
                        m_AllAddresses.Add(avoidAddress);
                    }
                }
                // FirstOrDefault gives null rather than throwing when the list is empty.
                m_CurrentAddress = m_AllAddresses.FirstOrDefault();
                return m_CurrentAddress != originalAddress;
            }
        }

        /// <summary>
        /// Guards m_AllAddresses and m_CurrentAddress. Its field initializer runs before the
        /// constructor body, so it already exists when the constructor assigns Address.
        /// </summary>
        private object m_AddressLocker = new object();
        /// <summary>
        /// FIFO of log entries waiting to be sent. The list also serves as its own lock object.
        /// </summary>
        private List<MessageLogEntry> m_QueuedMessages = new List<MessageLogEntry>();

        public RemoteHostWebClient(string address, string logCategory)
        {
            m_WebClient = new WebClient();
            // Goes through the property setter, so the address list is parsed and shuffled before
            // the first call.
            Address = address;
            // Standard SSL certificate check
            ServicePointManager.ServerCertificateValidationCallback += CertificateValidationHandler;

            // In case of expiring certificates or certificates revoked and CRL can not be accessed - skip CRL check
            ServicePointManager.CheckCertificateRevocationList = false;

            // Module name given to log entries that do not set one.
            DefaultLogModule = logCategory;
        }
        /// <summary>
        /// Accepts a server certificate only when .NET reported no SSL policy errors at all.
        /// </summary>
        private static bool CertificateValidationHandler(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        #region IRemoteHostWebAPI Members

        public string GetServerVersion()
        {
            try
            {
                var url = WebHelper.MakeAdminActionUrl(Address, "GetServerVersion");
                // Sends an empty body, because this action takes no input.
                var responseString = WebHelper.PostJsonRequest(url, new CookieContainer(), "", m_ContentType);
                DebuggingNoTranslate.AlwaysAssert(!StringUtilities.IsNullOrEmpty(responseString), "Response from " + url + " was empty");
                // MissingMemberHandling.Error makes Json.NET throw when the reply has a member the
                // response type lacks. The reply schema must therefore match exactly, or the call
                // fails and the address is reshuffled.
                var response = responseString.DeserializeJson<GetServerVersionResponse>(MissingMemberHandling.Error);
                return response.DATA.Version;
            }
            catch
            {
                Debugging.DebugMessage("GetServerVersion failed " + Address);
                // Makes the next call use another address. There is no retry here, so the caller
                // decides whether to try again.
                ShuffleAddresses();
                throw;
            }
        }

        public RegisterRemoteHostResponseResData RegisterRemoteHostWs(string disambiguationId, string previousRemoteHostId,
            SystemInformation remoteHostInformation, RemoteHostInfo info,
            AccessServerInfo accessServerInfo, HostType hostType)
        {
            try
            {
                var request = new RegisterRemoteHostRequest
                {
                    DisambiguationId = disambiguationId,
                    PreviousRemoteHostId = previousRemoteHostId,
                    SystemInformation = remoteHostInformation,
                    RemoteHostInfo = info,
                    AccessServerInfo = accessServerInfo,
                    HostType = hostType
                };
                var actionUrl = WebHelper.MakeAdminActionUrl(Address, "RegisterRemoteHostWs");
                var requestString = request.ObjectToJson();
                var responseString = WebHelper.PostJsonRequest(actionUrl, new CookieContainer(), requestString, m_ContentType);
                var response = responseString.DeserializeJson<CT.RegisterRemoteHostResponse>(MissingMemberHandling.Error);
                // A non-OK status or a missing DATA block is a normal negative answer and returns
                // null without reshuffling. A null STATUS throws NullReferenceException and goes
                // through the catch path instead.
                if (response.STATUS.UserActionStatus != ActionState.OK ||
                    response.DATA == null)
                {
                    return null;
                }

                return response.DATA;
            }
            catch
            {
                Debugging.DebugMessage("RegisterRemoteHostWs failed " + Address);
                ShuffleAddresses();
                throw;
            }
        }

        public RemoteHostState GetRemoteHostStatus(string remoteHostId)
        {
            try
            {
                var request = new GetRemoteHostStatusRequest
                {
                    RemoteHostId = remoteHostId,
                };
                var actionUrl = WebHelper.MakeAdminActionUrl(Address, "GetRemoteHostStatus");
                var requestString = request.ObjectToJson();
                var responseString = WebHelper.PostJsonRequest(actionUrl, new CookieContainer(), requestString, m_ContentType);
                var response = responseString.DeserializeJson<CT.GetRemoteHostStatusResponse>(MissingMemberHandling.Error);
                if (response.STATUS.UserActionStatus != ActionState.OK ||
                    response.DATA == null)
                {
                    // None stands for both a refused request and a missing DATA block, so callers
                    // cannot tell these from a host that really reports None.
                    return RemoteHostState.None;
                }

                return response.DATA.RemoteHostState;
            }
            catch
            {
                Debugging.DebugMessage("GetRemoteHostStatus failed " + Address);
                ShuffleAddresses();
                throw;
            }
        }

        /// <summary>
        /// Unlike the other calls, this one returns the whole parsed response, and the caller must
        /// check its status itself.
        /// </summary>
        public SetRemoteHostStatusResponse SetRemoteHostStatus(string remoteHostId, RemoteHostState currentStatus,
            SystemInformation remoteHostInformation = null, ResourcesToCheckReply availableResources = null,
            AccessServerInfo accessServerInfo = null, IList<BrowsingApplication> allApplications = null)
        {
            try
            {
                var request = new SetRemoteHostStatusRequest()
                {
                    RemoteHostId = remoteHostId,
                    CurrentStatus = currentStatus,
                    RemoteHostInformation = remoteHostInformation,
                    AvailableResources = availableResources,
                    AccessServerInfo = accessServerInfo,
                    AllStartMenuApps = allApplications
                };
                var actionUrl = WebHelper.MakeAdminActionUrl(Address, "SetRemoteHostStatus");
                var requestString = request.ObjectToJson();
                // The timestamp is taken before the POST. The end timestamp is taken after the
                // environment variable is read and matched, so the logged time also includes that
                // work.
                var startTime = Stopwatch.GetTimestamp();
                var responseString = WebHelper.PostJsonRequest(actionUrl, new CookieContainer(), requestString, m_ContentType);
                // Read on every call, so the pattern can be changed without restarting. An empty
                // value turns the timing log off.
                var logPattern = EnvironmentVariableUtils.GetSystemEnvironmentVariable("EC_API_LOG_PATTERN", "", true);
                // The pattern is matched against the fixed action name, ignoring case, so a
                // pattern such as "status" or "^Set" turns on logging for this call.
                if (!string.IsNullOrEmpty(logPattern) && Regex.IsMatch("SetRemoteHostStatus", logPattern, RegexOptions.IgnoreCase))
                {
                    // Converts Stopwatch ticks to milliseconds. For example, 25,000,000 ticks at a
                    // Frequency of 10,000,000 gives 2,500 ms.
                    var totalTimeInMs = (long)((Stopwatch.GetTimestamp() - startTime) * 1000.0 / Stopwatch.Frequency);
                    Debugging.DebugMessage(string.Format("ApiLog SetRemoteHostStatus in {0:N0} {1} {2}", totalTimeInMs, remoteHostId, currentStatus));
                }
                return responseString.DeserializeJson<SetRemoteHostStatusResponse>(MissingMemberHandling.Error);
            }
            catch
            {
                Debugging.DebugMessage("SetRemoteHostStatus failed " + Address);
                ShuffleAddresses();
                throw;
            }
        }

        public void KeepAliveResponseMessage(string remoteHostId, string messageId, ServerResponse response)
        {
            try
            {
                var request = new KeepAliveResponseMessageRequest()
                {
                    MessageId = messageId,
                    RemoteHostId = remoteHostId,
                    ServerResponse = response,
                };
                var actionUrl = WebHelper.MakeAdminActionUrl(Address, "KeepAliveResponseMessage");
                var requestString = request.ObjectToJson();
                // The reply body is ignored. Only a transport failure counts as an error and
                // causes a reshuffle.
                WebHelper.PostJsonRequest(actionUrl, new CookieContainer(), requestString, m_ContentType);
            }
            catch
            {
                Debugging.DebugMessage("KeepAliveResponseMessage failed " + Address);
                ShuffleAddresses();
                throw;
            }
        }

        /// <summary>
        /// Marked obsolete in favour of NewRdpSessionCcId. It still posts to its own action.
        /// </summary>
        [Obsolete("Use NewRdpSessionCcId")]
        public string FindEndUserForNewRdpSession(string remoteHostId, string userId, string clientName)
        {
            try
            {
                var request = new FindEndUserForNewRdpSessionRequest()
                {
                    RemoteHostId = remoteHostId,
                    UserId = userId,
                    ClientName = clientName,
                };
                var actionUrl = WebHelper.MakeAdminActionUrl(Address, "FindEndUserForNewRdpSession");
                var requestString = request.ObjectToJson();
                var responseString = WebHelper.PostJsonRequest(actionUrl, new CookieContainer(), requestString, m_ContentType);
                var response = responseString.DeserializeJson<CT.FindEndUserForNewRdpSessionResponse>(MissingMemberHandling.Error);
                if (response.STATUS.UserActionStatus != ActionState.OK ||
                    response.DATA == null)
                {
                    return null;
                }

                return response.DATA.UserId;
            }
            catch
            {
                Debugging.DebugMessage("FindEndUserForNewRdpSession failed " + Address);
                ShuffleAddresses();
                throw;
            }
        }

        [Obsolete("Use NewRdpSessionCcId")]
        public NewSessionInfo NewRdpSession(string endUserId, string remoteHostId, RdpSessionInfo rdpSessionInfo)
        {
            try
            {
                var request = new NewRdpSessionRequest()
                {
                    EndUserId = endUserId,
                    RemoteHostId = remoteHostId,
                    RdpSessionInfo = rdpSessionInfo,
                };
                var actionUrl = WebHelper.MakeAdminActionUrl(Address, "NewRdpSession");
                var requestString = request.ObjectToJson();
                var responseString = WebHelper.PostJsonRequest(actionUrl, new CookieContainer(), requestString, m_ContentType);
                var response = responseString.DeserializeJson<CT.NewRdpSessionResponse>(MissingMemberHandling.Error);
                if (response.STATUS.UserActionStatus != ActionState.OK ||
                    response.DATA == null)
                {
                    return null;
                }

                return response.DATA.NewSessionInfo;
            }
            catch
            {
                Debugging.DebugMessage("NewRdpSession failed " + Address);
                ShuffleAddresses();
                throw;
            }
        }

        public NewSessionInfo NewRdpSessionCcId(string remoteHostId, RdpSessionInfo rdpSessionInfo)
        {
            try
            {
                // Reuses NewRdpSessionRequest but leaves EndUserId unset and posts to a different
                // action name, so the end user is not supplied by this call.
                var request = new NewRdpSessionRequest()
                {
                    RemoteHostId = remoteHostId,
                    RdpSessionInfo = rdpSessionInfo,
                };
                var actionUrl = WebHelper.MakeAdminActionUrl(Address, "NewRdpSessionCcId");
                var requestString = request.ObjectToJson();
                var responseString = WebHelper.PostJsonRequest(actionUrl, new CookieContainer(), requestString, m_ContentType);
                var response = responseString.DeserializeJson<CT.NewRdpSessionResponse>(MissingMemberHandling.Error);
                if (response.STATUS.UserActionStatus != ActionState.OK ||
                    response.DATA == null)
                {
                    return null;
                }

                return response.DATA.NewSessionInfo;
            }
            catch
            {
                Debugging.DebugMessage("NewRdpSessionCcId failed " + Address);
                ShuffleAddresses();
                throw;
            }
        }

        public string NewProcess(string endUserId, string remoteSessionId, int rdpSessionId, string remoteHostId, string[] resourceDefinitionId)
        {
            try
            {
                var request = new NewProcessRequest()
                {
                    EndUserId = endUserId,
                    RemoteSessionId = remoteSessionId,
                    RdpSessionId = rdpSessionId,
                    RemoteHostId = remoteHostId,
                    ResourceDefinitionId = resourceDefinitionId,
                };
                var actionUrl = WebHelper.MakeAdminActionUrl(Address, "NewProcess");
                var requestString = request.ObjectToJson();
                var responseString = WebHelper.PostJsonRequest(actionUrl, new CookieContainer(), requestString, m_ContentType);
                var response = responseString.DeserializeJson<NewProcessResponse>(MissingMemberHandling.Error);
                if (response.STATUS.UserActionStatus != ActionState.OK ||
                    response.DATA == null)
                {
                    return null;
                }
                // Returns the remote session id from the reply, which may differ from the one sent
                // in the request.
                return response.DATA.RemoteSessionId;
            }
            catch
            {
                Debugging.DebugMessage("NewProcess failed " + Address);
                ShuffleAddresses();
                throw;
            }
        }

        public bool RdpSessionStatusChanged(string endUserId, string remoteSessionId, WTS_CONNECTSTATE_CLASS rdpState)
        {
            try
            {
                var request = new RdpSessionStatusChangedRequest()
                {
                    EndUserId = endUserId,
                    RemoteSessionId = remoteSessionId,
                    RdpState = rdpState,
                };
                var actionUrl = WebHelper.MakeAdminActionUrl(Address, "RdpSessionStatusChanged");
                var requestString = request.ObjectToJson();
                var responseString = WebHelper.PostJsonRequest(actionUrl, new CookieContainer(), requestString, m_ContentType);
                var response = responseString.DeserializeJson<RdpSessionStatusChangedResponse>(MissingMemberHandling.Error);
                // False stands for both a refused request and a reply saying the session was not
                // kept.
                if (response.STATUS.UserActionStatus != ActionState.OK || response.DATA == null)
                {
                    return false;
                }

                return response.DATA.SessionKept;
            }
            catch
            {
                Debugging.DebugMessage("RdpSessionStatusChanged failed " + Address);
                ShuffleAddresses();
                throw;
            }
        }

        public IDictionary<string, object> GetConfiguration(string serverId)
        {
            try
            {
                // Issues a data-URL download, unlike the other calls, which post. The host id goes
                // into the query as remoteHostId, escaped by WebHelper.
                var responseString = NetworkUtilities.DownloadSync(WebHelper.MakeAdminDataUrl(Address, "GetConfiguration", "remoteHostId", serverId));
                var response = responseString.DeserializeJson<GetConfigurationResponse>(MissingMemberHandling.Error);
                // Both entries arrive as parsed JSON values, so they are turned back into text and
                // parsed again into typed objects. If either key is missing or its value is null,
                // the call throws and goes through the catch path.
                var logJson = response.DATA.PropertySet["LoggingConfiguration"].ToString();
                var logObject = logJson.DeserializeJson<CcLogFilter>(MissingMemberHandling.Error);
                // Replaces the entry in place, so callers get a CcLogFilter and a ResourcesToCheck
                // object instead of raw JSON.
                response.DATA.PropertySet["LoggingConfiguration"] = logObject;
                var resourcesJson = response.DATA.PropertySet["ResourcesToCheck"].ToString();
                var resourcesObject = resourcesJson.DeserializeJson<ResourcesToCheck>(MissingMemberHandling.Error);
                response.DATA.PropertySet["ResourcesToCheck"] = resourcesObject;
                return response.DATA.PropertySet;
            }
            catch
            {
                Debugging.DebugMessage("GetConfiguration failed " + Address);
                ShuffleAddresses();
                throw;
            }
        }

        #endregion

        #region IManagementServerNotification Members

        public string DefaultLogModule { get; set; }

        public void ConfigureLog(CcLogFilter filter)
        {
            // Sets static state, so the filter is shared by every instance in the process and the
            // last call wins. It must run before any entry is sent, because every check goes
            // through MessageFilter.
            s_GetLogFilterFunc = () => filter;
        }

        public static CcLogFilter MessageFilter
        {
            get
            {
                // Asserts if ConfigureLog has not yet installed a filter.
                Debugging.AlwaysAssert(RuntimeClientServerInterface2_Net4Error.LogFilterFunctionNotSet, s_GetLogFilterFunc != null);
                return s_GetLogFilterFunc();
            }
        }

        private static GetFilterFunc s_GetLogFilterFunc = null;

        /// <summary>
        /// Returns true when the entry was only queued. Otherwise it returns the result of the
        /// send, and any exception is turned into false, so logging failures never reach the
        /// caller.
        /// </summary>
        public bool LogEvent(MessageLogEntry msg, bool enqueueOnly)
        {
            try
            {
                if (enqueueOnly)
                {
                    EnqueueEvent(msg);
                    return true;
                }
                // Count is read outside the queue lock. The flush takes the lock itself.
                if (QueuedMessages.Count > 0)
                {
                    // The flush result is ignored, so the new entry is still sent even if older
                    // ones stay queued. It can therefore reach the server ahead of them.
                    SendQueuedMessages();
                }
                return LogEvent(msg);
            }
            catch
            {
                return false;
            }
        }

        public bool LogMessage(PriorityLevel level, string fmt, params object[] args)
        {
            // Uses an empty context and sends right away without queueing.
            return LogMessage(level, new LogMessageContext(), fmt, args);
        }

        public bool LogMessage(PriorityLevel level, LogMessageContext ctx, string fmt, params object[] args)
        {
            // string.Format throws if fmt refers to more arguments than were given. That exception
            // is not caught here, because formatting runs before LogEvent's try.
            return LogEvent(MessageLogEntry.Create(GenericMessageDescriptors.GenericMessage, string.Format(fmt, args), level, DefaultLogModule, ctx), false);
        }

        public bool LogMessage(MessageLogEntry message)
        {
            // Changes the caller's entry, filling in the default module only when none is set.
            message.Module = message.Module ?? DefaultLogModule;
            return LogEvent(message, false);
        }

        /// <summary>
        /// Returns the entry's EventId whether or not the send succeeded, so the id can be reported
        /// even when logging failed.
        /// </summary>
        public string LogException(PriorityLevel level, Exception exception, bool enqueueOnly = false)
        {
            var evt = MessageLogEntry.Create(GenericMessageDescriptors.GenericException, exception.GetType().FullName, exception.Message, exception.ToString(), level, DefaultLogModule, new LogMessageContext());
            LogEvent(evt, enqueueOnly);
            return evt.EventId;
        }

        #endregion

        #region IRemoteMessageLogSender Members

        public List<MessageLogEntry> QueuedMessages
        {
            get
            {
                return m_QueuedMessages;
            }
        }

        /// <summary>
        /// Sends queued entries oldest first, removing each one only after LogEvent returns true.
        /// On a false result or an exception it stops and leaves that entry at the head, so the
        /// order is kept and the entry is retried on the next flush.
        /// </summary>
        public bool SendQueuedMessages()
        {
            // The lock is held through the network calls, so EnqueueEvent blocks until the flush
            // ends.
            lock (QueuedMessages)
            {
                while (QueuedMessages.Count > 0)
                {
                    var msg = QueuedMessages[0];
                    try
                    {
                        // Entries rejected by the filter return true without being sent, so they
                        // are dropped from the queue.
                        if (LogEvent(msg))
                            QueuedMessages.RemoveAt(0);
                        else
                            return false;
                    }
                    catch
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public void EnqueueEvent(MessageLogEntry msg)
        {
            lock (QueuedMessages)
            {
                QueuedMessages.Add(msg);
            }
        }

        /// <summary>
        /// Sends one entry right away if the filter lets it through. It returns the server's
        /// Succeed flag, or true when the entry is filtered out.
        /// </summary>
        public bool LogEvent(MessageLogEntry eventObject)
        {
            Debugging.AlwaysAssert(RuntimeClientServerInterface2_Net4Error.DoNotHaveAnEventToLog, eventObject != null);

            // Priority.Value throws if the priority is null. That happens outside the try, so it
            // neither logs nor reshuffles.
            if (IsLogEventLogged(eventObject.Priority.Value, eventObject.Module))
                try
                {
                    var actionUrl = WebHelper.MakeAdminActionUrl(Address, "LogMessageMessageLogEntry");
                    var request = new LogMessageMessageLogEntryRequest() { Message = eventObject }.ObjectToJson();
                    var responseString = WebHelper.PostJsonRequest(actionUrl, new CookieContainer(), request, m_ContentType);
                    var response = responseString.DeserializeJson<LogResponse>(MissingMemberHandling.Error);
                    // Throws a NullReferenceException, handled by the catch below, if the reply
                    // has no DATA block.
                    return response.DATA.Succeed;
                }
                catch
                {
                    Debugging.DebugMessage("LogEvent failed " + Address);
                    ShuffleAddresses();
                    throw;
                }

            return true;
        }

        #endregion

        #region IDisposableNet4 Members

        /// <summary>
        /// Standard dispose pattern. If you add new members, be sure to add
        /// them to this method.
        /// </summary>
        /// <remarks>Use GC.SuppressFinalize to tell the garbage collector that an object no longer needs to call an object's finalizer.</remarks>
        ~RemoteHostWebClient()
        {
            Dispose(false);
        }

        // IMPORTANT: DO NOT define Finalize on derived classes.

        /// <summary>
        /// Clean up!
        /// </summary>
        /// <param name="disposing"></param>
        private void Dispose(bool disposing)
        {
            // The WebClient is released only on the explicit Dispose path. A finalizer must not
            // touch other managed objects, which may already have been finalized.
            if (!m_Disposed)
                if (disposing)
                {
                    if (m_WebClient != null)
                    {
                        m_WebClient.Dispose();
                        m_WebClient = null;
                    }
                }
            // Set on both paths, so a later Dispose after finalization does nothing.
            m_Disposed = true;
        }

        /// <summary>
        /// Implements IDisposable.
        /// </summary>
        /// <remarks>
        /// Do not make this method virtual.
        /// A derived class should not be able to override this method.
        /// </remarks>
        public void Dispose()
        {
            Dispose(true);
            // Skips the finalizer, because the resources are already released.
            GC.SuppressFinalize(this);
        }

        private bool m_Disposed;

        #endregion

        #region Static utility methods

        public static bool IsLogEventLogged(PriorityLevel priorityLevel, string module)
        {
            // Static, so it relies on the process-wide filter that ConfigureLog installed and
            // asserts if none has been installed yet.
            return RemoteHostWebClient.MessageFilter.IsLogEventLogged(priorityLevel, module);
        }

        #endregion
    }
}
