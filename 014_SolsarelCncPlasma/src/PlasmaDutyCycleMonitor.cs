/*
 * Measures what share of a sliding window of PeriodMs a signal has been on, as a percentage in
 * DutyCycle. SetSignalValue opens and closes on-intervals in a list guarded by a lock. A one-shot
 * timer is armed when the first interval is added and re-armed every UpdateMs while intervals
 * remain; each tick recomputes the percentage and raises DutyTickElapsed. DutyCycleObs is
 * published and connected in the constructor, so subscribers get the current value at once and
 * then each change.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using Solsarel.Core.Monitoring;
using Solsarel.Core.Reactive;
using ReactiveUI;

namespace Solsarel.Cnc.Plasma;

public class PlasmaDutyCycleMonitor : ReactiveObject, IDutyCycleMonitor
{
  private readonly ISchedulerProvider schedulerProvider_;
  
  private bool disposed_;
  private readonly IDisposable cleanup_;
  private readonly Timer dutyTimer_;

  public event EventHandler? DutyTickElapsed;
  
  public double DutyCycle
  {
    get => dutyCycle_;
    set => this.RaiseAndSetIfChanged(ref dutyCycle_, value);
  }

  public IObservable<double> DutyCycleObs { get; private set; }

  public int PeriodMs
  {
    get => periodMs_;
    set => this.RaiseAndSetIfChanged(ref periodMs_, value);
  }

  public int UpdateMs
  {
    get => updateMs_;
    set => this.RaiseAndSetIfChanged(ref updateMs_, value);
  }
  
  /// <summary>
  /// One on-interval; EndTime is meaningful only once Ended is true.
  /// </summary>
  private class DutyCycleEntry
  {
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    public bool Ended { get; set; }
  }
  
  private readonly object dutyLock_ = new();
  private readonly List<DutyCycleEntry> dutyEntries_ = new();
  /// <summary>
  /// True between a start and the next end, so a repeated start can be recognised.
  /// </summary>
  private bool entryOpen_;
  private double dutyCycle_; // [0,100]
  private int periodMs_;
  private int updateMs_;
  
  public PlasmaDutyCycleMonitor(ISchedulerProvider schedulerProvider)
  {
    schedulerProvider_ = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
    
    // Created disarmed; it only runs once StartNewEntry adds the first interval.
    dutyTimer_ = new Timer((_) => DutyTimerElapsed(), null, 
      Timeout.Infinite, Timeout.Infinite);

    var dutyCycleObs = this.WhenAnyValue(x => x.DutyCycle)
      .ObserveOn(schedulerProvider_.Immediate) // important that subscriber executes on same thread
      .DistinctUntilChanged()
      .StartWith(DutyCycle)
      .Publish(DutyCycle);
    DutyCycleObs = dutyCycleObs;
    
    var cleanup = new CompositeDisposable
    {
      dutyCycleObs.Connect(),
    };
    cleanup_ = cleanup;
  }

  private void DutyTimerElapsed(object? state = null)
  {
    lock (dutyLock_)
    {
      var totalMs = 0.0;
      var now = DateTime.Now;
      // Walks backwards so that RemoveAt does not shift entries not yet visited.
      for (var i = dutyEntries_.Count - 1; i >= 0; i--)
      {
        var entry = dutyEntries_[i];
        if (!entry.Ended)
        {
          // An open interval counts its whole age, capped at the window length.
          totalMs += Math.Min((now - entry.StartTime).TotalMilliseconds, PeriodMs);
        }
        else
        {
          // find age of ending, if entry contributed fully, discard
          var endMs = (now - entry.EndTime).TotalMilliseconds;
          if (endMs > PeriodMs)
          {
            dutyEntries_.RemoveAt(i);
          }
          else
          {
            // Adds the interval's length, and if it began before the window, takes the overflow
            // back. Example: PeriodMs 1000, started 1500 ms ago, ended 400 ms ago gives 1500 - 400
            // = 1100, then 1000 - 1500 = -500, leaving 600.
            var elapsedCut = (now - entry.StartTime).TotalMilliseconds;
            totalMs += elapsedCut - endMs;

            if (elapsedCut > PeriodMs)
            {
              totalMs += PeriodMs - elapsedCut;
            }
          }
        }
      }

      DutyCycle = (totalMs / PeriodMs) * 100.0;

      // Rescheduling stops once every interval has aged out; a new interval starts the timer
      // again.
      if (dutyEntries_.Count > 0)
      {
        dutyTimer_.Change(UpdateMs, Timeout.Infinite);
      }
      else
      {
        dutyTimer_.Change(Timeout.Infinite, Timeout.Infinite);
      }
    }
    
    // Raised outside the lock with null event arguments.
    DutyTickElapsed?.Invoke(this, null);
  }

  /// <summary>
  /// Marks the start (true) or end (false) of an active signal period.
  /// </summary>
  /// <param name="value"></param>
  public void SetSignalValue(bool value)
  {
    if (value)
      StartNewEntry();
    else
      EndEntry();
  }
  
  private void StartNewEntry()
  {
    lock(dutyLock_)
    {
      // A repeated start while open moves the open interval's start time to now instead of adding
      // a second entry, so on-time before this call is no longer counted.
      if (dutyEntries_.Count > 0 && entryOpen_)
      {
        // if the entry is still open, just update the start time
        dutyEntries_[dutyEntries_.Count - 1].StartTime = DateTime.Now;
      }
      else
      {
        dutyEntries_.Add(new DutyCycleEntry
        {
          StartTime = DateTime.Now,
        });
        entryOpen_ = true;
      }
      
      // Only the first entry arms the timer; later entries rely on the timer rescheduling itself.
      if (dutyEntries_.Count == 1)
      { // start timer
        dutyTimer_.Change(UpdateMs, Timeout.Infinite);        
      }  
    }
  }
  
  private void EndEntry()
  {
    lock(dutyLock_)
    {
      // Clears the open flag even when nothing was open; an already ended interval keeps its
      // original end time.
      entryOpen_ = false;
      if (dutyEntries_.Count > 0)
      {
        var last = dutyEntries_[dutyEntries_.Count - 1];
        if (!last.Ended)
        {
          last.EndTime = DateTime.Now;
          last.Ended = true;
        }
      }  
    }
  }

  public void Dispose()
  {
    Dispose(true);
    GC.SuppressFinalize(this);
  }

  protected virtual void Dispose(bool disposing)
  {
    if (!disposed_)
    {
      if (disposing)
      {
        cleanup_.Dispose();
      }

      disposed_ = true;
    }
  }
}
