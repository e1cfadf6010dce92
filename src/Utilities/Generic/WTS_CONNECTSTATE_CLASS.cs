namespace Lorsalia.Utilities.Generic
{
    /// <summary>
    /// Session connection states (wtsapi32.h). None (no state to report)
    /// and WTSLoggedOff (the session has ended) are the project's own values.
    /// </summary>
    public enum WTS_CONNECTSTATE_CLASS
    {
        None = -1,
        WTSActive = 0,
        WTSConnected = 1,
        WTSConnectQuery = 2,
        WTSShadow = 3,
        WTSDisconnected = 4,
        WTSIdle = 5,
        WTSListen = 6,
        WTSReset = 7,
        WTSDown = 8,
        WTSInit = 9,
        WTSLoggedOff = 10,
    }
}
