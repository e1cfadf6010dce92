/*
 * A subclass supplies Compute and then calls StartThread. The thread calls Compute at once, and
 * again after each interval, until Dispose. A result is stored and flagged as changed only when
 * Compute returns true. An exception is logged, and the loop goes on. Value and TakeIfChanged read
 * under the lock the thread writes under, so a value and its flag are always seen together.
 */
using System;
using System.Threading;

namespace Lorsalia.Utilities.Generic
{
    /// <summary>
    /// A background thread that computes a value at a fixed interval, keeps the latest one
    /// and whether it changed since it was last taken.
    /// </summary>
    public abstract class BackgroundMonitor<T> : IDisposable
    {
        private readonly TimeSpan m_Interval;
        private readonly ApartmentState m_ApartmentState;
        private readonly string m_ThreadName;
        private readonly ManualResetEvent m_StopEvent = new ManualResetEvent(false);
        private readonly object m_Lock = new object();
        private Thread m_Thread;
        private T m_Value;
        private bool m_Changed;

        protected BackgroundMonitor(TimeSpan interval, ApartmentState apartmentState, string threadName)
        {
            m_Interval = interval;
            m_ApartmentState = apartmentState;
            m_ThreadName = threadName;
        }

        /// <summary>
        /// Returns true to publish newValue; oldValue is the last published value, default(T)
        /// before the first.
        /// </summary>
        protected abstract bool Compute(T oldValue, out T newValue);

        public T Value
        {
            get { lock (m_Lock) return m_Value; }
        }

        /// <summary>
        /// True once after each change, with the new value.
        /// </summary>
        public bool TakeIfChanged(out T value)
        {
            lock (m_Lock)
            {
                value = m_Value;
                bool changed = m_Changed;
                m_Changed = false;
                return changed;
            }
        }

        protected void StartThread()
        {
            m_Thread = new Thread(ThreadMain) { Name = m_ThreadName, IsBackground = true };
            if (OperatingSystemVersionExtensions.IsWindows())
            {
                m_Thread.SetApartmentState(m_ApartmentState);
            }
            m_Thread.Start();
        }

        private void ThreadMain()
        {
            do
            {
                try
                {
                    T newValue;
                    // Compute runs outside the lock, so a slow computation never blocks readers.
                    if (Compute(Value, out newValue))
                    {
                        lock (m_Lock)
                        {
                            m_Value = newValue;
                            m_Changed = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    DebuggingNoTranslate.OutputDebugString("{0} failed: {1}", m_ThreadName, ex);
                }
            }
            while (!m_StopEvent.WaitOne(m_Interval));
        }

        public void Dispose()
        {
            m_StopEvent.Set();
            // Waits at most ten seconds; a Compute still running is left to finish. Before
            // StartThread, this only sets the event.
            m_Thread?.Join(TimeSpan.FromSeconds(10));
        }
    }
}
