/*
 * Defines a serializable exception for failed assertions, derived from ApplicationException. Every
 * constructor passes its arguments straight to the base class. The type holds no state of its own,
 * so the protected constructor and GetObjectData only move serialization data through the base
 * class. GetObjectData first demands the serialization-formatter permission.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Lorsalia.Utilities.Generic
{
    /// <summary>
    /// Represents an assertion exception.
    /// </summary>
    [Serializable, RequiresBackwardCompatibility]
    public class DebuggingNoTranslateAssertionException : ApplicationException
    {
        public DebuggingNoTranslateAssertionException() : base()
        {
        }

        public DebuggingNoTranslateAssertionException(string message) : base(message)
        {
        }

        public DebuggingNoTranslateAssertionException(
            string message,
            Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Runs when the exception is rebuilt from serialized data and restores whatever the base
        /// class stored.
        /// </summary>
        protected DebuggingNoTranslateAssertionException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }

        [SecurityPermission(
             SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info,
                                           StreamingContext context)
        {
            base.GetObjectData (info, context);
        }
    }
}
