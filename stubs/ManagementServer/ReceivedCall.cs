namespace ManagementServer
{
    /// <summary>
    /// One call that the stand-in received: the action's name, the request's JSON on one line and the request
    /// as read into its contract class (the remote host id for GetConfiguration).
    /// </summary>
    public class ReceivedCall
    {
        public string Action { get; set; }
        public string Json { get; set; }
        public object Request { get; set; }
    }
}
