/*
 * Polls one access server host on a background thread and reports when its state or port lists
 * change. The BackgroundMonitor base calls Compute with the previous value; Compute fetches fresh
 * info for the host, logs it and returns true only when something differs.
 */
using System;
using System.Linq;
using System.Management;
using System.Threading;
using Lorsalia.MegaConnect.Runtime.XapApi;
using Lorsalia.Utilities.Generic;

namespace Lorsalia.RemoteAgent
{
    /// <summary>
    /// Probe that periodically updates the state of the access server
    /// Instantiation creates thread that computes state until disposed
    /// </summary>
    public class AccessServerMonitor : BackgroundMonitor<AccessServerInfo>
    {
        private readonly string m_Host;

        public AccessServerMonitor(string host, TimeSpan updateFrequency)
            : base(updateFrequency, ApartmentState.MTA, "AccessServerMonitorBackgroundMonitor")
        {
             // The host must be set before StartThread, because Compute reads it on the monitor
             // thread.
             m_Host = host;
            //Start monitor
            StartThread();
        }

        private string CslString<T>(System.Collections.Generic.IEnumerable<T> ports)
        {
            // A null port list prints as an empty string.
            if (ports == null)
                return "";
            return ports.ConcatenateToString(",");
        }
 

        protected override bool Compute(AccessServerInfo oldValue, out AccessServerInfo newValue)
        {
            newValue = AccessServerUtils.GetAccessServerInfo(m_Host);
                
            // The first sample always counts as a change; ports are compared as sorted sequences,
            // so [443, 80] equals [80, 443].
            bool hasStateChanged = oldValue == null ||
                newValue.AccessServerInfoState != oldValue.AccessServerInfoState ||
                !newValue.ConfiguredPorts.OrderBy(v => v).SequenceEqual(oldValue.ConfiguredPorts.OrderBy(v => v)) ||
                !newValue.WorkingPorts.OrderBy(v => v).SequenceEqual(oldValue.WorkingPorts.OrderBy(v => v));

            if (hasStateChanged)
            {
                Debugging.DebugMessage("{0}. Access Server State {1}. Configured Ports {2}. Working Ports {3}",
                    m_Host, newValue.AccessServerInfoState, CslString(newValue.ConfiguredPorts),
                    CslString(newValue.WorkingPorts));
                 return true;
             }
            return false;
        }

        public override string ToString()
        {
            return $"<AccessServerMonitorNew {m_Host}>";
        }

    }
}
