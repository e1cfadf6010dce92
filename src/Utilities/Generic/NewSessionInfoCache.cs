using System;

namespace Lorsalia.Utilities.Generic
{
    /// <summary>
    /// Latest details of one Linux session, as stored by TerminalServerInfoLinux.StoreSession.
    /// </summary>
    public class NewSessionInfoCache
    {
        public string User { get; set; }
        public int Pid { get; set; }
        public int GridCCID { get; set; }
        public DateTime ConnectTime { get; set; }
        public SessionChangeEvents SessionChangeEvents { get; set; }
    }
}
