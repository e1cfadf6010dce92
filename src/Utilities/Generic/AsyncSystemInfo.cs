using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Lorsalia.Utilities.Generic
{
    /// <summary>
    /// Keeps the system information of a host fresh on a background thread, shared by all users of
    /// that host: the changing items every sampling period, all items every static sampling period.
    /// Readers get a snapshot through SystemInformationEx, which is replaced after each refresh.
    /// </summary>
    public class AsyncSystemInfo
    {
        private const SystemInfoItem ChangingItems = SystemInfoItem.Memory | SystemInfoItem.IdlePercent |
            SystemInfoItem.DiskAvailableTimePercent | SystemInfoItem.RemoteSessionCount | SystemInfoItem.DrainMode;
        private static readonly TimeSpan HungAfter = TimeSpan.FromMinutes(5);
        private static readonly Dictionary<string, AsyncSystemInfo> s_Instances = new Dictionary<string, AsyncSystemInfo>(StringComparer.OrdinalIgnoreCase);

        private readonly string m_Host;
        private readonly ISystemInformation m_Sampler;
        private readonly TimeSpan m_SamplingRate;
        private readonly TimeSpan m_StaticSamplingRate;
        private readonly Action<TimeSpan> m_OnHung;
        private DateTime m_NextFullRefresh = DateTime.MinValue;
        private volatile ISystemInformation m_Latest;

        /// <summary>
        /// The sampler of host, made on first use. idleViaPerformanceCounter reads the idle percent
        /// through the performance counter on Windows; waitForFirstSample reads all items before
        /// returning. onHung gets the time a single refresh has taken when it takes far too long.
        /// </summary>
        public static AsyncSystemInfo GetReusableAsyncSystemInfo(string host, string user, string password,
            int resourceSamplingRateSec, int staticResourceSamplingRateSec, bool idleViaPerformanceCounter, bool waitForFirstSample,
            Action<TimeSpan> onHung)
        {
            lock (s_Instances)
            {
                AsyncSystemInfo info;
                if (!s_Instances.TryGetValue(host, out info))
                {
                    info = new AsyncSystemInfo(host, user, password, resourceSamplingRateSec, staticResourceSamplingRateSec,
                        idleViaPerformanceCounter, waitForFirstSample, onHung);
                    s_Instances.Add(host, info);
                }
                return info;
            }
        }

        private AsyncSystemInfo(string host, string user, string password, int resourceSamplingRateSec, int staticResourceSamplingRateSec,
            bool idleViaPerformanceCounter, bool waitForFirstSample, Action<TimeSpan> onHung)
        {
            m_Host = host;
            m_SamplingRate = TimeSpan.FromSeconds(resourceSamplingRateSec);
            m_StaticSamplingRate = TimeSpan.FromSeconds(staticResourceSamplingRateSec);
            m_OnHung = onHung;
            m_Sampler = SystemInformationClassFactory.GetSystemInformation(host, user, password, null, SystemInfoItem.Default, SystemInfoItem.None,
                idleViaPerformanceCounter ? SystemInfoOption.IdleViaPerformanceCounter : SystemInfoOption.None, refresh: false);
            m_Latest = m_Sampler.Clone();
            if (waitForFirstSample)
            {
                Sample();
            }
            ThreadUtilities.StartOnBackgroundThread(() => Run(waitForFirstSample ? m_SamplingRate : TimeSpan.Zero), "AsyncSystemInfo " + host);
        }

        public ISystemInformation SystemInformationEx
        {
            get { return m_Latest; }
        }

        private void Run(TimeSpan firstWait)
        {
            Thread.Sleep(firstWait);
            while (true)
            {
                Sample();
                Thread.Sleep(m_SamplingRate);
            }
        }

        private void Sample()
        {
            SystemInfoItem items = ChangingItems;
            if (DateTime.UtcNow >= m_NextFullRefresh)
            {
                items = SystemInfoItem.Default;
                m_NextFullRefresh = DateTime.UtcNow + m_StaticSamplingRate;
            }

            Stopwatch watch = Stopwatch.StartNew();
            Task update = Task.Run(() => m_Sampler.Update(items));
            try
            {
                if (!update.Wait(HungAfter))
                {
                    m_OnHung?.Invoke(watch.Elapsed);
                    update.Wait();
                }
                m_Latest = m_Sampler.Clone();
            }
            catch (AggregateException ex)
            {
                DebuggingNoTranslate.OutputDebugString("AsyncSystemInfo {0}: refresh of {1} failed: {2}", m_Host, items, ex.InnerException);
            }
        }
    }
}
