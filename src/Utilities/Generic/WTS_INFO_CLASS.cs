namespace Lorsalia.Utilities.Generic
{
    /// <summary>
    /// The WTSQuerySessionInformation classes used here, with their wtsapi32.h values.
    /// </summary>
    public enum WTS_INFO_CLASS
    {
        WTSSessionId = 4,
        WTSUserName = 5,
        WTSConnectState = 8,
        WTSClientBuildNumber = 9,
        WTSClientName = 10,
        WTSClientProtocolType = 16,
        WTSSessionInfo = 24,
    }
}
