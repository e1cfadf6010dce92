namespace Lorsalia.Utilities.Generic
{
    [CppJsonQt]
    public class TimezoneInfo
    {
        /// <summary>
        /// Offset from UTC in minutes, without daylight saving.
        /// </summary>
        public int MinuteOffset { get; set; }
        public string StandardName { get; set; }

        public TimezoneInfo Clone()
        {
            return (TimezoneInfo)MemberwiseClone();
        }
    }
}
