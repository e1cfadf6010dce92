using System;

namespace Lorsalia.Utilities.Generic
{
  /// <summary>
  /// http://msdn.microsoft.com/en-us/library/windows/desktop/ms646304(v=vs.85).aspx
  /// </summary>
  [Flags]
  public enum KEYEVENTF : uint
    {
    /// <summary>
    /// If specified, the scan code was preceded by a prefix byte having the value 0xE0 (224).
    /// </summary>
    EXTENDEDKEY = 0x0001,

    /// <summary>
    /// If specified, the key is being released. If not specified, the key is being pressed.
    /// </summary> 
    KEYUP = 0x0002,

    /// <summary>
    /// If specified, wScan identifies the key and wVk is ignored.
    /// </summary>
    SCANCODE = 0x0008,

    /// <summary>
    /// If specified, the system synthesizes a VK_PACKET keystroke. The wVk parameter must be zero.
    /// This flag can only be combined with the KEYEVENTF_KEYUP flag.
    /// </summary>
    UNICODE = 0x0004,
    /// <summary>
    /// Press the key - default flags = 0
    /// </summary>
    PRESS = 0x0000,
    }
}
