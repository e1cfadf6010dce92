/*
 * Keeps only the descriptor's name and the argument array, so a serialized message needs no
 * descriptor object and can be translated later by name. The generic Create overloads tie the
 * count and types of the arguments to the descriptor's type parameters, so a mismatch fails at
 * compile time. ToString, Equals and GetHashCode all work from the same two values, so equal
 * messages also hash alike.
 */
using System;
using System.Linq;

namespace Lorsalia.Utilities.Generic
{
    /// <summary>
    /// A message named by its descriptor together with the arguments it was created with, so that it
    /// can be translated later. Two messages are equal when their names and arguments are equal.
    /// </summary>
    [Serializable, RequiresBackwardCompatibility]
    public class TranslatableMessage
    {
        public string DescriptorName { get; private set; }
        public object[] Arguments { get; private set; }

        /// <summary>
        /// Private, so messages are built only through Create, whose signatures match each argument
        /// to the descriptor's type.
        /// </summary>
        private TranslatableMessage(LogMessageDescriptor descriptor, params object[] args)
        {
            DescriptorName = descriptor.Name;
            Arguments = args;
        }

        public static TranslatableMessage Create(LogMessageDescriptorNoArgs descriptor)
        {
            return new TranslatableMessage(descriptor);
        }

        public static TranslatableMessage Create<T1>(LogMessageDescriptor<T1> descriptor, T1 arg1)
        {
            return new TranslatableMessage(descriptor, arg1);
        }

        public static TranslatableMessage Create<T1, T2>(LogMessageDescriptor<T1, T2> descriptor, T1 arg1, T2 arg2)
        {
            return new TranslatableMessage(descriptor, arg1, arg2);
        }

        public static TranslatableMessage Create<T1, T2, T3>(LogMessageDescriptor<T1, T2, T3> descriptor, T1 arg1, T2 arg2, T3 arg3)
        {
            return new TranslatableMessage(descriptor, arg1, arg2, arg3);
        }

        public override string ToString()
        {
            // Example: a descriptor named A.B with no arguments prints as A.B; with arguments 5
            // and null it prints as A.B(5, null).
            if (Arguments.Length == 0)
            {
                return DescriptorName;
            }
            return DescriptorName + "(" + string.Join(", ", Arguments.Select(a => a ?? "null")) + ")";
        }

        public override bool Equals(object obj)
        {
            var other = obj as TranslatableMessage;
            // SequenceEqual compares the arguments pairwise with their own Equals, so order
            // matters and two null arguments match.
            return other != null && other.DescriptorName == DescriptorName && other.Arguments.SequenceEqual(Arguments);
        }

        public override int GetHashCode()
        {
            int hash = DescriptorName.GetHashCode();
            foreach (var arg in Arguments)
            {
                // Null arguments add 0; with name hash h and two int arguments 1 and 2 the result
                // is (h*31+1)*31+2, which wraps on overflow unless the build checks arithmetic.
                hash = hash * 31 + (arg?.GetHashCode() ?? 0);
            }
            return hash;
        }
    }
}
