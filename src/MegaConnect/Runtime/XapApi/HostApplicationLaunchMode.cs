/*
 * Launch policy with Unknown as the zero default, then Never, a conditional middle value, and
 * Always.
 */
using Lorsalia.Utilities.Generic;

namespace Lorsalia.MegaConnect.Runtime.XapApi
{
    [NeedsTranslation]
    public enum HostApplicationLaunchMode
    {
        Unknown = 0,
        Never = 1,
        WhenAllowLaunchOnWorkstation = 2,
        Always = 3,
    }
}
