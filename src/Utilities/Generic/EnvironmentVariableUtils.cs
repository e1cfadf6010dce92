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
            if (value == null && OperatingSystem.IsWindows())
            {
                value = Environment.GetEnvironmentVariable(name, EnvironmentVariableTarget.Machine);
            }
            return value ?? defaultValue;
        }

        /// <summary>
        /// As above, for a boolean: "true"/"1" and "false"/"0" (any case); other values assert.
        /// </summary>
        public static bool GetSystemEnvironmentVariable(string name, bool defaultValue, bool includeProcess)
        {
            string value = GetSystemEnvironmentVariable(name, defaultValue.ToString(), includeProcess).Trim().ToLowerInvariant();
            DebuggingNoTranslate.AlwaysAssert(value == "true" || value == "1" || value == "false" || value == "0",
                "Environment variable {0} must be a boolean value, not {1}", name, value);
            return value == "true" || value == "1";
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
