/*
 * Contract for querying and controlling terminal server sessions on Server, keyed by integer
 * session id. It covers listing, state lookup, counts, logoff, disconnect, reset and messages,
 * plus a SessionChanged event with StartNotifier and StopNotifier calls.
 */
using System;
using System.Collections.Generic;

namespace Lorsalia.Utilities.Generic
{
  public interface ITerminalServerInfo : IDisposable
    {
    string Server { get; }
    event SessionChangedDelegate SessionChanged;

    void StartNotifier();
    void StopNotifier();
    bool TryGetSession( int sessionId, out RdpSessionInfo sessionInfo );
    WTS_CONNECTSTATE_CLASS GetSessionStatus( int sessionId );
    int GetSessionCount( bool countConsoleSession );
    Dictionary<int, RdpSessionInfo> GetSessions();
    /// <summary>
    /// throwIfError defaults to true here, as it does for DisconnectSession, ResetSession and
    /// SendMessage.
    /// </summary>
    bool LogoffSession( int sessionId, bool wait, bool throwIfError = true );
    bool DisconnectSession( int sessionId, bool wait, bool throwIfError = true );
    bool ResetSession( int sessionId, bool wait, bool throwIfError = true );
    // timeout in seconds (can not be infinite - infinite means the session has to be closed manually)
    bool SendMessage( int sessionId, string title, string message, /*MsgBoxStyle*/ int timeout, bool wait, bool throwIfError = true );
    }
}
