using Lorsalia.Utilities.Generic;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Management;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Xml.Linq;

namespace Lorsalia.Utilities.Generic
{
    public static partial class TsUtils
    {
        static Dictionary<int, object> s_Locks = new Dictionary<int, object>();

        private static void VerboseDebugLog(bool isVerbose, string format, params object[] args)
        {
            DebuggingNoTranslate.OutputDebugString(isVerbose, "Terminal Services " + format, args);
        }

        static Lazy<string> s_OsVersionStringLazy = new Lazy<string>(() =>
            SystemInformationClassFactory.GetSystemInformation(null, null, null, null, SystemInfoItem.Default, SystemInfoItem.None, SystemInfoOption.None, refresh: true).OsVersionNumber(true).ToString());
        private static string s_OsVersionString => s_OsVersionStringLazy.Value;

        public static XDocument GetDataFromLorsaliaRdpChannel(
            int rdpSessionId,
            ITerminalServerInfo tsInfo,
            bool verbose,
            string version)
        {
            const string VIRTUAL_CHANNEL_NAME = "ERICOMZ";
            var doc = new XDocument(new XElement("RemoteAgent",
                                           new XElement("Version", version),
                                           new XElement("OSVersion", s_OsVersionString)));

            return VirtualChannelSendXmlAndGetReply(VIRTUAL_CHANNEL_NAME, rdpSessionId, tsInfo, verbose, doc);
        }

        public static XDocument GetDataFromAuthenticationChannel(
            int rdpSessionId,
            ITerminalServerInfo tsInfo,
            bool verbose,
            string version,
            string supportedLoginTypes)
        {
            const string VIRTUAL_CHANNEL_NAME = "ERICOMT";
            var doc = new XDocument(new XElement("AuthenticationRequest",
                                           new XElement("Originator", "AuthAgent"),
                                           new XElement("Version", version),
                                           new XElement("SupportedLoginTypes", supportedLoginTypes)
                                           ));

            return VirtualChannelSendXmlAndGetReply(VIRTUAL_CHANNEL_NAME, rdpSessionId, tsInfo, verbose, doc);
        }
    }
}
