/*
 * Allocation scopes implicitly numbered 0 to 3, so PerProcess is the default value.
 */
namespace Lorsalia.Utilities.Generic
{
  public enum AllocationMode
  {
    PerProcess,
    PerThread,
    PerInstance,
    PerUse,
  }
}
