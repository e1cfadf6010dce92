/*
 * Ignore-conditions policy with Unknown as the zero default, then Never, a conditional value, and
 * Always.
 */
using Lorsalia.Utilities.Generic;

namespace Lorsalia.MegaConnect.Runtime.XapApi
{
    [NeedsTranslation]
    public enum HostIgnoreConditionsMode
    {
        Unknown = 0,
        Never = 1,
        WhenIgnoreConditionsOnWs = 2,
        Always = 3,
    }
}
