using System.Collections.Generic;
using Lorsalia.CloudConnect.RemoteAgentContract;
using Lorsalia.MegaConnect.Runtime.XapApi;

namespace ManagementServer
{
    /// <summary>
    /// What the stand-in knows of one remote host: its ids, its last state and the requests queued for it.
    /// </summary>
    public class StubRemoteHost
    {
        public string RemoteHostId { get; set; }
        public string TenantId { get; set; }
        public string DisambiguationId { get; set; }
        public RemoteHostState State { get; set; }
        public Queue<SetRemoteHostStatusResponseResData> QueuedRequests { get; } = new Queue<SetRemoteHostStatusResponseResData>();
    }
}
