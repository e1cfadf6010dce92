/*
 * System lifecycle states marked for translation; ShuttingDown is 6 here but 1 in
 * CcProcessingUnitState, so values between the two must be mapped by name.
 */
using Lorsalia.Utilities.Generic;

namespace Lorsalia.MegaConnect.Runtime.XapApi
{
    [NeedsTranslation]
    public enum CcSystemState
    {
        Error = 0,
        Preinitializing = 1,
        Initializing = 2,
        WaitingForBootstrapData = 3,
        Running = 4,
        Paused = 5,
        ShuttingDown = 6,
        BackupPartition = 7,
    }
}
