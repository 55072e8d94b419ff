/*
 * A checkable menu entry that forces one device output on or releases it through the command
 * handler. Enabled combines the handler's availability with the binding's override-enabled flag,
 * but it updates only while something subscribes to EnabledObs. Checked and Tooltip are recomputed
 * from the binding by UpdateState, which the owning menu calls whenever the override or output
 * changes.
 */
using System;
using System.Reactive.Linq;

using Solsarel.Core.Command;
using Solsarel.Core.Menus;
using Solsarel.Core.Reactive;

using ReactiveUI;

namespace Solsarel.Cnc.Machine.Io.Gui
{
	public class DeviceOutputForceOnOverrideMenuEntry : ReactiveObject, IMenuCheckableCommand
	{
		private readonly DeviceOutputOverrideBinding binding_;
		private readonly ICommandHandler<MachineDeviceOutputOverrideCommand> commandHandler_;
		private bool enabled_;
		private bool checked_;
		private string tooltip_;

		public bool Enabled
		{
			get => enabled_;
			private set => this.RaiseAndSetIfChanged(ref enabled_, value);
		}

		public IObservable<bool> EnabledObs { get; }

		public bool Checked
		{
			get => checked_;
			set => this.RaiseAndSetIfChanged(ref checked_, value);
		}

		public string Title { get; }

		public double TitleMinWidth => 0.0;

		public string Tooltip
		{
			get => tooltip_;
			private set => this.RaiseAndSetIfChanged(ref tooltip_, value);
		}

		public string IconKey { get; } = "ArrowUpDownBold";

		public string TooltipDetails { get; } =
			"Checked means this output is forced on. Unchecked means normal control is released.";

		public DeviceOutputForceOnOverrideMenuEntry(
			ISchedulerProvider schedulerProvider,
			DeviceOutputOverrideBinding binding,
			ICommandHandler<MachineDeviceOutputOverrideCommand> commandHandler)
		{
			if (schedulerProvider == null) { throw new ArgumentNullException(nameof(schedulerProvider)); }
			binding_ = binding ?? throw new ArgumentNullException(nameof(binding));
			commandHandler_ = commandHandler ?? throw new ArgumentNullException(nameof(commandHandler));

			Title = binding_.DisplayName;

			// True only when both sources are true: a true handler with a false override flag
			// gives false. CombineLatest waits until both sources have emitted, and StartWith
			// supplies the override side at once, so the first result depends on the handler
			// emitting.
			var enabledObs = Observable.CombineLatest(
				commandHandler_.EnabledObs,
				binding_.OverrideEnabled.ValueObs.StartWith(binding_.OverrideEnabled.Value),
				(handlerEnabled, overrideEnabled) => handlerEnabled && overrideEnabled)
				.ObserveOn(schedulerProvider.Dispatcher);
			// The Do runs only for subscribers, so Enabled keeps its default of false until
			// EnabledObs is subscribed.
			EnabledObs = enabledObs.Do(enabled => Enabled = enabled);

			UpdateState();
		}

		/// <summary>
		/// Sends ForceOn when Checked is true and Release otherwise, and does nothing while
		/// disabled.
		/// </summary>
		public void Execute()
		{
			if (!Enabled)
			{
				return;
			}

			commandHandler_.Execute(new MachineDeviceOutputOverrideCommand(
				binding_.ChannelName,
				Checked
					? MachineDeviceOutputOverrideCommandType.ForceOn
					: MachineDeviceOutputOverrideCommandType.Release));
		}

		/// <summary>
		/// Checked is true only when the override is active and the output is high. An active
		/// override with a low output gives unchecked and "is not forced on".
		/// </summary>
		internal void UpdateState()
		{
			Checked = binding_.OverrideActive.Value && binding_.Output.Value;
			Tooltip = Checked
				? Title + " is forced on"
				: Title + " is not forced on";
		}
	}
}
