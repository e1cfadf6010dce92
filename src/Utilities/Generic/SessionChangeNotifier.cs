using System;
using System.Threading;

namespace Lorsalia.Utilities.Generic
{
    /// <summary>
    /// Links the Linux monitor thread (MonitorRdpLinux.ThreadMain) to its TerminalServerInfoLinux:
    /// it reports when the pipe is open, carries the request to end the loop, and turns each parsed
    /// xrdp line into cache updates and a SessionChanged event. All calls but TriggerEndEvent come
    /// from the monitor thread.
    /// </summary>
    public class SessionChangeNotifier
    {
        private readonly TerminalServerInfoLinux m_Owner;
        private readonly ManualResetEvent m_ThreadStarted;
        private readonly ManualResetEvent m_EndEvent = new ManualResetEvent(false);

        /// <summary>
        /// A failure to register, which StartNotifier rethrows once the start event is set.
        /// </summary>
        internal Exception m_RegistrationException;

        public SessionChangeNotifier(TerminalServerInfoLinux owner, ManualResetEvent threadStarted)
        {
            m_Owner = owner;
            m_ThreadStarted = threadStarted;
        }

        public void SetRegistered()
        {
            m_ThreadStarted.Set();
        }

        public void TriggerEndEvent()
        {
            m_EndEvent.Set();
        }

        public bool IsTriggered()
        {
            return m_EndEvent.WaitOne(0);
        }

        /// <summary>
        /// The pid of the xrdp line is the session id. A connect stores the session (and raises its
        /// counter), a disconnect or log-off updates it; the owner then filters and raises the event,
        /// and a log-off finally drops the session details.
        /// </summary>
        public void OnNotify(SessionChangeEvents ev, string userName, int pid, int clientBuild)
        {
            if (ev == SessionChangeEvents.WTS_CONSOLE_CONNECT)
            {
                m_Owner.StoreSession(userName, pid, clientBuild, ev);
            }
            else
            {
                m_Owner.UpdateSession(pid, ev);
            }

            m_Owner.OnNotify(ev, pid);

            if (ev == SessionChangeEvents.WTS_SESSION_LOGOFF)
            {
                m_Owner.RemoveSession(pid);
            }
        }
    }
}
