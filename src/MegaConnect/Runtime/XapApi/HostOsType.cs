/*
 * Host operating system kind; Windows is the zero, default value and Linux is 1.
 */
using Lorsalia.Utilities.Generic;

namespace Lorsalia.MegaConnect.Runtime.XapApi
{
    [NeedsTranslation]
    [CppJsonQt]
    public enum HostOsType
    {
        Windows = 0,
        Linux = 1,
    }
}
