using System;
using System.IO;
using Lorsalia.MegaConnect.RemoteAgentServiceNRA;
using Lorsalia.Utilities.Generic;
using RemoteAgentCoreNRA;
using Xunit;

namespace RemoteAgentServiceNRA.Tests
{
    public class AgentRuleTests
    {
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
            var iniFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lorsalia-connect-remote-agent.ini");
            try
            {
                using (var agent = new CCagentNRA())
                {
                    Assert.True(agent.ParseCommandLine(new[] { "/run", "/server:http://127.0.0.1:1;http://127.0.0.1:2", "/configonly" }));
                    Assert.True(agent.ConfigOnly);
                }
                Assert.Equal("http://127.0.0.1:1;http://127.0.0.1:2", ConfigurationCapabilities.GetConfigValueString("General", "Server"));
            }
            finally
            {
                File.Delete(iniFile);
            }
        }

        [Fact]
        public void SystemInformationIsSentAgainOnlyWhenItChangesEnough()
        {
            var sys = new SystemInformationLinuxEx(new SystemInformation { IdlePercent = 50, FreePhysicalMemory = 1000, NumberRemoteSessions = 1 });
            using (var agent = new CCagentNRA())
            {
                Assert.True(agent.SystemInfoChanged(sys));
                sys.IdlePercent = 54;
                Assert.False(agent.SystemInfoChanged(sys));
                sys.IdlePercent = 90;
                Assert.True(agent.SystemInfoChanged(sys));
                sys.NumberRemoteSessions = 2;
                Assert.True(agent.SystemInfoChanged(sys));
                sys.SessionBrokerDrainMode = DrainModes.NoNewLogons;
                Assert.True(agent.SystemInfoChanged(sys));
                Assert.False(agent.SystemInfoChanged(sys));
            }
        }
    }
}
