/*
 * Icon size choice implicitly numbered: IconDefault 0, IconSmall 1, IconLarge 2.
 */
namespace Lorsalia.Utilities.Generic
{
  public enum IconSize
    {
    IconDefault = 0,
    IconSmall,
    IconLarge,
    }
}
