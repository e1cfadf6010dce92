/*
 * Overlays the mouse, keyboard and hardware structs at offset 0, so one is meaningful at a time
 * and the union is as large as the largest.
 */
using System.Runtime.InteropServices;

namespace Lorsalia.Utilities.Generic
{
  [StructLayout( LayoutKind.Explicit )]
  public struct InputUnion
    {
    [FieldOffset( 0 )]
    public MOUSEINPUT mi;
    [FieldOffset( 0 )]
    public KEYBDINPUT ki;
    [FieldOffset( 0 )]
    public HARDWAREINPUT hi;
    }
}
