/*
 * Listing options as combinable bits, e.g. Recursive | IgnoreReadErrors is 0x03.
 */
using System;

namespace Lorsalia.Utilities.Generic
{
  // Input/Output
  [Flags]
  public enum GetFilesAndDirectoriesOptions
    {
    None = 0x00,
    Recursive = 0x01,
    IgnoreReadErrors = 0x02,
    }
}
