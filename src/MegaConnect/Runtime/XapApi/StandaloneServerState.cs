/*
 * Standalone server states; UnableToFunction takes 3, so Stopped through TemporarilyDisconnected
 * each sit one above their RemoteHostState counterparts.
 */
using Lorsalia.Utilities.Generic;

namespace Lorsalia.MegaConnect.Runtime.XapApi
{
    [NeedsTranslation]
    public enum StandaloneServerState
    {
        Uninitialized = 0,
        Registered = 1,
        Running = 2,
        UnableToFunction = 3,
        Stopped = 4,
        LostContact = 5,
        PermanentlyDisconnected = 6,
        TemporarilyDisconnected = 7,
    }
}
