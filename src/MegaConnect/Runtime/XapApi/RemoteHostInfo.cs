/*
 * Serializable record of a remote host's identity, network details, classification tags, build
 * version, OS type, group assignment and session shadow utility path, all filled in one step by
 * its constructor.
 */
using System;
using System.Xml.XPath;
using Lorsalia.Utilities.Generic;
namespace Lorsalia.MegaConnect.Runtime.XapApi
{
    [Serializable, RequiresBackwardCompatibility(true)]
    [CppJsonQt]
    public class RemoteHostInfo
    {
        /// <summary>
        /// Each argument goes to the property with the matching name, except
        /// remoteHostGroupAssignment, which is stored in RemoteHostGroupAssigmentInfo. There is no
        /// parameterless constructor.
        /// </summary>
        public RemoteHostInfo(string hostname, string domainQualifiedHostName, string ipAddress, int? rdpPort,
            string[] hostClassificationTags, string buildVersion, HostOsType hostOsType, string remoteHostGroupAssignment, string sessionShadowUtilityPath, string macAddress, string subnetMask)
        {
            DomainQualifiedHostName = domainQualifiedHostName;
            HostName = hostname;
            IpAddress = ipAddress;
            RdpPort = rdpPort;
            HostClassificationTags = hostClassificationTags;
            BuildVersion = buildVersion;
            HostOsType = hostOsType;
            RemoteHostGroupAssigmentInfo = remoteHostGroupAssignment;
            SessionShadowUtilityPath = sessionShadowUtilityPath;
            MacAddress = macAddress;
            SubnetMask = subnetMask;
        }

        public string DomainQualifiedHostName { get; set; }
        public string HostName { get; set; }
        public string IpAddress { get; set; }
        /// <summary>
        /// Null when no RDP port is given.
        /// </summary>
        public int? RdpPort { get; set; }
        public string[] HostClassificationTags { get; set; }
        public string RemoteHostGroupAssigmentInfo { get; set; }
        public string BuildVersion { get; set; }
        public HostOsType HostOsType { get; set; }
        public string SessionShadowUtilityPath { get; set; }
        public string MacAddress { get; set; }
        public string SubnetMask { get; set; }
    }
}
