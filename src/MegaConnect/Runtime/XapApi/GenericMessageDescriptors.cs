using Lorsalia.Utilities.Generic;

namespace Lorsalia.MegaConnect.Runtime.XapApi
{
    [LogMessageDescriptors]
    public static class GenericMessageDescriptors
    {
        /// <summary>Argument: the formatted message.</summary>
        public static LogMessageDescriptor<string> GenericMessage =
            new LogMessageDescriptor<string>(nameof(GenericMessageDescriptors) + "." + nameof(GenericMessage));
        /// <summary>Arguments: the exception's type name, its message and its full text.</summary>
        public static LogMessageDescriptor<string, string, string> GenericException =
            new LogMessageDescriptor<string, string, string>(nameof(GenericMessageDescriptors) + "." + nameof(GenericException));
    }
}
