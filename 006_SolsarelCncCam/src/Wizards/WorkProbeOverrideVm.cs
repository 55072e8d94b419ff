/*
 * Gives a view model two commands that force on or release the work probe's activation output
 * through the device output override controller. The probe and its activation channel are looked
 * up once in the constructor. If that lookup fails, both commands stay disabled and executing them
 * does nothing. Command enablement follows the override binding's enabled and active values, each
 * seeded with its current value and delivered on the dispatcher.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Machine.Io;
using Solsarel.Cnc.Machine.Probing;
using Solsarel.Cnc.Nc;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using ReactiveUI;

namespace Solsarel.Cnc.Cam.Wizards
{
  public class WorkProbeOverrideVm : VmBase
  {
    private readonly IDeviceOutputOverrideController deviceOutputOverrideController_;
    private readonly string activationChannelName_;

    public string LowerProbeTitle
    {
      get { return Translator.Translate("Lower Probe"); }
    }

    public string RaiseProbeTitle
    {
      get { return Translator.Translate("Raise Probe"); }
    }

    public bool Available { get; }

    public ReactiveCommand<Unit, Unit> LowerProbe { get; private set; }
    public ReactiveCommand<Unit, Unit> RaiseProbe { get; private set; }

    public WorkProbeOverrideVm(ISchedulerProvider schedulerProvider,
      ITranslationProvider translator,
      ProbeOffsetController probeController,
      IDeviceOutputOverrideController deviceOutputOverrideController) : base(schedulerProvider, translator)
    {
      // The probe controller is only read during construction and is not kept.
      if (probeController == null)
      {
        throw new ArgumentNullException("probeController");
      }

      deviceOutputOverrideController_ = deviceOutputOverrideController ?? throw new ArgumentNullException("deviceOutputOverrideController");
      Title = Translator.Translate("Work Probe");

      var isWorkProbeAvailable = probeController.TryGetProbeByRole(ProbeRole.WorkProbe, out var machineId, out var probeDefinition);
      // An empty channel name marks a missing work probe, so Available becomes false and
      // ExecuteProbeOverride returns early.
      activationChannelName_ = isWorkProbeAvailable ? probeDefinition.ActivationChannelName : string.Empty;
      Available = isWorkProbeAvailable &&
                  !string.IsNullOrWhiteSpace(activationChannelName_) &&
                  deviceOutputOverrideController_.TryGetOverride(activationChannelName_, out var workProbeOverride);

      // Available must already be assigned here because GetWorkProbeOverrideBinding checks it
      // first; otherwise overrideBinding stays null and both commands are fed a single false.
      var canUpdateObs = GetWorkProbeOverrideBinding(out var overrideBinding) 
        ? overrideBinding.OverrideEnabled.ValueObs.StartWith(overrideBinding.OverrideEnabled.Value)
          .CombineLatest(overrideBinding.OverrideActive.ValueObs.StartWith(overrideBinding.OverrideActive.Value),
            (allowed, active) => allowed && !active)
          .ObserveOn(SchedulerProvider.Dispatcher)
        : Observable.Return(false);

      var isActiveObs = overrideBinding != null
        ? overrideBinding.OverrideActive.ValueObs.StartWith(overrideBinding.OverrideActive.Value)
          .ObserveOn(SchedulerProvider.Dispatcher)
        : Observable.Return(false);

      // ForceOn lowers the probe and Release raises it again.
      LowerProbe = ReactiveCommand.Create(() => ExecuteProbeOverride(MachineDeviceOutputOverrideCommandType.ForceOn), canUpdateObs);
      RaiseProbe = ReactiveCommand.Create(() => ExecuteProbeOverride(MachineDeviceOutputOverrideCommandType.Release), isActiveObs);
    }

    private bool GetWorkProbeOverrideBinding(out DeviceOutputOverrideBinding binding)
    {
      // Pre-assigned because a false Available short-circuits the lookup, leaving null for the
      // check on isActiveObs.
      binding = null;
      return Available && deviceOutputOverrideController_.TryGetOverride(activationChannelName_, out binding);
    }

    private void ExecuteProbeOverride(MachineDeviceOutputOverrideCommandType commandType)
    {
      // Guards the case where no work probe was found, so no command is sent with an empty channel
      // name.
      if (string.IsNullOrWhiteSpace(activationChannelName_))
      {
        return;
      }

      deviceOutputOverrideController_.Execute(
        new MachineDeviceOutputOverrideCommand(activationChannelName_, commandType));
    }
  }
}
