/*
 * Holds the details of one Remote Desktop session, with a text form for logs. A session id of -1
 * marks the object as invalid. The default constructor leaves the id at 0, which still counts as
 * valid.
 */
using System;

namespace Lorsalia.Utilities.Generic {
  [Serializable, RequiresBackwardCompatibility(true), CppJsonQt]
  public class RdpSessionInfo {
    public RdpSessionInfo() {
    }
    public RdpSessionInfo(int sessionId) {
      SessionId = sessionId;
    }
    public int SessionId { get; set; }
    public string Host { get; set; }
    public string User { get; set; }
    public string StationName { get; set; }
    public WTS_PROTOCOL_TYPE ProtocolType { get; set; }
    public WTS_CONNECTSTATE_CLASS Status { get; set; }
    public DateTime ConnectTime { get; set; }
    public string ClientName { get; set; }
    public int ClientBuild { get; set; }

    /// <summary>
    /// Only the id, host, user, status and connect time appear, each in single quotes.
    /// </summary>
    public string ToStringContent() {
      return String.Format("'{0}' '{1}' '{2}' '{3}' '{4}'", SessionId, Host, User, Status, ConnectTime);
    }

    public override string ToString() {
      return String.Format("<RdSessionInfo {0}>", ToStringContent());
    }

    public bool IsValid { get { return SessionId >= 0; } }
    public void Invalidate() { SessionId = -1; }
  }
}
