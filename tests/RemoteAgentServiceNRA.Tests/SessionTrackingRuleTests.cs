/*
 * Drives the Linux session cache through SessionChangeNotifier.OnNotify and records each
 * SessionChanged event as "event id" text. The tests check which events reach listeners: a session
 * is added on connect and removed on logoff, a second connect of a known session is held back
 * until a remote disconnect, and events for unknown sessions are dropped.
 */
using System.Collections.Generic;
using System.Threading;
using Lorsalia.Utilities.Generic;
using Xunit;

namespace RemoteAgentServiceNRA.Tests
{
    /// <summary>
    /// The Linux session caches and counters, fed as MonitorRdpLinux feeds them from xrdp's lines.
    /// </summary>
    public class SessionTrackingRuleTests
    {
        private readonly TerminalServerInfoLinux m_Sessions = new TerminalServerInfoLinux();
        private readonly SessionChangeNotifier m_Notifier;
        private readonly List<string> m_Raised = new List<string>();

        /// <summary>
        /// xUnit builds a new instance per test, so each test starts with an empty cache and list.
        /// </summary>
        public SessionTrackingRuleTests()
        {
            // The event handed to the notifier starts unset.
            m_Notifier = new SessionChangeNotifier(m_Sessions, new ManualResetEvent(false));
            m_Sessions.SessionChanged += (server, ev, sessionId) => m_Raised.Add($"{ev} {sessionId}");
        }

        [Fact]
        public void StartDisconnectReconnectAndTerminateOfOneSession()
        {
            // The last argument is stored as the session's ClientBuild.
            m_Notifier.OnNotify(SessionChangeEvents.WTS_CONSOLE_CONNECT, "alice", 42, 33123);
            Assert.True(m_Sessions.TryGetSession(42, out var session));
            Assert.Equal("alice", session.User);
            Assert.Equal(33123, session.ClientBuild);

            m_Notifier.OnNotify(SessionChangeEvents.WTS_REMOTE_DISCONNECT, "alice", 42, 33123);
            m_Notifier.OnNotify(SessionChangeEvents.WTS_CONSOLE_CONNECT, "alice", 42, 33123);
            // Logoff both raises its event and removes the session from the cache.
            m_Notifier.OnNotify(SessionChangeEvents.WTS_SESSION_LOGOFF, "alice", 42, 33123);

            Assert.Equal(new[] { "WTS_CONSOLE_CONNECT 42", "WTS_REMOTE_DISCONNECT 42", "WTS_CONSOLE_CONNECT 42", "WTS_SESSION_LOGOFF 42" }, m_Raised);
            Assert.False(m_Sessions.TryGetSession(42, out _));
        }

        [Fact]
        public void ASecondConnectionIsHiddenUntilARemoteDisconnectLowersTheCounter()
        {
            m_Notifier.OnNotify(SessionChangeEvents.WTS_CONSOLE_CONNECT, "bob", 7, 1);
            m_Notifier.OnNotify(SessionChangeEvents.WTS_CONSOLE_CONNECT, "bob", 7, 1);
            Assert.Equal(new[] { "WTS_CONSOLE_CONNECT 7" }, m_Raised);

            // The disconnect of one connection is passed on, and the one that remains is connected again.
            m_Notifier.OnNotify(SessionChangeEvents.WTS_REMOTE_DISCONNECT, "bob", 7, 1);
            Assert.Equal(new[] { "WTS_CONSOLE_CONNECT 7", "WTS_REMOTE_DISCONNECT 7", "WTS_CONSOLE_CONNECT 7" }, m_Raised);
        }

        [Fact]
        public void EventsOfAnUnknownSessionRaiseNothing()
        {
            // Neither event creates an entry for a session that was never connected.
            m_Notifier.OnNotify(SessionChangeEvents.WTS_REMOTE_DISCONNECT, "carol", 99, 1);
            m_Notifier.OnNotify(SessionChangeEvents.WTS_SESSION_LOGOFF, "carol", 99, 1);

            Assert.Empty(m_Raised);
            Assert.False(m_Sessions.TryGetSession(99, out _));
        }
    }
}
