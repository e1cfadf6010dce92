/*
 * Request kinds for a remote host; members 0 to 10 match StandaloneServerRequestType name for name
 * and value for value, so a cast between them lands on the same-named member.
 */
using Lorsalia.Utilities.Generic;

namespace Lorsalia.MegaConnect.Runtime.XapApi
{
    [CppJsonQt]
    public enum RemoteHostRequestType
    {
        None = 0,
        Shutdown = 1,
        Restart = 2,
        ConfigChanged = 3,
        HostAgentBrowse = 4,
        HostAgentApplications = 5,
        HostAgentFindApplication = 6,
        RestartXapLocal = 7,
        RestartXapGlobal = 8,
        HostSessionOperation = 9,
        HostApplicationSharing = 10,
    }
}
