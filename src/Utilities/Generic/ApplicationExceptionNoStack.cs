using System;

namespace Lorsalia.Utilities.Generic
{
    /// <summary>
    /// An exception meant for the user: it carries a translatable message and the name of its
    /// descriptor, and its text leaves out the stack trace.
    /// </summary>
    [Serializable, RequiresBackwardCompatibility]
    public class ApplicationExceptionNoStack : ApplicationException, ISupportsTranslatableMessage
    {
        public string Name { get; private set; }
        public TranslatableMessage TranslatableMessage { get; private set; }

        public ApplicationExceptionNoStack(string name, TranslatableMessage message) : base(message.ToString())
        {
            Name = name;
            TranslatableMessage = message;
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
