/*
 * Gathers facts about a Windows machine from WMI, the registry and a processor-time performance
 * counter, either on the local machine or on a remote host. The facts cover BIOS, OS, hardware,
 * processors, session limits, network adapters, logical drives, memory, CPU and disk idle time,
 * and drain mode. GetSystemInformation builds an instance for the requested items minus the
 * excluded ones. Update then checks the SystemInfoItem flags in a fixed order and calls one
 * collector per set flag, and the collectors share one lazily connected cimv2 scope. Results go
 * into properties inherited from the base class, and connection failures reach ErrorStream and
 * ExtendedError through the callback in ConnectToManagementScope. Once a performance counter has
 * been created it is kept per instance and reused, while the OS version number is cached in static
 * base-class fields.
 */
namespace Lorsalia.Utilities.Generic
{
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Security.Principal;
    using System.Text.RegularExpressions;
    using System.Threading;

    /// <summary>
    /// Windows implementation of ISystemInformation on top of SystemInformationBaseEx. The private
    /// constructor creates instances that query a host, and the public one only hands an existing
    /// SystemInformation to the base.
    /// </summary>
    internal class SystemInformationWindowsEx : SystemInformationBaseEx, ISystemInformation
    {
        /// <summary>
        /// Kept after GetProcessorTimeCounter creates it, so that each later NextValue call
        /// measures the interval since the previous reading. It stays null while the option is off
        /// or while no counter could be created.
        /// </summary>
        protected PerformanceCounter m_CpuCounter;
        /// <summary>
        /// Set only when the creation thread timed out. After that this instance never tries to
        /// create a counter again, and idle percent always comes from WMI.
        /// </summary>
        protected bool m_PerformanceCounterFailed;

        /// <summary>
        /// Removes the excluded flags with a bitwise AND-NOT. For example, Default with Memory
        /// excluded keeps every Default flag except Memory, and excluding a flag that was never
        /// requested changes nothing. The other arguments pass through unchanged.
        /// </summary>
        public override ISystemInformation GetSystemInformation(string hostname = null, string username = null, string password = null, TextWriter errorStream = null, SystemInfoItem itemsOfInterest = SystemInfoItem.Default, SystemInfoItem exclude = SystemInfoItem.None, SystemInfoOption options = SystemInfoOption.None, bool update = true)
        {
            var effectiveItems = itemsOfInterest & ~exclude;
            return new SystemInformationWindowsEx(hostname, username, password, errorStream, effectiveItems, options, update);
        }
        /// <summary>
        /// Used by Clone to wrap data that has already been gathered. The body adds nothing to what
        /// the base constructor does.
        /// </summary>
        public SystemInformationWindowsEx(SystemInformation sys) : base(sys)
        {
        }
        /// <summary>
        /// m_Updatable is copied, so a clone of an updatable instance may call Update as well. The
        /// counter and its failed flag are not copied, so the clone creates its own counter if it
        /// needs one.
        /// </summary>
        public override ISystemInformation Clone()
        {
            var clone = new SystemInformationWindowsEx(base.SystemInfo.Clone());
            clone.m_Updatable = m_Updatable;

            return clone;
        }
        /// <summary>
        /// Private, so instances that query a host come only from GetSystemInformation.
        /// </summary>
        private SystemInformationWindowsEx(string host, string username, string password, TextWriter errstrm, SystemInfoItem itemsOfInterest, SystemInfoOption options, bool update) : base(host, username, password, errstrm, itemsOfInterest, options, update)
        {
        }
        /// <summary>
        /// Passing null uses the instance's own ItemsOfInterest. The order matters: UpdateNetwork
        /// and the session-limit step read OSVersion, which UpdateBasic fills earlier in the same
        /// pass or in an earlier one. An exception from any collector ends the pass and skips the
        /// collectors after it.
        /// </summary>
        public override void Update(SystemInfoItem? itemsOfInterest = null)
        {
            SystemInfoItem currentItemsOfInterest = itemsOfInterest ?? this.ItemsOfInterest;
            using (Timed.Block("SystemInformationEx.UpdateAllData"))
            {
                AssertUpdatable();

                // The scope connects only on the first .Value, and every later collector reuses
                // that connection. UpdateIdlePercent receives the Lazy itself, so an update that
                // needs only a counter-based idle reading never connects. The {0} placeholder is
                // handed to WmiUtils together with HostName.
                System.Lazy<ManagementScope> scope = new Lazy<ManagementScope>(() =>
                {
                    return ConnectToManagementScope(@"\\{0}\root\cimv2");
                });

                if (currentItemsOfInterest.HasFlag(SystemInfoItem.Basic))
                {
                    UpdateBasic(scope.Value);
                }

                if (currentItemsOfInterest.HasFlag(SystemInfoItem.Network))
                {
                    UpdateNetwork(scope.Value);
                }

                if (currentItemsOfInterest.HasFlag(SystemInfoItem.Drives))
                {
                    UpdateDrives(scope.Value);
                }

                if (currentItemsOfInterest.HasFlag(SystemInfoItem.Memory))
                {
                    UpdateMemory(scope.Value);
                }

                if (currentItemsOfInterest.HasFlag(SystemInfoItem.IdlePercent))
                {
                    UpdateIdlePercent(scope);
                }
                else
                {
                    // When idle time is not requested it is reported as 100, fully idle, rather
                    // than keeping a value from an earlier pass.
                    IdlePercent = 100;
                }

                if (currentItemsOfInterest.HasFlag(SystemInfoItem.DiskAvailableTimePercent))
                {
                    UpdateDiskAvailable(scope.Value);
                }

                if (currentItemsOfInterest.HasFlag(SystemInfoItem.RemoteSessionCount))
                {
                    UpdateRemoteSessionCount(scope.Value);
                }

                if (currentItemsOfInterest.HasFlag(SystemInfoItem.DrainMode))
                {
                    UpdateDrainMode(scope.Value);
                }

                // Cleared only when a pass reaches its end, so an error code stored by the
                // connection callback during a pass that completes does not stay. An exception
                // from a collector skips this line and leaves the code in place.
                ExtendedError = 0;
            }
        }
        /// <summary>
        /// Update may only run on instances whose m_Updatable is set; Clone copies the flag.
        /// </summary>
        private void AssertUpdatable()
        {
            DebuggingNoTranslate.AlwaysAssert(m_Updatable, "Not updatable");
        }
        /// <summary>
        /// Uses reflection to check that SystemInformation still has 38 writable properties and
        /// fields, so that a change to that type is noticed. The constant true result lets the call
        /// sit inside a boolean expression.
        /// </summary>
        private static bool AssertFieldCount()
        {
            DebuggingNoTranslate.AlwaysAssert(ReflectionUtilities.GetNumberOfWritablePropertiesAndMembers(typeof(SystemInformation)) == 38, "Number of system info fields has changed");
            return true;
        }
        /// <summary>
        /// Writes the message exactly as given, with no newline added. Without an ErrorStream,
        /// messages are dropped.
        /// </summary>
        private void LogError(string message)
        {
            if (ErrorStream != null)
            {
                ErrorStream.Write(message);
            }
        }
        /// <summary>
        /// Passes this instance's host and credentials to WmiUtils. Each failure reported through
        /// the callback is both written to ErrorStream and stored in ExtendedError, and a later
        /// failure overwrites an earlier code.
        /// </summary>
        private ManagementScope ConnectToManagementScope(string path)
        {
            using (Timed.Block("SystemInformationEx.ConnectToManagementScope"))
            {
                return WmiUtils.ConnectToManagementScope(path, HostName, Username, Password,
                    (msg, code) =>
                        {
                            LogError(msg);
                            ExtendedError = code;
                        });
            }
        }
        /// <summary>
        /// On the local host the process-wide Registry.LocalMachine root is used and is not
        /// disposed, because it is shared; any other hive throws NotSupportedException. On a remote
        /// host the hive is opened on HostName and disposed after the action. Exceptions from
        /// opening or from the action reach the caller, and both callers swallow them.
        /// </summary>
        private void WithRegistryKey(RegistryHive hive, Action<RegistryKey> action)
        {
            if (IsLocalHost)
            {
                RegistryKey localKey;
                if (hive == RegistryHive.LocalMachine)
                {
                    localKey = Registry.LocalMachine;
                }
                else
                {
                    throw new NotSupportedException();
                }
                action(localKey);
            }
            else
            {
                using (var key = RegistryKey.OpenRemoteBaseKey(hive, HostName))
                {
                    action(key);
                }
            }
        }
        /// <summary>
        /// Fills identity fields in this order: BIOS version, OS details and time zone, computer
        /// system, BIOS UUID, processors, and then the session limits. The session-limit step
        /// depends on OSVersion.ProductType and OSVersion.Major from the OS step, so that step must
        /// stay first.
        /// </summary>
        private void UpdateBasic(ManagementScope scope)
        {
            using (Timed.Block("SystemInformationEx.UpdateBasic"))
            {
                using (ManagementClass biosClass = new ManagementClass(scope, new ManagementPath("Win32_BIOS"), null))
                {
                    WmiUtils.WithManagementCollection(biosClass, (mo) =>
                        {
                            // Each object the collection yields overwrites Bios.
                            Bios = (string)mo["Version"];
                        });
                }
                using (ManagementClass opSysClass = new ManagementClass(scope, new ManagementPath("Win32_OperatingSystem"), null))
                {
                    WmiUtils.WithManagementCollection(opSysClass, mo =>
                        {
                            ComputerName = (string)mo["CSName"];
                            OSVersion = new OperatingSystemVersion();
                            // BuildNumber arrives as a string and is parsed, and uint.Parse throws
                            // on empty or non-numeric text. In Description a null CSDVersion
                            // formats as empty text. For example, Version "10.0.19045" and
                            // BuildNumber "19045" give "10.0.19045  Build 19045", with two spaces.
                            OSVersion.Build = uint.Parse((string)mo["BuildNumber"]);
                            OSVersion.Description = string.Format("{0} {1} Build {2}", mo["Version"], mo["CSDVersion"], mo["BuildNumber"]);
                            OSVersion.ServicePackMajor = (ushort)mo["ServicePackMajorVersion"];
                            OSVersion.ServicePackMinor = (ushort)mo["ServicePackMinorVersion"];
                            OSVersion.Type = (ushort)mo["OSType"];

                            // The major and minor numbers come from the dotted Version text. For
                            // example, "6.3.9600" splits into "6", "3" and "9600", giving Major 6
                            // and Minor 3. Text with fewer than two parts throws.
                            string[] ver = ((string)mo["Version"]).Split(".".ToCharArray());
                            OSVersion.Major = uint.Parse(ver[0]);
                            OSVersion.Minor = uint.Parse(ver[1]);
                            OSVersion.ProductType = (uint)mo["ProductType"];
                            try
                            {
                                // Text such as "64-bit" counts as 64-bit. Any exception, such as a
                                // null value, falls back to false.
                                OSVersion.Is64bit = ((string)mo["OSArchitecture"]).StartsWith("64");
                            }
                            catch (Exception)
                            {
                                OSVersion.Is64bit = false;
                            }

                            // Only the text before the first '|' is kept; for example, "A|B|C"
                            // gives "A".
                            OSName = ((string)mo["Name"]).Split("|".ToCharArray())[0];
                            OSManufacturer = (string)mo["Manufacturer"];
                            Locale = (string)mo["Locale"];
                            WindowsDirectory = (string)mo["WindowsDirectory"];

                            Timezone = new TimezoneInfo();
                            Timezone.MinuteOffset = (short)mo["CurrentTimeZone"];
                            ObjectQuery query = new ObjectQuery("select Caption from Win32_TimeZone");
                            using (ManagementObjectSearcher timeZone = new ManagementObjectSearcher(scope, query))
                            {
                                // Set first, so the name stays "unknown" when the time-zone query
                                // yields no rows.
                                Timezone.StandardName = "unknown";
                                WmiUtils.WithManagementCollection(timeZone, (obj) =>
                                    {
                                        Timezone.StandardName = (string)obj["Caption"];
                                    });
                            }
                        });

                }
                using (ManagementClass compSysClass = new ManagementClass(scope, new ManagementPath("Win32_ComputerSystem"), null))
                {
                    WmiUtils.WithManagementCollection(compSysClass, (mo) =>
                        {
                            SystemManufacturer = (string)mo["Manufacturer"];
                            SystemModel = (string)mo["Model"];
                            SystemType = (string)mo["SystemType"];
                            Domain = (string)mo["Domain"];
                            DNSHostName = (string)mo["DNSHostName"];

                            // Unboxing a missing or null property throws. For
                            // NumberOfLogicalProcessors that failure is caught and stored as 0,
                            // while a failure on NumberOfProcessors propagates.
                            NumberOfProcessors = (uint)mo["NumberOfProcessors"];
                            try
                            {
                                NumberOfLogicalProcessors = (uint)mo["NumberOfLogicalProcessors"];
                            }
                            catch
                            {
                                NumberOfLogicalProcessors = 0;
                            }
                        });

                }

                // Read through the same scope as the rest of this method, so it describes
                // HostName.
                BiosUuid = WmiUtils.GetBiosUuid(scope);

                //get processor info
                using (ManagementObjectSearcher cpuWmi = new ManagementObjectSearcher(scope, new ObjectQuery("Select Name, CurrentClockSpeed, Architecture from Win32_Processor")))
                {
                    List<Processor> procs = new List<Processor>();
                    using (cpuWmi.Get()) //Get times out
                    {
                        WmiUtils.WithManagementCollection(cpuWmi, (mo) =>
                            {
                                Processor proc = new Processor();
                                // The name is trimmed of surrounding spaces. The architecture is
                                // stored as its decimal number in text, so 9 becomes "9".
                                proc.Name = ((string)mo["Name"]).Trim();
                                proc.Architecture = ((UInt16)mo["Architecture"]).ToString();
                                proc.Speed = (uint)mo["CurrentClockSpeed"];
                                procs.Add(proc);
                            });
                    }
                    // Replaced wholesale on each update; no rows give an empty array.
                    Processors = procs.ToArray();
                }

                // Int32.MaxValue stands for no limit, and it stays in place when the
                // MaxInstanceCount policy value is absent.
                const int unlimitedAllowedSessions = Int32.MaxValue;
                int maxRemoteConnections = unlimitedAllowedSessions;
                const string kerberosSsoPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Authentication\Credential Providers\{2A325731-3407-45D6-8654-012C1AAF20E4}";
                // Any registry failure, such as an unreachable remote registry or denied access,
                // is swallowed. maxRemoteConnections then stays unlimited and
                // IsKerberosSsoInstalled keeps its earlier value.
                try
                {
                    WithRegistryKey(RegistryHive.LocalMachine, tsPolicies =>
                        {
                            //HKLM\SOFTWARE\Policies\Microsoft\Windows NT\Terminal Services MaxInstanceCount
                            using (RegistryKey tsPoliciesCpmputer = tsPolicies.OpenSubKey(@"SOFTWARE\Policies\Microsoft\Windows NT\Terminal Services", false))
                            {
                                object value = tsPoliciesCpmputer?.GetValue("MaxInstanceCount");
                                if (value != null)
                                {
                                    // The value must be a DWORD for this cast. Any other type
                                    // throws into the outer catch, which also skips the check
                                    // below.
                                    maxRemoteConnections = (int)value;
                                }
                            }
                            using (var krbSso = tsPolicies.OpenSubKey(kerberosSsoPath))
                            {
                                // Only whether the credential-provider key exists is tested;
                                // nothing in it is read.
                                IsKerberosSsoInstalled = krbSso != null;
                            }
                        }
                    );
                }
                catch
                {
                }
                // Workstations are capped at one session. With no policy, Min(1, 2147483647) gives
                // 1, and a policy of 0 gives 0. A negative policy becomes a huge uint, so it does
                // not lower the cap.
                if (OSVersion.ProductType == WindowsVersionUtilities.VER_NT_WORKSTATION)
                {
                    NumberOfAllowedSessions = Math.Min(1u, (uint)maxRemoteConnections);
                    IsTerminalServer = false;
                }
                else
                {
                    ManagementScope tsScope = scope;
                    // For major version 6 and above, the settings are read from the separate
                    // TerminalServices namespace; older hosts use the cimv2 scope already open.
                    if (OSVersion.Major >= 6)
                    {
                        tsScope = ConnectToManagementScope(@"\\{0}\root\cimv2\TerminalServices");
                    }

                    // When no scope comes back, the code falls back to two sessions capped by the
                    // policy, and the host is not reported as a terminal server.
                    if (tsScope != null)
                    {
                        using (ManagementClass TSSettingsClass = new ManagementClass(tsScope, new ManagementPath("Win32_TerminalServiceSetting"), null))
                        {
                            WmiUtils.WithManagementCollection(TSSettingsClass, (mo) =>
                                {
                                    try
                                    {
                                        // The WMI limit is capped by the policy; for example,
                                        // LimitedUserSessions 10 with a policy of 5 gives 5.
                                        NumberOfAllowedSessions = Math.Min((uint)mo["LimitedUserSessions"], (uint)maxRemoteConnections);
                                    }
                                    catch (Exception)
                                    {
                                        NumberOfAllowedSessions = 0;
                                    }
                                    // A failed read and a WMI limit of 0 are both treated as
                                    // unlimited. The result is then the policy alone, or
                                    // 2147483647 when there is no policy.
                                    if (NumberOfAllowedSessions == 0)
                                    {
                                        NumberOfAllowedSessions = Math.Min(unlimitedAllowedSessions, (uint)maxRemoteConnections);
                                    }
                                    // Any nonzero AllowTSConnections marks the host as a terminal
                                    // server.
                                    IsTerminalServer = ((uint)mo["AllowTSConnections"]) != 0;
                                });
                        }
                    }
                    else
                    {
                        NumberOfAllowedSessions = Math.Min(2u, (uint)maxRemoteConnections);
                        IsTerminalServer = false;
                    }
                }

                // Runs after all reads, so an empty Domain or DNSHostName from the computer-system
                // query raises its own utility error.
                Debugging.AlwaysAssert(UtilityError.CouldNotFindDomain, Domain != null);
                Debugging.AlwaysAssert(UtilityError.CouldNotFindDNSHostName, DNSHostName != null);
            }
        }
        /// <summary>
        /// The count comes from WtsUtils for HostName rather than from WMI, and it includes
        /// disconnected sessions.
        /// </summary>
        private void UpdateRemoteSessionCount(ManagementScope scope)
        {
            using (Timed.Block("SystemInformationEx.UpdateRemoteSessionCount"))
            {
                //This also includes disconnected
                NumberRemoteSessions = WtsUtils.GetSessionCount(HostName, true, null);
            }
        }
        /// <summary>
        /// The registry is checked first. If WinStationsDisabled is "1", the result is
        /// StationDisabled and the WMI query is skipped. Otherwise the WMI SessionBrokerDrainMode
        /// value, when present, replaces the default AllowAllConnections.
        /// </summary>
        private void UpdateDrainMode(ManagementScope scope)
        {
            using (Timed.Block("SystemInformationEx.UpdateDrainMode"))
            {
                DrainModes sessionBrokerDrainMode = DrainModes.AllowAllConnections;
                //Seems to be more consistent with what is displayed with registry
                try
                {
                    WithRegistryKey(RegistryHive.LocalMachine, remoteLocalMachine =>
                        {
                            using (RegistryKey tsWinLogon = remoteLocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon", false))
                            {
                                // A missing Winlogon key makes tsWinLogon null, and a non-string
                                // value fails the cast. Either exception is swallowed below, which
                                // keeps AllowAllConnections and goes on to WMI.
                                string winStationsDisabled = (string)tsWinLogon.GetValue("WinStationsDisabled");
                                if (winStationsDisabled != null && winStationsDisabled.Equals("1"))
                                {
                                    sessionBrokerDrainMode = DrainModes.StationDisabled;
                                }
                            }
                        }
                    );
                }
                catch
                {
                }
                try
                {
                    if (sessionBrokerDrainMode != DrainModes.StationDisabled)
                    {
                        using (ManagementClass TSSettingsClass = new ManagementClass(ConnectToManagementScope(@"\\{0}\root\cimv2\TerminalServices"), new ManagementPath("Win32_TerminalServiceSetting"), null))
                        {
                            //SessionBrokerDrainMode
                            WmiUtils.WithManagementCollection(TSSettingsClass, mo =>
                                {
                                    if (mo["SessionBrokerDrainMode"] != null)
                                    {
                                        // The value is unboxed as uint and converted number for
                                        // number to DrainModes.
                                        sessionBrokerDrainMode = (DrainModes)(uint)mo["SessionBrokerDrainMode"];
                                    }
                                });
                        }
                    }
                }
                catch (Exception e)
                {
                    // A WMI failure is logged with a prefix, and ExtendedError is then cleared, so
                    // a code the failed connection may have stored does not remain. The registry
                    // or default result is still assigned below.
                    LogError("Draining mode: " + e.Message);
                    ExtendedError = 0;
                }
                // Assigned once at the end, so the property never holds a value from partway
                // through.
                SessionBrokerDrainMode = sessionBrokerDrainMode;
            }
        }
        /// <summary>
        /// Only the "_Total" row is used, so with no such row DiskAvailableTimePercent keeps its
        /// earlier value. Its PercentIdleTime is cast straight to int.
        /// </summary>
        private void UpdateDiskAvailable(ManagementScope scope)
        {
            using (Timed.Block("SystemInformationEx.UpdateDiskAvailable"))
            {
                using (ManagementClass DiskAvailSpaceClass = new ManagementClass(scope, new ManagementPath("Win32_PerfFormattedData_PerfDisk_PhysicalDisk"), null))
                {
                    WmiUtils.WithManagementCollection(DiskAvailSpaceClass, mo =>
                        {
                            if ((string)mo["Name"] == "_Total")
                            {
                                ulong perc = (ulong)mo["PercentIdleTime"];
                                DiskAvailableTimePercent = (int)perc;
                            }
                        });
                }
            }
        }

        /// <summary>
        /// True once a counter exists, which means idle readings now come from it rather than from
        /// WMI.
        /// </summary>
        public bool UsedPerformanceCounter => m_CpuCounter != null;

        /// <summary>
        /// Opens the total processor-time counter either locally or on host, then takes one
        /// throwaway reading. Any exception is written to debug output, a partly built counter is
        /// disposed, and null is returned. The call can block, so GetProcessorTimeCounter bounds it
        /// with a timeout.
        /// </summary>
        protected static PerformanceCounter CreatePerformanceCounterForHost(bool isLocalHost, string host)
        {
            using (Timed.Block("SystemInformationEx.CreateProcessorTimeCounter"))
            {
                PerformanceCounter pc = null;

                try
                {
                    // On second query the counter is authorized
                    if (isLocalHost)
                    {
                        pc = new PerformanceCounter("Processor", "% Processor Time", "_Total");
                    }
                    else
                    {
                        pc = new PerformanceCounter("Processor", "% Processor Time", "_Total", host);
                    }

                    pc.NextValue();
                    return pc;
                }
                catch (Exception exc)
                {
                    DebuggingNoTranslate.OutputDebugString("UpdateIdlePercent unable to use performance counter on " + host + ": " + exc.Message);
                    pc?.Dispose();
                    return null;
                }
            }
        }
        /// <summary>
        /// Creates the counter only when IdleViaPerformanceCounter is set, no counter exists yet
        /// and no earlier attempt timed out. The lock serialises callers, and it is held through
        /// the wait of up to 30 seconds, so concurrent callers block for that long. Creation runs
        /// on a background thread so that a hung connection cannot block the caller past the
        /// timeout.
        /// </summary>
        private PerformanceCounter GetProcessorTimeCounter()
        {
            lock (this)
            {
                if (Options.HasFlag(SystemInfoOption.IdleViaPerformanceCounter) && m_CpuCounter == null && !m_PerformanceCounterFailed)
                {
                    PerformanceCounter pc = null;
                    Thread t = ThreadUtilities.StartOnBackgroundThread(() =>
                    {
                        pc = CreatePerformanceCounterForHost(IsLocalHost, HostName);
                    }, "GetPerformanceCounter");

                    if (!t.Join(TimeSpan.FromSeconds(30)))
                    {
                        DebuggingNoTranslate.OutputDebugString("UpdateIdlePercent get perf counter thread did not finish");
                        try
                        {
                            t.Abort();
                        }
                        catch (PlatformNotSupportedException)
                        {
                            //Allow failure on .NET core
                            //https://github.com/dotnet/core/issues/1278
                            //t.Abort is not supported on .NET Core so there is no way to stop the thread.
                            //Worst case is one thread leak (only if it spins) at process end
                        }
                        // Set only on a timeout. A creation that finished in time but returned
                        // null leaves the flag clear, so the next call tries again.
                        m_PerformanceCounterFailed = true;
                    }
                    else
                    {
                        // May store null when creation failed within the time limit.
                        m_CpuCounter = pc;
                    }
                }

                return m_CpuCounter;
            }
        }
        /// <summary>
        /// Prefers the counter and falls back to the per-processor WMI query, touching the lazy
        /// scope only in that fallback.
        /// </summary>
        private void UpdateIdlePercent(Lazy<ManagementScope> scope)
        {
            // https://social.msdn.microsoft.com/Forums/en-US/f12fea27-12d6-404d-8935-dd55ac7192da/c-calculate-cpu-usage-of-a-process?forum=csharpgeneral#479f05b0-a160-44e3-8c59-6bfd7c29c367
            // Using \\processor(_total)\\% Processor Time performance counter to create a matching value compared with Windows Task Manager.
            PerformanceCounter cpuCounter = GetProcessorTimeCounter();
            if (cpuCounter != null)
            {
                using (Timed.Block("SystemInformationEx.UpdateIdlePercent.Counter"))
                {
                    // The counter reports busy time as a float. For example, 23.7 gives 100 - 23.7
                    // = 76.3, which the cast truncates to 76.
                    IdlePercent = (int)(100.0f - cpuCounter.NextValue());
                }
            }
            else
            {
                //Get processor time
                using (Timed.Block("SystemInformationEx.UpdateIdlePercent.WMI"))
                {
                    ObjectQuery query = new ObjectQuery("select Name,PercentProcessorTime from Win32_PerfFormattedData_PerfOS_Processor");
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope.Value, query))
                    {
                        IdlePercent = ComputeIdlePercent(searcher);
                    }
                }
            }
        }
        /// <summary>
        /// A "_Total" row wins and gives 100 minus its busy time. Without one, the per-processor
        /// values are averaged. For example, busy values of 20 and 50 give 100 - 35 = 65. Values of
        /// 20 and 51 give 64.5, and Math.Round's default round-to-even turns that into 64.
        /// </summary>
        public override int ComputeIdlePercent(ManagementObjectSearcher searcher)
        {
            int? total = null;
            int count = 0;
            int sum = 0;
            WmiUtils.WithManagementCollection(searcher, m =>
                {
                    if ((string)m["Name"] == "_Total")
                    {
                        total = (100 - (int)(ulong)m["PercentProcessorTime"]);
                    }
                    else
                    {
                        int val = (int)(ulong)m["PercentProcessorTime"];
                        ++count;
                        sum += val;
                    }
                });
            if (!total.HasValue)
            {
                return (int)Math.Round(100 - (sum / (double)count));
            }
            return total.Value;
        }
        /// <summary>
        /// All five values come from the single Win32_OperatingSystem object in one query and are
        /// stored as WMI reports them.
        /// </summary>
        private void UpdateMemory(ManagementScope scope)
        {
            using (Timed.Block("SystemInformationEx.UpdateMemory"))
            {
                WmiUtils.WithSingletonManagementObject(scope, "Win32_OperatingSystem",
                    "FreeVirtualMemory,TotalVirtualMemorySize,FreePhysicalMemory,TotalVisibleMemorySize,SizeStoredInPagingFiles",
                    mo =>
                    {
                        FreeVirtualMemory = (ulong)mo["FreeVirtualMemory"];
                        TotalVirtualMemory = (ulong)mo["TotalVirtualMemorySize"];
                        FreePhysicalMemory = (ulong)mo["FreePhysicalMemory"];
                        TotalPhysicalMemory = (ulong)mo["TotalVisibleMemorySize"];
                        PageFileSize = (ulong)mo["SizeStoredInPagingFiles"];
                    });
            }
        }
        private void UpdateDrives(ManagementScope scope)
        {
            using (Timed.Block("SystemInformationEx.GetLogicalDrives"))
            {
                // Only drive types 3 and 6 are queried, and the list is rebuilt on each call.
                using (ManagementObjectSearcher driveSearcher = new ManagementObjectSearcher(scope, new ObjectQuery("Select Name, DriveType, Size, FreeSpace, FileSystem from Win32_LogicalDisk Where DriveType = 3 Or DriveType = 6")))
                {
                    List<LogicalDrive> logicalDrives = new List<LogicalDrive>();
                    WmiUtils.WithManagementCollection(driveSearcher, mo =>
                        {
                            LogicalDrive ld = new LogicalDrive();
                            ld.DriveType = (DriveTypes)(uint)mo["DriveType"];
                            // A null Name or FileSystem becomes an empty string. A null Size or
                            // FreeSpace leaves the field's default on the new LogicalDrive.
                            ld.Name = (string)mo["Name"] ?? "";
                            ld.FileSystem = (string)mo["FileSystem"] ?? "";
                            if (mo["Size"] != null)
                            {
                                ld.Size = (ulong)mo["Size"];
                            }
                            if (mo["FreeSpace"] != null)
                            {
                                ld.FreeSpace = (ulong)mo["FreeSpace"];
                            }
                            logicalDrives.Add(ld);
                        });

                    LogicalDrives = logicalDrives.ToArray();
                }
            }
        }
        /// <summary>
        /// The basic adapter list must be built first, because GetNetworkAddressesEx matches its
        /// rows against Adapters.
        /// </summary>
        private void UpdateNetwork(ManagementScope scope)
        {
            using (Timed.Block("SystemInformationEx.UpdateNetwork"))
            {
                GetNetworkAddresses(scope);
                //Check OS version
                if (OSVersion.IsWindows8orUP())
                {
                    //Ignore failures
                    try
                    {
                        //https://msdn.microsoft.com/en-us/library/ff878567(v=vs.85).aspx
                        ManagementScope csScope = ConnectToManagementScope(@"\\{0}\root\StandardCimv2");
                        // On Windows 8 or later, InterfaceType is added from the StandardCimv2
                        // namespace. Any failure there is ignored and leaves the list from
                        // GetNetworkAddresses as it was.
                        GetNetworkAddressesEx(csScope);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        private void GetNetworkAddresses(ManagementScope scope)
        {
            using (Timed.Block("SystemInformationEx.GetNetworkAddresses"))
            {
                using (ManagementObjectSearcher addrSearcher = new ManagementObjectSearcher(scope, new ObjectQuery("Select Description, DHCPEnabled, IPAddress, DatabasePath, IPSubnet, InterfaceIndex, MACAddress from Win32_NetworkAdapterConfiguration Where IPEnabled = True")))
                {
                    List<NetworkAdapter> adaps = new List<NetworkAdapter>();
                    WmiUtils.WithManagementCollection(addrSearcher, adapter =>
                        {
                            NetworkAdapter na = new NetworkAdapter();
                            adaps.Add(na);
                            na.Name = (string)adapter["Description"];
                            na.DHCPEnabled = (bool)adapter["DHCPEnabled"];
                            na.DatabasePath = (string)adapter["DatabasePath"];
                            na.InterfaceIndex = (int)(uint)adapter["InterfaceIndex"];
                            na.MACAddress = (string)adapter["MACAddress"];
                            if (adapter["IPAddress"] != null)
                            {
                                na.NetworkAddress = new IPAddresses[((string[])adapter["IPAddress"]).Length];

                                for (int i = 0; i < ((string[])adapter["IPAddress"]).Length; i++)
                                {
                                    na.NetworkAddress[i] = new IPAddresses();
                                    na.NetworkAddress[i].Address = IPAddress.Parse(((string[])adapter.Properties["IPAddress"].Value)[i]);
                                    na.NetworkAddress[i].Subnet = IPAddress.Parse(((string[])adapter.Properties["IPSubnet"].Value)[i]);
                                }
                            }
                            else
                            {
                                // No addresses give an empty array rather than null.
                                na.NetworkAddress = new IPAddresses[0];
                            }

                            //Get Adapter Type ID
                            try
                            {
                                // A second query, keyed by the adapter's InterfaceIndex written
                                // into the query text, reads AdapterTypeID. Any failure is
                                // swallowed and leaves AdapterTypeId at its default.
                                using (ManagementObjectSearcher adapterSearcher = new ManagementObjectSearcher(scope, new ObjectQuery("Select AdapterTypeID from Win32_NetworkAdapter where InterfaceIndex = '" + na.InterfaceIndex + "'")))
                                {
                                    WmiUtils.WithManagementCollection(adapterSearcher, adapter2 =>
                                        {
                                            //Could also add support for Adapter Type NetConnectionType
                                            //https://msdn.microsoft.com/en-us/library/windows/desktop/hh968170%28v=vs.85%29.aspx
                                            object adapterType = adapter2["AdapterTypeID"];
                                            if (adapterType != null)
                                            {
                                                na.AdapterTypeId = (ushort)adapterType;
                                            }
                                        });
                                }
                            }
                            catch
                            {
                            }
                        });
                    Adapters = adaps.ToArray();
                }
            }
        }
        /// <summary>
        /// For each MSFT_NetAdapter row, sets InterfaceType on the first entry in Adapters with the
        /// same InterfaceIndex. Rows with no matching entry are ignored.
        /// </summary>
        private void GetNetworkAddressesEx(ManagementScope scope)
        {
            using (Timed.Block("SystemInformationEx.GetNetworkAddressesEx"))
            {
                using (ManagementObjectSearcher addrSearcher = new ManagementObjectSearcher(scope, new ObjectQuery("Select InterfaceType, InterfaceIndex from MSFT_NetAdapter")))
                {
                    WmiUtils.WithManagementCollection(addrSearcher, adapter =>
                        {
                            uint interfaceIndex = (uint)adapter["InterfaceIndex"];
                            foreach (NetworkAdapter na in Adapters) //only one entry
                            {
                                if (na != null && na.InterfaceIndex == interfaceIndex)
                                {
                                    //Could also add support for Adapter Type NetConnectionType
                                    //https://msdn.microsoft.com/en-us/library/windows/desktop/hh968170%28v=vs.85%29.aspx
                                    na.InterfaceType = (int)(uint)adapter["InterfaceType"];
                                    break;
                                }
                            }
                        });
                }
            }
        }

        /// <summary>
        /// Both versions are computed once per process into static base-class fields and reused
        /// after that. WMI is queried through a default ManagementScope, so the result always
        /// describes the local machine, never HostName. If the WMI read fails, the Environment
        /// value is kept.
        /// </summary>
        public override Version OsVersionNumber(bool fullVersion)
        {
            if (SystemInformationBaseEx.s_VersionFull == null || SystemInformationBaseEx.s_VersionShort == null)
            {
                // We can read the version from Environment.OSVersion.Version under .net
                // https://docs.microsoft.com/en-us/dotnet/framework/migration-guide/versioning-and-compatibility
                // In Framework, the OS version is capped at 6.2. Attempting to
                // retrieve the version of Windows 8.1, Windows Server 2012 R2,
                // Windows 10, or Windows Server 2016 from the Version
                // property returns 6.2 unless the application is manifested for
                // Windows 8.1, Windows Server 2012 R2, Windows 10, or Windows
                // Server 2016. This issue occurs because the Windows API VerifyVersionInfo
                // function returns a false positive indicating that the current
                // OS version is 6.2 when the application is not manifested for
                // the higher .NET Framework version.
                var fullVers = Environment.OSVersion.Version;

                //For win 8 it is improper to report major.minor due to requirement for mainfest
                try
                {
                    WmiUtils.WithSingletonManagementObject(new ManagementScope(), "Win32_OperatingSystem", "Version", mo =>
                        {
                            fullVers = new Version((string)mo["Version"]);
                            //Often this is -1, so fix it
                            if (fullVers.MinorRevision == -1)
                            {
                                // A three-part version such as "10.0.19045" has Revision -1, so it
                                // is rebuilt as 10.0.19045.0. The short form below is then 10.0.
                                fullVers = new Version(fullVers.Major, fullVers.Minor, fullVers.Build, 0);
                            }
                        });
                }
                catch (Exception e)
                {
                    Debugging.DebugMessage($"Unable to get os version from Win32_OperatingSystem: {e}");
                }
                SystemInformationBaseEx.s_VersionFull = fullVers;
                SystemInformationBaseEx.s_VersionShort = new Version(SystemInformationBaseEx.s_VersionFull.Major, SystemInformationBaseEx.s_VersionFull.Minor);

            }

            // false returns only major.minor, and true returns the full four-part version.
            if (!fullVersion)
            {
                return SystemInformationBaseEx.s_VersionShort;
            }
            return SystemInformationBaseEx.s_VersionFull;
        }

        /// <summary>
        /// Reads the UUID through a default ManagementScope, which is the local machine, unlike the
        /// BiosUuid read in UpdateBasic, which uses HostName's scope.
        /// </summary>
        public override string GetBiosUuid()
        {
            var scope = new ManagementScope();
            return WmiUtils.GetBiosUuid(scope);
        }
    }
}
