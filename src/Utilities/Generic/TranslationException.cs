/*
 * Keeps the translatable message beside the wrapped exception: the base Message gets its ToString
 * text, such as Name(arg), while TranslatableMessage keeps the parts for translation.
 */
using System;

namespace Lorsalia.Utilities.Generic
{
    /// <summary>
    /// Wraps an exception under a translatable message.
    /// </summary>
    [Serializable, RequiresBackwardCompatibility]
    public class TranslationException : ApplicationException, ISupportsTranslatableMessage
    {
        public TranslatableMessage TranslatableMessage { get; private set; }

        public TranslationException(TranslatableMessage message, Exception innerException)
            : base(message.ToString(), innerException)
        {
            TranslatableMessage = message;
        }
    }
}
