/*
 * Log priorities in rising numeric order from Verbose (0) to Audit (7), so a check such as level
 * >= Warning also accepts Error, Reporting, Critical and Audit.
 */
using Lorsalia.Utilities.Generic;

namespace Lorsalia.MegaConnect.Runtime.XapApi
{
    [CppJsonQt]
    public enum PriorityLevel
    {
        Verbose = 0,
        Debugging = 1,
        Info = 2,
        Warning = 3,
        Error = 4,
        Reporting = 5,
        Critical = 6,
        Audit = 7,
    }
}
