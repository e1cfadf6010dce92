using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;

namespace Lorsalia.Utilities.Generic
{
    /// <summary>
    /// The DebuggingNoTranslate class provides a variety of methods
    /// to print out debugging strings.
    /// </summary>
    public static class DebuggingNoTranslate
    {
        /// <summary>
        /// Print the calling location to the console and
        /// to OutputDebugString. Useful for seeing which functions are called.
        /// For example:
        ///   At file.cs 1234: blah
        /// </summary>
        public static void LogLocation(String message = "",
            [CallerLineNumber] int lineNumber = 0,
            [CallerMemberName] String caller = "",
            [CallerFilePath] String file = "")
        {
            Console.WriteLine("At {0} {1}: {2}", file, lineNumber, message);
            DebuggingNoTranslate.OutputDebugString("At {0} {1}: {2}", file, lineNumber, message);
        }

        public static void OutputDebugStringLocation(
            [CallerLineNumber] Int32 lineNumber = 0,
            [CallerMemberName] String caller = "",
            [CallerFilePath] String file = "")
        {
            OutputDebugString("{0}:{1}", caller, lineNumber);
        }

        public static String InnerMessageOrMessage(this Exception ex)
        {
            if (ex.InnerException == null)
            {
                return ex.Message;
            }

            return ex.InnerException.Message;
        }

        #region AlwaysAssert overloads
        public static void AlwaysAssert(string traceCategory, bool expression, string format, params object[] args)
        {
            if (!expression)
            {
                throw new DebuggingNoTranslateAssertionException(String.Format(format, args));
            }
        }

        public static void AlwaysAssert(bool expression, string msg)
        {
            if (!expression)
            {
                throw new DebuggingNoTranslateAssertionException(msg);
            }
        }

        public static void AlwaysAssert(Exception innerException, bool expression, string msg)
        {
            if (!expression)
            {
                throw new DebuggingNoTranslateAssertionException(msg, innerException);
            }
        }

        /// <summary>
        /// Returns an ApplicationException whose message is the formatted message.
        /// Use this when you want the exception to display the user friendly message.
        /// </summary>
        public static Exception ApplicationException(string fmt, params object[] args)
        {
            return new ApplicationException(String.Format(fmt, args));
        }

        /// <summary>
        /// Returns the value of the environment variable.
        /// Probably not very fast, so you should only use it to initialize statics.
        /// </summary>
        /// <param name="name">The name of the environment variable</param>
        /// <param name="defaultValue">The value to return if the env variable is not defined</param>
        public static string GetEnvironmentVariable(string name, string defaultValue)
        {
            return (Environment.GetEnvironmentVariable(name) ?? defaultValue);
        }

        /// <summary>
        /// Returns the value of the boolean environment variable.
        /// Probably not very fast, so you should only use it to initialize statics.
        /// </summary>
        /// <param name="name">The name of the environment variable</param>
        /// <param name="defaultValue">The value to return if the env variable is not defined</param>
        /// <remarks>
        /// Values are parsed case insensitevly except for 1 and 0 that represent "true"
        /// and "false" respectivly. Any other value will cause the application to assert.
        /// </remarks>
        public static bool GetEnvironmentVariable(string name, bool defaultValue)
        {
            string result = GetEnvironmentVariable(name, defaultValue.ToString()).ToLower();

            if (result == "true" || result == "1")
            {
                return true;
            }
            else if (result == "false" || result == "0")
            {
                return false;
            }
            else
            {
                DebuggingNoTranslate.AlwaysAssert(false, "Environment variable {0} must be a boolean value, not {1}", name, result);
            }
            return false;
        }

        public static string LINUX_LOG_DIR
        {
            get
            {
                return "/var/log/lorsalia";
            }
        }
        #endregion


        /// <summary>
        /// Throws an exception when the expression evaluates to false.
        /// Use this instead of Debug.Assert so that it will work in release as well
        /// as debug mode.
        /// </summary>
        /// <param name="expression">The expression to evaluate</param>
        /// <param name="format">The format string used to create the message</param>
        /// <param name="args">Optional message arguments</param>
        /// <remarks>Unless you know what you are doing use AlwaysAssert(bool, translateId)
        /// and AlwaysAssert(bool, translateId, arg1) in order to allow the message to be
        /// translatable.</remarks>
        public static void AlwaysAssert(bool expression, string format, params object[] args)
        {
            if (!expression)
            {
                throw new DebuggingNoTranslateAssertionException(String.Format(format, args));
            }
        }

        /// <summary>
        /// Throws an exception when the expression evaluates to false.
        /// Use this instead of Debug.Assert so that it will work in release as well
        /// as debug mode. The AlwaysAssert has an empty string as message.
        /// </summary>
        /// <param name="expression">The expression to evaluate</param>
        public static void AlwaysAssert(bool expression)
        {
            if (!expression)
            {
                throw new DebuggingNoTranslateAssertionException();
            }
        }

        #region AlwaysAssertNoStack overloads
        public static void AlwaysAssertNoStack(bool expression, string format, params object[] args)
        {
            if (!expression)
            {
                throw new ApplicationExceptionNoTranslateNoStack(String.Format(format, args));
            }
        }

        public static void AlwaysAssertNoStack(bool expression, string msg)
        {
            if (!expression)
            {
                throw new ApplicationExceptionNoTranslateNoStack(msg);
            }
        }
        #endregion

        /// <summary>
        /// Throws an ObjectDisposed exception when the expression evaluates to false.
        /// Use this instead of Debug.Assert so that it will work in release as well
        /// as debug mode.
        /// </summary>
        /// <param name="expression">The expression to evaluate</param>
        /// <param name="msg">The exception message</param>
        public static void AlwaysAssertNotDisposed(bool expression, string msg)
        {
            if (!expression)
            {
                throw new ObjectDisposedException(msg);
            }
        }

        /// <summary>
        /// Throws an ObjectDisposed exception when the expression evaluates to false.
        /// Use this instead of Debug.Assert so that it will work in release as well
        /// as debug mode.
        /// </summary>
        /// <param name="expression">The expression to evaluate</param>
        /// <param name="format">The format string used to create the message</param>
        /// <param name="args">Optional message arguments</param>
        /// <remarks>Unless you know what you are doing use AlwaysAssertNotDisposed(bool, translateId)
        /// and AlwaysAssertNotDisposed(bool, translateId, arg1) in order to allow the message to be
        /// translatable.</remarks>
        public static void AlwaysAssertNotDisposed(bool expression, string format, params object[] args)
        {
            if (!expression)
            {
                throw new ObjectDisposedException(String.Format(format, args));
            }
        }


        /// <summary>
        /// Throws an exception when the expression evaluates to false.
        /// Use this instead of Debug.Assert so that it will work in release as well
        /// as debug mode. The exception will have an emtpy message.
        /// </summary>
        /// <param name="expression">The expression to evaluate</param>
        public static void AlwaysAssertNoStack(bool expression)
        {
            if (!expression)
            {
                throw new ApplicationExceptionNoTranslateNoStack();
            }
        }

        /// <summary>
        /// Throws an ArgumentException when the expression evaluates to false.
        /// Use this instead of Debug.Assert so that it will work in release as well
        /// as debug mode.
        /// </summary>
        /// <param name="expression">The expression to evaluate</param>
        /// <param name="format">The format string used to create the message</param>
        /// <param name="args">Optional message arguments</param>
        /// <remarks>Unless you know what you are doing use the AlwaysAssertArg(bool, translateId)
        /// and AlwaysAssertArg(bool, translateId, arg1) in order to allow the message to be
        /// translatable.</remarks>
        public static void AlwaysAssertArg(bool expression, string format, params object[] args)
        {
            if (!expression)
            {
                throw new ArgumentException(String.Format(format, args));
            }
        }

        /// <summary>
        /// Throws an ArgumentOutOfRangeException when the object is not null.
        /// </summary>
        /// <param name="expression">The object to check</param>
        /// <param name="format">The message format string</param>
        /// <param name="args">The message arguments</param>
        public static void AlwaysAssertArgNull(object expression, string format, params object[] args)
        {
            if (expression != null)
            {
                throw new ArgumentOutOfRangeException(String.Format(format, args));
            }
        }

        /// <summary>
        /// Throws an ArgumentNullException when the object is null.
        /// </summary>
        /// <param name="expression">The object to check</param>
        /// <param name="format">The message format string</param>
        /// <param name="args">The message arguments</param>
        public static void AlwaysAssertArgNotNull(object expression, string format, params object[] args)
        {
            if (expression == null)
            {
                throw new ArgumentNullException(String.Format(format, args));
            }
        }

        #region DebugMessage overloads
        public static String FormatNoException(string format, params object[] args)
        {
            String formatted = format;
            if (args.Length > 0)
            {
                try
                {
                    formatted = String.Format(formatted, args);
                }
                catch
                {
                    formatted = "****** ERROR FORMATTING DEBUG MESSAGE: " + formatted;
                }
            }
            return formatted;
        }

        public static void DebugMessage(
            bool enabled,
            TextWriter debugDestination, string debugStreamPrefix, string format, params object[] args)
        {
            if (enabled)
            {
                String str = FormatNoException(format, args);

                if (debugDestination != null)
                {
                    debugDestination.WriteLine(str);
                }
            }

            OutputDebugString(enabled, debugStreamPrefix + format, args);
        }
        #endregion


        #region OutputDebugString & its overloads
        internal static void OutputDebugString(string lpOutputString)
        {
            if (OperatingSystemVersionExtensions.IsLinux())
            {
                CriticalMessageLog.ProcessLog(LINUX_LOG_DIR, lpOutputString);
                return;
            }
            NativeMethods.OutputDebugString(lpOutputString);
        }

        static string s_ProgName = Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName);

        public static void OutputDebugStringPrefix(string prefix, string format, params object[] args)
        {
            string formatted = FormatNoException(format, args);

            if (OperatingSystemVersionExtensions.IsLinux())
            {
                formatted = prefix + formatted;
                formatted = formatted.Replace("\n", "\n" + prefix);
                formatted = Regex.Replace(formatted, @"(\r?\n?)+$", ""); // Strip out trailing line breaks if present

                OutputDebugString(formatted);
            }
            else
            {
                string tagAndProcess = "LorsaliaDebug" + " [" + s_ProgName + "/" + Thread.CurrentThread.ManagedThreadId.ToString() + "] " + prefix;
                formatted = tagAndProcess + formatted;
                formatted = formatted.Replace("\n", "\n" + tagAndProcess);
                formatted = Regex.Replace(formatted, @"(\r?\n?)+$", ""); // Strip out trailing line breaks if present

                // Append a single crlf to the output debug string
                NativeMethods.OutputDebugString(formatted + "\r\n");
            }
        }

        /// <summary>
        /// Prints the specified message via OutputDebugString.
        /// </summary>
        /// <param name="format">The string to print to the debug message stream.</param>
        /// <param name="args">Optional message arguments</param>
        public static void OutputDebugString(string format, params object[] args)
        {
            OutputDebugStringPrefix("", format, args);
        }

        /// <summary>
        /// Prints the supplied message if and only if the condition evaluates to true
        /// </summary>
        public static void OutputDebugString(Boolean condition, string msg, params object[] args)
        {
            if (condition)
            {
                OutputDebugStringPrefix("", msg, args);
            }
        }

        /// <summary>
        /// Prints the supplied message if and only if the condition evaluates to true
        /// </summary>
        public static void OutputDebugStringPrefix(Boolean condition, string prefix, string msg, params object[] args)
        {
            if (condition)
            {
                OutputDebugStringPrefix(prefix, msg, args);
            }
        }
        #endregion
    }
}
