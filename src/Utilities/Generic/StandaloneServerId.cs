/*
 * Identifies a standalone server by a text id and a numeric instance, and prints both inside angle
 * brackets.
 */
using System;

namespace Lorsalia.Utilities.Generic
{
    [Serializable, RequiresBackwardCompatibility]
    public class StandaloneServerId
  {
        public string ServerId { get; set; }
        public Int64 InstanceId { get; set; }

        public override string ToString()
        {
            return string.Format("<StandaloneServerId {0} {1}>", ServerId, InstanceId);
        }
    }
}
