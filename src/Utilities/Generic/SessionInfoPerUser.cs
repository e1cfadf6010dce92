namespace Lorsalia.Utilities.Generic
{
    /// <summary>
    /// Per-session counter entry of TerminalServerInfoLinux; a value type, so changes are written back.
    /// </summary>
    public struct SessionInfoPerUser
    {
        public string User { get; set; }
        public int Pid { get; set; }
        public int SessionCounter { get; set; }
    }
}
