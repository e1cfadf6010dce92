/*
 * Session drain settings as plain values 0 to 3, not flags: StationDisabled is 3 on its own, not a
 * mix of 1 and 2.
 */
namespace Lorsalia.Utilities.Generic
{
    /// <summary>
    /// http://msdn.microsoft.com/en-us/library/aa383810(v=VS.85).aspx
    /// </summary>
    [CppJsonQt]
    public enum DrainModes
    {
        AllowAllConnections = 0x00,
        NoNewLogonsUntilRestart = 0x01,
        NoNewLogons = 0x02,
        StationDisabled = 0x03,
    }
}
