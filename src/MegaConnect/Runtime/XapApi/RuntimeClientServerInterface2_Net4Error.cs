/*
 * Declares two log descriptors without arguments; each name is the class name and the field name
 * joined by a dot, so renaming a field also renames its descriptor.
 */
using Lorsalia.Utilities.Generic;

namespace Lorsalia.MegaConnect.Runtime.XapApi
{
    [LogMessageDescriptors]
    public static class RuntimeClientServerInterface2_Net4Error
    {
        public static LogMessageDescriptorNoArgs LogFilterFunctionNotSet =
            new LogMessageDescriptorNoArgs(nameof(RuntimeClientServerInterface2_Net4Error) + "." + nameof(LogFilterFunctionNotSet));
        public static LogMessageDescriptorNoArgs DoNotHaveAnEventToLog =
            new LogMessageDescriptorNoArgs(nameof(RuntimeClientServerInterface2_Net4Error) + "." + nameof(DoNotHaveAnEventToLog));
    }
}
