using System;
using System.Collections.Concurrent;

namespace Lorsalia.Utilities.Generic
{
    public class RunSimultaneouslyResult
    {
        public TimeSpan Elapsed { get; internal set; }
        public double TotalMilliseconds { get { return this.Elapsed.TotalMilliseconds; } }
        public int NumberErrors { get { return this.Exceptions.Length; } }
        public Exception[] Exceptions { get; internal set; }
    }
}
