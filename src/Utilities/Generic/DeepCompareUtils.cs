using System;
using System.Collections;

namespace Lorsalia.Utilities.Generic
{
    public static class DeepCompareUtils
    {
        /// <summary>
        /// Asserts that the type (or the instance's type) has the number of public properties and
        /// fields that its DeepCompare was written for, so that a new member is not forgotten there.
        /// </summary>
        public static void AssertPropertyCount(object instanceOrType, int expectedCount)
        {
            Type type = instanceOrType as Type ?? instanceOrType.GetType();
            int count = ReflectionUtilities2.GetNumberOfPropertiesAndMembers(type);
            DebuggingNoTranslate.AlwaysAssert(count == expectedCount,
                "{0} has {1} properties and members but DeepCompare expects {2}", type.FullName, count, expectedCount);
        }

        /// <summary>
        /// Passes the result of a DeepCompare through: the one place to break on a difference.
        /// </summary>
        public static bool Result(bool result)
        {
            return result;
        }

        /// <summary>
        /// Compares by value: IDeepComparable objects by their DeepCompare, dictionaries by their
        /// entries, other collections item by item, and anything else by Equals.
        /// </summary>
        public static bool DeepCompare<T>(this T a, T b)
        {
            return DeepCompareObjects(a, b);
        }

        private static bool DeepCompareObjects(object a, object b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            if (a == null || b == null)
            {
                return false;
            }
            if (a is IDeepComparable)
            {
                return ((IDeepComparable)a).DeepCompare(b);
            }
            if (a is IDictionary && b is IDictionary)
            {
                var da = (IDictionary)a;
                var db = (IDictionary)b;
                if (da.Count != db.Count)
                {
                    return false;
                }
                foreach (DictionaryEntry entry in da)
                {
                    if (!db.Contains(entry.Key) || !DeepCompareObjects(entry.Value, db[entry.Key]))
                    {
                        return false;
                    }
                }
                return true;
            }
            if (a is IEnumerable && b is IEnumerable && !(a is string))
            {
                IEnumerator ea = ((IEnumerable)a).GetEnumerator();
                IEnumerator eb = ((IEnumerable)b).GetEnumerator();
                while (true)
                {
                    bool hasA = ea.MoveNext();
                    if (hasA != eb.MoveNext())
                    {
                        return false;
                    }
                    if (!hasA)
                    {
                        return true;
                    }
                    if (!DeepCompareObjects(ea.Current, eb.Current))
                    {
                        return false;
                    }
                }
            }
            return a.Equals(b);
        }
    }
}
