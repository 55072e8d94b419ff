/*
 * Holds a tube part's length, length correction, description and quantity, and a view model that
 * edits them through titled text boxes. The view model first formats the length fields for inches.
 * Then, on each activation, it switches them to the user's linear unit by passing the old-to-new
 * conversion factor, abbreviation and format to WizardHelpers.ConvertToNewFormat.
 */
namespace Solsarel.Cnc.Cam.Wizards.Cutting
{
	using Solsarel.Core.Gui;
	using Solsarel.Core.Reactive;
	using Solsarel.Core.Translation;
	using Solsarel.Core.Units;
	using ReactiveUI;
	using System;
	using System.Reactive.Disposables;
	using System.Reactive.Linq;

	public class TubePart
	{
		public TubePart() { }
		public double LengthCorrection { get; set; }
		public double Length { get; set; }

		public string Description { get; set; }

		public int Quantity { get; set; }
	}

	/// <summary>
	/// The view model for a <see cref="TubePart"/>	 
	/// </summary>
	public class TubePartVm : VmBase
	{
		public TitledDoubleTextBoxVm PartLengthVm { get; }

		public TitledDoubleTextBoxVm PartLengthCorrectionVm { get; }

		public TitledIntTextBoxVm QuantityVm { get; }
		public TitledValueVm<string> DescriptionVm { get; }

		readonly IUnitDetailProvider units_;
		/// <summary>
		/// This is the unit the length fields are currently formatted in. It stays null until the
		/// first AssignLinearUnits call.
		/// </summary>
		UnitDetail activeLinearUnit_;

		/// <summary>
		/// Initializes a new instance of the <see cref="TubePartVm"/> class.
		/// </summary>
		/// <param name="schedulerProvider">The scheduler provider.</param>
		/// <param name="translator">The translator.</param>
		/// <param name="units">The units to use.</param>
		/// <exception cref="ArgumentNullException">
		/// units
		/// </exception>
		public TubePartVm(ISchedulerProvider schedulerProvider,
			ITranslationProvider translator,
			IUnitDetailProvider units)
			: base(schedulerProvider, translator)
		{
			units_ = units ?? throw new ArgumentNullException(nameof(units));

			Title = Translator.Translate("Tube Part");

			var activeUnit = units_.GetUserUnit(UnitDetailType.Linear);
			var initFormat = units_.GetValueFormat(activeUnit);
			// Tube Part length group
			PartLengthVm = new TitledDoubleTextBoxVm(Translator.Translate("Length"), SchedulerProvider, Translator, 0.0, double.MaxValue);
			// Unlike the length, the correction has no lower bound of zero, so negative
			// corrections are accepted.
			PartLengthCorrectionVm = new TitledDoubleTextBoxVm(Translator.Translate("Length Correction"), SchedulerProvider, Translator, double.MinValue, double.MaxValue);
			// The quantity box accepts 1 up to int.MaxValue and starts at 1.
			QuantityVm = new TitledIntTextBoxVm(Translator.Translate("Quantity"), SchedulerProvider, Translator, 1, int.MaxValue);
			QuantityVm.SetValue(1);

			// Description
			DescriptionVm = new TitledValueVm<string>() { Title = Translator.Translate("Description") };

			// This is the first call, so activeLinearUnit_ is null and the scale falls back to
			// 1.0.
			AssignLinearUnits(units_.GetUnitByAbbreviation("in"));

			// This runs on every activation. If the user's unit has not changed, AssignLinearUnits
			// does nothing.
			this.WhenActivated((CompositeDisposable disposables) =>
			{
				AssignLinearUnits(units_.GetUserUnit(UnitDetailType.Linear));
			});
		}

		/// <summary>
		/// Both length fields are converted with the same factor, and only when the unit differs
		/// from the active one.
		/// </summary>
		void AssignLinearUnits(UnitDetail newUnit)
		{
			if (activeLinearUnit_ != newUnit)
			{
				var valueFormat = units_.GetValueFormat(newUnit);
				// The factor is taken before activeLinearUnit_ is replaced. If no unit is active
				// yet, it is 1.0.
				var oldToNewUnitScale = activeLinearUnit_?.GetConversionTo(newUnit) ?? 1.0;
				WizardHelpers.ConvertToNewFormat(PartLengthVm, oldToNewUnitScale, newUnit.Abbreviation, valueFormat.BaseFormatString, valueFormat.BasePrecision);
				WizardHelpers.ConvertToNewFormat(PartLengthCorrectionVm, oldToNewUnitScale, newUnit.Abbreviation, valueFormat.BaseFormatString, valueFormat.BasePrecision);
				// The unit is recorded last, so the next call computes its factor from this unit.
				activeLinearUnit_ = newUnit;
			}
		}
	}
}
