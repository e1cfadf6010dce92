/*
 * Measures how often and how long named code sections run, and how many of them run at once.
 * Timed.Block takes the calling method's name and opens a TimedSectionHelper on the matching
 * NamedTimer in the global collection. Disposing the helper adds the elapsed time. All timers read
 * ticks from one shared stopwatch. A collection can be captured as TimerData, merged across sets
 * and written as a table sorted by total time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using System.IO;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;

namespace Lorsalia.Utilities.Generic
{
  public class Timed
  {
    public static TimedSectionHelper Block([CallerMemberName] string name = null)
    {
      // The compiler fills in the caller's name, so null appears only when passed explicitly; a
      // using statement accepts the null result and then times nothing.
      if (name == null) return null;
      return NamedTimerCollection.GlobalTimers.TimedSection(name);
    }
  }
  public class NamedTimerCollection
  {
    public static NamedTimerCollection GlobalTimers = new NamedTimerCollection("Global Timers");
    public string Name { get; set; }
    static NamedTimerCollection()
    {
      // The static field initializer runs before this body, so GlobalTimers already exists;
      // ShowResults is set from the TIMERS environment variable.
      NamedTimerCollection.GlobalTimers.ShowResults = DebuggingNoTranslate.GetEnvironmentVariable("TIMERS", false);
    }

    ConcurrentDictionary<string, NamedTimer> m_AllTimers = new ConcurrentDictionary<string, NamedTimer>();

    public NamedTimerCollection(string name)
    {
      Name = name;
    }
    public bool ShowResults { get; set; }
    public void Reset()
    {
      // Swaps in a fresh dictionary atomically. Sections still running keep updating the old timer
      // objects, and their results are dropped.
      Interlocked.Exchange(ref m_AllTimers, new ConcurrentDictionary<string, NamedTimer>());
    }

    public List<TimerData> GetTimerData(bool reset = false)
    {
      var res = m_AllTimers.Values.Select(t => new TimerData(t)).ToList();
      if (reset)
        Reset();
      return res;
    }

    public static List<TimerData> MergeResults(params List<TimerData>[] dataSets)
    {
      // Entries are grouped by name. Counts and totals are added up, MaxInParallel and
      // MaxInParallelMax take the largest MaxInParallel, and MaxInParallelSum adds the
      // MaxInParallel values. For example, A with Count 3 and MaxInParallel 2 plus A with Count 5
      // and MaxInParallel 4 give Count 8, Max 4 and Sum 6.
      return dataSets.SelectMany(ds => ds).GroupBy(t => t.Name)
          .Select(g => new TimerData()
          {
            Name = g.Key,
            Count = g.Sum(ts => ts.Count),
            TotalMs = g.Sum(ts => ts.TotalMs),
            MaxInParallel = g.Max(ts => ts.MaxInParallel),
            MaxInParallelMax = g.Max(ts => ts.MaxInParallel),
            MaxInParallelSum = g.Sum(ts => ts.MaxInParallel)
          }).ToList();
    }

    public static void WriteResults(TextWriter dest, List<TimerData> allTimers)
    {
      // This early return also keeps Max below from throwing on an empty list.
      if (allTimers.Count == 0)
      {
        dest.WriteLine("No timing information has been captured");
        return;
      }
      // Sorts the caller's list in place, largest total first.
      allTimers.Sort((a, b) => { return b.TotalMs.CompareTo(a.TotalMs); });

      var nameWidth = allTimers.Max(tm => tm.Name.Length);
      var callsWidth = 11;
      var totalMsWidth = 15;
      var avgMsWidth = 15;

      var headerFormat = "{0,-nameWidth} {1,callsWidth} {2,totalMsWidth} {3,avgMsWidth}";
      var format = "{0,-nameWidth} {1,callsWidth:n0} {2,totalMsWidth:n0} {3,avgMsWidth:n1}";

      // The width names are replaced by numbers to build composite formats; with a longest name of
      // 12, the row format becomes {0,-12} {1,11:n0} {2,15:n0} {3,15:n1}.
      headerFormat = headerFormat.Replace("nameWidth", nameWidth.ToString()).
                                  Replace("callsWidth", callsWidth.ToString()).
                                  Replace("totalMsWidth", totalMsWidth.ToString()).
                                  Replace("avgMsWidth", avgMsWidth.ToString());

      format = format.Replace("nameWidth", nameWidth.ToString()).
                      Replace("callsWidth", callsWidth.ToString()).
                      Replace("totalMsWidth", totalMsWidth.ToString()).
                      Replace("avgMsWidth", avgMsWidth.ToString());

      dest.WriteLine(headerFormat, "Name", "Calls", "Total (ms)", "Avg. (ms)");

      // Timers with no calls are left out, which keeps the average from dividing by zero.
      foreach (var t in allTimers.Where(t => t.Count > 0))
      {
        dest.WriteLine(format, t.Name, t.Count, (int)t.TotalMs, ((double)t.TotalMs) / t.Count);
      }

    }
    public void WriteResults(TextWriter dest)
    {
      WriteResults(dest, GetTimerData());
    }
    private static NamedTimer CreateNewTimer(string name)
    {
      return new NamedTimer(name);
    }

    /// <summary>
    /// GetOrAdd may run CreateNewTimer twice in a race, but every caller gets back the one stored
    /// instance.
    /// </summary>
    public NamedTimer FindOrCreate(string nm)
    {
      // There seemed to be a bug where we created two of the same object with the
      // normal lock and dictionary structures... here, the worst thing that
      // happens is that the timers will be slightly incorrect, no big deal.
      return m_AllTimers.GetOrAdd(nm, CreateNewTimer);
    }

    public TimedSectionHelper TimedSection(string name)
    {
      return FindOrCreate(name).TimedSection();
    }
  }

  [Serializable, RequiresBackwardCompatibility]
  public class TimerData
  {
    public int Count { get; set; }
    public long TotalMs { get; set; }
    public string Name { get; set; }
    public int MaxInParallel { get; set; }
    public int MaxInParallelSum { get; set; }
    public int MaxInParallelMax { get; set; }

    public TimerData() { }
    /// <summary>
    /// A single timer's peak fills all three parallel fields.
    /// </summary>
    public TimerData(NamedTimer timer)
    {
      Count = timer.Count;
      TotalMs = timer.TotalMs;
      Name = timer.Name;
      MaxInParallel = timer.MaxInParallel;
      MaxInParallelSum = MaxInParallel;
      MaxInParallelMax = MaxInParallel;
    }
  }
  public class NamedTimer
  {
    int m_Count;
    long m_TotalTicks;
    int m_NumberInParallel;
    volatile int m_MaxInParallel;
    public int Count { get { return m_Count; } }

    /// <summary>
    /// Converts stopwatch ticks to milliseconds with rounding: at 10,000,000 ticks per second,
    /// 25,000,000 ticks give 2500.
    /// </summary>
    public long TotalMs { get { return (long)Math.Round((m_TotalTicks * 1000.0) / Stopwatch.Frequency); } }
    public string Name { get; private set; }

    public NamedTimer(string name)
    {
      m_TotalTicks = 0;
      m_Count = 0;
      Name = name;
    }

    /// <summary>
    /// One stopwatch serves all timers, so a start value taken from one timer can be compared with
    /// readings taken anywhere.
    /// </summary>
    static Stopwatch sm_ElapsedTime = Stopwatch.StartNew();

    public int MaxInParallel { get { return m_MaxInParallel; } }

    /// <summary>
    /// Counts a call and raises the peak of concurrent sections; the lock with a recheck keeps a
    /// smaller value from overwriting a larger one written by another thread.
    /// </summary>
    public long Start()
    {
      Interlocked.Increment(ref m_Count);
      int inParallel = Interlocked.Increment(ref m_NumberInParallel);
      if (inParallel > m_MaxInParallel)
      {
        lock (this)
        {
          if (inParallel > m_MaxInParallel)
          {
            m_MaxInParallel = inParallel;
          }
        }
      }
      return sm_ElapsedTime.ElapsedTicks;
    }
    /// <summary>
    /// Unlike Start, it does not count a call; it only counts the section as running again, as
    /// Pause's Stop counted it as ended.
    /// </summary>
    public long Resume()
    {
      Interlocked.Increment(ref m_NumberInParallel);
      return sm_ElapsedTime.ElapsedTicks;
    }
    public void Stop(long returnValueFromStart)
    {
      // Adds the ticks since the given start and ends one concurrent section.
      Interlocked.Add(ref m_TotalTicks, (sm_ElapsedTime.ElapsedTicks - returnValueFromStart));
      Interlocked.Decrement(ref m_NumberInParallel);
    }

    public TimedSectionHelper TimedSection()
    {
      return new TimedSectionHelper(this);
    }

  }

  public class TimedSectionHelper : IDisposable
  {
    NamedTimer m_Timer;
    long m_StartParam;
    public TimedSectionHelper(NamedTimer tm)
    {
      m_Timer = tm;
      m_StartParam = m_Timer.Start();
    }
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    private void Dispose(bool disposing)
    {
      // -1 marks a paused section whose time has already been added, so disposing does not add it
      // again.
      if (m_StartParam != -1)
        m_Timer.Stop(m_StartParam);
    }

    public void Pause()
    {
      m_Timer.Stop(m_StartParam);
      m_StartParam = -1;
    }

    public void Resume()
    {
      m_StartParam = m_Timer.Resume();
    }

    /// <summary>
    /// A helper that is never disposed still adds its time when it is finalized.
    /// </summary>
    ~TimedSectionHelper()
    {
      Dispose(false);
    }
  }
}
