/*
 * Serializable containers for a resource-availability check. ResourcesToCheck lists requests,
 * ResourcesToCheckReply lists results, and NewSessionInfo holds user, session and host ids.
 */
using System;
using System.Collections.Generic;
using Lorsalia.Utilities.Generic;
namespace Lorsalia.MegaConnect.Runtime.XapApi
{
    [Serializable, RequiresBackwardCompatibility(true)]
    [CppJsonQt]
    public class ResourcesToCheckReply
    {
        public List<ResourceCheckResult> AvailableResources { get; set; }

        public ResourcesToCheckReply()
        {
            // Starts as an empty list, so callers can add results without a null check.
            AvailableResources = new List<ResourceCheckResult>();
        }

    }

    [Serializable, RequiresBackwardCompatibility(true)]
    [CppJsonQt]
    public class ResourcesToCheck
    {
        public List<ResourceCheckRequest> ResourcesOfInterest { get; set; }
        public ResourcesToCheck()
        {
            // Starts as an empty list, so callers can add requests without a null check.
            ResourcesOfInterest = new List<ResourceCheckRequest>();

        }
    }

    [Serializable, RequiresBackwardCompatibility]
    [CppJsonQt]
    public class NewSessionInfo
    {
        public string EndUserId { get; set; }
        public string EndUserSessionId { get; set; }
        public string RemoteSessionId { get; set; }
        public string RemoteHostId { get; set; }
        public NewSessionInfo() { }
    }

}
