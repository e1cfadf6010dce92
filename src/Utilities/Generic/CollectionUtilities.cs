using System;
using System.Collections.Generic;

namespace Lorsalia.Utilities.Generic
{
    public static class CollectionUtilities
    {
        /// <summary>
        /// Puts the list's items in a random order (Fisher-Yates).
        /// </summary>
        public static void ShuffleInPlace<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = Random.Shared.Next(i + 1);
                T item = list[i];
                list[i] = list[j];
                list[j] = item;
            }
        }

        /// <summary>
        /// The bytes as upper-case hex digits, for example a SID as a dictionary key.
        /// </summary>
        public static string ByteArrayToString(this byte[] bytes)
        {
            return Convert.ToHexString(bytes);
        }
    }
}
