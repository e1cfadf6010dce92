/*
 * Six unsigned 64-bit read, write and other counters in the Windows IO_COUNTERS order; the fields
 * are private, with no accessors in this struct.
 */
namespace Lorsalia.Utilities.Generic
{
  internal struct IO_COUNTERS
    {
    //Windows.h
    private ulong ReadOperationCount;
    private ulong WriteOperationCount;
    private ulong OtherOperationCount;
    private ulong ReadTransferCount;
    private ulong WriteTransferCount;
    private ulong OtherTransferCount;
    }
}
