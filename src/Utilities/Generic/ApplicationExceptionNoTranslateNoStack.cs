using System;

namespace Lorsalia.Utilities.Generic
{
    /// <summary>
    /// An exception with a plain, untranslated message whose text leaves out the stack trace.
    /// </summary>
    [Serializable, RequiresBackwardCompatibility]
    public class ApplicationExceptionNoTranslateNoStack : ApplicationException
    {
        public ApplicationExceptionNoTranslateNoStack() : base()
        {
        }

        public ApplicationExceptionNoTranslateNoStack(string message) : base(message)
        {
        }

        public override string StackTrace
        {
            get { return null; }
        }

        public override string ToString()
        {
            return GetType().FullName + ": " + Message;
        }
    }
}
