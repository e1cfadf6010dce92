/*
 * Checks the date and time-zone helpers of TimeUtilities, the real and scaled time providers, and
 * the timers that collect call counts and milliseconds under a name. Timer tests open sections by
 * name, read totals back with GetTimerData, and merge or print them through static
 * NamedTimerCollection members; only the Timed.Block test uses the shared global collection.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Lorsalia.Utilities.Generic;
using Xunit;

namespace RemoteAgentServiceNRA.Tests
{
    /// <summary>TimeUtilities, the time providers, Timed.Block and NamedTimerCollection.</summary>
    public class TimeAndTimingTests
    {
        static DateTime D(string s) => DateTime.Parse(s, CultureInfo.InvariantCulture);

        [Theory]
        [InlineData("Asia/Calcutta", 330)]
        public void IanaTimeZone_IsFoundThroughItsWindowsZone(string iana, int offsetMinutes)
        {
            Assert.Equal(TimeSpan.FromMinutes(offsetMinutes), TimeUtilities.IanaTimeZoneToTimeZoneInfo(iana).BaseUtcOffset);
        }

        [Theory]
        [InlineData("Tokyo Standard Time", 540)]
        [InlineData("Europe/Berlin", 60)]
        [InlineData("Nowhere/Town", -180)]
        [InlineData(null, -180)]
        public void GetTimeZoneForUse_TakesIanaOrWindowsIdsElseTheDefault(string id, int offsetMinutes)
        {
            // Windows and IANA ids are both accepted; an unknown id or null falls back to the
            // given zone, here -3 hours (-180 minutes).
            var fallback = TimeZoneInfo.CreateCustomTimeZone("fallback", TimeSpan.FromHours(-3), "fallback", "fallback");
            Assert.Equal(TimeSpan.FromMinutes(offsetMinutes), TimeUtilities.GetTimeZoneForUse(id, fallback).BaseUtcOffset);
        }

        [Fact]
        public void UtcString_KeepsEveryTickAndParsesBack()
        {
            var t = new DateTime(2013, 1, 28, 1, 47, 14, DateTimeKind.Utc).AddTicks(9808294);
            // Seven fractional digits keep every tick and the Z marks UTC, so parsing back yields
            // the same value with Kind Utc; rounding keeps the Kind too.
            Assert.Equal("2013-01-28T01:47:14.9808294Z", t.ToUtcString());
            var back = t.ToUtcString().FromUtcString();
            Assert.Equal(t, back);
            Assert.Equal(DateTimeKind.Utc, back.Kind);
            Assert.Equal(DateTimeKind.Utc, t.Round(TimeSpan.FromSeconds(1)).Kind);
        }

        [Theory]
        [InlineData("2024-05-15 10:00:29.999", "2024-05-15 10:00:00")]
        [InlineData("2024-05-15 10:00:30", "2024-05-15 10:01:00")]
        public void Round_GoesToTheNearestStepWithHalfUp(string value, string expected)
        {
            // Rounding goes to the nearest minute with a half going up: 29.999 s rounds down to
            // 10:00, 30 s up to 10:01; the TimeSpan overload does the same.
            Assert.Equal(D(expected), D(value).Round(TimeSpan.FromMinutes(1)));
            var day = D("2024-05-15");
            Assert.Equal(D(expected) - day, (D(value) - day).Round(TimeSpan.FromMinutes(1)));
        }

        [Theory]
        [InlineData("2024-05-15 14:30", DayOfWeek.Monday, "2024-05-13")]
        [InlineData("2024-05-12 08:00", DayOfWeek.Monday, "2024-05-06")]
        [InlineData("2024-05-13 08:00", DayOfWeek.Monday, "2024-05-13")]
        public void StartOfWeek_IsMidnightOfTheLatestStartDay(string value, DayOfWeek start, string expected)
        {
            // The result is midnight on the latest start day at or before the value: Wednesday 15
            // May goes to Monday 13 May, Sunday 12 May to Monday 6 May, and a Monday stays itself.
            Assert.Equal(D(expected), D(value).StartOfWeek(start));
        }

        [Theory]
        [InlineData(TimeRange.Day, "2024-05-15 10:00", "2024-05-17 00:00", "2024-05-15 2024-05-16")]
        [InlineData(TimeRange.Week, "2024-05-15 10:00", "2024-05-27 00:00", "2024-05-12 2024-05-19 2024-05-26")]
        [InlineData(TimeRange.Month, "2024-01-31 00:00", "2024-03-01 00:00", "2024-01-01 2024-02-01")]
        [InlineData(TimeRange.Year, "2023-06-01 00:00", "2024-01-02 00:00", "2023-01-01 2024-01-01")]
        [InlineData(TimeRange.Day, "2024-05-17 00:00", "2024-05-15 00:00", "")]
        public void TimeRanges_CoverTheSpanInWholeAdjacentUnits(TimeRange by, string min, string max, string starts)
        {
            // Ranges begin at the start of the unit holding min and go on while a range starts
            // before max; weeks here begin on Sunday (12, 19, 26 May), and a min after max yields
            // none.
            var ranges = TimeUtilities.TimeRanges(D(min), D(max), by).ToList();
            Assert.Equal(starts, string.Join(" ", ranges.Select(r => r.Item1.ToString("yyyy-MM-dd"))));
            for (int i = 1; i < ranges.Count; i++)
                Assert.Equal(ranges[i - 1].Item2, ranges[i].Item1);
            // An unknown TimeRange value throws ArgumentException; ToList makes the sequence run
            // inside the assert.
            Assert.Throws<ArgumentException>(() => TimeUtilities.TimeRanges(D(min), D(min).AddDays(1), (TimeRange)9).ToList());
        }

        [Fact]
        public void TimeProviders_ActualFollowsTheClockAndTimeBaseScalesFromItsBase()
        {
            var actual = new ActualTimeProvider();
            Assert.True((DateTime.UtcNow - actual.UtcNow).Duration() < TimeSpan.FromSeconds(1));
            Assert.Equal(500, actual.ScaledMs(500));

            var start = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // With factor 100 the clock runs from start a hundred times faster, so 100 ms of sleep
            // shows as about 10 s, and ScaledMs divides: 1000 ms becomes 10.
            var scaled = new TimeBaseTimeProvider(start, 100);
            Thread.Sleep(100);
            var passed = scaled.UtcNow - start;
            Assert.InRange(passed, TimeSpan.FromSeconds(9), TimeSpan.FromSeconds(60));
            Assert.Equal(start.Add(passed).ToLocalTime(), scaled.NowLocal, TimeSpan.FromSeconds(30));
            Assert.Equal(10, scaled.ScaledMs(1000));
        }

        static void TimedSectionForTest()
        {
            // Without arguments the block is recorded under the calling method's name in the
            // global timers.
            using (Timed.Block())
            {
                Thread.Sleep(30);
            }
        }

        [Fact]
        public void TimedBlock_CountsCallsAndTimeUnderTheCallersName()
        {
            TimedSectionForTest();
            TimedSectionForTest();
            // The global timers are shared, so Single needs this method name unused elsewhere; two
            // 30 ms calls give a count of 2 and at least 55 ms.
            var data = NamedTimerCollection.GlobalTimers.GetTimerData().Single(t => t.Name == nameof(TimedSectionForTest));
            Assert.Equal(2, data.Count);
            Assert.InRange(data.TotalMs, 55, 1000);
            Assert.Null(Timed.Block(null));
        }

        [Fact]
        public void TimedSection_LeavesOutPausedTimeAndRecordsSectionsRunningAtOnce()
        {
            var timers = new NamedTimerCollection("test");
            // 30 ms, a 400 ms pause and 30 ms more: the 440 ms upper bound proves the pause is
            // left out.
            using (var section = timers.TimedSection("paused"))
            {
                Thread.Sleep(30);
                section.Pause();
                Thread.Sleep(400);
                section.Resume();
                Thread.Sleep(30);
            }
            // Two nested sections of one name are open at once, raising its peak to 2 and its
            // count to 3.
            using (timers.TimedSection("paused"))
            using (timers.TimedSection("paused"))
            {
            }
            using (var barrier = new Barrier(3))
            {
                // The barrier of 3 holds each thread inside its section until all three have
                // entered, so the peak is exactly 3.
                ThreadUtilities.RunSimultaneously(3, n => { using (timers.TimedSection("parallel")) { barrier.SignalAndWait(); } });
            }
            // Reading with reset clears the collection, so the next read is empty.
            var data = timers.GetTimerData(reset: true).ToDictionary(t => t.Name);
            Assert.InRange(data["paused"].TotalMs, 55, 440);
            Assert.Equal(3, data["paused"].Count);
            Assert.Equal(2, data["paused"].MaxInParallel);
            Assert.Equal(3, data["parallel"].MaxInParallel);
            Assert.Empty(timers.GetTimerData());
        }

        [Fact]
        public void MergeResults_AddsCountsAndTimesAndCombinesPeaks()
        {
            var merged = NamedTimerCollection.MergeResults(
                new List<TimerData> { new TimerData { Name = "A", Count = 3, TotalMs = 10, MaxInParallel = 2 }, new TimerData { Name = "B", Count = 1, TotalMs = 7, MaxInParallel = 1 } },
                new List<TimerData> { new TimerData { Name = "A", Count = 5, TotalMs = 20, MaxInParallel = 4 } }).ToDictionary(t => t.Name);
            var a = merged["A"];
            // For A counts and totals add (3+5, 10+20), the peak and MaxInParallelMax take the
            // larger, 4, and MaxInParallelSum adds the peaks, 2+4; B, in one list only, passes
            // through.
            Assert.Equal((8, 30L, 4, 4, 6), (a.Count, a.TotalMs, a.MaxInParallel, a.MaxInParallelMax, a.MaxInParallelSum));
            Assert.Equal((1, 7L), (merged["B"].Count, merged["B"].TotalMs));
        }

        [Fact]
        public void WriteResults_ListsCalledTimersLargestTotalFirst()
        {
            // The invariant culture fixes the thousands separator and decimal point.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            var writer = new StringWriter();
            NamedTimerCollection.WriteResults(writer, new List<TimerData>
            {
                new TimerData { Name = "small", Count = 2, TotalMs = 3 },
                new TimerData { Name = "never", Count = 0, TotalMs = 0 },
                new TimerData { Name = "big", Count = 4, TotalMs = 1000 },
            });
            var lines = writer.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(3, lines.Length);
            Assert.Equal(new[] { "Name", "Calls", "Total", "(ms)", "Avg.", "(ms)" }, lines[0].Split(' ', StringSplitOptions.RemoveEmptyEntries));
            // Timers with no calls are left out and the rest sorted by total, largest first; the
            // average is total over calls, 1000/4 = 250.0 and 3/2 = 1.5.
            Assert.Equal(new[] { "big", "4", "1,000", "250.0" }, lines[1].Split(' ', StringSplitOptions.RemoveEmptyEntries));
            Assert.Equal(new[] { "small", "2", "3", "1.5" }, lines[2].Split(' ', StringSplitOptions.RemoveEmptyEntries));

            writer = new StringWriter();
            NamedTimerCollection.WriteResults(writer, new List<TimerData>());
            Assert.Equal("No timing information has been captured" + Environment.NewLine, writer.ToString());
        }
    }
}
