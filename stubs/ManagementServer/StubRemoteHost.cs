using System.Collections.Generic;
using Lorsalia.CloudConnect.RemoteAgentContract;
using Lorsalia.MegaConnect.Runtime.XapApi;
using Lorsalia.Utilities.Generic;

namespace ManagementServer
{
    /// <summary>
    /// What the stand-in knows of one remote host: what it registered and reported, the requests queued for it
    /// and its replies to them.
    /// </summary>
    public class StubRemoteHost
    {
        public string RemoteHostId { get; set; }
        public string TenantId { get; set; }
        public string DisambiguationId { get; set; }
        public HostType HostType { get; set; }
        public RemoteHostInfo RemoteHostInfo { get; set; }
        public SystemInformation SystemInformation { get; set; }
        public AccessServerInfo AccessServerInfo { get; set; }
        public ResourcesToCheckReply AvailableResources { get; set; }
        public IList<BrowsingApplication> AllStartMenuApps { get; set; }
        public RemoteHostState State { get; set; }
        public Queue<SetRemoteHostStatusResponseResData> QueuedRequests { get; } = new Queue<SetRemoteHostStatusResponseResData>();
        public List<KeepAliveResponseMessageRequest> Replies { get; } = new List<KeepAliveResponseMessageRequest>();
    }
}
