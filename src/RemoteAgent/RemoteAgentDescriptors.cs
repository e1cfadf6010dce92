/*
 * Declares one log descriptor whose two arguments are a session change event and an int; its name
 * is the class and field name joined by a dot.
 */
using Lorsalia.Utilities.Generic;

namespace Lorsalia.RemoteAgent
{
    [LogMessageDescriptors]
    public static class RemoteAgentDescriptors
    {
        public static LogMessageDescriptor<SessionChangeEvents, int> RdpSessionOfInterestStateChanged =
            new LogMessageDescriptor<SessionChangeEvents, int>(nameof(RemoteAgentDescriptors) + "." + nameof(RdpSessionOfInterestStateChanged));
    }
}
