/*
 * View model for manually starting and stopping the spindle at a chosen speed. The constructor
 * sets the speed box's range and initial value from the serial VFD limits if those are configured,
 * and otherwise allows 1 up to int.MaxValue with an initial value of 1. The Start and Stop
 * commands are only created when the view activates, so they stay null until then. Each activation
 * replaces them with new commands whose CanExecute follows the handler's EnabledObs on the
 * dispatcher.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using ReactiveUI;
using Solsarel.Core.Gui;
using Solsarel.Core.Translation;
using Solsarel.Core.Command;
using Solsarel.Core.Reactive;
using Solsarel.Cnc.Configuration;

namespace Solsarel.Cnc.Machine.Spindle.Gui {
	public class SpindleOverrideVm:VmBase {
		ICommandHandler<MachineSpindleOverrideCommand> spindleHandler_;
		MachineSpindleConfig spindleConfig_;

		public string StartTitle { get { return Translator.Translate("Start"); } }
		public string StopTitle { get { return Translator.Translate("Stop"); } }

		public ReactiveCommand<Unit, Unit> StartCommand { get; set; }
		public ReactiveCommand<Unit, Unit> StopCommand { get; set; }

		/// <summary>
		/// Gets the speed VM.
		/// </summary>
		/// <value>The speed VM.</value>
		public TitledIntTextBoxVm SpeedVm { get; private set; }

		public SpindleOverrideVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator,
			ICommandHandler<MachineSpindleOverrideCommand> spindleHandler,
		    MachineSpindleConfig spindleConfig) : base(schedulerProvider, translator) {

			this.spindleHandler_ = spindleHandler ?? throw new ArgumentNullException(nameof(spindleHandler));
			// The spindle config may be null; every read of it below is guarded.
			this.spindleConfig_ = spindleConfig;

			Title = Translator.Translate("Spindle");

			SpeedVm = new TitledIntTextBoxVm("Speed", SchedulerProvider, Translator, 1, int.MaxValue);
			if (spindleConfig_?.SerialVfdConfig != null) {
				// The configured speeds are cast to int, which truncates any fraction.
				SpeedVm.UserInput.MinValue = (int)spindleConfig_.SerialVfdConfig.MinSpindleSpeed;
				SpeedVm.UserInput.MaxValue = (int)spindleConfig_.SerialVfdConfig.MaxSpindleSpeed;
				SpeedVm.SetValue((int)spindleConfig_.SerialVfdConfig.MaxSpindleSpeed);
			} else {
				SpeedVm.SetValue(1);
			}

			this.WhenActivated((CompositeDisposable disposables) => {
				var enabled = spindleHandler_.EnabledObs.ObserveOn(SchedulerProvider.Dispatcher);
				StartCommand = ReactiveCommand
					.Create(() => {
						// The speed is read when the command runs, so it is whatever the user has
						// typed at that moment.
						spindleHandler_.Execute(new MachineSpindleOverrideCommand(true, SpeedVm.UserInput.Value));
					}, enabled).DisposeWith(disposables);

				StopCommand = ReactiveCommand
					.Create(() => {
						// Stop always sends a speed of 0 with the spindle off.
						spindleHandler_.Execute(new MachineSpindleOverrideCommand(false, 0));
					}, enabled).DisposeWith(disposables);
			});
		}
	}
}
