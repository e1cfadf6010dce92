/*
 * Process-id list with room for 200 entries; the array is marshaled inline at that fixed size, so
 * NumberOfProcessIdsInList tells how many are filled.
 */
using System.Runtime.InteropServices;

namespace Lorsalia.Utilities.Generic
{
  // JOBOBJECT_BASIC_PROCESS_ID_LIST ( winnt.h)
  public struct JOBOBJECT_PROCESS_ID_LIST
    {
    public const uint MaxProcessListLength = 200;

    public uint NumberOfAssignedProcesses;
    public uint NumberOfProcessIdsInList;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int) MaxProcessListLength)]
    public System.IntPtr[] ProcessIdList;
    }
}
