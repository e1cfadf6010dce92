/*
 * Remote host states with None (0) as the unset default; from Stopped on, each value is one below
 * its StandaloneServerState counterpart, e.g. Stopped is 3 here and 4 there.
 */
using Lorsalia.Utilities.Generic;

namespace Lorsalia.MegaConnect.Runtime.XapApi
{
    [NeedsTranslation]
    [CppJsonQt]
    public enum RemoteHostState
    {
        None = 0,
        Registered = 1,
        Running = 2,
        Stopped = 3,
        LostContact = 4,
        PermanentlyDisconnected = 5,
        TemporarilyDisconnected = 6,
    }
}
