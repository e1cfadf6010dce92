/*
 * Holds the collected data and query settings of one host. Clone makes a copy whose arrays and
 * reference-type members are separate from the source's, so changing them on the copy leaves the
 * original untouched.
 */
using System.Linq;
using Newtonsoft.Json;

namespace Lorsalia.Utilities.Generic
{
    /// <summary>
    /// The system information of one host and the settings of the query that read it. Memory sizes
    /// are in KB, drive sizes in bytes. Sent to the management service as JSON.
    /// </summary>
    [CppJsonQt]
    public class SystemInformation
    {
        public string ComputerName { get; set; }
        public string Domain { get; set; }
        public string DNSHostName { get; set; }
        public LogicalDrive[] LogicalDrives { get; set; }
        public string Bios { get; set; }
        public NetworkAdapter[] Adapters { get; set; }
        public string OSName { get; set; }
        public string OSManufacturer { get; set; }
        public OperatingSystemVersion OSVersion { get; set; }
        public string Locale { get; set; }
        public string WindowsDirectory { get; set; }
        public ulong FreePhysicalMemory { get; set; }
        public ulong TotalPhysicalMemory { get; set; }
        public ulong FreeVirtualMemory { get; set; }
        public ulong TotalVirtualMemory { get; set; }
        public ulong PageFileSize { get; set; }
        public TimezoneInfo Timezone { get; set; }
        public string SystemManufacturer { get; set; }
        public string SystemModel { get; set; }
        public string SystemType { get; set; }
        public uint NumberOfProcessors { get; set; }
        public string BiosUuid { get; set; }
        public uint NumberOfLogicalProcessors { get; set; }
        public Processor[] Processors { get; set; }
        public int IdlePercent { get; set; }
        public int NumberRemoteSessions { get; set; }
        public uint NumberOfAllowedSessions { get; set; }
        public DrainModes SessionBrokerDrainMode { get; set; }
        public bool IsTerminalServer { get; set; }
        public bool IsKerberosSsoInstalled { get; set; }
        public int DiskAvailableTimePercent { get; set; }

        /// <summary>
        /// A flags value; each set bit selects one group to read, and Default combines all of them.
        /// </summary>
        public SystemInfoItem ItemsOfInterest { get; set; }
        public SystemInfoOption Options { get; set; }
        public string HostName { get; set; }
        public string Username { get; set; }
        /// <summary>
        /// JsonIgnore keeps the password out of the JSON, but Clone still copies it.
        /// </summary>
        [JsonIgnore]
        public string Password { get; set; }
        /// <summary>
        /// Set by SystemInformationBaseEx from NetworkUtilities2.IsLocalHost(HostName).
        /// </summary>
        public bool IsLocalHost { get; set; }
        public int ExtendedError { get; set; }

        public SystemInformation Clone()
        {
            // MemberwiseClone copies the values, strings and settings; the lines below replace the
            // references it would otherwise share.
            SystemInformation clone = (SystemInformation)MemberwiseClone();
            // LogicalDrive and Processor are structs, so copying the array also copies every
            // element.
            clone.LogicalDrives = (LogicalDrive[])LogicalDrives?.Clone();
            // NetworkAdapter is a class, so each element is cloned on its own; a null element
            // stays null.
            clone.Adapters = Adapters?.Select(a => a?.Clone()).ToArray();
            clone.OSVersion = OSVersion?.Clone();
            // OSVersion and Timezone are copied through their own Clone methods.
            clone.Timezone = Timezone?.Clone();
            clone.Processors = (Processor[])Processors?.Clone();
            return clone;
        }
    }
}
