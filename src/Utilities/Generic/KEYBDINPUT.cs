using System.Runtime.InteropServices;

namespace Lorsalia.Utilities.Generic
{
  [StructLayout( LayoutKind.Sequential )]
  public struct KEYBDINPUT
    {
    public VirtualKeyShort wVk;
    public ScanCodeShort wScan;
    public KEYEVENTF dwFlags;
    public int time;

    /// <summary>
    /// This parameter is currently not used.
    /// </summary>
    public nuint dwExtraInfo;
    }
}
