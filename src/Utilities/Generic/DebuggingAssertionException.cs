using System;

namespace Lorsalia.Utilities.Generic
{
    /// <summary>
    /// Thrown by Debugging.AlwaysAssert; the message is the translatable message's text.
    /// </summary>
    [Serializable, RequiresBackwardCompatibility]
    public class DebuggingAssertionException : ApplicationException, ISupportsTranslatableMessage
    {
        public TranslatableMessage TranslatableMessage { get; private set; }

        public DebuggingAssertionException(TranslatableMessage message) : base(message.ToString())
        {
            TranslatableMessage = message;
        }
    }
}
