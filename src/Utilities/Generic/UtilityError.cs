/*
 * Declares this library's error messages as log message descriptors, each built with the name
 * class-dot-field, e.g. UtilityError.DidNotCreateDirectory. The type argument fixes what a message
 * takes: the two directory messages take one string and the others none, so
 * TranslatableMessage.Create accepts only matching arguments.
 */
namespace Lorsalia.Utilities.Generic
{
    [LogMessageDescriptors]
    public static class UtilityError
    {
        public static LogMessageDescriptor<string> DirectoryDoesNotExist =
            new LogMessageDescriptor<string>(nameof(UtilityError) + "." + nameof(DirectoryDoesNotExist));
        public static LogMessageDescriptor<string> DidNotCreateDirectory =
            new LogMessageDescriptor<string>(nameof(UtilityError) + "." + nameof(DidNotCreateDirectory));
        public static LogMessageDescriptorNoArgs CouldNotFindDNSHostName =
            new LogMessageDescriptorNoArgs(nameof(UtilityError) + "." + nameof(CouldNotFindDNSHostName));
        public static LogMessageDescriptorNoArgs CouldNotFindDomain =
            new LogMessageDescriptorNoArgs(nameof(UtilityError) + "." + nameof(CouldNotFindDomain));
        public static LogMessageDescriptorNoArgs DidNotGetCreationEventInTime =
            new LogMessageDescriptorNoArgs(nameof(UtilityError) + "." + nameof(DidNotGetCreationEventInTime));
        public static LogMessageDescriptorNoArgs RunsimultaneouslyDidNotFinishInTime =
            new LogMessageDescriptorNoArgs(nameof(UtilityError) + "." + nameof(RunsimultaneouslyDidNotFinishInTime));
    }
}
