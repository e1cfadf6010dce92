/*
 * Base class that owns one SystemInformation object and exposes each of its values as a read-write
 * property, so derived classes fill the shared data object by setting those properties inside
 * Update. The settings constructor records the host, credentials, items and options, works out
 * whether the host is this machine, and then calls Update right away when asked; the other
 * constructor only wraps an existing object. The class also offers an idle-percent reading over a
 * WMI searcher and an XML export built by reflection over the data object.
 */
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Reflection;
using System.Xml.Linq;

namespace Lorsalia.Utilities.Generic
{
    /// <summary>
    /// Implements ISystemInformation over a SystemInformation data object; the derived classes read
    /// the values for their operating system in Update().
    /// </summary>
    public abstract class SystemInformationBaseEx : ISystemInformation
    {
        /// <summary>
        /// Static, so every instance of every derived class shares these; nothing in this class
        /// sets them.
        /// </summary>
        protected static Version s_VersionFull;
        protected static Version s_VersionShort;

        /// <summary>
        /// The settings constructor sets this to true; the wrapping constructor leaves it false.
        /// </summary>
        protected bool m_Updatable;
        /// <summary>
        /// The object behind all the forwarding properties; after SystemInfo replaces it, every
        /// property reads and writes the new object.
        /// </summary>
        private SystemInformation m_SystemInfo;

        /// <summary>
        /// Wraps sys without copying it, so changes made through the properties show up in the
        /// caller's object; sys must not be null, because every property dereferences it.
        /// </summary>
        protected SystemInformationBaseEx(SystemInformation sys)
        {
            m_SystemInfo = sys;
        }

        protected SystemInformationBaseEx(string host, string username, string password, TextWriter errstrm,
            SystemInfoItem itemsOfInterest, SystemInfoOption options, bool update)
        {
            // Created first, because each property set below writes into this object.
            m_SystemInfo = new SystemInformation();
            // A null host means this machine, named by NetworkUtilities2.LOCALHOST.
            HostName = host ?? NetworkUtilities2.LOCALHOST;
            Username = username;
            Password = password;
            // Checked after HostName is set, so a null host is tested under its default name.
            IsLocalHost = NetworkUtilities2.IsLocalHost(HostName);
            ItemsOfInterest = itemsOfInterest;
            Options = options;
            ErrorStream = errstrm;
            m_Updatable = true;
            // Update runs last so that it sees every setting above; because it is called from the
            // base constructor, the derived class's constructor body has not yet run when it
            // executes.
            if (update)
            {
                Update();
            }
        }

        /// <summary>
        /// Each of these properties forwards to the member of the same name in m_SystemInfo, so the
        /// wrapper keeps no copy of the data.
        /// </summary>
        public string ComputerName { get { return m_SystemInfo.ComputerName; } set { m_SystemInfo.ComputerName = value; } }
        public string Domain { get { return m_SystemInfo.Domain; } set { m_SystemInfo.Domain = value; } }
        public string DNSHostName { get { return m_SystemInfo.DNSHostName; } set { m_SystemInfo.DNSHostName = value; } }
        public LogicalDrive[] LogicalDrives { get { return m_SystemInfo.LogicalDrives; } set { m_SystemInfo.LogicalDrives = value; } }
        public string Bios { get { return m_SystemInfo.Bios; } set { m_SystemInfo.Bios = value; } }
        public NetworkAdapter[] Adapters { get { return m_SystemInfo.Adapters; } set { m_SystemInfo.Adapters = value; } }
        public string OSName { get { return m_SystemInfo.OSName; } set { m_SystemInfo.OSName = value; } }
        public string OSManufacturer { get { return m_SystemInfo.OSManufacturer; } set { m_SystemInfo.OSManufacturer = value; } }
        public OperatingSystemVersion OSVersion { get { return m_SystemInfo.OSVersion; } set { m_SystemInfo.OSVersion = value; } }
        public string Locale { get { return m_SystemInfo.Locale; } set { m_SystemInfo.Locale = value; } }
        public string WindowsDirectory { get { return m_SystemInfo.WindowsDirectory; } set { m_SystemInfo.WindowsDirectory = value; } }
        public ulong FreePhysicalMemory { get { return m_SystemInfo.FreePhysicalMemory; } set { m_SystemInfo.FreePhysicalMemory = value; } }
        public ulong TotalPhysicalMemory { get { return m_SystemInfo.TotalPhysicalMemory; } set { m_SystemInfo.TotalPhysicalMemory = value; } }
        public ulong FreeVirtualMemory { get { return m_SystemInfo.FreeVirtualMemory; } set { m_SystemInfo.FreeVirtualMemory = value; } }
        public ulong TotalVirtualMemory { get { return m_SystemInfo.TotalVirtualMemory; } set { m_SystemInfo.TotalVirtualMemory = value; } }
        public ulong PageFileSize { get { return m_SystemInfo.PageFileSize; } set { m_SystemInfo.PageFileSize = value; } }
        public TimezoneInfo Timezone { get { return m_SystemInfo.Timezone; } set { m_SystemInfo.Timezone = value; } }
        public string SystemManufacturer { get { return m_SystemInfo.SystemManufacturer; } set { m_SystemInfo.SystemManufacturer = value; } }
        public string SystemModel { get { return m_SystemInfo.SystemModel; } set { m_SystemInfo.SystemModel = value; } }
        public string SystemType { get { return m_SystemInfo.SystemType; } set { m_SystemInfo.SystemType = value; } }
        public uint NumberOfProcessors { get { return m_SystemInfo.NumberOfProcessors; } set { m_SystemInfo.NumberOfProcessors = value; } }
        public string BiosUuid { get { return m_SystemInfo.BiosUuid; } set { m_SystemInfo.BiosUuid = value; } }
        public uint NumberOfLogicalProcessors { get { return m_SystemInfo.NumberOfLogicalProcessors; } set { m_SystemInfo.NumberOfLogicalProcessors = value; } }
        public Processor[] Processors { get { return m_SystemInfo.Processors; } set { m_SystemInfo.Processors = value; } }
        public int IdlePercent { get { return m_SystemInfo.IdlePercent; } set { m_SystemInfo.IdlePercent = value; } }
        public int NumberRemoteSessions { get { return m_SystemInfo.NumberRemoteSessions; } set { m_SystemInfo.NumberRemoteSessions = value; } }
        public uint NumberOfAllowedSessions { get { return m_SystemInfo.NumberOfAllowedSessions; } set { m_SystemInfo.NumberOfAllowedSessions = value; } }
        public DrainModes SessionBrokerDrainMode { get { return m_SystemInfo.SessionBrokerDrainMode; } set { m_SystemInfo.SessionBrokerDrainMode = value; } }
        public bool IsTerminalServer { get { return m_SystemInfo.IsTerminalServer; } set { m_SystemInfo.IsTerminalServer = value; } }
        public bool IsKerberosSsoInstalled { get { return m_SystemInfo.IsKerberosSsoInstalled; } set { m_SystemInfo.IsKerberosSsoInstalled = value; } }
        public int DiskAvailableTimePercent { get { return m_SystemInfo.DiskAvailableTimePercent; } set { m_SystemInfo.DiskAvailableTimePercent = value; } }
        public SystemInfoItem ItemsOfInterest { get { return m_SystemInfo.ItemsOfInterest; } set { m_SystemInfo.ItemsOfInterest = value; } }
        public SystemInfoOption Options { get { return m_SystemInfo.Options; } set { m_SystemInfo.Options = value; } }
        public string HostName { get { return m_SystemInfo.HostName; } set { m_SystemInfo.HostName = value; } }
        public string Username { get { return m_SystemInfo.Username; } set { m_SystemInfo.Username = value; } }
        /// <summary>
        /// Stored in the data object but marked JsonIgnore there, so it stays out of both the JSON
        /// and ToXml.
        /// </summary>
        public string Password { get { return m_SystemInfo.Password; } set { m_SystemInfo.Password = value; } }
        public bool IsLocalHost { get { return m_SystemInfo.IsLocalHost; } set { m_SystemInfo.IsLocalHost = value; } }
        public int ExtendedError { get { return m_SystemInfo.ExtendedError; } set { m_SystemInfo.ExtendedError = value; } }

        /// <summary>
        /// Replacing the object redirects every forwarding property; setting null makes them throw
        /// NullReferenceException.
        /// </summary>
        public SystemInformation SystemInfo { get { return m_SystemInfo; } set { m_SystemInfo = value; } }
        /// <summary>
        /// Kept on the wrapper rather than in SystemInformation, so it is neither serialized nor
        /// copied by SystemInformation.Clone.
        /// </summary>
        public TextWriter ErrorStream { get; set; }

        /// <summary>
        /// The argument is nullable so callers can leave it out; each derived class decides what
        /// null means.
        /// </summary>
        public abstract void Update(SystemInfoItem? itemsOfInterest = null);

        /// <summary>
        /// The factory passes both itemsOfInterest and exclude through unchanged.
        /// </summary>
        public abstract ISystemInformation GetSystemInformation(string hostname = null, string username = null, string password = null,
            TextWriter errorStream = null, SystemInfoItem itemsOfInterest = SystemInfoItem.Default, SystemInfoItem exclude = SystemInfoItem.None,
            SystemInfoOption options = SystemInfoOption.None, bool update = true);

        public abstract ISystemInformation Clone();

        public abstract Version OsVersionNumber(bool fullVersion);

        public abstract string GetBiosUuid();

        /// <summary>
        /// Idle percent from the rows of Win32_PerfFormattedData_PerfOS_Processor: 100 less the
        /// processor time of the "_Total" row, or 100 when there is no such row.
        /// </summary>
        public virtual int ComputeIdlePercent(ManagementObjectSearcher searcher)
        {
            // A local that the lambda captures; this is how the per-row callback hands its result
            // back.
            int idle = 100;
            WmiUtils.WithManagementCollection(searcher, mo =>
            {
                // Only the row named exactly _Total counts, so the per-processor rows are ignored;
                // if several rows matched, the last one would win.
                if ((string)mo["Name"] == "_Total")
                {
                    // The uint64 WMI value is boxed as ulong, so it must be unboxed as ulong
                    // before narrowing to int, because unboxing straight to int would throw
                    // InvalidCastException. For example, 37 gives an idle value of 63.
                    idle = 100 - (int)(ulong)mo["PercentProcessorTime"];
                }
            });
            return idle;
        }

        /// <summary>
        /// All the data as XML: one element per property of SystemInformation, arrays as one child
        /// element per item named after the item type.
        /// </summary>
        public XDocument ToXml()
        {
            // The root element is named SystemInformation and reflects whichever object
            // m_SystemInfo holds right now.
            return new XDocument(ToXElement(nameof(SystemInformation), m_SystemInfo));
        }

        /// <summary>
        /// Works recursively: the value becomes an element called name, and its content depends on
        /// the value's kind.
        /// </summary>
        private static XElement ToXElement(string name, object value)
        {
            if (value == null)
            {
                // A null value becomes an empty element, so a missing value still shows up by
                // name.
                return new XElement(name);
            }
            Type type = value.GetType();
            // IPAddress is listed here so that it is written as its text form, instead of being
            // walked property by property like other objects.
            if (value is string || type.IsPrimitive || type.IsEnum || value is IPAddress)
            {
                return new XElement(name, value);
            }
            if (value is Array array)
            {
                // Each item goes back through this method, so a null item becomes an empty
                // element; for example, a Processor[] of two items gives two Processor children.
                return new XElement(name, array.Cast<object>().Select(item => ToXElement(type.GetElementType().Name, item)));
            }
            // Any other object, such as a LogicalDrive struct or an OperatingSystemVersion, gets
            // one child per public instance property. Indexers are skipped because GetValue would
            // need an index, and JsonIgnore properties such as Password and Version are left out,
            // just as they are in the JSON.
            return new XElement(name, type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0 && !p.IsDefined(typeof(Newtonsoft.Json.JsonIgnoreAttribute)))
                .Select(p => ToXElement(p.Name, p.GetValue(value))));
        }
    }
}
