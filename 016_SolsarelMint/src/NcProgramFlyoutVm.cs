/*
 * View model for the NC program flyout. It exposes the code display taken from a machine-aware NC
 * display, a visibility flag, and two commands that change that flag.
 */
using System;
using System.Reactive;
using Solsarel.Cnc.Interp.Gui;
using Solsarel.Cnc.Machine.Automatic.Gui;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using ReactiveUI;

namespace Solsarel.Mint {
	public class NcProgramFlyoutVm : VmBase {
		private bool isVisible_;

		public NcCodeDisplayVm NcCodeDisplayVm { get; }

		public bool IsVisible {
			get => isVisible_;
			// Raises a change only when the value differs, so setting the same value sends no
			// notification.
			set => this.RaiseAndSetIfChanged(ref isVisible_, value);
		}

		public ReactiveCommand<Unit, Unit> ToggleVisibleCommand { get; }

		public ReactiveCommand<Unit, Unit> HideCommand { get; }

		public NcProgramFlyoutVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator, MachineAwareNcDisplayVm ncDisplayVm) : base(schedulerProvider, translator) {
			if (ncDisplayVm == null) {
				throw new ArgumentNullException(nameof(ncDisplayVm));
			}

			// Fails at construction if the given display has no code display, so NcCodeDisplayVm
			// is never null afterwards.
			this.NcCodeDisplayVm = ncDisplayVm.NcCodeDisplayVm ?? throw new ArgumentException("NC display does not expose a code display.", nameof(ncDisplayVm));
			this.Title = this.Translator.Translate("NC Program");

			this.ToggleVisibleCommand = ReactiveCommand.Create(() => {
				this.IsVisible = !this.IsVisible;
			});
			this.HideCommand = ReactiveCommand.Create(() => {
				this.IsVisible = false;
			});
		}
	}
}
