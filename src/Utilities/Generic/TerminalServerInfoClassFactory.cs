namespace Lorsalia.Utilities.Generic
{
    public static class TerminalServerInfoClassFactory
    {
        /// <summary>
        /// On Linux the host name is not used: sessions come from the local xrdp.
        /// </summary>
        public static ITerminalServerInfo GetInstance(string hostName = null)
        {
            if (OperatingSystemVersionExtensions.IsLinux())
            {
                return new TerminalServerInfoLinux();
            }
            return new TerminalServerInfoWindows(hostName);
        }
    }
}
