using System;

namespace Lorsalia.Utilities.Generic
{
    public class TimeBaseTimeProvider : ITimeProvider
    {
        DateTime m_Base;
        DateTime m_BaseRealTime;

        public TimeBaseTimeProvider(DateTime? baseTime = default, double multiplier = 1)
        {
            this.Base = baseTime ?? DateTime.UtcNow;
            this.Multiplier = multiplier;
        }

        public DateTime Base
        {
            get
            {
                return m_Base;
            }
            set
            {
                m_Base = value.ToUniversalTime();
                m_BaseRealTime = DateTime.UtcNow;
            }
        }

        public double Multiplier { get; set; }

        public DateTime NowLocal => UtcNow.ToLocalTime();

        public DateTime UtcNow
        {
            get
            {
                var inTime = DateTime.UtcNow - m_BaseRealTime;
                return Base + TimeSpan.FromMilliseconds(inTime.TotalMilliseconds * Multiplier);
            }
        }

        public int ScaledMs(int milliseconds) => (int)(milliseconds / Multiplier);
    }
}
