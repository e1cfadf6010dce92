/*
 * Callback signature for a terminal server session change: it passes the server that raised it,
 * the event code and the session id.
 */
namespace Lorsalia.Utilities.Generic
{
    public delegate void SessionChangedDelegate(ITerminalServerInfo server, SessionChangeEvents ev, int sessionId);
}
