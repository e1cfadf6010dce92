/*
 * Single deep-comparison check against an arbitrary object, returning whether the two match.
 */
namespace Lorsalia.Utilities.Generic
{
    public interface IDeepComparable
    {
        bool DeepCompare(object compareTo);
    }
}
