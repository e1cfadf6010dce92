/*
 * Exercises CCagentNRA and ConfigurationCapabilities directly, with no server involved. The tests
 * cover command-line parsing, the /configonly path that writes the server list into the agent's
 * ini file, and per-area debug levels read from that file. They also cover the check that decides
 * when system information is worth sending again. Tests that touch the ini file or the shared
 * critical log undo their changes in finally blocks, because later tests read the same files and
 * static state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Lorsalia.CloudConnect.Utilities;
using Lorsalia.MegaConnect.RemoteAgentServiceNRA;
using Lorsalia.Utilities.Generic;
using RemoteAgentCoreNRA;
using Xunit;

namespace RemoteAgentServiceNRA.Tests
{
    public class AgentRuleTests
    {
        /// <summary>
        /// A refused command line must also leave ConfigOnly false, even when /configonly is among
        /// the arguments.
        /// </summary>
        [Theory]
        [InlineData("/run", "/bogus")]
        [InlineData("/run", "/configonly")]
        [InlineData("/?")]
        public void CommandLinesThatTheAgentRefuses(params string[] args)
        {
            using (var agent = new CCagentNRA())
            {
                Assert.False(agent.ParseCommandLine(args));
                Assert.False(agent.ConfigOnly);
            }
        }

        [Fact]
        public void ConfigOnlyStoresTheServerInTheIniFile()
        {
            // The ini file sits beside the test binaries, so deleting it afterwards keeps the
            // stored server out of other tests.
            var iniFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lorsalia-connect-remote-agent.ini");
            try
            {
                using (var agent = new CCagentNRA())
                {
                    // Both servers go in one /server: argument, separated by a semicolon, and are
                    // stored as that single string.
                    Assert.True(agent.ParseCommandLine(new[] { "/run", "/server:http://127.0.0.1:1;http://127.0.0.1:2", "/configonly" }));
                    Assert.True(agent.ConfigOnly);
                }
                // This is read after the agent is disposed, so the value must already be in the
                // file.
                Assert.Equal("http://127.0.0.1:1;http://127.0.0.1:2", ConfigurationCapabilities.GetConfigValueString("General", "Server"));
            }
            finally
            {
                File.Delete(iniFile);
            }
        }

        [Fact]
        public void DebugLoggingSetsTheLevelOfEachListedAreaAndSkipsABadEntry()
        {
            var iniFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lorsalia-connect-remote-agent.ini");
            // XRDPDebug carries a non-numeric level and is the bad entry; TerminalServerDebug is
            // listed twice.
            File.WriteAllText(iniFile, "[Debug]\nLogging = XRDPDebug:x TerminalServerDebug:1 TerminalServerDebug:3\n");
            // Clears the cached settings so that the next LogMessage reads this ini file.
            ResetLoggingSetting();
            try
            {
                // A fresh id is used because the critical log is shared and keeps lines from
                // earlier runs.
                string id = Guid.NewGuid().ToString("N");
                ConfigurationCapabilities.LogMessage(ConfigurationCapabilities.TerminalServerDebug, ConfigurationCapabilities.LogLevels.Verbose, "verbose " + id);
                ConfigurationCapabilities.LogMessage(ConfigurationCapabilities.TerminalServerDebug, ConfigurationCapabilities.LogLevels.Info, "info " + id);
                ConfigurationCapabilities.LogMessage(ConfigurationCapabilities.XRDPDebug, ConfigurationCapabilities.LogLevels.Error, "xrdp " + id);
                string log = File.ReadAllText(Path.Combine(CloudConnectDefaultSettings.CLOUD_CONNECT_LOG_DIR, CriticalMessageLog.LogFileName));
                Assert.Contains("Logging level set at:XRDPDebug:x TerminalServerDebug:1 TerminalServerDebug:3", log);
                Assert.DoesNotContain("verbose " + id, log);
                Assert.Contains("info " + id, log);
                Assert.DoesNotContain("xrdp " + id, log);
            }
            finally
            {
                File.Delete(iniFile);
                ResetLoggingSetting();
            }
        }

        /// <summary>
        /// Uses reflection to set the private static loggingInitialized back to false and to empty
        /// loggingPriorities; if either field is renamed, GetField returns null and the call
        /// throws.
        /// </summary>
        private static void ResetLoggingSetting()
        {
            var type = typeof(ConfigurationCapabilities);
            type.GetField("loggingInitialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            ((Dictionary<string, int>)type.GetField("loggingPriorities", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        }

        [Fact]
        public void SystemInformationIsSentAgainOnlyWhenItChangesEnough()
        {
            var sys = new SystemInformationLinuxEx(new SystemInformation { IdlePercent = 50, FreePhysicalMemory = 1000, NumberRemoteSessions = 1 });
            using (var agent = new CCagentNRA())
            {
                // Nothing has been sent yet, so the first check reports a change.
                Assert.True(agent.SystemInfoChanged(sys));
                sys.IdlePercent = 54;
                // An idle figure moving from 50 to 54 is too small a change.
                Assert.False(agent.SystemInfoChanged(sys));
                sys.IdlePercent = 90;
                Assert.True(agent.SystemInfoChanged(sys));
                sys.NumberRemoteSessions = 2;
                // A change in the session count is reported even though it is only by one.
                Assert.True(agent.SystemInfoChanged(sys));
                sys.SessionBrokerDrainMode = DrainModes.NoNewLogons;
                Assert.True(agent.SystemInfoChanged(sys));
                // The same values a second time give false, so the agent keeps what it last
                // reported.
                Assert.False(agent.SystemInfoChanged(sys));
            }
        }
    }
}
