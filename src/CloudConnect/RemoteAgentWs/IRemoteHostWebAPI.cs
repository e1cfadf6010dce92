/*
 * Contract for a remote host's exchanges with a web API. It covers registering the host, setting
 * and reading its status, and handling new RDP sessions, processes and session state changes. It
 * also covers reading configuration and logging. The logging members sit alongside a
 * QueuedMessages list and a SendQueuedMessages call, and implementations are disposable.
 */
using System;

using Lorsalia.CloudConnect.RemoteAgentContract;
using Lorsalia.MegaConnect.Runtime.XapApi;
using Lorsalia.Utilities.Generic;

namespace Lorsalia.CloudConnect.RemoteAgentWs
{
    public interface IRemoteHostWebAPI : IDisposable
    {
        RegisterRemoteHostResponseResData RegisterRemoteHostWs(string disambiguationId, string previousRemoteHostId, SystemInformation systemInformation, RemoteHostInfo remoteHostInfo, AccessServerInfo accessServerInfo, HostType hostType);
        /// <summary>
        /// Only remoteHostId and currentStatus are required; the system information, resources,
        /// access server info and application list all default to null.
        /// </summary>
        SetRemoteHostStatusResponse SetRemoteHostStatus(string remoteHostId, RemoteHostState currentStatus, SystemInformation systemInformation = null, ResourcesToCheckReply availableResources = null, AccessServerInfo accessServerInfo = null, System.Collections.Generic.IList<BrowsingApplication> allApplications = null);
        string FindEndUserForNewRdpSession(string remoteHostId, string userId, string clientName);
        NewSessionInfo NewRdpSession(string endUserId, string remoteHostId, RdpSessionInfo rdpSessionInfo);
        string NewProcess(string endUserId, string remoteSessionId, int rdpSessionId, string remoteHostId, string[] resourceDefinitionId);
        bool RdpSessionStatusChanged(string endUserId, string remoteSessionId, WTS_CONNECTSTATE_CLASS rdpState);
        RemoteHostState GetRemoteHostStatus(string remoteHostId);
        System.Collections.Generic.IDictionary<string, object> GetConfiguration(string remoteHostId);
        void ConfigureLog(CcLogFilter filter);

        /// <summary>
        /// enqueueOnly defaults to false, as it does for LogException.
        /// </summary>
        bool LogEvent(MessageLogEntry msg, bool enqueueOnly = false);

        bool LogMessage(PriorityLevel level, string fmt, params object[] args);

        bool LogMessage(PriorityLevel level, LogMessageContext ctx, string fmt, params object[] args);

        bool LogMessage(MessageLogEntry message);

        string LogException(PriorityLevel level, Exception exception, bool enqueueOnly = false);

        System.Collections.Generic.List<MessageLogEntry> QueuedMessages { get; }

        bool SendQueuedMessages();
    }
}
