/*
 * Version check result; None is the zero default, ahead of UpToDate and the two update levels.
 */
namespace Lorsalia.MegaConnect.Runtime.XapApi
{
    public enum RemoteHostVersionStatus
    {
        None = 0,
        UpToDate = 1,
        UpdateRequired = 2,
        UpdateRecommended = 3,
    }
}
