using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Lorsalia.Utilities.Generic
{
    public static class ThreadUtilities
    {
        static object sm_LockObject = new object();

        public static void GuaranteedSleep(TimeSpan duration)
        {
            if (duration > TimeSpan.Zero)
            {
                ThreadUtilities.GuaranteedSleep((int)duration.TotalMilliseconds);
            }
        }

        public static void GuaranteedSleep(int sleepForMs)
        {
            var sw = Stopwatch.StartNew();
            int elapsed = 0;
            while (elapsed < sleepForMs)
            {
                Thread.Sleep(sleepForMs - elapsed);
                elapsed = (int)sw.ElapsedMilliseconds;
            }
        }

        public static void GuarenteedSleepUntil(DateTime tm)
        {
            while (true)
            {
                var diff = (tm - DateTime.UtcNow);
                if (diff <= TimeSpan.Zero)
                {
                    break;
                }
                Thread.Sleep((int)diff.TotalMilliseconds);
            }
        }



        public static RunSimultaneouslyResult RunSimultaneously<T>(int numberInParallel, IList<T> items, Action<T, int, int> action, TimeSpan waitTime = default)
        {
            return ThreadUtilities.RunSimultaneously(numberInParallel, n =>
            {
                var count = n;
                while (count < items.Count)
                {
                    action.Invoke(items[count], count, n);
                    count += numberInParallel;
                }
            }, waitTime);
        }

        public static RunSimultaneouslyResult RunSimultaneously(int number, Action<int> action, TimeSpan waitTime = default)
        {
            var exceptions = new ConcurrentQueue<Exception>();
            ParameterizedThreadStart start = n =>
            {
                try
                {
                    action.Invoke((int)n);
                }
                catch (ThreadAbortException ex)
                {
                    exceptions.Enqueue(ex);
                    Thread.ResetAbort();
                }
                catch (Exception ex)
                {
                    exceptions.Enqueue(ex);
                }
            };
            var threads = new Thread[number];
            for (int n = 0; n < number; n++)
            {
                threads[n] = new Thread(start);
                threads[n].Name = "RunSimultaneously-" + n;
                threads[n].IsBackground = true;
            }
            var sw = Stopwatch.StartNew();
            for (int n = 0; n < number; n++)
            {
                threads[n].Start(n);
            }
            var sw2 = Stopwatch.StartNew();
            foreach (var thread in threads)
            {
                if (waitTime == default)
                {
                    thread.Join();
                }
                else
                {
                    var remaining = waitTime - sw2.Elapsed;
                    if (remaining < TimeSpan.Zero)
                    {
                        remaining = TimeSpan.Zero;
                    }
                    var finishedInTime = thread.Join(remaining);
                    if (!finishedInTime)
                    {
                        foreach (var t in threads)
                        {
                            if (t.IsAlive)
                            {
                                try
                                {
                                    t.Abort();
                                }
                                catch (PlatformNotSupportedException)
                                {
                                }
                            }
                        }
                    }
                    Debugging.AlwaysAssert(UtilityError.RunsimultaneouslyDidNotFinishInTime, finishedInTime);
                }
            }
            return new RunSimultaneouslyResult { Elapsed = sw.Elapsed, Exceptions = exceptions.ToArray() };
        }

        static public Thread StartOnBackgroundThread(Action action, string name = null, bool startThread = true, ApartmentState? apartmentState = default(ApartmentState?))
        {
            var newThread = new Thread(() => action.Invoke());
            newThread.IsBackground = true;
            if (name != null)
            {
                newThread.Name = name;
            }
            if (apartmentState.HasValue)
            {
                newThread.SetApartmentState(apartmentState.Value);
            }
            if (startThread)
            {
                newThread.Start();
            }
            return newThread;
        }



        public static TimeSpan PollUntil(Func<bool> predicate, TimeSpan? timeout = default, TimeSpan? pollingInterval = default, bool ignoreExceptions = true, bool throwOnTimeout = true, string message = default)
        {
            var pollingTimespan = timeout ?? TimeSpan.FromMinutes(1);
            var intervalTimespan = pollingInterval ?? TimeSpan.FromMilliseconds(100);
            DebuggingNoTranslate.AlwaysAssert(intervalTimespan <= pollingTimespan, "Polling interval must be less than the timeout");
            try
            {
                if (predicate.Invoke())
                {
                    return TimeSpan.Zero;
                }
            }
            catch when (!ignoreExceptions)
            {
                throw;
            }
            catch { }
            var sw = Stopwatch.StartNew();
            while (sw.Elapsed <= pollingTimespan)
            {
                ThreadUtilities.GuaranteedSleep(intervalTimespan);
                try
                {
                    if (predicate.Invoke())
                    {
                        return sw.Elapsed;
                    }
                }
                catch (Exception) when (!ignoreExceptions)
                {
                    throw;
                }
                catch { }
            }
            DebuggingNoTranslate.AlwaysAssert(!throwOnTimeout, message ?? "Timeout occurred");
            return TimeSpan.MaxValue;
        }

        public static RT TryUntil<RT>(Func<RT> func, Func<Exception, bool> exceptionShouldBeIgnored = null, TimeSpan? timeout = default, TimeSpan? pollingInterval = default, string message = null)
        {
            var pollingTimespan = timeout ?? TimeSpan.FromMinutes(1);
            var intervalTimespan = pollingInterval ?? TimeSpan.FromMilliseconds(100);
            DebuggingNoTranslate.AlwaysAssert(intervalTimespan <= pollingTimespan, "Polling interval must be less than the timeout");
            var sw = Stopwatch.StartNew();
            while (true)
            {
                try
                {
                    return func.Invoke();
                }
                catch (Exception ex) when (exceptionShouldBeIgnored?.Invoke(ex) == false)
                {
                    throw;
                }
                catch (Exception ex) when (sw.Elapsed > pollingTimespan)
                {
                    if (message != null)
                    {
                        throw new ApplicationException(message, ex);
                    }
                    throw;
                }
                catch { }
                ThreadUtilities.GuaranteedSleep(intervalTimespan);
            }
        }
    }
}
