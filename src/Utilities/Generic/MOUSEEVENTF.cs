/*
 * Mouse event bits listed out of numeric order; they combine with |, e.g. MOVE | ABSOLUTE is
 * 0x8001, a move to absolute coordinates.
 */
using System;

namespace Lorsalia.Utilities.Generic
{
  /// <summary>
  /// http://msdn.microsoft.com/en-us/library/windows/desktop/ms646273(v=vs.85).aspx
  /// </summary>
  [Flags]
  public enum MOUSEEVENTF : uint
    {
    ABSOLUTE = 0x8000,
    HWHEEL = 0x01000,
    MOVE = 0x0001,
    MOVE_NOCOALESCE = 0x2000,
    LEFTDOWN = 0x0002,
    LEFTUP = 0x0004,
    RIGHTDOWN = 0x0008,
    RIGHTUP = 0x0010,
    MIDDLEDOWN = 0x0020,
    MIDDLEUP = 0x0040,
    VIRTUALDESK = 0x4000,
    /// <summary>
    /// WHEEL (0x0800) and HWHEEL (0x1000) take their wheel amount from MOUSEINPUT.mouseData.
    /// </summary>
    WHEEL = 0x0800,
    XDOWN = 0x0080,
    XUP = 0x0100
    }
}
