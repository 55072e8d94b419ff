/*
 * Exposes tool-change and tool-length-probe actions as bindable commands that send MDI text
 * through the shared MDI command handler. Both commands build their text from the tool number in
 * SelectedToolVm. They are enabled only while that handler's EnabledObs reports true, and probing
 * also needs a ProbeConfig in the controller's configuration. Each activation reloads the tool box
 * from the controller's active tool and relays probe-availability changes as ProbeEnabled
 * notifications.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Cnc.Machine.Mdi;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Tooling.Gui
{
	public class ToolChangerActionsVm : VmBase
	{
		private readonly ICommandHandler<MachineMdiCommand> mdiCommand_;
		private readonly ToolChangerController toolChangeController_;

		private readonly IObservable<bool> probeEnabledObs_;

		public TitledIntTextBoxVm SelectedToolVm { get; }

		public ReactiveCommand<Unit, Unit> ChangeToolCommand { get; }

		public ReactiveCommand<Unit, Unit> ProbeToolCommand { get; }

		public bool ProbeEnabled
		{
			get
			{
				return toolChangeController_?.Config?.ProbeConfig != null;
			}
		}

		public string ChangeToolTitle
		{
			get
			{
				return Translator.Translate("Change Tool");
			}
		}

		public string ProbeToolTitle
		{
			get
			{
				return Translator.Translate("Probe Tool Length");
			}
		}

		public ToolChangerActionsVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator, ICommandHandler<MachineMdiCommand> mdiCommand, ToolChangerController toolChangeController)
			: base(schedulerProvider, translator)
		{
			mdiCommand_ = mdiCommand ?? throw new ArgumentNullException(nameof(mdiCommand));
			toolChangeController_ = toolChangeController ?? throw new ArgumentNullException(nameof(toolChangeController));

			Title = Translator.Translate("Tool Actions");

			// Values below 1 are outside the box's range.
			SelectedToolVm = new TitledIntTextBoxVm(Translator.Translate("Tool"), SchedulerProvider, Translator, 1, int.MaxValue);
			SelectedToolVm.UserInput.SetValue(toolChangeController_.ActiveToolNumber);

			// Emits true whenever the controller's current Config carries a ProbeConfig,
			// re-evaluated on each Config change and delivered on the dispatcher.
			probeEnabledObs_ = this.WhenAnyValue(x => x.toolChangeController_.Config).ObserveOn(SchedulerProvider.Dispatcher).Select(x => x?.ProbeConfig != null);

			// For tool 3 this sends "T3 M6", the G-code tool select and change, with a 120000 ms
			// timeout and with forceSync and hideFromHistory set.
			ChangeToolCommand = ReactiveCommand.Create(() => mdiCommand_.Execute(new MachineMdiCommand(string.Format("T{0} M6", SelectedToolVm.UserInput.Value), timeoutms: 120000, forceSync: true, hideFromHistory: true)), mdiCommand_.EnabledObs.ObserveOn(SchedulerProvider.Dispatcher));

			// Changes to the selected tool first, then issues G15.5 with the same options, in that
			// order through the same handler.
			ProbeToolCommand = ReactiveCommand.Create(delegate
			{
				mdiCommand_.Execute(new MachineMdiCommand(string.Format("T{0} M6", SelectedToolVm.UserInput.Value), timeoutms: 120000, forceSync: true, hideFromHistory: true));

				mdiCommand_.Execute(new MachineMdiCommand("G15.5", timeoutms: 120000, forceSync: true, hideFromHistory: true));
			}, probeEnabledObs_.CombineLatest(mdiCommand_.EnabledObs.ObserveOn(SchedulerProvider.Dispatcher), (probeen, mdien) => probeen && mdien));

			this.WhenActivated(disposables =>
			{
				SelectedToolVm.SetValue(toolChangeController_.ActiveToolNumber);

				// ProbeEnabled is computed rather than stored, so bindings reread it only when
				// this notification fires; the subscription ends with the activation.
				probeEnabledObs_.Subscribe(_ => this.RaisePropertyChanged(nameof(ProbeEnabled))).DisposeWith(disposables);
			});
		}
	}
}
