using System;

namespace Lorsalia.Utilities.Generic
{
    public class ActualTimeProvider : ITimeProvider
    {
        public DateTime NowLocal => TimeUtilities.NowLocal;

        public DateTime UtcNow => DateTime.UtcNow;

        public int ScaledMs(int milliseconds) => milliseconds;
    }
}
