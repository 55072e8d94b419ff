/*
 * Drives the green and red outputs of a light tower from the task status, the automatic program
 * run state, an optional breakaway input and an optional machine health provider. Every
 * subscription re-runs CalculateLightState, which picks a mode for each light (Off, Solid, Flash
 * or SlowFlash) in priority order and then calls StartTimer. StartTimer writes the starting on/off
 * values and begins a 250 ms interval that toggles any flashing light once its period has passed.
 * The two mode structs and the timer subscription are shared state, and each recalculation
 * disposes the previous timer before it starts a new one.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core.Reactive;
using Solsarel.Cnc.Machine.Io;
using Bellefen.Core;
using Bellefen.Service;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Automatic
{
  public class LightTowerController : ReactiveObject, IDisposable
  {
    /// <summary>
    /// Flash periods are only checked on these ticks, so a toggle can lag its period by up to one
    /// tick.
    /// </summary>
    private const int TIMER_TICK_RATE 	= 250;
    /// <summary>
    /// Time between toggles in Flash mode, so the light is on for about one second and then off for
    /// about one second.
    /// </summary>
    private const int FLASH_DELAY_MS 	= 1000;
    private const int SLOW_FLASH_DELAY_MS 	= 2000;

    private readonly ISchedulerProvider schedulerProvider_;
    private readonly AutoController autoController_;
    private readonly StatusService status_;
    private readonly IMachineInputOverridable<bool> breakawayInput_;
    private readonly LightTowerHalComponent lightHalComponent_;
    private readonly IMachineHealthProvider machineHealthProvider_;

    private IDisposable timerSub_;
    private readonly CompositeDisposable cleanup_;

    private bool disposed_;
    /// <summary>
    /// LightState is a struct, so these fields are changed in place and passed by ref to
    /// LightShouldFlash, which lets a timestamp update persist.
    /// </summary>
    private LightState redLightState_;
    private LightState greenLightState_;
    
    /// <summary>
    /// The breakaway input and the health provider may be null; their subscriptions are then
    /// skipped and the checks that use them fall through.
    /// </summary>
    public LightTowerController(ISchedulerProvider schedulerProvider, StatusService status, AutoController autoController, LightTowerHalComponent lightHalComponent, IMachineInputOverridable<bool> breakawayInput, IMachineHealthProvider machineHealthProvider = null)
    {
      schedulerProvider_ = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
      status_ = status ?? throw new ArgumentNullException(nameof(status));
      autoController_ = autoController ?? throw new ArgumentNullException(nameof(autoController));
      lightHalComponent_ = lightHalComponent ?? throw new ArgumentNullException(nameof(lightHalComponent));
      breakawayInput_ = breakawayInput;
      machineHealthProvider_ = machineHealthProvider;

      // Setup operational path with automatic controller
      var autoCtrlSub = autoController_.ProgramRunStateObs.ObserveOn(schedulerProvider_.Immediate).Subscribe((state) =>
        {
          // A null run state is ignored and does not trigger a recalculation.
          if (state == null)
          {
            return;
          }

          CalculateLightState();
        });

      // Setup component state watch
      var statusSub = Observable.FromEventPattern(h => status_.TaskStatusTopic.TaskStateChanged += h, h=> status_.TaskStatusTopic.TaskStateChanged -= h)
                                .ObserveOn(schedulerProvider_.Immediate)
                                .Subscribe( _ => CalculateLightState());

      // Cleanup registered handlers
      cleanup_ = new CompositeDisposable();
      cleanup_.Add(autoCtrlSub);
      cleanup_.Add(statusSub);

      if (breakawayInput_ != null)
      {
        var breakawaySub = breakawayInput_.ValueObs.Subscribe(_ => CalculateLightState());
        cleanup_.Add(breakawaySub);

        var breakawayOverrideSub = breakawayInput_.OverrideActiveObs.Subscribe(_ => CalculateLightState());
        cleanup_.Add(breakawayOverrideSub);
      }

      if (machineHealthProvider_ != null)
      {
        var machineHealthSub = machineHealthProvider_.HealthObs.Subscribe(_ => CalculateLightState());
        cleanup_.Add(machineHealthSub);
      }
    }

    private void CalculateLightState()
    {
      // An Off or Estop task state overrides every other input: red is solid and green is off.
      if (status_.TaskStatusTopic.TaskState == TaskState.Off || status_.TaskStatusTopic.TaskState == TaskState.Estop)
      {
        redLightState_.LightMode = LightMode.Solid;
        greenLightState_.LightMode = LightMode.Off;

        StartTimer();
        return;
      }

      // With no provider, the ?. yields null, so the comparison is false and this branch is
      // skipped.
      if (machineHealthProvider_?.Current.OverallState == MachineHealthState.Fault)
      {
        redLightState_.LightMode = LightMode.Flash;
        greenLightState_.LightMode = LightMode.Off;

        StartTimer();
        return;
      }

      // The breakaway value only forces a red flash when there is no health provider.
      if (machineHealthProvider_ == null && breakawayInput_ != null && breakawayInput_.Value)
      {
        redLightState_.LightMode = LightMode.Flash;
        greenLightState_.LightMode = LightMode.Off;

        StartTimer();
        return;
      }

      // A warning or an active breakaway override only sets red to a slow flash, and the green
      // light is still chosen below.
      if (machineHealthProvider_?.Current.OverallState == MachineHealthState.Warn
          || (breakawayInput_ != null && breakawayInput_.OverrideActive))
      {
        redLightState_.LightMode = LightMode.SlowFlash;
      }
      else
      {
        redLightState_.LightMode = LightMode.Off;
      }

      // Any of the four starting or running states gives a solid green; every other run state
      // makes green flash.
      if (autoController_.ProgramRunState.CurrentState == AutoControlRunState.Starting
        || autoController_.ProgramRunState.CurrentState == AutoControlRunState.StartingRestart
        || autoController_.ProgramRunState.CurrentState == AutoControlRunState.Running
        || autoController_.ProgramRunState.CurrentState == AutoControlRunState.RunningRestart)
      {
        greenLightState_.LightMode = LightMode.Solid;

        StartTimer();
        return;
      }

      greenLightState_.LightMode = LightMode.Flash;
      StartTimer();
    }


    /// <summary>
    /// Both lights get the same timestamp, so the flash periods count from this write.
    /// </summary>
    private void AssignLights(bool greenValue, bool redValue)
    {
      var now = DateTime.Now;
      lightHalComponent_.GreenLight.SetValue(greenValue);
      greenLightState_.Timestamp = now;
      lightHalComponent_.RedLight.SetValue(redValue);
      redLightState_.Timestamp = now;
    }

    /// <summary>
    /// This runs on every recalculation, so each input change restarts the flash phase even if the
    /// modes are unchanged.
    /// </summary>
    private void StartTimer()
    {
      CancelTimer();

      // Any mode other than Off starts lit, so a flashing light begins in its on phase.
      AssignLights(greenLightState_.LightMode != LightMode.Off, redLightState_.LightMode != LightMode.Off);

      timerSub_ = Observable.Interval(TimeSpan.FromMilliseconds(TIMER_TICK_RATE))
        .Subscribe(_ =>
          {
            var now = DateTime.Now;

            if (LightShouldFlash(now, ref greenLightState_))
            {
              // Toggling reads the current output value, so the light alternates between on and
              // off each time its period elapses.
              lightHalComponent_.GreenLight.SetValue(!lightHalComponent_.GreenLight.Value);
            }

            if (LightShouldFlash(now, ref redLightState_))
            {
              lightHalComponent_.RedLight.SetValue(!lightHalComponent_.RedLight.Value);
            }
          }
        );
    }

    /// <summary>
    /// Returns true and restarts the period once more than the delay has passed since the last
    /// toggle. Solid and Off never toggle. Example: in Flash mode with the timestamp at t, a tick
    /// at t+1250 gives a delta of 1250, which is more than 1000, so it returns true and the
    /// timestamp becomes t+1250.
    /// </summary>
    private static bool LightShouldFlash(DateTime now, ref LightState state)
    {
      if (state.LightMode == LightMode.Flash)
      {
        var delta = now - state.Timestamp;
        if (delta.TotalMilliseconds > FLASH_DELAY_MS)
        {
          state.Timestamp = now;
          return true;
        }
      }
      else if (state.LightMode == LightMode.SlowFlash)
      {
        var delta = now - state.Timestamp;
        if (delta.TotalMilliseconds > SLOW_FLASH_DELAY_MS)
        {
          state.Timestamp = now;
          return true;
        }
      }

      return false;
    }

    private void CancelTimer()
    {
      if (timerSub_ != null)
      {
        // Cancel the previous timer
        timerSub_.Dispose();
        timerSub_ = null;
      }
    }

    private enum LightMode
    {
      Off,
      Solid,
      Flash,
      SlowFlash,
    }

    #region IDisposable Support

    private struct LightState
    {
      internal LightMode LightMode { get; set; }
      internal DateTime Timestamp { get; set; }
    }


    /// <summary>
    /// The disposed_ flag makes repeat calls do nothing. Disposing stops the flash timer first and
    /// then every subscription added to cleanup_.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (!disposed_)
      {
        if (disposing)
        {
          if (timerSub_ != null)
          {
            // Cancel the previous timer
            timerSub_.Dispose();
            timerSub_ = null;
          }

          cleanup_.Dispose();
        }

        disposed_ = true;
      }
    }

    // This code added to correctly implement the disposable pattern.
    public void Dispose()
    {
      // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    #endregion
  }
}
