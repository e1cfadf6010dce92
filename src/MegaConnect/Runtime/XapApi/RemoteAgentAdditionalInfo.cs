/*
 * Serializable object with one settable string, MonitoredHost, and no behavior.
 */
using System;
using Lorsalia.Utilities.Generic;
namespace Lorsalia.MegaConnect.Runtime.XapApi
{
    [Serializable, RequiresBackwardCompatibility(true)]
    public class RemoteAgentAdditionalInfo
    {

        public string MonitoredHost { set; get; }

    }
}
