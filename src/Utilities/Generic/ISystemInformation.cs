/*
 * Contract for one machine's system details: names and domain, BIOS, drives, network adapters,
 * processors, OS and locale, memory and page file, time zone, and remote-session figures such as
 * drain mode and session counts. HostName, Username, Password and IsLocalHost describe which
 * machine is read, alongside ExtendedError and ErrorStream. Update takes an optional
 * SystemInfoItem selection, Clone copies the instance and ToXml renders it as an XDocument.
 */
using System;
using System.Xml.Linq;

namespace Lorsalia.Utilities.Generic
{
  public interface ISystemInformation
    {
    string ComputerName { get; set; }
    string Domain { get; set; }
    string DNSHostName { get; set; }
    LogicalDrive[] LogicalDrives { get; set; }
    string Bios { get; set; }
    NetworkAdapter[] Adapters { get; set; }
    string OSName { get; set; }
    string OSManufacturer { get; set; }
    OperatingSystemVersion OSVersion { get; set; }
    string Locale { get; set; }
    string WindowsDirectory { get; set; }
    ulong FreePhysicalMemory { get; set; }
    ulong TotalPhysicalMemory { get; set; }
    ulong FreeVirtualMemory { get; set; }
    ulong TotalVirtualMemory { get; set; }
    ulong PageFileSize { get; set; }
    TimezoneInfo Timezone { get; set; }
    string SystemManufacturer { get; set; }
    string SystemModel { get; set; }
    string SystemType { get; set; }
    uint NumberOfProcessors { get; set; }
    string BiosUuid { get; set; }
    uint NumberOfLogicalProcessors { get; set; }
    Processor[] Processors { get; set; }
    int IdlePercent { get; set; }
    int NumberRemoteSessions { get; set; }
    uint NumberOfAllowedSessions { get; set; }
    /// <summary>
    /// Typed as DrainModes, so the value is one of the four settings 0 to 3.
    /// </summary>
    DrainModes SessionBrokerDrainMode { get; set; }
    bool IsTerminalServer { get; set; }
    bool IsKerberosSsoInstalled { get; set; }
    int DiskAvailableTimePercent { get; set; }
    SystemInformation SystemInfo { get; set; }
    SystemInfoItem ItemsOfInterest { get; set; }
    SystemInfoOption Options { get; set; }
    string HostName { get; set; }
    string Username { get; set; }
    string Password { get; set; }
    bool IsLocalHost { get; set; }
    int ExtendedError { get; set; }
    System.IO.TextWriter ErrorStream { get; set; }
    void Update(SystemInfoItem? itemsOfInterest = default);
    /// <summary>
    /// Every parameter is optional, defaulting to no host, no credentials and no error stream,
    /// SystemInfoItem.Default with SystemInfoItem.None excluded, no options, and update true.
    /// </summary>
    ISystemInformation GetSystemInformation(
      string hostname = null,
      string username = null,
      string password = null,
      System.IO.TextWriter errorStream = null,
      SystemInfoItem itemsOfInterest = SystemInfoItem.Default,
      SystemInfoItem exclude = SystemInfoItem.None,
      SystemInfoOption options = SystemInfoOption.None,
      bool update = true);
    ISystemInformation Clone();
    Version OsVersionNumber(bool fullVersion);
    XDocument ToXml();
    string GetBiosUuid();
    }
}
