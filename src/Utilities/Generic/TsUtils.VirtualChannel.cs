/*
 * Runs one XML request and reply over a session's virtual channel with the channel functions of
 * TerminalServerInfoWindows, opening and closing the channel on each call. A lock object per
 * session, kept in s_Locks, makes exchanges in the same session wait for each other so their
 * replies cannot mix.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Lorsalia.Utilities.Generic
{
    public static partial class TsUtils
    {
        /// <summary>
        /// Timeout for each read; a read that reports failure or zero bytes ends the wait for a
        /// reply.
        /// </summary>
        private const uint VIRTUAL_CHANNEL_READ_TIMEOUT_MS = 5000;

        /// <summary>
        /// Sends the request as UTF-8 XML over the session's static virtual channel and reads until the
        /// received text forms an XML document. Returns null when the channel cannot be opened or
        /// written, or when no complete reply arrives in time. Calls for the same session take turns.
        /// </summary>
        private static XDocument VirtualChannelSendXmlAndGetReply(string virtualChannelName, int rdpSessionId,
            ITerminalServerInfo tsInfo, bool verbose, XDocument request)
        {
            object sessionLock;
            // Only the lookup of the session's lock is under the shared lock, so exchanges in
            // different sessions can run at the same time.
            lock (s_Locks)
            {
                if (!s_Locks.TryGetValue(rdpSessionId, out sessionLock))
                {
                    sessionLock = new object();
                    s_Locks[rdpSessionId] = sessionLock;
                }
            }

            lock (sessionLock)
            {
                // The cast throws when tsInfo is not the Windows implementation, which the factory
                // gives on Linux.
                IntPtr channel = ((TerminalServerInfoWindows)tsInfo).WTSVirtualChannelOpen(rdpSessionId, virtualChannelName);
                if (channel == IntPtr.Zero)
                {
                    VerboseDebugLog(verbose, "could not open channel {0} in session {1}", virtualChannelName, rdpSessionId);
                    return null;
                }
                try
                {
                    // DisableFormatting sends the XML without indentation whitespace.
                    byte[] data = Encoding.UTF8.GetBytes(request.ToString(SaveOptions.DisableFormatting));
                    int written = 0;
                    if (!TerminalServerInfoWindows.WTSVirtualChannelWrite(channel, data, data.Length, ref written))
                    {
                        VerboseDebugLog(verbose, "could not write to channel {0} in session {1}", virtualChannelName, rdpSessionId);
                        return null;
                    }

                    var received = new MemoryStream();
                    byte[] buffer = new byte[64 * 1024];
                    int read = 0;
                    while (TerminalServerInfoWindows.WTSVirtualChannelRead(channel, VIRTUAL_CHANNEL_READ_TIMEOUT_MS, buffer, buffer.Length, ref read) && read > 0)
                    {
                        received.Write(buffer, 0, read);
                        // The whole buffer is decoded again after each chunk, so a character split
                        // between two chunks is read once both parts have arrived; trailing NUL
                        // bytes are dropped before parsing.
                        string text = Encoding.UTF8.GetString(received.ToArray()).TrimEnd('\0');
                        try
                        {
                            XDocument reply = XDocument.Parse(text);
                            VerboseDebugLog(verbose, "reply on channel {0} in session {1}: {2}", virtualChannelName, rdpSessionId, text);
                            return reply;
                        }
                        catch (XmlException)
                        {
                            // Not complete yet: read the next chunk.
                        }
                    }
                    VerboseDebugLog(verbose, "no reply on channel {0} in session {1}", virtualChannelName, rdpSessionId);
                    return null;
                }
                finally
                {
                    // Runs on every exit after a successful open, including the early null
                    // returns.
                    TerminalServerInfoWindows.WTSVirtualChannelClose(channel);
                }
            }
        }
    }
}
