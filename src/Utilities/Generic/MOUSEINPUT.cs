/*
 * Sequential native mouse input: dx, dy, extra data, flags and timestamp; it sits at offset 0 of
 * InputUnion.
 */
using System.Runtime.InteropServices;

namespace Lorsalia.Utilities.Generic
{
  [StructLayout( LayoutKind.Sequential )]
  public struct MOUSEINPUT
    {
    public int dx;
    public int dy;
    public int mouseData;
    public MOUSEEVENTF dwFlags;
    public uint time;

    // This parameter is currently not used.
    public nuint dwExtraInfo;
    }
}
