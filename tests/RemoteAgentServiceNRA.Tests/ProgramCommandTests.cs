/*
 * Starts the built service program with dotnet in a child process for each command and checks what
 * it prints: the version, the usage text for help and for unknown options, and an XML description
 * of this host. Run collects the output, requires exit code 0 and turns CRLF into LF so the
 * comparisons hold on any platform.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Xml.Linq;
using RemoteAgentCoreNRA;
using Xunit;

namespace RemoteAgentServiceNRA.Tests
{
    /// <summary>The program's commands, run as a user runs them: the built program in its own process.</summary>
    public class ProgramCommandTests
    {
        /// <summary>
        /// The program's dll is looked for beside the test assembly.
        /// </summary>
        static readonly string s_Dll = Path.Combine(AppContext.BaseDirectory, "RemoteAgentServiceNRA.dll");

        static string Run(string arg)
        {
            var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            psi.ArgumentList.Add(s_Dll);
            psi.ArgumentList.Add(arg);
            using (var p = Process.Start(psi))
            {
                // Standard error is read asynchronously while standard output is read to its end,
                // so neither pipe can fill up and block the child while the other is drained.
                var errTask = p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd();
                // Every command, /bogus included, must end within 60 seconds with exit code 0; the
                // error output goes into the failure message.
                Assert.True(p.WaitForExit(60000), "program did not end: " + arg);
                Assert.True(p.ExitCode == 0, "exit " + p.ExitCode + ": " + errTask.Result);
                return output.Replace("\r\n", "\n");
            }
        }

        /// <summary>
        /// The usage text comes from the same class run in process, and the tests only require it
        /// to appear somewhere in the output.
        /// </summary>
        static string Usage => new CCagentNRA().Usage().Replace("\r\n", "\n");

        [Fact]
        public void Version_PrintsTheAssemblyVersion()
        {
            Assert.Equal("Remote Agent Version: " + AssemblyName.GetAssemblyName(s_Dll).Version + "\n", Run("/version"));
        }

        [Theory]
        [InlineData("/help")]
        [InlineData("/?")]
        public void Help_PrintsTheUsage(string arg)
        {
            string output = Run(arg);
            Assert.Contains(Usage, output);
            Assert.DoesNotContain("Unknown option", output);
        }

        [Fact]
        public void UnknownOption_IsNamedBeforeTheUsage()
        {
            string output = Run("/bogus");
            // An unknown option is named on the first line, before the usage.
            Assert.StartsWith("Unknown option: /bogus\n", output);
            Assert.Contains(Usage, output);
        }

        [Fact]
        public void SystemInfo_PrintsThisHostAsXml()
        {
            var root = XDocument.Parse(Run("/systeminfo")).Root;
            Assert.Equal("SystemInformation", root.Name.LocalName);
            Assert.Equal(Environment.MachineName, root.Element("ComputerName").Value);
            Assert.True(ulong.Parse(root.Element("TotalPhysicalMemory").Value) > 0);
            Assert.True(ulong.Parse(root.Element("FreePhysicalMemory").Value) > 0);
            Assert.True(uint.Parse(root.Element("NumberOfLogicalProcessors").Value) > 0);
            Assert.NotEmpty(root.Element("Processors").Elements("Processor"));
            // A drive named "/" is expected, as on Linux.
            Assert.Contains(root.Element("LogicalDrives").Elements("LogicalDrive"), d => d.Element("Name").Value == "/");
            // Only Ethernet and wireless adapters are compared, by MAC address in sorted order, so
            // the report must list exactly those.
            var expectedMacs = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Ethernet || n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                .Select(n => n.GetPhysicalAddress().ToString()).OrderBy(m => m);
            var macs = root.Element("Adapters").Elements("NetworkAdapter").Select(a => a.Element("MACAddress").Value).OrderBy(m => m);
            Assert.Equal(expectedMacs, macs);
            Assert.Equal("true", root.Element("IsLocalHost").Value);
        }
    }
}
