/*
 * Samples the flattened start menu application list on a background thread and reports whether it
 * changed since the previous sample. Compute keeps the last sorted list in m_LastStartMenuApps and
 * hands its values to the base monitor as the new value.
 */
using Lorsalia.MegaConnect.Runtime.XapApi;
using Lorsalia.Utilities.Generic;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Lorsalia.RemoteAgent
{
    /// <summary>
    /// Monitor for changes in the StartMenu-Tree
    /// </summary>
    public class MonitorStartMenuApps : BackgroundMonitor<IList<BrowsingApplication>>
    {
        /// <summary>
        /// Written only by Compute, which replaces it on every sample whether or not a change was
        /// found.
        /// </summary>
        private SortedList<string, BrowsingApplication> m_LastStartMenuApps;
        OperatingSystemVersion m_OsVersion;

        public MonitorStartMenuApps(TimeSpan sampleInterval, OperatingSystemVersion version)
            : base(sampleInterval, ApartmentState.STA, "MonitorStartMenuAppsBackgroundMonitor")
        {
            m_OsVersion = version;
            StartThread();
        }

        protected override bool Compute(IList<BrowsingApplication> oldValue, out IList<BrowsingApplication> newValue)
        {
            bool fChanged = false;

            SortedList<string, BrowsingApplication> newList = BrowsingInfo.GetFlattenedStartMenuApplications(m_OsVersion);

            // A first sample, with no previous list, or a different count is a change; for example
            // 10 entries followed by 12 logs a change from 10 to 12.
            if (m_LastStartMenuApps != null && m_LastStartMenuApps.Count == newList.Count)
            {
                // Both lists are in key order, so entries are compared index by index on four
                // fields, and the first difference ends the scan.
                for (int i = 0; i < newList.Count; ++i)
                {
                    if (m_LastStartMenuApps.Values[i].Name != newList.Values[i].Name ||
                        m_LastStartMenuApps.Values[i].Path != newList.Values[i].Path ||
                        m_LastStartMenuApps.Values[i].Label != newList.Values[i].Label ||
                        m_LastStartMenuApps.Values[i].ApplicationString != newList.Values[i].ApplicationString
                        )
                    {
                        Debugging.DebugMessage("Application changed " + m_LastStartMenuApps.Values[i].Name + " / " + newList.Values[i].Name);
                        fChanged = true;
                        break;
                    }
                }
            }
            else
            {
                Debugging.DebugMessage(string.Format("Application count change from {0} to {1}",
                    m_LastStartMenuApps?.Count ?? 0, newList.Count));
                fChanged = true;
            }

            m_LastStartMenuApps = newList;
            newValue = newList.Values;
            return fChanged;
        }
    }
}
