using System;
using System.Linq;
using System.Reflection;

namespace Lorsalia.Utilities.Generic
{
    public static class ReflectionUtilities
    {
        /// <summary>
        /// Counts the public instance properties that have a public setter and the public instance
        /// fields that are neither readonly nor constant.
        /// </summary>
        public static int GetNumberOfWritablePropertiesAndMembers(Type type)
        {
            int properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Count(p => p.GetSetMethod() != null);
            int fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance).Count(f => !f.IsInitOnly && !f.IsLiteral);
            return properties + fields;
        }
    }
}
