/*
 * Flags over uint; Any (3) equals Normal | SystemDraining, and None sets no bit.
 */
using System;

namespace Lorsalia.MegaConnect.Runtime.XapApi
{
    [Flags]
    public enum CcSystemMode : uint
    {
        None = 0,
        Normal = 1,
        SystemDraining = 2,
        Any = 3,
    }
}
