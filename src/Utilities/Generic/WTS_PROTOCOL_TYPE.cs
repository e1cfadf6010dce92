namespace Lorsalia.Utilities.Generic
{
    /// <summary>
    /// The USHORT that WTSClientProtocolType returns; WTSUnknown marks a protocol that could not be read.
    /// </summary>
    public enum WTS_PROTOCOL_TYPE
    {
        WTSUnknown = -1,
        WTSProtocolTypeConsole = 0,
        WTSProtocolTypeICA = 1,
        WTSProtocolTypeRDP = 2,
    }
}
