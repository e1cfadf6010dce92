/*
 * Checks host-name and address helpers, Windows release detection from version fields, CC id
 * parsing, the XML round trip of a session operation, service URL building, default settings and
 * directory creation. Each test calls a helper or builds one object from fixed inputs and compares
 * the result with literal values, so the tests share no state. Only the directory test touches the
 * disk, under a fresh temp folder it deletes afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using Lorsalia.CloudConnect.RemoteAgentNRA;
using Lorsalia.CloudConnect.Utilities;
using Lorsalia.MegaConnect.Runtime.XapApi;
using Lorsalia.Utilities.Generic;
using Xunit;

namespace RemoteAgentServiceNRA.Tests
{
    /// <summary>Host facts. Only loopback names and IP literals, so no name is looked up on the network.</summary>
    public class HostFactsTests
    {
        /// <summary>
        /// Any address in 127.x.x.x counts as local, and the name matches whatever its letter case,
        /// while the IPv6 address ::2 does not.
        /// </summary>
        [Theory]
        [InlineData("127.10.20.30", true)]
        [InlineData("LocalHost", true)]
        [InlineData("::2", false)]
        public void IsLocalHost_LoopbackAndLocalNamesOnly(string host, bool local)
        {
            Assert.Equal(local, NetworkUtilities2.IsLocalHost(host));
        }

        [Fact]
        public void IsLocalHost_KnowsThisMachinesName()
        {
            // The machine's own name still matches after being upper-cased.
            Assert.True(NetworkUtilities2.IsLocalHost(Dns.GetHostName().ToUpperInvariant(), false));
        }

        [Theory]
        [InlineData("::2", "0:0::2", true)]
        [InlineData("::2", "::3", false)]
        [InlineData("localhost", "127.0.0.1", true)]
        [InlineData(null, "::2", false)]
        [InlineData(null, null, true)]
        public void IsSameHost_ComparesTheAddressesOfBothNames(string a, string b, bool same)
        {
            Assert.Equal(same, NetworkUtilities2.IsSameHost(a, b));
        }

        [Theory]
        [InlineData(5, 0, 1, false, "2000", "0000")]
        [InlineData(5, 1, 1, false, "XP", "0000")]
        [InlineData(5, 2, 1, true, "XP", "0000")]
        [InlineData(5, 2, 1, false, "2003", "0000")]
        [InlineData(5, 2, 3, true, "2003", "0000")]
        [InlineData(6, 0, 1, true, "Vista", "1000")]
        [InlineData(6, 1, 2, true, "2008R2", "1100")]
        [InlineData(6, 2, 1, true, "8", "1110")]
        [InlineData(6, 3, 3, true, "2012R2", "1111")]
        [InlineData(10, 0, 1, true, "10", "1111")]
        [InlineData(10, 0, 3, true, "2016Or2019", "1111")]
        public void WindowsRelease_IsExactlyOneNameAndItsOrUpChecks(uint major, uint minor, uint productType, bool is64, string release, string orUp)
        {
            // Build stays fixed at 1000, so only Major, Minor, ProductType and Is64bit vary
            // between rows.
            var v = new OperatingSystemVersion { Major = major, Minor = minor, Build = 1000, ProductType = productType, Is64bit = is64 };
            // Exactly one of these must be true per row: 5.2 with ProductType 1 is XP when 64-bit
            // and 2003 when not, 5.2 with ProductType 3 is 2003 even when 64-bit, and 6.x and 10.0
            // give a different name for ProductType 1 than for 2 or 3.
            var releases = new (string, bool)[]
            {
                ("2000", v.IsWindows2000()), ("XP", v.IsWindowsXP()), ("2003", v.IsWindows2003()), ("Vista", v.IsWindowsVista()),
                ("2008", v.IsWindows2008()), ("7", v.IsWindows7()), ("2008R2", v.IsWindows2008R2()), ("8", v.IsWindows8()),
                ("2012", v.IsWindows2012()), ("81", v.IsWindows81()), ("2012R2", v.IsWindows2012R2()), ("10", v.IsWindows10()),
                ("2016Or2019", v.IsWindows2016Or2019()),
            };
            Assert.Equal(new[] { release }, releases.Where(r => r.Item2).Select(r => r.Item1));
            // The or-up flags form a bit string in the order 2008, 7, 8, 8.1; for example 6.1
            // gives 1100, at least 2008 and 7 but below 8.
            var flags = new[] { v.IsWindows2008orUP(), v.IsWindows7orUP(), v.IsWindows8orUP(), v.IsWindows81orUP() };
            Assert.Equal(orUp, string.Concat(flags.Select(f => f ? '1' : '0')));
            // The test expects to run on Linux.
            Assert.True(OperatingSystemVersionExtensions.IsLinux() && !OperatingSystemVersionExtensions.IsWindows());
        }

        /// <summary>
        /// Hex 80E8 is 33000, the one current id in these rows; 80E7 (32999) is below it and FFFF
        /// (65535) is also not current. A non-hex digit makes the parse return null.
        /// </summary>
        [Theory]
        [InlineData("CC#80E8", 33000, true)]
        [InlineData("CC#80e7", 32999, false)]
        [InlineData("CC#FFFF", 65535, false)]
        [InlineData("CC#12G", null, false)]
        public void CcId_ParsesHexAfterThePrefixAndChecksTheCurrentRange(string name, int? id, bool current)
        {
            Assert.Equal(id, RemoteHostProcessingUnitConstants.ParseCcId(name));
            if (id != null)
                Assert.Equal(current, RemoteHostProcessingUnitConstants.IsCcIdCurrentServerVersion(id.Value));
        }

        [Fact]
        public void RemoteSessionOperationInfo_RoundTripsThroughItsXml()
        {
            var sent = new RemoteSessionOperationInfo
            {
                OperationType = RemoteSessionOperationType.SendMessage | RemoteSessionOperationType.SessionLogOff,
                RdpSessionId = 7,
                SendMessageInfo = new SendMessageInfo { Title = "Notice", Message = "Bye <now> & later", TimeoutSeconds = 30 },
            };
            // The object is written to XML text and read back; the message holds < and &, so
            // escaping is exercised, and both combined flags must survive.
            var back = new RemoteSessionOperationInfo(XElement.Parse(sent.ToRequestObjectString()));
            Assert.Equal((sent.OperationType, 7), (back.OperationType, back.RdpSessionId));
            Assert.Equal(("Notice", "Bye <now> & later", 30), (back.SendMessageInfo.Title, back.SendMessageInfo.Message, back.SendMessageInfo.TimeoutSeconds));

            var plain = new RemoteSessionOperationInfo { OperationType = RemoteSessionOperationType.SessionDisconnect, RdpSessionId = 2 };
            var xml = XElement.Parse(plain.ToRequestObjectString());
            // Without SendMessageInfo no element is written, and reading such XML leaves the
            // property null.
            Assert.Null(xml.Element("SendMessageInfo"));
            Assert.Null(new RemoteSessionOperationInfo(xml).SendMessageInfo);
        }

        /// <summary>
        /// Each URL is the address with one slash, /LorsaliaRAWS/, the kind, the name and
        /// requestVersion=1, then the pairs that are not empty; values are percent-encoded, e.g. "a
        /// b&amp;c" becomes a%20b%26c.
        /// </summary>
        [Theory]
        [InlineData("http://127.0.0.1:8090", "action", "RegisterRemoteHostWs", "", "", "",
            "http://127.0.0.1:8090/LorsaliaRAWS/action/RegisterRemoteHostWs?requestVersion=1")]
        [InlineData("http://127.0.0.1:8090/", "data", "GetConfiguration", "remoteHostId", "a b&c", "",
            "http://127.0.0.1:8090/LorsaliaRAWS/data/GetConfiguration?requestVersion=1&remoteHostId=a%20b%26c")]
        [InlineData("http://127.0.0.1:8090", "data", "Get", "p1", "v1", "v/2",
            "http://127.0.0.1:8090/LorsaliaRAWS/data/Get?requestVersion=1&p1=v1&p2=v%2F2")]
        [InlineData("http://127.0.0.1:8090", "action", "Get", "", "", "v2",
            "http://127.0.0.1:8090/LorsaliaRAWS/action/Get?requestVersion=1&p2=v2")]
        public void WebHelper_BuildsTheServiceUrls(string address, string kind, string name, string p1, string v1, string v2, string expected)
        {
            // The second parameter gets a name only when the row gives it a value.
            string p2 = v2 == "" ? "" : "p2";
            string url = kind == "action" ? WebHelper.MakeAdminActionUrl(address, name, p1, v1, p2, v2) : WebHelper.MakeAdminDataUrl(address, name, p1, v1, p2, v2);
            Assert.Equal(expected, url);
        }

        [Fact]
        public void DefaultSettings_LinuxLogDirAndVersionCheck()
        {
            Assert.Equal("/var/log/lorsalia", CloudConnectDefaultSettings.CLOUD_CONNECT_LOG_DIR);
            // Database versions are built from the current build version: matching major and minor
            // is enough whatever follows (99.1 here), while a higher minor or major is rejected.
            var v = new Version(CloudConnectDefaultSettings.CurrentBuildVersion);
            Assert.True(CloudConnectDefaultSettings.DatabaseVersionIsCorrect($"{v.Major}.{v.Minor}.99.1"));
            Assert.False(CloudConnectDefaultSettings.DatabaseVersionIsCorrect($"{v.Major}.{v.Minor + 1}.0"));
            Assert.False(CloudConnectDefaultSettings.DatabaseVersionIsCorrect($"{v.Major + 1}.{v.Minor}.0"));
        }

        [Fact]
        public void EnsureDirectory_CreatesOrKeepsOrEmptiesTheFolder()
        {
            // A GUID-named root keeps runs apart, and deleting it in finally removes both nested
            // levels even when an assertion fails.
            string root = Path.Combine(Path.GetTempPath(), "libtests-" + Guid.NewGuid().ToString("N"));
            string dir = Path.Combine(root, "a", "b");
            try
            {
                // The missing nested path a/b is created in one call and returned unchanged.
                Assert.Equal(dir, DirectoryUtils.EnsureDirectory(dir));
                File.WriteAllText(Path.Combine(dir, "f.txt"), "x");
                // Without the second argument an existing folder keeps its files.
                DirectoryUtils.EnsureDirectory(dir);
                Assert.True(File.Exists(Path.Combine(dir, "f.txt")));
                // With true the folder's contents are removed but the folder itself remains.
                Assert.Equal(dir, DirectoryUtils.EnsureDirectory(dir, true));
                Assert.True(Directory.Exists(dir));
                Assert.Empty(Directory.GetFileSystemEntries(dir));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
