/*
 * Follows xrdp session changes on Linux by reading text lines from a pipe and turning each line
 * into a session-change notification. ThreadMain opens the pipe, marks the notifier registered,
 * then reads chunks and passes the accumulated text to ProcessText. ProcessText splits off
 * complete lines and keeps any partial tail for the next read. Each line is matched by a regex,
 * mapped to a SessionChangeEvents value and passed to the notifier. The loop ends when the pipe
 * reaches end of file or the notifier reports it was triggered.
 */
using Lorsalia.MegaConnect.RemoteAgentServiceNRA;
using Lorsalia.Utilities.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Lorsalia.CloudConnect.RemoteAgentNRA
{
    internal class MonitorRdpLinux
    {
        /// <summary>
        /// Member names must match the words in the xrdp messages, because values are parsed from
        /// the text by name.
        /// </summary>
        enum RdpState
        {
            started,
            // Session has started, but the user has not yet connected.
            reconnected,
            // A user has reconnected to an already connected session.
            disconnected,
            // A user has disconnected from this session. The session continues to run in the background.
            terminated, // Session has terminated, user is no longer connected and is no longer running in the background.
        };

        private static FileStream SessionInfoPipeFileStream { get; set; }

        public static void ThreadMain(SessionChangeNotifier sessionChangeNotifier)
        {
            // Disposes any stream left from an earlier call before opening a new one.
            SessionInfoPipeFileStream?.Dispose();
            SessionInfoPipeFileStream = null;
            SessionInfoPipeFileStream = File.OpenRead("/tmp/.xrdp/session_info_pipe");
            // Registration is signaled only after the pipe opens; if File.OpenRead throws, the
            // notifier is never marked registered.
            sessionChangeNotifier.SetRegistered();

            string allText = string.Empty;
            byte[] buffer = new byte[1024];
            int count = SessionInfoPipeFileStream.Read(buffer, 0, buffer.Length);
            // Read returns 0 at end of file, which ends the loop. A 1024-byte read may stop
            // mid-line, and the remainder stays in allText.
            while (count > 0)
            {
                allText += Encoding.UTF8.GetString(buffer, 0, count);

                allText = ProcessText(sessionChangeNotifier, allText);
                // Checked after each chunk is processed, so every complete message in the chunk is
                // still delivered before the thread stops.
                if (sessionChangeNotifier.IsTriggered())
                {
                    break;
                }

                count = SessionInfoPipeFileStream.Read(buffer, 0, buffer.Length);
            }
        }

        private static string ProcessText(SessionChangeNotifier sessionChangeNotifier, string allText)
        {
            while (true)
            {
                // For example, "++ started ...\n++ term" yields one message, newline included, and
                // leaves "++ term" to be completed by the next read.
                int index = allText.IndexOf('\n');
                if (index == -1)
                {
                    break;
                }

                string message = allText.Substring(0, index + 1);
                allText = allText.Substring(index + 1);

                ParseSessionChangeMessage(sessionChangeNotifier, message);
            }

            return allText;
        }

        private static void ParseSessionChangeMessage(SessionChangeNotifier sessionChangeNotifier, string message)
        {
            ConfigurationCapabilities.LogMessage(ConfigurationCapabilities.XRDPDebug, ConfigurationCapabilities.LogLevels.Always, "XRDP Message: " + message);
            // ++ started session: UserName user, Pid 65830, ClientBuild 10138
            // ++ terminated session: UserName user, Pid 65784, ClientBuild 10138
            Match m = Regex.Match(message, "[+][+] (started|disconnected|reconnected|terminated) session: UserName (.*), Pid (\\d+), ClientBuild (\\d+)$", RegexOptions.Multiline);
            // The matched message still ends with its newline; with Multiline, $ matches just
            // before it. The greedy user-name group runs to the last ", Pid ". A pid or build
            // number too large for int makes int.Parse throw OverflowException.
            if (m.Success)
            {
                // The parse ignores case, and the regex only admits the four enum names, so this
                // parse always succeeds.
                RdpState rdpState = (RdpState)System.Enum.Parse(typeof(RdpState), m.Groups[1].Value, true);
                string userName = m.Groups[2].Value;
                int pid = int.Parse(m.Groups[3].Value);
                int clientBuild = int.Parse(m.Groups[4].Value);

                SessionChangeEvents evt = GetSessionChangeEvent(rdpState);
                sessionChangeNotifier.OnNotify(evt, userName, pid, clientBuild);
            }
            else
            {
                CriticalMessageLog.ProcessLog(Lorsalia.CloudConnect.Utilities.CloudConnectDefaultSettings.CLOUD_CONNECT_LOG_DIR, "Failed to parse '{0}'", message);
            }
        }

        private static SessionChangeEvents GetSessionChangeEvent(RdpState rdpState)
        {
            // Started and reconnected both map to WTS_CONSOLE_CONNECT, disconnected to
            // WTS_REMOTE_DISCONNECT and terminated to WTS_SESSION_LOGOFF.
            SessionChangeEvents evt = SessionChangeEvents.WTS_CONSOLE_CONNECT;
            if (rdpState == RdpState.started)
            {
                evt = SessionChangeEvents.WTS_CONSOLE_CONNECT;
            }
            else if (rdpState == RdpState.reconnected)
            {
                evt = SessionChangeEvents.WTS_CONSOLE_CONNECT;
            }
            else if (rdpState == RdpState.disconnected)
            {
                evt = SessionChangeEvents.WTS_REMOTE_DISCONNECT;
            }
            else if (rdpState == RdpState.terminated)
            {
                evt = SessionChangeEvents.WTS_SESSION_LOGOFF;
            }
            else
            {
                DebuggingNoTranslate.AlwaysAssert(false, $"Unexpected state in GetSessionChangeEvent {rdpState}");
            }

            ConfigurationCapabilities.LogMessage(ConfigurationCapabilities.XRDPDebug, ConfigurationCapabilities.LogLevels.Always, $"GetSessionChangeEvent: {evt}");
            return evt;
        }
    }
}
