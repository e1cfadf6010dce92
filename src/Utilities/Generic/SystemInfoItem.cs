using System;

namespace Lorsalia.Utilities.Generic
{
    /// <summary>
    /// The groups of system information that an update reads.
    /// </summary>
    [Flags]
    public enum SystemInfoItem
    {
        None = 0,
        Basic = 0x01,
        Network = 0x02,
        Drives = 0x04,
        Memory = 0x08,
        IdlePercent = 0x10,
        DiskAvailableTimePercent = 0x20,
        RemoteSessionCount = 0x40,
        DrainMode = 0x80,
        Default = Basic | Network | Drives | Memory | IdlePercent | DiskAvailableTimePercent | RemoteSessionCount | DrainMode,
    }
}
