/*
 * A titled numeric text box view model with a settable default value and a command that writes
 * that default back through SetValue.
 */
using System.Reactive;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Axis {
	public class AxisDynamicDoubleTextBoxVm : TitledDoubleTextBoxVm {
		private double defaultValue_;

		public double DefaultValue {
			get => defaultValue_;
			set => this.RaiseAndSetIfChanged(ref defaultValue_, value);
		}

		public ReactiveCommand<Unit, Unit> ResetToDefault { get; private set; }

		public AxisDynamicDoubleTextBoxVm(string titleRoot, ISchedulerProvider schedulerProvider,
				ITranslationProvider translationProvider, double minValue = double.MinValue, double maxValue = double.MaxValue)
			: base(titleRoot, schedulerProvider, translationProvider, minValue, maxValue) {

			// Reads defaultValue_ when the command runs, so a reset uses the latest DefaultValue,
			// not the one set at construction.
			ResetToDefault = ReactiveCommand.Create(() => {
				SetValue(defaultValue_);
			});
		}
	}
}
