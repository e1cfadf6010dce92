/*
 * Command option flags as single bits that combine, e.g. Required | CannotBeBlank is 0x03.
 */
using System;

namespace Lorsalia.Utilities.Generic
{
  [Flags]
  public enum CommandOptionFlag
    {
    None             =  0x00,
    Required         =  0x01,
    CannotBeBlank    =  0x02,
    HideInUsage      =  0x04,
    }
}
