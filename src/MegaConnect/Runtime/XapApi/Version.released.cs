/*
 * Holds the request and result types of a resource check, each with a readable ToString, and the
 * rules for CC identifiers. A name made of "CC#" followed by hex digits is parsed to an int, which
 * is then checked against the range from MIN_CC_ID_INCLUSIVE up to MAX_CC_ID_EXCLUSIVE.
 */
using System;
using Lorsalia.Utilities.Generic;
namespace Lorsalia.MegaConnect.Runtime.XapApi
{
    [Serializable, RequiresBackwardCompatibility]
    [CppJsonQt]
    public class ResourceCheckResult
    {
        public string ResourceDefinitionId { get; set; }
        public string ResourceAbsolutePath { get; set; }
        public string ExeFilePath { get; set; }
        public bool IsRemoteDesktop { get; set; }
        public override string ToString()
        {
            return $"<{nameof(ResourceCheckResult)} {nameof(ResourceDefinitionId)}='{ResourceDefinitionId}', {nameof(ResourceAbsolutePath)}='{ResourceAbsolutePath}', {nameof(ExeFilePath)}='{ExeFilePath}', {nameof(IsRemoteDesktop)}='{IsRemoteDesktop}'>";
        }
    }

    [Serializable, RequiresBackwardCompatibility]
    [CppJsonQt]
    public class ResourceCheckRequest
    {
        public string ResourceDefinitionId { get; set; }
        public string ResourceAppPath { get; set; }
        public bool IsRemoteDesktop { get; set; }
        public override string ToString()
        {
            return $"<{nameof(ResourceCheckRequest)} {nameof(ResourceDefinitionId)} {ResourceDefinitionId}, {nameof(IsRemoteDesktop)} {IsRemoteDesktop}, {nameof(ResourceAppPath)} '{ResourceAppPath}'>";
        }
    }

    public static class RemoteHostProcessingUnitConstants
    {
        public const string CC_NamePrefix = "CC#";
        /// <summary>
        /// Not anchored at the start, so "host-CC#1A" also matches; the hex digits must end the
        /// string.
        /// </summary>
        public const string CC_NameRegex = CC_NamePrefix + "([A-Fa-f0-9]+)$";

        public static bool IsCcIdCurrentServerVersion(int val)
        {
            // True for 33000 through 65534; 65535 itself is excluded.
            return MIN_CC_ID_INCLUSIVE <= val && val < MAX_CC_ID_EXCLUSIVE;
        }

        public static bool NeedToCheckVirtualChannelForCcid(int val, Version connectVersion)
        {
            // Depends only on val: true below 33000, e.g. for 32999.
            return (val < MIN_CC_ID_INCLUSIVE);
        }

        public static int? ParseCcId(string ccId)
        {
            // Null input becomes "" and yields null. "CC#80E8" gives 0x80E8 = 33000.
            // Convert.ToInt32 reads eight hex digits as two's complement, so "CC#FFFFFFFF" gives
            // -1, and more than eight digits throw OverflowException.
            var match = System.Text.RegularExpressions.Regex.Match(ccId ?? "", CC_NameRegex);
            if (match.Success)
                return Convert.ToInt32(match.Groups[1].Value, 16);
            return null;
        }

        /// <summary>
        /// Static readonly fields are initialized before the class is first used, so the methods
        /// above see these values.
        /// </summary>
        public static readonly int MIN_CC_ID_INCLUSIVE = 33000;
        public static readonly int MAX_CC_ID_EXCLUSIVE = ushort.MaxValue;
    }
}
