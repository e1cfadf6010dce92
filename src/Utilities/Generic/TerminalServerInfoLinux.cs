/*
 * Keeps Linux remote desktop session state in memory and turns monitor events into SessionChanged
 * notifications. StartNotifier creates a SessionChangeNotifier and runs MonitorRdpLinux.ThreadMain
 * on a background thread, waiting until registration has either finished or failed. The internal
 * StoreSession, UpdateSession, RemoveSession and OnNotify methods maintain two caches keyed by
 * session id. One holds the session details that GetSession and TryGetSession read. The other
 * holds a per-user counter of how many times that id was stored. OnNotify filters and forwards
 * events, and SessionStealingManagement then lowers the counter on remote disconnects. Session
 * counts come from the number of running X11rdp processes.
 */
using Lorsalia.CloudConnect.RemoteAgentNRA;
using Lorsalia.Utilities.Generic;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Threading;
using static Lorsalia.MegaConnect.RemoteAgentServiceNRA.ConfigurationCapabilities;

namespace Lorsalia.Utilities.Generic
{
    public class TerminalServerInfoLinux : ITerminalServerInfo, IDisposable
    {

        //
        // Fields
        //

        protected string m_ServerName;

        /// <summary>
        /// Runs the monitor loop. Neither this field nor m_Notifier is ever reset, so StartNotifier
        /// can start a notifier only once per instance.
        /// </summary>
        protected Thread m_NotifierThread;

        /// <summary>
        /// Shared with the notifier thread. StartNotifier reads its registration exception after
        /// the start event is set, and StopNotifier signals it to end the loop.
        /// </summary>
        protected SessionChangeNotifier m_Notifier;

        //
        // Properties
        //

        public string Server
        {
            get
            {
                return m_ServerName;
            }
        }

        public event SessionChangedDelegate SessionChanged;

        #region Not implemented functions

        public WTS_CONNECTSTATE_CLASS GetSessionStatus(int sessionId)
        {
            throw new NotImplementedException();
        }

        public bool ResetSession(int sessionId, bool wait, bool throwIfError = true)
        {
            throw new NotImplementedException();
        }

        public bool SendMessage(int sessionId, string title, string message,
            int timeout, bool wait, bool throwIfError = true)
        {
            throw new NotImplementedException();
        }

        public bool LogoffSession(int sessionId, bool wait, bool throwIfError = true)
        {
            throw new NotImplementedException();
        }

        public bool DisconnectSession(int sessionId, bool wait, bool throwIfError = true)
        {
            throw new NotImplementedException();
        }
        #endregion



        //
        // Session change notifier
        //

        public void StartNotifier()
        {
            // The event lets the new thread report that registration is over, whether it succeeded
            // or failed, before StartNotifier returns. The using block disposes the event once the
            // wait has finished.
            using (ManualResetEvent threadStarted = new ManualResetEvent(false))
            {
                DebuggingNoTranslate.AlwaysAssert(m_Notifier == null);
                m_Notifier = new SessionChangeNotifier(this, threadStarted);

                //
                // Start the notifier thread
                //
                if (m_NotifierThread != null)
                {
                    throw new ApplicationException("Notifier Thread starting a second time");
                }
                // Any exception that escapes the monitor loop is logged and stops the whole agent
                // service.
                m_NotifierThread = new Thread(delegate ()
                {
                    try
                    {
                        MonitorRdpLinux.ThreadMain(m_Notifier);
                    }
                    catch (Exception err)
                    {
                        CriticalMessageLog.ProcessLogRegistered("Error on notifier thread: {0}", err);
                        LorsaliaCloudConnectRemoteAgentServiceNRA.StopNow();
                    }
                });

                m_NotifierThread.Name = "m_NotifierThread";
                // As a background thread, it does not keep the process alive at shutdown.
                m_NotifierThread.IsBackground = true;
                m_NotifierThread.Start();

                // Wait for the creation or failure of the event window
                if (!threadStarted.WaitOne(10000))
                {
                    Debugging.AlwaysAssert(UtilityError.DidNotGetCreationEventInTime, false);
                }
                // A failure that the notifier recorded during registration is rethrown to the
                // caller, but only after the notifier has been signalled to stop.
                if (m_Notifier.m_RegistrationException != null)
                {
                    CriticalMessageLog.ProcessLogRegistered("got error in registration {0}", m_Notifier.m_RegistrationException.Message);
                    Exception e = m_Notifier.m_RegistrationException;
                    StopNotifier();
                    throw e;
                }
            }
        }



        public void StopNotifier()
        {
            // Signals the end event only while the thread is still running. Both fields keep their
            // values afterwards.
            if ((m_NotifierThread != null) && (m_NotifierThread.IsAlive))
            {
                //
                // Send the message to the monitor, and wait for thread to terminate
                //
                m_Notifier.TriggerEndEvent();
            }
        }

        /// <summary>
        /// Treats each running X11rdp process as one session. Returns 0 when none are running.
        /// </summary>
        public static int GetSessionCount()
        {
            Process[] processes = Process.GetProcessesByName("X11rdp");
            foreach (Process p in processes)
            {
                p.Dispose();
            }
            return processes.Length;
        }

        /// <summary>
        /// countConsoleSession has no effect here, so the result is the same X11rdp process count.
        /// </summary>
        public int GetSessionCount(bool countConsoleSession)
        {
            return GetSessionCount();
        }

        public Dictionary<int, RdpSessionInfo> GetSessions()
        {
            return new Dictionary<int, RdpSessionInfo>();
        }
 
        #region Store And manage User sessoins

        /// <summary>
        /// Per-user counters keyed by session id. StoreSession creates the entries, and RemoveSession
        /// drops them with the session details.
        /// </summary>
        Dictionary<int, SessionInfoPerUser> m_UsersCache = new Dictionary<int, SessionInfoPerUser>();
        /// <summary>
        /// Latest details per session id, which GetSession reads.
        /// </summary>
        Dictionary<int, NewSessionInfoCache> m_SessionsCache = new Dictionary<int, NewSessionInfoCache>();

        /// <summary>
        /// Overwrites any earlier details for sessionId and raises its counter by one. Example:
        /// storing session 7 twice with no remote disconnect in between leaves Counter 2. OnNotify
        /// and SessionStealingManagement then count that as a second connection to the same
        /// session.
        /// </summary>
        internal void StoreSession(string userString, int sessionId, int ccId, SessionChangeEvents ev)
        {
            var info = new NewSessionInfoCache();
            info.User = userString;
            info.Pid = sessionId;
            info.GridCCID = ccId;
            info.ConnectTime = DateTime.UtcNow;
            info.SessionChangeEvents = ev;
            m_SessionsCache[sessionId] = info;

            SessionInfoPerUser sessionInfoUser;
            if (m_UsersCache.TryGetValue(sessionId, out sessionInfoUser))
            {
                sessionInfoUser.SessionCounter++;
            }
            else
            {
                sessionInfoUser = new SessionInfoPerUser();
                sessionInfoUser.Pid = sessionId;
                sessionInfoUser.User = userString;
                sessionInfoUser.SessionCounter = 1;
            }
            // The write-back runs in both branches, so a new entry is added and an existing one
            // keeps its raised counter.
            m_UsersCache[sessionId] = sessionInfoUser;
            string str = string.Format("StoreSession SessionInfoUser: {0} Pid: {1} Counter: {2}", sessionInfoUser.User, sessionInfoUser.Pid, sessionInfoUser.SessionCounter);
            LogMessage(TerminalServerDebug, LogLevels.Always, str);
            str = string.Format("StoreSession parameters User:  {0} PID: {1} GridCCID: {2}  ConnectTime: {3}  SessionChangeEvents: {4}", info.User, info.Pid, info.GridCCID, info.ConnectTime, info.SessionChangeEvents);
            LogMessage(TerminalServerDebug, LogLevels.Always, str);
        }

        /// <summary>
        /// Drops the session details and its counter, so a later session with the same id starts
        /// afresh. Afterwards GetSession returns null for this id.
        /// </summary>
        internal void RemoveSession(int sessionId)
        {
            LogMessage(TerminalServerDebug, LogLevels.Always, $"RemoveSession for {sessionId}");
            m_SessionsCache.Remove(sessionId);
            m_UsersCache.Remove(sessionId);
        }


        /// <summary>
        /// Acts only on WTS_REMOTE_DISCONNECT, and each such event lowers the counter by one. If a
        /// connection remains, listeners get WTS_CONSOLE_CONNECT for the same session. Example: a
        /// counter of 2 becomes 1 and the event is raised. A counter of 1 becomes 0 with no event.
        /// A counter already at 0 is written to the critical log and left unchanged.
        /// </summary>
        internal void SessionStealingManagement(SessionChangeEvents ev, int sessionId)
        {
            if (ev != SessionChangeEvents.WTS_REMOTE_DISCONNECT)
            {
                LogMessage(TerminalServerDebug, LogLevels.Always, $"SessionStealingManagement  ev: {ev} ignore");
                return;
            }
            SessionInfoPerUser sessionInfoUser;
            if (m_UsersCache.TryGetValue(sessionId, out sessionInfoUser))
            {
                LogMessage(TerminalServerDebug, LogLevels.Always, string.Format("SessionStealingManagement User: {0} SessionCounter: {1} Event: {2} ", sessionInfoUser.User, sessionInfoUser.SessionCounter, ev));
                if (sessionInfoUser.SessionCounter >= 1)
                {
                    sessionInfoUser.SessionCounter--;
                    m_UsersCache[sessionId] = sessionInfoUser;
                    if (sessionInfoUser.SessionCounter >= 1)
                    {
                        if (SessionChanged != null)
                        {
                            SessionChanged(this, SessionChangeEvents.WTS_CONSOLE_CONNECT, sessionId);
                        }
                    }
                    if (sessionInfoUser.SessionCounter == 0 && ev == SessionChangeEvents.WTS_SESSION_LOGOFF)
                    {
                        LogMessage(TerminalServerDebug, LogLevels.Always, $"SessionStealingManagement Removing User: {sessionInfoUser.User} {sessionInfoUser.Pid} ");
                        m_UsersCache.Remove(sessionId);
                    }
                }
                else
                {
                    string msg = "+++ SessionStealingManagement Error SessionCounter should not have been zero but was: " + sessionInfoUser.SessionCounter + " Event: " + ev;
                    CriticalMessageLog.ProcessLog(Lorsalia.CloudConnect.Utilities.CloudConnectDefaultSettings.CLOUD_CONNECT_LOG_DIR, msg);
                }
            }
            else
            {
                LogMessage(TerminalServerDebug, LogLevels.Always, $"+++ SessionStealingManagement sessionId: {sessionId} not found");
            }
        }


        /// <summary>
        /// Records the latest event on the cached details. A session that was never stored, or was
        /// removed, is only logged.
        /// </summary>
        internal void UpdateSession(int sessionId, SessionChangeEvents ev)
        {
            LogMessage(TerminalServerDebug, LogLevels.Always, $"UpdateSession for {sessionId} Event: {ev}");

            SessionInfoPerUser sessionInfoUser;
            if (m_UsersCache.TryGetValue(sessionId, out sessionInfoUser))
            {
                LogMessage(TerminalServerDebug, LogLevels.Always, $"UpdateSession Value exists for user: {sessionInfoUser.User} Counter: {sessionInfoUser.SessionCounter} ID: {sessionInfoUser.Pid}");
            }

            NewSessionInfoCache info;
            if (m_SessionsCache.TryGetValue(sessionId, out info))
            {
                info.SessionChangeEvents = ev;
                LogMessage(TerminalServerDebug, LogLevels.Always, $"UpdateSession parameters: User: {info.User}  PID: {info.Pid} GridCCID: {info.GridCCID} ConnectTime: {info.ConnectTime} SessionChangeEvents: {info.SessionChangeEvents} sessionId: {sessionId}");
            }
            else
            {
                LogMessage(TerminalServerDebug, LogLevels.Always, $"UpdateSession parameters we got SessionID: {sessionId} Event: {ev}");
            }
        }


        /// <summary>
        /// Builds an RdpSessionInfo from the cached details, with the GridCCID value carried in
        /// ClientBuild. Returns null for an unknown or removed id.
        /// </summary>
        public RdpSessionInfo GetSession(int sessionId)
        {
            NewSessionInfoCache info;
            if (m_SessionsCache.TryGetValue(sessionId, out info))
            {
                RdpSessionInfo sessioninfo = new RdpSessionInfo(sessionId);
                sessioninfo.SessionId = sessionId;
                sessioninfo.User = info.User;
                sessioninfo.ClientBuild = info.GridCCID;
                sessioninfo.ConnectTime = info.ConnectTime;
                string str = "GetSession parameters: User: " + sessioninfo.User + " PID: "
                    + " ClientBuild: " + sessioninfo.ClientBuild + "  ConnectTime: "
                    + sessioninfo.ConnectTime + "  sessionId: " + sessioninfo.SessionId;
                LogMessage(TerminalServerDebug, LogLevels.Always, str);
                return sessioninfo;
            }
            else
            {
                LogMessage(TerminalServerDebug, LogLevels.Always, string.Format("GetSession SessionID: {0} not found", sessionId));
            }
            return null;
        }

        /// <summary>
        /// Traced with a counter of 2: WTS_CONSOLE_CONNECT is dropped. WTS_CONSOLE_DISCONNECT
        /// lowers the counter to 1 and is forwarded. Any other event is forwarded unchanged. With a
        /// counter of 1, every event is forwarded. Events for ids missing from m_UsersCache go to
        /// the critical log and raise nothing.
        /// </summary>
        internal void OnNotify(SessionChangeEvents ev, int sessionId)
        {
            LogMessage(TerminalServerDebug, LogLevels.Always, $"OnNotify changing session:  {sessionId}  Rdp Event: {ev}");

            SessionInfoPerUser sessionInfoUser;
            if (m_UsersCache.TryGetValue(sessionId, out sessionInfoUser))
            {
                LogMessage(TerminalServerDebug, LogLevels.Always, $"OnNotify Session Value exists for user: {sessionInfoUser.User} Counter: {sessionInfoUser.SessionCounter} Pid: {sessionInfoUser.Pid} event: {ev}");
                if (!(sessionInfoUser.SessionCounter > 1 && ev == SessionChangeEvents.WTS_CONSOLE_CONNECT))
                {
                    if (sessionInfoUser.SessionCounter > 1 && ev == SessionChangeEvents.WTS_CONSOLE_DISCONNECT)
                    {
                        sessionInfoUser.SessionCounter--;
                        m_UsersCache[sessionId] = sessionInfoUser;
                    }
                    if (SessionChanged != null)
                    {
                        LogMessage(TerminalServerDebug, LogLevels.Always, "OnNotify Changing session");
                        SessionChanged(this, ev, sessionId);
                    }
                }
            }
            else
            {
                CriticalMessageLog.ProcessLog(Lorsalia.CloudConnect.Utilities.CloudConnectDefaultSettings.CLOUD_CONNECT_LOG_DIR, $"OnNotify Unprocessed Message: {ev}");
            }
            // Runs for every event, known id or not, so remote disconnects always reach the
            // counter logic.
            SessionStealingManagement(ev, sessionId);
        }

        /// <summary>
        /// True exactly when GetSession found cached details for the id.
        /// </summary>
        public bool TryGetSession(int sessionId, out RdpSessionInfo sessionInfo)
        {
            sessionInfo = GetSession(sessionId);
            LogMessage(TerminalServerDebug, LogLevels.Always, string.Format("TryGetSession: SessionID {0}", sessionId));

            return sessionInfo != null;
        }
        #endregion

        //
        // IDisposable
        //

        protected bool m_Disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// An explicit Dispose stops the notifier and ignores any failure while doing so. The
        /// finalizer path only marks the instance disposed.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!m_Disposed)
            {
                if (disposing)
                {
                    try
                    {
                        StopNotifier();
                    }
                    catch (Exception)
                    {
                        // Ignore
                    }
                }
                m_Disposed = true;
            }
        }

        ~TerminalServerInfoLinux()
        {
            Dispose(false);
        }
    }
}
