using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;

namespace Lorsalia.Utilities.Generic
{
    /// <summary>
    /// The Debugging class provides a variety of methods to print out debugging
    /// strings. It also provides assertions.
    /// </summary>
    public static class Debugging
    {
        #region DebugMessage overloads
        /// <summary>
        /// Prints the supplied message iff the condition evaluates to true
        /// </summary>
        public static void DebugMessage(bool condition, string msg, params object[] args)
        {
            if (condition)
            {
                DebuggingNoTranslate.OutputDebugString(msg, args);
            }
        }

        /// <summary>
        /// Prints the supplied message iff the user defined condition evaluates to true
        /// </summary>
        public static void DebugMessagePrefix(bool condition, string prefix, string msg, params object[] args)
        {
            if (condition)
            {
                DebuggingNoTranslate.OutputDebugStringPrefix(prefix, msg, args);
            }
        }

        /// <summary>
        /// Prints the supplied message
        /// </summary>
        public static void DebugMessage(string msg, params object[] args)
        {
            DebugMessage(true, msg, args);
        }

        /// <summary>
        /// Outputs the given argument to multiple streams based on the enabled argument.
        /// If enabled is false nothing will be output
        /// </summary>
        /// <param name="enabled">If false nothing will be output</param>
        /// <param name="debugDestination">The output stream to write to, if not null. The message
        /// is also sent to OutputDebugString.</param>
        /// <param name="debugStreamPrefix">The prefix used to qualify the message when outputting to the OutputDebugString stream.</param>
        /// <param name="args">The message arguments</param>
        public static void DebugMessage(
            Boolean enabled,
            TextWriter debugDestination, string debugStreamPrefix, String format, params object[] args)
        {
            DebuggingNoTranslate.DebugMessage(enabled, debugDestination, debugStreamPrefix, format, args);
        }
        #endregion


        #region AlwaysAssert overloads
        /// <summary>
        /// Throws an exception when the expression evaluates to false.
        /// Use this instead of Debug.Assert so that it will work in release as well
        /// as debug mode.
        /// </summary>
        /// <param name="translateId">The message's translate ID. This will be
        /// used in the exception message</param>
        /// <param name="expression">The expression to evaluate</param>
        public static void AlwaysAssert(LogMessageDescriptorNoArgs translateId, bool expression)
        {
            if (!expression)
            {
                throw new DebuggingAssertionException(TranslatableMessage.Create(translateId));
            }
        }

        /// <summary>
        /// Throws an exception when the expression evaluates to false.
        /// Use this instead of Debug.Assert so that it will work in release as well
        /// as debug mode.
        /// </summary>
        /// <param name="translateId">The message's translate ID. This will be
        /// used in the exception message</param>
        /// <param name="expression">The expression to evaluate</param>
        /// <param name="arg1">Message argument 1</param>
        public static void AlwaysAssert<T>(LogMessageDescriptor<T> translateId, bool expression, T arg1)
        {
            if (!expression)
            {
                throw new DebuggingAssertionException(TranslatableMessage.Create(translateId, arg1));
            }
        }

        /// <summary>
        /// Throws an exception when the expression evaluates to false.
        /// Use this instead of Debug.Assert so that it will work in release as well
        /// as debug mode.
        /// </summary>
        /// <param name="translateId">The message's translate ID. This will be
        /// used in the exception message</param>
        /// <param name="expression">The expression to evaluate</param>
        /// <param name="arg1">Message argument 1</param>
        /// <param name="arg2">Message argument 2</param>
        public static void AlwaysAssert<T1, T2>(LogMessageDescriptor<T1, T2> translateId, bool expression, T1 arg1, T2 arg2)
        {
            if (!expression)
            {
                throw new DebuggingAssertionException(TranslatableMessage.Create(translateId, arg1, arg2));
            }
        }

        /// <summary>
        /// Throws an exception when the expression evaluates to false.
        /// Use this instead of Debug.Assert so that it will work in release as well
        /// as debug mode.
        /// </summary>
        /// <param name="translateId">The message's translate ID. This will be
        /// used in the exception message</param>
        /// <param name="expression">The expression to evaluate</param>
        /// <param name="arg1">Message argument 1</param>
        /// <param name="arg2">Message argument 2</param>
        /// <param name="arg3">Message argument 3</param>
        public static void AlwaysAssert<T1, T2, T3>(LogMessageDescriptor<T1, T2, T3> translateId, bool expression, T1 arg1, T2 arg2, T3 arg3)
        {
            if (!expression)
            {
                throw new DebuggingAssertionException(TranslatableMessage.Create(translateId, arg1, arg2, arg3));
            }
        }
        #endregion


        #region AlwaysAssertNoStack overloads
        /// <summary>
        /// Throws an exception when the expression evaluates to false.
        /// Use this instead of Debug.Assert so that it will work in release as well
        /// as debug mode.
        /// </summary>
        /// <param name="translateId">The message's translate ID. Its name is passed
        /// as the exception's name and its translation is the exception message.</param>
        /// <param name="expression">The expression to evaluate</param>
        public static void AlwaysAssertNoStack(LogMessageDescriptorNoArgs translateId, bool expression)
        {
            if (!expression)
            {
                throw new ApplicationExceptionNoStack(translateId.Name, TranslatableMessage.Create(translateId));
            }
        }

        /// <summary>
        /// Throws an exception when the expression evaluates to false.
        /// Use this instead of Debug.Assert so that it will work in release as well
        /// as debug mode.
        /// </summary>
        /// <param name="translateId">The message's translate ID. Its name is passed
        /// as the exception's name and its translation is the exception message.</param>
        /// <param name="expression">The expression to evaluate</param>
        /// <param name="arg1">Message argument 1</param>
        public static void AlwaysAssertNoStack<T1>(LogMessageDescriptor<T1> translateId, bool expression, T1 arg1)
        {
            if (!expression)
            {
                throw new ApplicationExceptionNoStack(translateId.Name, TranslatableMessage.Create(translateId, arg1));
            }
        }

        /// <summary>
        /// Throws an exception when the expression evaluates to false.
        /// Use this instead of Debug.Assert so that it will work in release as well
        /// as debug mode.
        /// </summary>
        /// <param name="translateId">The message's translate ID. Its name is passed
        /// as the exception's name and its translation is the exception message.</param>
        /// <param name="expression">The expression to evaluate</param>
        /// <param name="arg1">Message argument 1</param>
        /// <param name="arg2">Message argument 2</param>
        public static void AlwaysAssertNoStack<T1, T2>(LogMessageDescriptor<T1, T2> translateId, bool expression, T1 arg1, T2 arg2)
        {
            if (!expression)
            {
                throw new ApplicationExceptionNoStack(translateId.Name, TranslatableMessage.Create(translateId, arg1, arg2));
            }
        }
        #endregion
    }
}
