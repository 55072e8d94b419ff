/*
 * Shows a boolean input that can be overridden. A change in either the value or the override flag
 * re-reads both on the dispatcher and picks one of four icons and a tooltip that says whether the
 * value is forced. The subscription is disposed with Cleanup.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using Solsarel.Core.Reactive;

using ReactiveUI;

namespace Solsarel.Cnc.Machine.Io.Gui
{
	public class OverridableBitInputMenuEntry : BitIoMenuEntryBase
	{
		public string OverrideActiveValFalseIconKey
		{
			get => overrideActiveValFalseIconKey_;
			set => this.RaiseAndSetIfChanged(ref overrideActiveValFalseIconKey_, value);
		}

		public string OverrideActiveValTrueIconKey
		{
			get => overrideActiveValTrueIconKey_;
			set => this.RaiseAndSetIfChanged(ref overrideActiveValTrueIconKey_, value);
		}

		public IMachineInputOverridable<bool> Input { get; }

		private string overrideActiveValFalseIconKey_ = "CloseCircleOutline";

		private string overrideActiveValTrueIconKey_ = "CloseCircle";

		public OverridableBitInputMenuEntry(
			ISchedulerProvider schedulerProvider,
			IMachineInputOverridable<bool> input) :
			base(schedulerProvider)
		{
			Input = input ?? throw new ArgumentNullException(nameof(input));

			// Emitted values are ignored. Both properties are read again, so either stream
			// changing refreshes the whole state.
			Input.ValueObs.Merge(Input.OverrideActiveObs)
				.ObserveOn(SchedulerProvider.Dispatcher)
				.Subscribe(_ =>
				{
					IconKey = GetIconKey();

					Tooltip = GetToolTip();
				})
				.DisposeWith(Cleanup);
		}

		/// <summary>
		/// With the override active, the override icon pair is used, so a true value gives
		/// "CloseCircle" by default. Otherwise the base true/false keys apply, with their fallback
		/// to IconKey.
		/// </summary>
		private string GetIconKey()
		{
			if (Input.OverrideActive)
			{
				return Input.Value
					? OverrideActiveValTrueIconKey
					: OverrideActiveValFalseIconKey;
			}

			return Input.Value
				? TrueIconKey
				: FalseIconKey;
		}

		/// <summary>
		/// An active override with value true gives "&lt;Title&gt; is forced True", and an inactive
		/// override gives "&lt;Title&gt; is True".
		/// </summary>
		private string GetToolTip()
		{
			if (Input.OverrideActive)
			{
				return $"{Title} is forced {Input.Value}";
			}

			return $"{Title} is {Input.Value}";
		}
	}
}
