/*
 * Host kind passed to RegisterRemoteHostWs; RemoteHost1 is the zero default.
 */
using Lorsalia.Utilities.Generic;

namespace Lorsalia.MegaConnect.Runtime.XapApi
{
    [NeedsTranslation]
    [CppJsonQt]
    public enum HostType
    {
        RemoteHost1 = 0,
        RemoteHost2 = 1,
    }
}
