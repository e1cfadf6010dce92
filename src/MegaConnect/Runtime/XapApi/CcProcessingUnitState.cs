/*
 * Processing unit lifecycle states; the numbering differs from CcSystemState, e.g. Running is 7
 * here but 4 there, so convert by name, not by cast.
 */
namespace Lorsalia.MegaConnect.Runtime.XapApi
{
    public enum CcProcessingUnitState
    {
        Error = 0,
        ShuttingDown = 1,
        BackupPartition = 2,
        Paused = 3,
        Preinitializing = 4,
        Initializing = 5,
        WaitingForBootstrapData = 6,
        Running = 7,
    }
}
