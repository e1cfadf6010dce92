/*
 * Sequential native layout: a 32-bit message value followed by two 16-bit parameter halves.
 */
using System.Runtime.InteropServices;

namespace Lorsalia.Utilities.Generic
{
  [StructLayout( LayoutKind.Sequential )]
  public struct HARDWAREINPUT
    {
    public int uMsg;
    public short wParamL;
    public short wParamH;
    }
}
