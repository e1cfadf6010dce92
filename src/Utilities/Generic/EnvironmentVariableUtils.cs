using System;

namespace Lorsalia.Utilities.Generic
{
    public static class EnvironmentVariableUtils
    {
        /// <summary>
        /// The machine-wide value of the variable (read afresh, so that a service sees changes
        /// made after it started); with includeProcess, the process's own value comes first.
        /// Returns defaultValue when neither is set.
        /// </summary>
        public static string GetSystemEnvironmentVariable(string name, string defaultValue, bool includeProcess)
        {
            string value = includeProcess ? Environment.GetEnvironmentVariable(name) : null;
            if (value == null && OperatingSystemVersionExtensions.IsWindows())
            {
                value = Environment.GetEnvironmentVariable(name, EnvironmentVariableTarget.Machine);
            }
            return value ?? defaultValue;
        }

        /// <summary>
        /// A boolean from the process's environment (the callers all include it), by the rule of
        /// DebuggingNoTranslate.GetEnvironmentVariable: "true"/"1" and "false"/"0"; other values assert.
        /// </summary>
        public static bool GetSystemEnvironmentVariable(string name, bool defaultValue, bool includeProcess)
        {
            return DebuggingNoTranslate.GetEnvironmentVariable(name, defaultValue);
        }

        /// <summary>
        /// The process's value of the variable, or defaultValue when it is unset or empty.
        /// </summary>
        public static string GetEnvDefault(string name, string defaultValue)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }
    }
}
