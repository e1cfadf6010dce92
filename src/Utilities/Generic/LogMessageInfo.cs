using System;
using Lorsalia.Utilities.Generic;

namespace Lorsalia.Utilities.Generic
{
    /// <summary>
    /// Used by ListLogMessages.
    /// Refers to the parameters used in abstracted logging.
    /// DescriptorName is a Log Descriptor name as in the DescriptorName column
    /// in the table.
    /// Parameters are the parameters defined for the descriptor. They are separtaed with a pipe | char.
    /// Granularity is a string value than can be either Basic, SI or Debug.
    /// </summary>
    [Serializable]
    [RequiresBackwardCompatibility]
    public class LogMessageInfo
    {
        public LogMessageDescriptorType Purpose { get; internal set; }
        public string Parameters { get; internal set; }
        public string DescriptorName { get; internal set; }

        public override string ToString()
        {
            return string.Format("<LogMessageInfo '{0}', '{1}', '{2}'>", DescriptorName, Parameters, Purpose);
        }
    }
}
