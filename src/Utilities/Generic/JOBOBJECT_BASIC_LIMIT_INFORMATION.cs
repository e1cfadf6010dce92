/*
 * Managed mirror of the Windows basic job limit struct; the IntPtr fields follow pointer size, so
 * the layout differs between 32-bit and 64-bit processes.
 */
using System;

namespace Lorsalia.Utilities.Generic
{
  // JOBOBJECT_BASIC_LIMIT_INFORMATION (winnt.h)
  public struct JOBOBJECT_BASIC_LIMIT_INFORMATION
    {
    public long PerProcessUserTimeLimit;
    public long PerJobUserTimeLimit;
    public LimitFlags LimitFlags;
    public IntPtr MinimumWorkingSetSize;
    public IntPtr MaximumWorkingSetSize;
    public int ActiveProcessLimit;
    public IntPtr Affinity;
    public int PriorityClass;
    public int SchedulingClass;
    }
}
