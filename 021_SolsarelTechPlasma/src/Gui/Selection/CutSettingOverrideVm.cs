/*
 * Lets the user override the nine numeric values of the active plasma cut setting and submit them
 * as a custom setting. The inputs are built once in the constructor. On activation the user's
 * length unit is applied, and the values from the controller's TechSelection are converted into
 * that unit, shown, and stored in appliedValues_ as the baseline. A reactive pipeline recomputes
 * CanApplyOverride when EnableOverride or any input's commit state changes. ApplyOverride commits
 * every input and passes a new CutSetting, together with the unit its lengths are in, to
 * AssignCustomSetting.
 */
using Solsarel.Core;
using Solsarel.Core.Gui;
using Solsarel.Core.Units;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Solsarel.Tech.Plasma.Gui.Selection
{
	public class CutSettingOverrideVm : PlasmaTechSelectionVmBase
	{
		private readonly IPlasmaTechSelectionController consumableController_;

		/// <summary>
		/// Baseline of the values last loaded from the selection, indexed in the same order as
		/// overrideInputs_; HasOverrideChange compares the two by index.
		/// </summary>
		private readonly double[] appliedValues_ = new double[9];

		/// <summary>
		/// The order is fixed by the constructor and must match the displayedValues array built in
		/// UpdateVms.
		/// </summary>
		private readonly IReadOnlyList<DoubleTextBoxVm> overrideInputs_;

		/// <summary>
		/// Stays null until AssignUnits runs; UpdateVms does nothing and CanApplyNow returns false
		/// while it is null.
		/// </summary>
		private UnitDetail assignedLinearUnit_;

		/// <summary>
		/// Set while UpdateVms pushes values into the inputs, so that change notifications raised
		/// mid-update make CanApplyNow return false instead of judging a half-loaded set.
		/// </summary>
		private bool updatingFromSelection_;

		private bool canApplyOverride_;

		public string EnableTitle => Translator.Translate("Override Settings");

		public string ApplyOverrideTitle => Translator.Translate("Apply Override");

		public bool CanApplyOverride
		{
			get => canApplyOverride_;
			private set => this.RaiseAndSetIfChanged(ref canApplyOverride_, value);
		}

		public bool InputsAreCommitReady => overrideInputs_.All((input) => input.CanCommit);

		/// <summary>
		/// An input counts as changed when its display text cannot be committed or parsed, because
		/// CommitValueEquals returns false in those cases.
		/// </summary>
		public bool HasOverrideChange => overrideInputs_.Select((input, index) => !CommitValueEquals(input, appliedValues_[index])).Any((changed) => changed);

		public bool HasAssignedLinearUnits => assignedLinearUnit_ != null;

		private bool enableOverride_;
		public bool EnableOverride
		{
			get => enableOverride_;
			set => this.RaiseAndSetIfChanged(ref enableOverride_, value);
		}

		public TitledDoubleTextBoxVm VoltageInputVm { get; private set; }

		public TitledDoubleTextBoxVm CurrentInputVm { get; private set; }

		public TitledDoubleTextBoxVm KerfWidthInputVm { get; private set; }

		public TitledDoubleTextBoxVm PierceHeightInputVm { get; private set; }

		public TitledDoubleTextBoxVm PierceDelayInputVm { get; private set; }

		public TitledDoubleTextBoxVm CutHeightInputVm { get; private set; }

		public TitledDoubleTextBoxVm CutFeedInputVm { get; private set; }

		public TitledDoubleTextBoxVm RapidHeightInputVm { get; private set; }

		public TitledDoubleTextBoxVm RPlaneHeightInputVm { get; private set; }

		public TitledValueVm<string> PlasmaPressureVm { get; private set; }

		public TitledValueVm<string> ShieldPressureVm { get; private set; }

		public CutSettingOverrideVm(PlasmaTechSelectionVmCommonServices commonServices, IPlasmaTechSelectionController consumableController)
			: base(commonServices)
		{
			consumableController_ = consumableController ?? throw new ArgumentNullException(nameof(consumableController));

			Title = Translator.Translate("Cut Settings");

			CreateVms();
			// Must list the inputs in the same order as displayedValues in UpdateVms, since values
			// are matched by index.
			overrideInputs_ = new[]
			{
				VoltageInputVm.UserInput,
				CurrentInputVm.UserInput,
				KerfWidthInputVm.UserInput,
				PierceHeightInputVm.UserInput,
				PierceDelayInputVm.UserInput,
				CutHeightInputVm.UserInput,
				CutFeedInputVm.UserInput,
				RapidHeightInputVm.UserInput,
				RPlaneHeightInputVm.UserInput
			};

			this.WhenActivated((disposables) =>
			{
				// AssignUnits has to run before UpdateVms, which returns early while no unit is
				// assigned.
				AssignUnits();
				UpdateVms(consumableController_.TechSelection);

				this.WhenAnyValue((x) => x.consumableController_.TechSelection)
					.ObserveOn(SchedulerProvider.Dispatcher)
					.Subscribe((state) =>
					{
						// Selections without linear units are ignored, leaving the shown values
						// and the baseline unchanged.
						if (state?.ActiveLinearUnits == null)
						{
							return;
						}
						AssignUnits();
						UpdateVms(state);
					})
					.DisposeWith(disposables);
				// One stream per input, firing whenever its CanCommit or HasValueChange changes;
				// only the fact that something changed matters, not the value.
				var inputCommitObservables = overrideInputs_
					.Select((input) =>
						input.WhenAnyValue((x) => x.CanCommit, (x) => x.HasValueChange)
							.Select((_) => Unit.Default))
					.ToArray();
				// StartWith forces one evaluation at activation, and DistinctUntilChanged sets
				// CanApplyOverride only when the result flips.
				this.WhenAnyValue((x) => x.EnableOverride)
					.Select((_) => Unit.Default)
					.Merge(Observable.Merge(inputCommitObservables))
					.StartWith(Unit.Default)
					.Select((_) => CanApplyNow())
					.DistinctUntilChanged()
					.ObserveOn(SchedulerProvider.Dispatcher)
					.Subscribe((canApply) => CanApplyOverride = canApply)
					.DisposeWith(disposables);
			});
		}

		/// <summary>
		/// Returns false without committing anything when CanApplyNow fails. It also returns false
		/// when any commit fails, in which case no setting is assigned.
		/// </summary>
		public virtual bool ApplyOverride()
		{
			var success = true;
			var state = consumableController_.TechSelection;
			var cutSetting = state?.ActiveCutSetting;
			if (!CanApplyNow())
			{
				return false;
			}

			// The &= operator on bool does not short-circuit, so every input still attempts its
			// commit even after an earlier one fails.
			success &= VoltageInputVm.UserInput.TryCommit();
			success &= CurrentInputVm.UserInput.TryCommit();
			success &= KerfWidthInputVm.UserInput.TryCommit();
			success &= PierceHeightInputVm.UserInput.TryCommit();
			success &= PierceDelayInputVm.UserInput.TryCommit();
			success &= CutHeightInputVm.UserInput.TryCommit();
			success &= CutFeedInputVm.UserInput.TryCommit();
			success &= RapidHeightInputVm.UserInput.TryCommit();
			success &= RPlaneHeightInputVm.UserInput.TryCommit();

			if (!success)
			{
				return false;
			}

			// Thickness comes from the active thickness, otherwise from the cut setting, otherwise
			// 0. It is then scaled by the same GetConversionTo factor UpdateVms applies, so it
			// matches the input lengths: thickness 3 with factor 2 becomes 6.
			var materialThickness = state?.ActiveThickness?.Thickness ?? cutSetting?.MaterialThickness ?? 0;
			if (state?.ActiveLinearUnits != null)
			{
				materialThickness *= state.ActiveLinearUnits.GetConversionTo(assignedLinearUnit_);
			}

			// The pressures are not editable here, so they are copied from the active setting, or
			// left empty when there is none.
			var cs = new CutSetting(-1, 0, materialThickness, -1,
				PierceHeightInputVm.UserInput.Value, PierceDelayInputVm.UserInput.Value,
				CutHeightInputVm.UserInput.Value, CutFeedInputVm.UserInput.Value,
				VoltageInputVm.UserInput.Value, KerfWidthInputVm.UserInput.Value,
				RapidHeightInputVm.UserInput.Value, RPlaneHeightInputVm.UserInput.Value,
				CurrentInputVm.UserInput.Value, cutSetting?.PlasmaPressure ?? string.Empty, cutSetting?.ShieldPressure ?? string.Empty);
			consumableController_.AssignCustomSetting(cs, assignedLinearUnit_);
			return true;
		}

		private bool CanApplyNow()
		{
			return EnableOverride
				&& !updatingFromSelection_
				&& HasAssignedLinearUnits
				&& InputsAreCommitReady
				&& HasOverrideChange;
		}

		/// <summary>
		/// When a display format is set, values are compared as formatted strings, so differences
		/// below the shown precision count as equal: with "F2", a parsed 1.23 and a baseline of
		/// 1.2349 both give "1.23". An input that cannot be committed or parsed never equals the
		/// baseline.
		/// </summary>
		private static bool CommitValueEquals(DoubleTextBoxVm input, double comparison)
		{
			if (!input.CanCommit || !double.TryParse(input.DisplayValue?.Trim(), out var committedValue))
			{
				return false;
			}

			if (string.IsNullOrEmpty(input.DisplayFormat))
			{
				return committedValue.Equals(comparison);
			}

			return string.Equals(committedValue.ToString(input.DisplayFormat), comparison.ToString(input.DisplayFormat), StringComparison.Ordinal);
		}

		private void AssignUnits()
		{
			// Only the length-based inputs are reformatted here; voltage, current and pierce delay
			// keep the units they were given in CreateVms.
			var linearUnit = UnitProvider.GetUserUnit(UnitDetailType.Length);
			var linearFormat = UnitProvider.GetValueFormat(linearUnit);

			KerfWidthInputVm.SetDisplayUnits(linearUnit.Abbreviation);
			KerfWidthInputVm.SetValueFormat(linearFormat.BaseFormatString, linearFormat.BasePrecision);

			PierceHeightInputVm.SetDisplayUnits(linearUnit.Abbreviation);
			PierceHeightInputVm.SetValueFormat(linearFormat.BaseFormatString, linearFormat.BasePrecision);

			CutHeightInputVm.SetDisplayUnits(linearUnit.Abbreviation);
			CutHeightInputVm.SetValueFormat(linearFormat.BaseFormatString, linearFormat.BasePrecision);

			CutFeedInputVm.SetDisplayUnits($"{linearUnit.Abbreviation}/min");
			// Feed is shown as length per minute with no decimals, regardless of the length unit's
			// precision.
			CutFeedInputVm.SetValueFormat("F0", 0);

			RapidHeightInputVm.SetDisplayUnits(linearUnit.Abbreviation);
			RapidHeightInputVm.SetValueFormat(linearFormat.BaseFormatString, linearFormat.BasePrecision);

			RPlaneHeightInputVm.SetDisplayUnits(linearUnit.Abbreviation);
			RPlaneHeightInputVm.SetValueFormat(linearFormat.BaseFormatString, linearFormat.BasePrecision);

			// Assigned last, so HasAssignedLinearUnits turns true only after every length input is
			// configured.
			assignedLinearUnit_ = linearUnit;
		}

		private void CreateVms()
		{
			var units = UnitProvider.GetAvailableUnits();
			// First throws if no unit of this type exists, which makes construction fail.
			var voltageUnit = units.First((u) => u.UnitType == UnitDetailType.Voltage);
			var voltageFormat = UnitProvider.GetValueFormat(voltageUnit);
			VoltageInputVm = new TitledDoubleTextBoxVm(Translator.Translate("Voltage"), SchedulerProvider, Translator, 0, 400);
			VoltageInputVm.SetDisplayUnits(voltageUnit.Abbreviation);
			VoltageInputVm.SetValueFormat(voltageFormat.BaseFormatString, voltageFormat.BasePrecision);

			var currentUnit = units.First((u) => u.UnitType == UnitDetailType.Current);
			var currentFormat = UnitProvider.GetValueFormat(currentUnit);
			CurrentInputVm = new TitledDoubleTextBoxVm(Translator.Translate("Current"), SchedulerProvider, Translator, 0, 500);
			CurrentInputVm.SetDisplayUnits(currentUnit.Abbreviation);
			CurrentInputVm.SetValueFormat(currentFormat.BaseFormatString, currentFormat.BasePrecision);

			KerfWidthInputVm = CreateNonNegativeInput("Kerf");
			PierceHeightInputVm = CreateNonNegativeInput("Pierce Height");
			// The pierce delay unit must be a Time unit abbreviated "s", matched
			// case-insensitively.
			var pierceDelayUnit = units.First((u) => string.Equals(u.Abbreviation, "s", StringComparison.InvariantCultureIgnoreCase)
				&& u.UnitType == UnitDetailType.Time);
			var pierceDelayFormat = UnitProvider.GetValueFormat(pierceDelayUnit);
			PierceDelayInputVm = new TitledDoubleTextBoxVm(Translator.Translate("Pierce Delay"), SchedulerProvider, Translator, 0, 60);
			PierceDelayInputVm.SetDisplayUnits(pierceDelayUnit.Abbreviation);
			// Unlike the other inputs, pierce delay uses the fine format and precision.
			PierceDelayInputVm.SetValueFormat(pierceDelayFormat.FineFormatString, pierceDelayFormat.FinePrecision);
			CutHeightInputVm = CreateNonNegativeInput("Cut Height");
			CutFeedInputVm = CreateNonNegativeInput("Cut Feed");
			RapidHeightInputVm = CreateNonNegativeInput("Rapid Height");
			RPlaneHeightInputVm = CreateNonNegativeInput("Fast Probe Height");

			PlasmaPressureVm = new TitledValueVm<string>() { Title = Translator.Translate("Plasma Pressure") };
			ShieldPressureVm = new TitledValueVm<string>() { Title = Translator.Translate("Shield Pressure") };
		}

		private TitledDoubleTextBoxVm CreateNonNegativeInput(string title)
		{
			// Shared factory for inputs whose lower bound is 0 and whose upper bound is
			// double.MaxValue.
			return new TitledDoubleTextBoxVm(Translator.Translate(title), SchedulerProvider, Translator, 0, double.MaxValue);
		}

		/// <summary>
		/// With a null state or cut setting, every input shows 0 and both pressures show empty.
		/// Voltage, current and pierce delay are not unit-converted; the length values and feed are
		/// multiplied by the factor, so a kerf of 0.06 with factor 10 shows as 0.6.
		/// </summary>
		private void UpdateVms(PlasmaTechSelectionState state)
		{
			if (assignedLinearUnit_ == null)
			{
				return;
			}

			var activeCs = state?.ActiveCutSetting;

			var conversionFactor = state?.ActiveLinearUnits == null ? 1 : state.ActiveLinearUnits.GetConversionTo(assignedLinearUnit_);
			var displayedValues = new[]
			{
				activeCs?.Voltage ?? 0,
				activeCs?.Current ?? 0,
				(activeCs?.Kerf ?? 0) * conversionFactor,
				(activeCs?.PierceHeight ?? 0) * conversionFactor,
				activeCs?.PierceDelay ?? 0,
				(activeCs?.CutHeight ?? 0) * conversionFactor,
				(activeCs?.CutFeed ?? 0) * conversionFactor,
				(activeCs?.RapidHeight ?? 0) * conversionFactor,
				(activeCs?.RPlane ?? 0) * conversionFactor
			};

			// The finally block clears the flag and then recomputes CanApplyOverride, since
			// pipeline evaluations during the update returned false.
			updatingFromSelection_ = true;
			try
			{
				// The baseline is replaced before the inputs are set, so change checks triggered
				// by SetValue compare against the new values.
				Array.Copy(displayedValues, appliedValues_, displayedValues.Length);
				for (var index = 0; index < overrideInputs_.Count; index++)
				{
					overrideInputs_[index].SetValue(displayedValues[index]);
				}

				ShieldPressureVm.Value = activeCs?.ShieldPressure ?? string.Empty;
				PlasmaPressureVm.Value = activeCs?.PlasmaPressure ?? string.Empty;
			}
			finally
			{
				updatingFromSelection_ = false;
				CanApplyOverride = CanApplyNow();
			}
		}
	}
}
