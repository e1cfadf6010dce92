/*
 * Serializable reply to a standalone server request. It is identified by request, server and
 * instance ids, and has one slot for each kind of reply plus a plain reply string.
 */
using System;
using System.Collections.Generic;
using Lorsalia.Utilities.Generic;
namespace Lorsalia.MegaConnect.Runtime.XapApi
{
    [Serializable, RequiresBackwardCompatibility(true)]
    [CppJsonQt]
    public class ServerResponse
    {
        /// <summary>
        /// 60 minutes, i.e. 3,600,000 ms; a mutable static shared by all callers.
        /// </summary>
        public static int StandaloneServerRequestTimeoutMs = (int)TimeSpan.FromMinutes(60).TotalMilliseconds;
        public string RequestId { get; set; }
        public string ServerId { get; set; }
        public long? InstanceId { get; set; }
        /// <summary>
        /// Read-only and always false.
        /// </summary>
        public bool PersistNever { get { return false; } }
        public StandaloneServerRequestType? RequestType { set; get; }
        public bool? Processed { set; get; }

        public SortedList<string, BrowsingApplication> ReplyObjectBrowsingFolder { set; get; }
        public ApplicationInfo ReplyObjectApplicationInfo { set; get; }
        public ApplicationSharingOnHostInfo ReplyObjectApplicationSharingOnHost { set; get; }
        public string ReplyString { set; get; }
        public bool? ReplyExpected { set; get; }
        public long? ReplyLease { set; get; }
    }
}
