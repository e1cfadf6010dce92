/*
 * Types that write a description of themselves to a TextWriter supplied by the caller.
 */
using System.IO;

namespace Lorsalia.Utilities.Generic
{
    public interface IDescribable
    {
        void Describe(TextWriter dest);
    }
}
