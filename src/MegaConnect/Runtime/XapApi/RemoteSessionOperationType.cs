/*
 * Session operations as bit flags, powers of two from 1 to 32, so several combine, e.g.
 * SessionLogOff | SendMessage is 10.
 */
using System;
using Lorsalia.Utilities.Generic;

namespace Lorsalia.MegaConnect.Runtime.XapApi
{
    [Flags]
    [CppJsonQt]
    public enum RemoteSessionOperationType
    {
        None = 0,
        SessionDisconnect = 1,
        SessionLogOff = 2,
        SessionReset = 4,
        SendMessage = 8,
        ShadowViewOnly = 16,
        ShadowControl = 32,
    }
}
