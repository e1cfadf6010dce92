/*
 * Access server health values from Error (-1) and NotInstalled (0) up to OK (3), plus Unknown (4).
 */
using Lorsalia.Utilities.Generic;

namespace Lorsalia.MegaConnect.Runtime.XapApi
{
    [CppJsonQt]
    public enum AccessServerInfoState
    {
        Error = -1,
        NotInstalled = 0,
        NotRunning = 1,
        NotResponding = 2,
        OK = 3,
        Unknown = 4,
    }
}
