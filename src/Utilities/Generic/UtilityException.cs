/*
 * Declares one descriptor, named UtilityException.ExceptionOnHostAddressLessThanGreaterThan,
 * taking one string argument.
 */
namespace Lorsalia.Utilities.Generic
{
    [LogMessageDescriptors]
    public static class UtilityException
    {
        public static LogMessageDescriptor<string> ExceptionOnHostAddressLessThanGreaterThan =
            new LogMessageDescriptor<string>(nameof(UtilityException) + "." + nameof(ExceptionOnHostAddressLessThanGreaterThan));
    }
}
