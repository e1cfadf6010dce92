using System;
using System.Reflection;

namespace Lorsalia.Utilities.Generic
{
    public static class ReflectionUtilities2
    {
        /// <summary>
        /// Counts the public instance properties and fields of the type, inherited ones included.
        /// </summary>
        public static int GetNumberOfPropertiesAndMembers(Type type)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Length
                + type.GetFields(BindingFlags.Public | BindingFlags.Instance).Length;
        }

        /// <summary>
        /// The product version (informational version without any "+build" suffix) of the entry
        /// assembly, or of this library's assembly; fallback when it is missing or not a version.
        /// </summary>
        public static string GetProductVersion(bool fromEntryAssembly, Version fallback)
        {
            Assembly assembly = (fromEntryAssembly ? Assembly.GetEntryAssembly() : null) ?? typeof(ReflectionUtilities2).Assembly;
            string version = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion?.Split('+')[0];
            Version parsed;
            return Version.TryParse(version, out parsed) ? parsed.ToString() : fallback.ToString();
        }
    }
}
