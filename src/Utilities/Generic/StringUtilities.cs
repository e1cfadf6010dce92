using System;
using System.Collections.Generic;
using System.Linq;

namespace Lorsalia.Utilities.Generic
{
    public static class StringUtilities
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        public static bool IsNullOrWhiteSpace(string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        /// Returns null for an empty string, and the string itself otherwise.
        /// </summary>
        public static string EmptyAsNull(string value)
        {
            return string.IsNullOrEmpty(value) ? null : value;
        }

        public static bool EqualsInvariantIgnoreCase(string a, string b)
        {
            return string.Equals(a, b, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// A new globally unique id, such as an event id.
        /// </summary>
        public static string UniqueId()
        {
            return Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Joins at most maxItems items with the separator; when there are more, "..." follows.
        /// </summary>
        public static string ConcatenateToString<T>(this IEnumerable<T> items, string separator, int maxItems = 20)
        {
            var shown = items.Take(maxItems).Select(i => i == null ? "null" : i.ToString()).ToList();
            if (maxItems < Int32.MaxValue && items.Skip(maxItems).Any())
            {
                shown.Add("...");
            }
            return string.Join(separator, shown);
        }
    }
}
