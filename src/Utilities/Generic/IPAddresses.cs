using System.Net;
using Newtonsoft.Json;

namespace Lorsalia.Utilities.Generic
{
    /// <summary>
    /// One address of a network adapter with its subnet mask (null for IPv6).
    /// </summary>
    [CppJsonQt]
    public struct IPAddresses
    {
        [JsonConverter(typeof(IPAddressJsonConverter))]
        public IPAddress Address { get; set; }

        [JsonConverter(typeof(IPAddressJsonConverter))]
        public IPAddress Subnet { get; set; }
    }
}
