/*
 * Action outcome levels with rising numeric values, from NO_CHANGES (-1) and OK (0) up to FATAL
 * (3).
 */
using Lorsalia.Utilities.Generic;

namespace Lorsalia.CloudConnect.RemoteAgentContract
{
    [CppJsonQt]
    public enum ActionState
    {
        NO_CHANGES = -1,
        OK = 0,
        WARN = 1,
        ERROR = 2,
        FATAL = 3,
    }
}
