namespace Lorsalia.Utilities.Generic
{
    /// <summary>
    /// How ProcessMonitor receives WMI process events: Sync polls on its own thread, Async uses
    /// event delivery, PreferAsync tries Async and falls back to Sync, AsyncLocalSyncRemote uses
    /// Async for the local host and Sync for a remote one.
    /// </summary>
    public enum ProcessEventNotificationMode
    {
        Sync,
        Async,
        PreferAsync,
        AsyncLocalSyncRemote,
    }
}
