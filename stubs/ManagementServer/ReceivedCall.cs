namespace ManagementServer
{
    /// <summary>
    /// One call that the stand-in received: the action's name and the request as read into its contract class
    /// (the remote host id for GetConfiguration).
    /// </summary>
    public class ReceivedCall
    {
        public string Action { get; set; }
        public object Request { get; set; }
    }
}
