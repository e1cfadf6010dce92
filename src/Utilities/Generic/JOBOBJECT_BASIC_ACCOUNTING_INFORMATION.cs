/*
 * Managed mirror of the Windows job accounting struct: four 64-bit time counts followed by four
 * 32-bit page-fault and process counters, in native order.
 */
namespace Lorsalia.Utilities.Generic
{
  // JOBOBJECT_BASIC_ACCOUNTING_INFORMATION (winnt.h)
  public struct JOBOBJECT_BASIC_ACCOUNTING_INFORMATION
    {
    public long TotalUserTime;
    public long TotalKernelTime;
    public long ThisPeriodTotalUserTime;
    public long ThisPeriodTotalKernelTime;
    public uint TotalPageFaultCount;
    public uint TotalProcesses;
    public uint ActiveProcesses;
    public uint TotalTerminatedProcesses;
    }
}
