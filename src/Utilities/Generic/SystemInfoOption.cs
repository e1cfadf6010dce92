using System;

namespace Lorsalia.Utilities.Generic
{
    [Flags]
    public enum SystemInfoOption
    {
        None = 0,
        /// <summary>
        /// Read the idle percent from the processor time performance counter, falling back to WMI.
        /// </summary>
        IdleViaPerformanceCounter = 0x01,
    }
}
