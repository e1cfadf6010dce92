/*
 * Names log messages; through the generic type arguments, each descriptor records how many
 * arguments, up to three, and of which types, the message takes. The base class stores only the
 * name. The subclasses add nothing but their type parameters. LogMessageDescriptorsAttribute is a
 * member-less marker for classes or structs.
 */
using System;

namespace Lorsalia.Utilities.Generic
{
    /// <summary>
    /// Describes a log message that user code can send to the logger.
    /// </summary>
    public abstract class LogMessageDescriptor
    {
        /// <summary>
        /// Set once by the constructor; the private setter keeps outside code from changing it
        /// afterwards.
        /// </summary>
        public string Name
        {
            get;
            private set;
        }
        protected LogMessageDescriptor(string name)
        {
            Name = name;
        }
    }

    public class LogMessageDescriptorNoArgs : LogMessageDescriptor
    {
        public LogMessageDescriptorNoArgs(string name) : base(name)
        {
        }
    }

    public class LogMessageDescriptor<P1> : LogMessageDescriptor
    {
        public LogMessageDescriptor(string name) : base(name)
        {
        }
    }

    public class LogMessageDescriptor<P1, P2> : LogMessageDescriptor
    {
        public LogMessageDescriptor(string name) : base(name)
        {
        }
    }

    public class LogMessageDescriptor<P1, P2, P3> : LogMessageDescriptor
    {
        public LogMessageDescriptor(string name) : base(name)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class LogMessageDescriptorsAttribute : Attribute
    {
        public LogMessageDescriptorsAttribute() : base()
        {
        }
    }
}
