using System.Xml.Linq;
using Lorsalia.CloudConnect.Utilities;
using Lorsalia.Utilities.Generic;

namespace Lorsalia.RemoteAgent
{
    public static class CcAgentUtilsWithNRA
    {
        /// <summary>
        /// Asks the client of an RDP session over the Lorsalia virtual channel for its CC id: the reply's
        /// CcId element under the root. Returns false, leaving ccId unchanged, when there is no reply or
        /// it holds no number.
        /// </summary>
        public static bool ReadCcidFromVirtualChannel(int rdpSessionId, ITerminalServerInfo tsInfo, bool debugMode,
            string user, ref int ccId)
        {
            XDocument reply = TsUtils.GetDataFromLorsaliaRdpChannel(rdpSessionId, tsInfo, debugMode,
                CloudConnectDefaultSettings.CurrentBuildVersion);
            XElement ccIdElement = reply?.Root?.Element("CcId");
            int value;
            if (ccIdElement == null || !int.TryParse(ccIdElement.Value.Trim(), out value))
            {
                DebuggingNoTranslate.OutputDebugString(debugMode, "No CC id on the virtual channel of session {0} ({1})", rdpSessionId, user);
                return false;
            }
            DebuggingNoTranslate.OutputDebugString(debugMode, "CC id {0} on the virtual channel of session {1} ({2})", value, rdpSessionId, user);
            ccId = value;
            return true;
        }
    }
}
