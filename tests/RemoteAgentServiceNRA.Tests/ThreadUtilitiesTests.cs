/*
 * Exercises the polling, retry, sleeping and thread helpers of ThreadUtilities and the retry loop
 * of ServerUtilities.MainThreadProcessing. Timing checks use wide bounds so slow machines still
 * pass, and a thread left blocked by a test is released before its wait handle is disposed.
 * NoWaitEvent replaces the wait between tries so retries run at once and can be counted.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Lorsalia.CloudConnect.Common;
using Lorsalia.Utilities.Generic;
using Xunit;

namespace RemoteAgentServiceNRA.Tests
{
    /// <summary>ThreadUtilities and ServerUtilities.MainThreadProcessing.</summary>
    public class ThreadUtilitiesTests
    {
        static readonly TimeSpan Ms10 = TimeSpan.FromMilliseconds(10);

        [Fact]
        public void GuaranteedSleep_SleepsAtLeastTheTimeAndSkipsNonPositiveTimes()
        {
            // At least 60 ms must pass; a negative time returns at once, checked as under 50 ms.
            var sw = Stopwatch.StartNew();
            ThreadUtilities.GuaranteedSleep(TimeSpan.FromMilliseconds(60));
            Assert.True(sw.ElapsedMilliseconds >= 60);
            sw.Restart();
            ThreadUtilities.GuaranteedSleep(TimeSpan.FromSeconds(-5));
            Assert.True(sw.ElapsedMilliseconds < 50);
        }

        [Fact]
        public void PollUntil_ReturnsOnceThePredicateHolds_IgnoringItsExceptions()
        {
            int calls = 0;
            // The first call throws and is ignored, the second returns false and the third true,
            // so at least one 10 ms interval passes before success.
            var took = ThreadUtilities.PollUntil(() =>
            {
                if (++calls == 1) throw new InvalidOperationException();
                return calls == 3;
            }, TimeSpan.FromSeconds(5), Ms10);
            Assert.Equal(3, calls);
            Assert.InRange(took, Ms10, TimeSpan.FromSeconds(5));
            // A predicate true on the first call returns TimeSpan.Zero with the default timeout
            // and interval.
            Assert.Equal(TimeSpan.Zero, ThreadUtilities.PollUntil(() => true));
        }

        [Fact]
        public void PollUntil_OnTimeoutThrowsOrReturnsMaxValue()
        {
            var ex = Assert.Throws<DebuggingNoTranslateAssertionException>(() =>
                ThreadUtilities.PollUntil(() => false, TimeSpan.FromMilliseconds(100), Ms10, message: "never true"));
            Assert.Equal("never true", ex.Message);
            Assert.Equal(TimeSpan.MaxValue, ThreadUtilities.PollUntil(() => false, TimeSpan.FromMilliseconds(50), Ms10, throwOnTimeout: false));
            // A timeout shorter than the interval throws even though the predicate would be true.
            Assert.Throws<DebuggingNoTranslateAssertionException>(() => ThreadUtilities.PollUntil(() => true, Ms10, TimeSpan.FromSeconds(1)));
            // With ignoreExceptions false the predicate's own exception comes through.
            Assert.Throws<InvalidOperationException>(() =>
                ThreadUtilities.PollUntil(() => throw new InvalidOperationException(), TimeSpan.FromSeconds(1), Ms10, ignoreExceptions: false));
        }

        [Fact]
        public void TryUntil_RetriesUntilTheFunctionSucceeds()
        {
            int calls = 0;
            // A null filter retries every exception: calls 1 and 2 throw, call 3 returns 42.
            int result = ThreadUtilities.TryUntil(() => ++calls < 3 ? throw new TimeoutException() : 42, null, TimeSpan.FromSeconds(5), Ms10);
            Assert.Equal((42, 3), (result, calls));
        }

        [Fact]
        public void TryUntil_StopsOnAnExceptionNotToIgnoreOrOnTimeout()
        {
            int calls = 0;
            // The filter returns false for TimeoutException, which stops the loop after one call
            // and rethrows it.
            Assert.Throws<TimeoutException>(() => ThreadUtilities.TryUntil<int>(() => { calls++; throw new TimeoutException(); },
                ex => !(ex is TimeoutException), TimeSpan.FromSeconds(5), Ms10));
            Assert.Equal(1, calls);

            // On timeout with a message the last exception is wrapped in an ApplicationException
            // carrying that message; without a message the last exception itself is thrown.
            var timedOut = Assert.Throws<ApplicationException>(() => ThreadUtilities.TryUntil<int>(() => throw new TimeoutException(),
                null, TimeSpan.FromMilliseconds(100), Ms10, "gave up"));
            Assert.Equal("gave up", timedOut.Message);
            Assert.IsType<TimeoutException>(timedOut.InnerException);
            Assert.Throws<TimeoutException>(() => ThreadUtilities.TryUntil<int>(() => throw new TimeoutException(), null, TimeSpan.FromMilliseconds(50), Ms10));
        }

        [Fact]
        public void RunSimultaneously_RunsEachNumberOnItsOwnThreadAndCollectsExceptions()
        {
            var seen = new ConcurrentDictionary<int, string>();
            // Each number from 0 to 3 runs on its own thread named RunSimultaneously-n; an
            // exception in one is collected in the result instead of being thrown.
            var result = ThreadUtilities.RunSimultaneously(4, n =>
            {
                seen[n] = Thread.CurrentThread.Name;
                if (n == 2) throw new InvalidOperationException("two");
            });
            Assert.Equal(new[] { 0, 1, 2, 3 }, seen.Keys.OrderBy(k => k));
            Assert.Equal("RunSimultaneously-3", seen[3]);
            Assert.Equal(1, result.NumberErrors);
            Assert.Equal("two", result.Exceptions.Single().Message);
        }

        [Fact]
        public void RunSimultaneously_OverItemsHandsEachItemToOneThread()
        {
            var items = Enumerable.Range(100, 7).ToList();
            var done = new ConcurrentBag<(int item, int index, int thread)>();
            // Seven items over three threads: the item at index i goes to thread i % 3, so thread
            // 0 gets indexes 0, 3 and 6.
            ThreadUtilities.RunSimultaneously(3, items, (item, index, thread) => done.Add((item, index, thread)));
            Assert.Equal(items, done.Select(d => d.item).OrderBy(i => i));
            Assert.All(done, d => Assert.Equal((items[d.index], d.index % 3), (d.item, d.thread)));
        }

        [Fact]
        public void RunSimultaneously_ThrowsWhenAThreadOutlastsTheWaitTime()
        {
            using (var release = new ManualResetEventSlim())
            {
                var ex = Assert.Throws<DebuggingAssertionException>(() =>
                    ThreadUtilities.RunSimultaneously(2, n => { if (n == 1) release.Wait(); }, TimeSpan.FromMilliseconds(100)));
                Assert.Equal(UtilityError.RunsimultaneouslyDidNotFinishInTime.Name, ex.TranslatableMessage.DescriptorName);
                // Setting the event lets the blocked thread end before the using block disposes
                // the event.
                release.Set();
            }
        }

        [Fact]
        public void StartOnBackgroundThread_RunsTheActionOnANamedBackgroundThread()
        {
            using (var ran = new ManualResetEventSlim())
            {
                string name = null;
                bool background = false;
                ThreadUtilities.StartOnBackgroundThread(() => { name = Thread.CurrentThread.Name; background = Thread.CurrentThread.IsBackground; ran.Set(); }, "worker");
                Assert.True(ran.Wait(5000));
                Assert.Equal(("worker", true), (name, background));
                // With startThread false the thread comes back marked background but not started.
                Assert.Equal(System.Threading.ThreadState.Background | System.Threading.ThreadState.Unstarted, ThreadUtilities.StartOnBackgroundThread(() => { }, startThread: false).ThreadState);
            }
        }

        /// <summary>Ends the 30 s wait between tries at once, reporting it unset.</summary>
        class NoWaitEvent : EventWaitHandle
        {
            /// <summary>
            /// Counts the waits, one per failed try.
            /// </summary>
            public int Waits;
            public NoWaitEvent() : base(false, EventResetMode.ManualReset) { }
            /// <summary>
            /// Returning false reports the abort event unset, so processing goes on to the next
            /// try.
            /// </summary>
            public override bool WaitOne(TimeSpan timeout) { Waits++; return false; }
        }

        [Fact]
        public void MainThreadProcessing_RetriesAfterAnExceptionUntilTheWorkEnds()
        {
            int calls = 0;
            var errors = new List<Exception>();
            using (var abort = new NoWaitEvent())
            {
                // Calls 1 and 2 throw and go to the error callback, call 3 succeeds and ends the
                // processing.
                ServerUtilities.MainThreadProcessing("Test", () => { if (++calls < 3) throw new InvalidOperationException("try " + calls); }, errors.Add, abort);
                Assert.Equal(3, calls);
                Assert.Equal(new[] { "try 1", "try 2" }, errors.Select(e => e.Message));
                Assert.Equal(2, abort.Waits);
            }
        }

        [Fact]
        public void MainThreadProcessing_StopsWhenTheAbortEventIsSetDuringTheWait()
        {
            int calls = 0;
            using (var abort = new ManualResetEvent(false))
            {
                var sw = Stopwatch.StartNew();
                // The abort event is set 200 ms in, during the wait after the first failure, so
                // the action runs once; the elapsed floor of 150 ms shows the call really waited,
                // and a null error callback is accepted.
                ThreadUtilities.StartOnBackgroundThread(() => { Thread.Sleep(200); abort.Set(); });
                ServerUtilities.MainThreadProcessing("Test", () => { calls++; throw new InvalidOperationException(); }, null, abort);
                Assert.Equal(1, calls);
                Assert.InRange(sw.ElapsedMilliseconds, 150, 10000);
            }
        }
    }
}
