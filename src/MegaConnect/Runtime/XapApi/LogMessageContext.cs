using System;
using Lorsalia.Utilities.Generic;

namespace Lorsalia.MegaConnect.Runtime.XapApi
{
    /// <summary>
    /// The ids that a log message is about; MessageLogEntry.Create copies them into the entry.
    /// </summary>
    [Serializable, RequiresBackwardCompatibility]
    public class LogMessageContext
    {
        public string EndUserId { get; set; }
        public string EndUserSessionId { get; set; }
        public string RemoteSessionId { get; set; }
        public string RemoteHostId { get; set; }
        public string TenantId { get; set; }
    }
}
