/*
 * Collects machine information on Linux from procfs, sysfs, /etc/os-release and .NET APIs, and
 * stores it in the properties inherited from SystemInformationBaseEx. Update reads a flag set and
 * runs the matching private Update* helpers. UpdateBasic runs on every Update, but its costly OS,
 * BIOS and DMI reads happen only on the first call for each instance. The idle and disk-available
 * figures take two samples with a sleep between them, so Update blocks about one second or two
 * seconds when those flags are set. Instances come from GetSystemInformation or Clone, and Update
 * asserts that the instance is updatable before it changes anything.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.Linq;
using System.Net.NetworkInformation;

namespace Lorsalia.Utilities.Generic
{
	class SystemInformationLinuxEx : SystemInformationBaseEx
	{
		/// <summary>
		/// Set at the end of the first UpdateBasic; later calls skip the one-time OS, BIOS and DMI
		/// reads and only refresh the name, locale, timezone, domain and CPU data.
		/// </summary>
		private bool updatedOnce;
		public override ISystemInformation GetSystemInformation(string hostname = null, string username = null, string password = null,
			TextWriter errorStream = null,
			SystemInfoItem itemsOfInterest = SystemInfoItem.Default,
			SystemInfoItem exclude = SystemInfoItem.None, SystemInfoOption options = SystemInfoOption.None, bool update = true)
		{
			// Excluded bits are removed before construction: Default & ~Network keeps every
			// Default flag except Network, and the default exclude of None leaves the set
			// unchanged.
			return new SystemInformationLinuxEx(hostname, username, password, errorStream, itemsOfInterest & (~exclude), options, update);
		}

		public SystemInformationLinuxEx(SystemInformation sys) : base(sys)
		{ }

		public override ISystemInformation Clone()
		{
			// m_Updatable is carried over but updatedOnce is not, so the first Update on a clone
			// repeats the one-time reads in UpdateBasic.
			return new SystemInformationLinuxEx(this.SystemInfo.Clone()) { m_Updatable = this.m_Updatable };
		}

		private SystemInformationLinuxEx(string host, string username, string password,
			TextWriter errstrm,
			SystemInfoItem itemsOfInterest, SystemInfoOption options, bool update) : base(host, username, password, errstrm, itemsOfInterest, options, update)
		{ }
		public override void Update(SystemInfoItem? itemsOfInterest = null)
		{
			using (Timed.Block("SystemInformationEx.UpdateAllData"))
			{
				// A null argument falls back to the ItemsOfInterest fixed at construction.
				SystemInfoItem ioi = (itemsOfInterest != null) ? itemsOfInterest.Value : ItemsOfInterest;
				// Throws DebuggingNoTranslateAssertionException("Not updatable") before any
				// property is touched.
				AssertUpdatable();

				this.ExtendedError = 0;

				UpdateBasic();

				// IdlePercent reads 100 unless the IdlePercent flag causes it to be measured
				// below.
				IdlePercent = 100;

				if (ioi.HasFlag(SystemInfoItem.Basic))
				{
					UpdateBasic();
				}

				if (ioi.HasFlag(SystemInfoItem.Network))
				{
					UpdateNetwork();
				}

				if (ioi.HasFlag(SystemInfoItem.Drives))
				{
					UpdateDrives();
				}

				if (ioi.HasFlag(SystemInfoItem.Memory))
				{
					UpdateMemory();
				}

				if (ioi.HasFlag(SystemInfoItem.IdlePercent))
				{
					UpdateIdlePercent();
				}
				else
				{
					IdlePercent = 100;
				}

				if (ioi.HasFlag(SystemInfoItem.DiskAvailableTimePercent))
				{
					UpdateDiskAvailable();
				}

				if (ioi.HasFlag(SystemInfoItem.RemoteSessionCount))
				{
					UpdateRemoteSessionCount();
				}

				if (ioi.HasFlag(SystemInfoItem.DrainMode))
				{
					UpdateDrainMode();
				}

				this.ExtendedError = 0;

			}
		}

		/// <summary>
		/// Rebuilds the whole LogicalDrives array; only ready drives get file system, size and free
		/// space, and the others keep the defaults of a new LogicalDrive.
		/// </summary>
		private void UpdateDrives()
		{
			List<LogicalDrive> drives = new List<LogicalDrive>();

			foreach (DriveInfo drv in DriveInfo.GetDrives())
			{
				LogicalDrive newDrv = new LogicalDrive();
				newDrv.DriveType = (DriveTypes)drv.DriveType;
				newDrv.Name = drv.Name;

				if (drv.IsReady)
				{
					newDrv.FileSystem = drv.DriveFormat;
					newDrv.Size = (ulong)drv.TotalSize;
					newDrv.FreeSpace = (ulong)drv.AvailableFreeSpace;
				}

				drives.Add(newDrv);
			}

			LogicalDrives = drives.ToArray();
		}

		/// <summary>
		/// Values are stored as parsed from /proc/meminfo, in the kB units the file uses, with no
		/// scaling. A field whose line is missing keeps its previous value, and a read or parse
		/// failure goes to LogError, so the fields set before it stay updated.
		/// </summary>
		private void UpdateMemory()
		{
			try
			{
				string fileText = File.ReadAllText("/proc/meminfo");
				Match match = Regex.Match(fileText, @"^MemTotal:\s+(\d+)", RegexOptions.Multiline);

				if (match.Success)
				{
					TotalPhysicalMemory = ulong.Parse(match.Groups[1].Value);
				}

				match = Regex.Match(fileText, @"^SwapTotal:\s+(\d+)", RegexOptions.Multiline);

				if (match.Success)
				{
					// Relies on TotalPhysicalMemory being parsed first: MemTotal 8000000 plus
					// SwapTotal 2000000 gives 10000000.
					TotalVirtualMemory = TotalPhysicalMemory + ulong.Parse(match.Groups[1].Value);
				}

				match = Regex.Match(fileText, @"^MemFree:\s+(\d+)", RegexOptions.Multiline);

				if (match.Success)
				{
					FreePhysicalMemory = ulong.Parse(match.Groups[1].Value);
				}

				match = Regex.Match(fileText, @"^SwapFree:\s+(\d+)", RegexOptions.Multiline);

				if (match.Success)
				{
					FreeVirtualMemory = ulong.Parse(match.Groups[1].Value);
				}

				match = Regex.Match(fileText, @"^Hugepagesize:\s+(\d+)", RegexOptions.Multiline);

				if (match.Success)
				{
					// PageFileSize is taken from the Hugepagesize line.
					PageFileSize = ulong.Parse(match.Groups[1].Value);
				}
			}
			catch (Exception ex)
			{
				LogError("UpdateMemory: " + ex.Message);
			}
		}

		/// <summary>
		/// Only Ethernet and Wi-Fi interfaces are kept. Adapters is assigned even after an
		/// exception, so it then holds the adapters gathered before the failure.
		/// </summary>
		private void UpdateNetwork()
		{
			var adapters = new List<NetworkAdapter>();

			try
			{
				// Get all LAN adapters physical address
				foreach (var osAdapter in NetworkInterface.GetAllNetworkInterfaces())
				{
					var properties = osAdapter.GetIPProperties();

					if (osAdapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
						osAdapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
					{
						var newAdapter = new NetworkAdapter();

						newAdapter.Name = osAdapter.Description;

						newAdapter.MACAddress = osAdapter.GetPhysicalAddress().ToString();

						var unicastIPAddressInformationCollection = properties.UnicastAddresses;

						if (unicastIPAddressInformationCollection != null)
						{
							var ipAddresses = new List<IPAddresses>();

							foreach (var ipAddressInfo in unicastIPAddressInformationCollection)
							{
								var newIpAddress = new IPAddresses();

								newIpAddress.Address = ipAddressInfo.Address;
								newIpAddress.Subnet = ipAddressInfo.IPv4Mask;

								ipAddresses.Add(newIpAddress);
							}

							newAdapter.NetworkAddress = ipAddresses.ToArray();
						}

						adapters.Add(newAdapter);
					}
				}
			}
			catch (Exception ex)
			{
				DebuggingNoTranslate.OutputDebugString($"UpdateNetwork: Exception={ex}");
			}

			Adapters = adapters.ToArray();
		}


		private void AssertUpdatable()
		{
			DebuggingNoTranslate.AlwaysAssert(m_Updatable, "Not updatable");
		}

		/// <summary>
		/// Writes the message with no line break, and does nothing when ErrorStream is null.
		/// </summary>
		private void LogError(string message)
		{
			if (ErrorStream != null)
			{
				ErrorStream.Write(message);
			}
		}


		private void UpdateBasic()
		{
			using (Timed.Block("SystemInformationEx.UpdateBasic"))
			{
				if (!updatedOnce)
				{
					Bios = GetBiosUuid();
					OSVersion = new OperatingSystemVersion();
					OSVersion.Type = 0;
					OSVersion.ProductType = 3;
					OSVersion.Is64bit = Environment.Is64BitOperatingSystem;

					// OsVersionNumber caches its result in statics, so /etc/os-release is parsed
					// for the version only once per process.
					Version osVersion = OsVersionNumber(true);

					if (!StringUtilities.IsNullOrEmpty(osVersion.ToString()))
					{
						OSVersion.Major = (uint)osVersion.Major;
						OSVersion.Minor = (uint)osVersion.Minor;
						OSVersion.Build = (uint)osVersion.Build;
						OSVersion.ServicePackMajor = (uint)osVersion.Build;
					}
					else
					{
						DebuggingNoTranslate.OutputDebugString("VERSION_ID not found");
					}

					string fileText = FileUtilities.ReadAllTextIfPossible("/etc/os-release", true);

					if (fileText != null)
					{
						// Captures everything between the quotes of PRETTY_NAME.
						Match match = Regex.Match(fileText, @"^PRETTY_NAME=""(.*)""", RegexOptions.Multiline);

						if (match.Success)
						{
							this.OSVersion.Description = match.Groups[1].Value;
						}
						else
						{
							DebuggingNoTranslate.OutputDebugString("PRETTY_NAME not found");
						}

						match = Regex.Match(fileText, @"^VERSION=""(.*)""", RegexOptions.Multiline);

						if (match.Success)
						{
							OSName = match.Groups[1].Value;
						}
						else
						{
							DebuggingNoTranslate.OutputDebugString("VERSION not found");
						}

						// ID is matched unquoted, so the capture is the rest of the line,
						// including quotes if the file has them.
						match = Regex.Match(fileText, @"^ID=(.*)", RegexOptions.Multiline);
						if (match.Success)
						{
							OSManufacturer = match.Groups[1].Value;
						}
						else
						{
							DebuggingNoTranslate.OutputDebugString("ID not found");
						}
					}


					SystemManufacturer = FileUtilities.ReadAllTextIfPossible("/sys/class/dmi/id/sys_vendor", true);
					SystemModel = FileUtilities.ReadAllTextIfPossible("/sys/class/dmi/id/product_family", true);
					SystemType = "Unknown";
					BiosUuid = FileUtilities.ReadAllTextIfPossible("/sys/class/dmi/id/product_uuid", false);
					NumberOfAllowedSessions = Int32.MaxValue;
					IsTerminalServer = true;
					IsKerberosSsoInstalled = false;

					updatedOnce = true;
				}


				ComputerName = Environment.MachineName;

				// Falls back to the English culture name when the display name is empty.
				if (String.IsNullOrEmpty(CultureInfo.CurrentCulture.DisplayName))
				{
					Locale = CultureInfo.CurrentCulture.EnglishName;
				}
				else
				{
					Locale = CultureInfo.CurrentCulture.DisplayName;
				}

				WindowsDirectory = "";

				TimeZoneInfo time = TimeZoneInfo.Local;
				Timezone = new TimezoneInfo();
				// BaseUtcOffset ignores daylight saving; UTC+01:00 gives 60 even in summer.
				Timezone.MinuteOffset = (int)(time.BaseUtcOffset.TotalMinutes);
				Timezone.StandardName = time.DisplayName;

				IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();

				// Keeps only the text before the first dot: "web1.corp" becomes "web1".
				DNSHostName = Environment.UserDomainName;
				var separators = new char[] { '.' };
				if (DNSHostName.Contains('.'))
				{
					string[] parts = DNSHostName.Split(separators, 2, StringSplitOptions.None);
					if (parts.Length > 1)
					{
						DNSHostName = parts[0];
					}
				}

				// When DomainName is the literal "(none)", the host name is split at its first dot
				// instead: "web1.corp.lan" gives DNSHostName "web1" and Domain "corp.lan". A host
				// name with no dot leaves Domain unchanged.
				if (properties.DomainName != "(none)")
				{
					Domain = properties.DomainName;
				}
				else
				{
					string[] parts = properties.HostName.Split(separators, 2, StringSplitOptions.None);

					if (parts.Length > 1)
					{
						DNSHostName = parts[0];
						Domain = parts[1];
					}
				}

				string cpuInfo = FileUtilities.ReadAllTextIfPossible("/proc/cpuinfo", true);

				if (cpuInfo != null)
				{
					// Only the first "cpu cores" line is read. The logical count is the number of
					// "processor" lines, so 8 such lines give 8. Neither value is set when "cpu
					// cores" is missing.
					Match match = Regex.Match(cpuInfo, @"^cpu cores\s+:\s+(\d+)", RegexOptions.Multiline);

					if (match.Success)
					{
						NumberOfProcessors = uint.Parse(match.Groups[1].Value);
						NumberOfLogicalProcessors = (uint)Regex.Matches(cpuInfo, @"^processor\s+:", RegexOptions.Multiline).Count;
					}
					else
					{
						DebuggingNoTranslate.OutputDebugString("cpu cores not found");
					}

					// A single Processor is built from the first matches in the file, and
					// Processors is replaced only when at least one of its fields was found.
					List<Processor> processors = new List<Processor>();

					Processor newProcessor = new Processor();

					match = Regex.Match(cpuInfo, @"^model name\s+:\s+(.*)", RegexOptions.Multiline);
					if (match.Success)
					{
						newProcessor.Name = match.Groups[1].Value;
					}
					else
					{
						DebuggingNoTranslate.OutputDebugString("model name not found");
					}

					match = Regex.Match(cpuInfo, @"^vendor_id\s+:\s+(.*)", RegexOptions.Multiline);
					if (match.Success)
					{
						newProcessor.Architecture = match.Groups[1].Value;
					}
					else
					{
						DebuggingNoTranslate.OutputDebugString("vendor_id not found");
					}

					// Captures only the integer digits, so "2893.204" gives 2893.
					match = Regex.Match(cpuInfo, @"^cpu MHz\s+:\s+(\d+)", RegexOptions.Multiline);
					if (match.Success)
					{
						newProcessor.Speed = uint.Parse(match.Groups[1].Value);
					}
					else
					{
						Debugging.DebugMessage("cpu MHz not found");
					}

					if (newProcessor.Name != null || newProcessor.Architecture != null || newProcessor.Speed != 0)
					{
						processors.Add(newProcessor);

						Processors = processors.ToArray();
					}
				}
			}

			// Runs on every call, outside the one-time block, and throws
			// DebuggingAssertionException with CouldNotFindDNSHostName if DNSHostName is null.
			Debugging.AlwaysAssert(UtilityError.CouldNotFindDNSHostName, DNSHostName != null);
		}

		private void UpdateRemoteSessionCount()
		{
			// The using block disposes the terminal server info after the session count is read.
			using (ITerminalServerInfo session = TerminalServerInfoClassFactory.GetInstance())
			{
				NumberRemoteSessions = session.GetSessionCount(true);
			}
		}

		private void UpdateDrainMode()
		{
			SessionBrokerDrainMode = DrainModes.AllowAllConnections;
		}

		/// <summary>
		/// Samples the tenth field of /sys/block/sda/stat, which counts the milliseconds the device
		/// was busy, together with the uptime in seconds, twice, two seconds apart. Any failure,
		/// such as no sda device or a parse error, reports 100.
		/// </summary>
		private void UpdateDiskAvailable()
		{
			try
			{
				//Reads current stats.
				string stat1 = File.ReadAllText("/sys/block/sda/stat");
				string uptime1 = File.ReadAllText("/proc/uptime");
				System.Threading.Thread.Sleep(TimeSpan.FromSeconds(2.00));
				string stat2 = File.ReadAllText("/sys/block/sda/stat");
				string uptime2 = File.ReadAllText("/proc/uptime");
				string[] parts1 = stat1.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				string[] parts2 = stat2.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				string[] uparts1 = uptime1.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				string[] uparts2 = uptime2.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				string ioTicks1 = parts1.ElementAt(9);
				string ioTicks2 = parts2.ElementAt(9);
				string time = uparts1[0];
				string time1 = uparts2[0];
				int busyMilliseconds = int.Parse(ioTicks2) - int.Parse(ioTicks1);
				double elapsedSeconds = double.Parse(time1, CultureInfo.InvariantCulture) - double.Parse(time, CultureInfo.InvariantCulture);
				// Busy milliseconds per second divided by 10 gives a percentage, since 1000 ms/s
				// is 100%. For example, 500 ms busy over 2.0 s gives 25, so 75 is stored as
				// available.
				double busyPercent = (busyMilliseconds / elapsedSeconds) / 10;
				//Takes the busy percentage and stores the rest as available.
				DiskAvailableTimePercent = 100 - (int)Math.Round(busyPercent);
			}
			catch (Exception)
			{
				DiskAvailableTimePercent = 100;
			}
		}
		/// <summary>
		/// Exceptions from reading or parsing /proc/stat are not caught here, so they leave Update.
		/// </summary>
		private void UpdateIdlePercent()
		{
			using (Timed.Block("SystemInformationEx.UpdateIdlePercent.Counter"))
			{
				// Removes the "cpu" label from the aggregate first line and splits the counters on
				// single spaces; index 3 is the idle counter.
				var cpuSnapshot1 = File.ReadAllLines("/proc/stat").First().Remove(0, 3).Trim().Split(' ');
				System.Threading.Thread.Sleep(1000);
				var cpuSnapshot2 = File.ReadAllLines("/proc/stat").First().Remove(0, 3).Trim().Split(' ');

				var idle1 = long.Parse(cpuSnapshot1[3]);
				long cpuTime1 = 0;
				foreach (var time in cpuSnapshot1)
				{
					cpuTime1 += long.Parse(time);
				}
				var idle2 = long.Parse(cpuSnapshot2[3]);
				long cpuTime2 = 0;
				foreach (var time in cpuSnapshot2)
				{
					cpuTime2 += long.Parse(time);
				}
				// Idle share of all ticks elapsed between the samples, truncated by integer
				// division: 80 idle of 100 total gives 80.
				IdlePercent = (int)((100 * (idle2 - idle1)) / (cpuTime2 - cpuTime1));
			}
		}

		public override System.Version OsVersionNumber(bool fullVersion)
		{
			// The statics are shared by all instances and filled on the first call; after that the
			// file is never reread.
			if (s_VersionFull == null || s_VersionShort == null)
			{
				System.Version newVersion = Environment.OSVersion.Version;

				try
				{
					string fileText = File.ReadAllText("/etc/os-release");

					// Needs one non-digit after "VERSION=", then major.minor, any one character,
					// and build. VERSION="22.04.3 LTS" gives 22.4.3 and a short version of 22.4; a
					// value with only two numbers keeps the Environment.OSVersion value.
					Match match = Regex.Match(fileText, @"^VERSION=[^0-9](\d+)\.(\d+).(\d+).*", RegexOptions.Multiline);

					if (match.Success)
					{
						int major = int.Parse(match.Groups[1].Value);
						int minor = int.Parse(match.Groups[2].Value);
						int build = int.Parse(match.Groups[3].Value);

						newVersion = new Version(major, minor, build);
					}
				}
				catch (Exception ex)
				{
					Debugging.DebugMessage($"Unable to get os version: {ex}");
				}

				s_VersionFull = newVersion;
				s_VersionShort = new Version(s_VersionFull.Major, s_VersionFull.Minor);
			}

			if (!fullVersion)
			{
				return s_VersionShort;
			}

			return s_VersionFull;
		}

		public override string GetBiosUuid()
		{
			// Joins BIOS vendor and version with a hyphen, so "Acme" and "1.2" give "Acme-1.2"; a
			// null read adds nothing on its side of the hyphen.
			return FileUtilities.ReadAllTextIfPossible("/sys/class/dmi/id/bios_vendor", true) + "-" +
					FileUtilities.ReadAllTextIfPossible("/sys/class/dmi/id/bios_version", true);
		}
	}
}
