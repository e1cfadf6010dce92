/*
 * Supplies local and UTC time and a millisecond scaling step, so callers need not read the clock
 * directly.
 */
using System;

namespace Lorsalia.Utilities.Generic
{
  public interface ITimeProvider
    {
    DateTime NowLocal { get; }
    DateTime UtcNow { get; }
    int ScaledMs( int milliseconds );
    }
}
