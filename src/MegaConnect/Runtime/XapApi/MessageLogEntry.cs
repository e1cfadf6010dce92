/*
 * Turns a typed log descriptor and its arguments into a plain entry that the management service
 * can receive: the descriptor's name, every argument as text, the level and module, and the ids
 * copied from a context. The three generic Create overloads match descriptors of one, two and
 * three parameters, so the argument types are checked against the descriptor at compile time; each
 * packs its arguments into an object array for the one private constructor.
 */
using System;
using System.Linq;
using Lorsalia.Utilities.Generic;

namespace Lorsalia.MegaConnect.Runtime.XapApi
{
    /// <summary>
    /// A log event sent to the management service: the descriptor's name and its arguments as
    /// text, with the level, module and the ids of its context.
    /// </summary>
    [Serializable, RequiresBackwardCompatibility, CppJsonQt]
    public class MessageLogEntry : LogMessageInitial
    {
        public string DescriptorName { get; set; }
        public string[] Arguments { get; set; }
        public string EndUserId { get; set; }
        public string EndUserSessionId { get; set; }
        public string RemoteSessionId { get; set; }
        public string RemoteHostId { get; set; }
        public string TenantId { get; set; }

        /// <summary>
        /// Leaves every field null; ToString still works because a null Arguments prints as an
        /// empty list.
        /// </summary>
        public MessageLogEntry()
        {
        }

        private MessageLogEntry(LogMessageDescriptor descriptor, object[] args, PriorityLevel level, string module, LogMessageContext ctx)
            : base(level, module)
        {
            DescriptorName = descriptor.Name;
            // The array has one slot per argument in order; a null argument stays null rather than
            // becoming empty text.
            Arguments = args.Select(a => a?.ToString()).ToArray();
            // With a null context all five ids stay null.
            if (ctx != null)
            {
                EndUserId = ctx.EndUserId;
                EndUserSessionId = ctx.EndUserSessionId;
                RemoteSessionId = ctx.RemoteSessionId;
                RemoteHostId = ctx.RemoteHostId;
                TenantId = ctx.TenantId;
            }
        }

        public static MessageLogEntry Create<P1>(LogMessageDescriptor<P1> descriptor, P1 arg1,
            PriorityLevel level, string module, LogMessageContext ctx)
        {
            return new MessageLogEntry(descriptor, new object[] { arg1 }, level, module, ctx);
        }

        public static MessageLogEntry Create<P1, P2>(LogMessageDescriptor<P1, P2> descriptor, P1 arg1, P2 arg2,
            PriorityLevel level, string module, LogMessageContext ctx)
        {
            return new MessageLogEntry(descriptor, new object[] { arg1, arg2 }, level, module, ctx);
        }

        public static MessageLogEntry Create<P1, P2, P3>(LogMessageDescriptor<P1, P2, P3> descriptor, P1 arg1, P2 arg2, P3 arg3,
            PriorityLevel level, string module, LogMessageContext ctx)
        {
            return new MessageLogEntry(descriptor, new object[] { arg1, arg2, arg3 }, level, module, ctx);
        }

        public override string ToString()
        {
            // Example: name A.B with arguments "x" and null prints as "<MessageLogEntry A.B(x, )
            // ...>", since string.Join writes a null element as empty text.
            return $"<MessageLogEntry {DescriptorName}({string.Join(", ", Arguments ?? new string[0])}) {base.ToString()}>";
        }
    }
}
