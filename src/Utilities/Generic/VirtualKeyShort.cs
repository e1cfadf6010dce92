namespace Lorsalia.Utilities.Generic
{
    /// <summary>
    /// The WORD virtual-key code of KEYBDINPUT.wVk (winuser.h VK_* values); None (0) goes with
    /// KEYEVENTF.UNICODE and KEYEVENTF.SCANCODE, which ignore wVk.
    /// </summary>
    public enum VirtualKeyShort : ushort
    {
        None = 0,
    }
}
