/*
 * Gathers the probing panel's child view models: a status row for the global probe input, one row
 * per probe sorted by display name, an optional work probe actuator, and a quick probe view model.
 * Each child is registered in one CompositeDisposable, so disposing the panel disposes all of them
 * together.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Machine.Io;
using Solsarel.Cnc.Machine.Mdi;
using Solsarel.Cnc.Machine.Offsets.Work;
using Solsarel.Core.Command;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using Solsarel.Core.Units;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Probing.Gui
{
	public class ProbeControlPanelVm : ReactiveObject, IDisposable
	{
		public ProbeStatusRowVm GlobalStatus { get; }
		public System.Collections.Generic.IReadOnlyList<ProbeInputRowVm> Probes { get; }
		public int ProbeCount => Probes.Count;
		public bool HasProbeRows => ProbeCount > 0;

		public WorkProbeActuatorVm WorkProbeActuator { get; }
		public bool HasWorkProbeActuator => WorkProbeActuator != null;

		public QuickProbeVm QuickProbe { get; }
		public bool HasQuickProbe => QuickProbe != null;

		private readonly CompositeDisposable cleanup_ = new CompositeDisposable();
		private bool disposed_ = false;

		public ProbeControlPanelVm(
			ISchedulerProvider schedulerProvider,
			ProbeHalComponent probeComponent,
			ProbeOffsetController probeController,
			IDeviceOutputOverrideController overrideController,
			IWorkOffsetController workOffsetController,
			ICommandHandler<MachineMdiCommand> mdiCommand,
			IUnitDetailProvider unitProvider,
			ITranslationProvider translator,
			bool torchSupportsWAxis)
		{
			if (schedulerProvider == null)
				throw new ArgumentNullException(nameof(schedulerProvider));
			if (probeComponent == null)
				throw new ArgumentNullException(nameof(probeComponent));
			if (overrideController == null)
				throw new ArgumentNullException(nameof(overrideController));

			// With highlightWhenTrue set, the row stands out while the global input is tripped and
			// not while it is clear.
			GlobalStatus = new ProbeStatusRowVm(
				schedulerProvider,
				"Global",
				probeComponent.GlobalProbeInput.ValueObs,
				() => probeComponent.GlobalProbeInput.Value,
				"Tripped",
				"Clear",
				highlightWhenTrue: true).DisposeWith(cleanup_);

			// ToList runs the projection now, so every row is created and registered for disposal
			// inside the constructor rather than whenever the sequence would first be enumerated.
			Probes = new ReadOnlyCollection<ProbeInputRowVm>(
				probeComponent.Probes
					.OrderBy(p => p.DisplayName)
					.Select(p => new ProbeInputRowVm(schedulerProvider, p).DisposeWith(cleanup_))
					.ToList());

			// The actuator exists only when a work probe with an activation channel has a matching
			// output override. Otherwise WorkProbeActuator stays null and HasWorkProbeActuator is
			// false.
			if (TryGetWorkProbeActuator(probeController, overrideController, out var actuatorBinding))
			{
				WorkProbeActuator = new WorkProbeActuatorVm(
					schedulerProvider,
					actuatorBinding,
					overrideController).DisposeWith(cleanup_);
			}

			// Built whether or not an actuator exists; without one it receives a null
			// WorkProbeActuator.
			QuickProbe = new QuickProbeVm(
				schedulerProvider,
				probeController,
				workOffsetController,
				mdiCommand,
				unitProvider,
				translator,
				WorkProbeActuator,
				torchSupportsWAxis).DisposeWith(cleanup_);
		}

		private static bool TryGetWorkProbeActuator(
			ProbeOffsetController probeController,
			IDeviceOutputOverrideController overrideController,
			out DeviceOutputOverrideBinding binding)
		{
			// Ensures binding is null on each early false return.
			binding = null;

			// Fails when there is no controller, when no probe has the work probe role, or when
			// its activation channel name is blank.
			if (probeController == null ||
				!probeController.TryGetProbeByRole(ProbeRole.WorkProbe,
					out _,
					out var def) ||
				string.IsNullOrWhiteSpace(def.ActivationChannelName))
			{
				return false;
			}

			// The result and the binding come straight from the override controller's lookup by
			// channel name.
			return overrideController.TryGetOverride(def.ActivationChannelName, out binding);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// Repeated calls do nothing after the first.
			if (disposed_)
				return;

			if (disposing)
			{
				cleanup_.Dispose();
			}

			disposed_ = true;
		}
	}
}
