/*
 * Edits a MachineBtintConfig through child view models: four integer text boxes, one double text
 * box, one plain string value and five optional GPIO editors. The config is never changed in
 * place; each watcher registered with WatchVmValue builds a whole new MachineBtintConfig from the
 * one changed value plus every other field copied from the current Model, then replaces Model. A
 * subscription on Model then pushes the new values back into the text boxes on the dispatcher. The
 * child view models must exist before UpdateVmsFromConfig or AssignModel run, so the constructor
 * calls CreateVms before anything reads them.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using Solsarel.Core;
using Solsarel.Core.Gui;

namespace Solsarel.Cnc.Configuration.Gui
{
	public class MachineBtintConfigVm : MachineEditableVmBase<MachineBtintConfig>, IHierarchicalVm, INotifyPropertyChanged
	{
		#region IHierarchicalVm

		/// <summary>
		/// Null when no Model is assigned; otherwise the config's own title names this node in the
		/// hierarchy.
		/// </summary>
		public string HierarchicalName => Model?.ComponentConfigTitle;
		// Next line is required, even if just return null
		public ReadOnlyObservableCollection<IHierarchicalVm> Children => null;

		/// <summary>
		/// Backing field for SelectedChild; with Children always null, nothing in this class sets
		/// it.
		/// </summary>
		private IHierarchicalVm selectedChild_;
		public IHierarchicalVm SelectedChild
		{
			get => selectedChild_;
			// RaiseAndSetIfChanged raises a property change only when the new value differs from
			// the stored one.
			set => this.RaiseAndSetIfChanged(ref selectedChild_, value);
		}

		#endregion
		#region Properties for VMs

		/// <summary>
		/// Created in CreateVms with the range 0 to Int32.MaxValue; its UserInput value is what the
		/// watchers read.
		/// </summary>
		public TitledIntTextBoxVm ArcOkMotionNumVm { get; private set; }
		public TitledIntTextBoxVm ProgramArcVoltageMotionNumVm { get; private set; }
		public TitledIntTextBoxVm ThcEnableMotionNumVm { get; private set; }
		public TitledIntTextBoxVm TorchEnableMotionNumVm { get; private set; }
		/// <summary>
		/// Created in CreateVms with the range 0 to Double.MaxValue and a custom display format.
		/// </summary>
		public TitledDoubleTextBoxVm ThcMinVoltageVm {get; private set; }
		/// <summary>
		/// A plain value holder with no parsing or range, so its Value is watched directly rather
		/// than a UserInput.
		/// </summary>
		public TitledValueVm<string> DryRunNetVm { get; private set; }
		/// <summary>
		/// Each optional GPIO editor wraps its own MachineGpioConfigVm; the watchers read its Model
		/// property to learn of edits.
		/// </summary>
		public OptionalEditableVm<MachineGpioConfig> ArcOkGpioVm { get; private set; }
		public OptionalEditableVm<MachineGpioConfig> TorchIsOnInputGpioVm { get; private set; }
		public OptionalEditableVm<MachineGpioConfig> TorchEnableGpioVm { get; private set; }
		public OptionalEditableVm<MachineGpioConfig> TorchBreakGpioVm { get; private set; }
		public OptionalEditableVm<MachineGpioConfig> TorchBreakLoopbackGpioVm { get; private set; }

		#endregion
		#region Ctor

		public MachineBtintConfigVm(EditingVmCommonServices services) :
			base(services)
		{
			// The default config must be in place before CreateVms, which reads field titles from
			// Model.
			Model = MachineBtintConfig.GetDefaultConfig();
			CreateVms();
			// Fills the boxes once at construction, so they show the defaults even before
			// activation.
			UpdateVmsFromConfig(Model);

			// Everything added to disposables is torn down on deactivation, and this block runs
			// again on each activation.
			this.WhenActivated(disposables =>
			{
				// Model may have been replaced by AssignModel while the view was inactive, so the
				// boxes are refreshed first.
				UpdateVmsFromConfig(Model);

				// The GPIO editors are handed the current sub-configs here, because no watcher
				// pushes Model into them.
				if (Model != null)
				{
					// Assign models for the vms that DON'T use the top-level properties.
					ArcOkGpioVm.AssignModel(Model.ArcOkGpio);
					TorchIsOnInputGpioVm.AssignModel(Model.TorchIsOnInputGpio);
					TorchEnableGpioVm.AssignModel(Model.TorchEnableGpio);
					TorchBreakGpioVm.AssignModel(Model.TorchBreakGpio);
					TorchBreakLoopbackGpioVm.AssignModel(Model.TorchBreakLoopbackGpio);
				}

				// Watch top-level UI elements.

				this.WatchVmValue(SchedulerProvider, x => x.ArcOkMotionNumVm.UserInput.Value, arcokmotnum =>
				{
					// An input equal to the current value returns early, so Model is not replaced
					// and no Model change notification fires.
					if (arcokmotnum == Model.ArcOkMotionNum.Value) { return; }
					// All other fields are re-read from the current Model; a new field on
					// MachineBtintConfig has to be added to every watcher's constructor call.
					Model = new MachineBtintConfig(
						arcokMotionNum: arcokmotnum,
						programArcVoltageMotionNum: Model.ProgramArcVoltageMotionNum.Value,
						thcEnableMotionNum: Model.ThcEnableMotionNum.Value,
						torchEnableMotionNum: Model.TorchEnableMotionNum.Value,
						thcMinVoltage: Model.ThcMinVoltage.Value,
						dryRunNet: Model.DryRunNet.Value,
						// non-adjustable properties carried over
						arcOkGpio: Model.ArcOkGpio,
						torchIsOnInputGpio: Model.TorchIsOnInputGpio,
						torchEnableGpio: Model.TorchEnableGpio,
						torchBreakGpio: Model.TorchBreakGpio,
						torchBreakLoopbackGpio: Model.TorchBreakLoopbackGpio);
				}, disposables, 250);

				this.WatchVmValue(SchedulerProvider, x => x.ProgramArcVoltageMotionNumVm.UserInput.Value, arcvoltmotnum =>
				{
					if (arcvoltmotnum == Model.ProgramArcVoltageMotionNum.Value) { return; }
					Model = new MachineBtintConfig(
						arcokMotionNum: Model.ArcOkMotionNum.Value,
						programArcVoltageMotionNum: arcvoltmotnum,
						thcEnableMotionNum: Model.ThcEnableMotionNum.Value,
						torchEnableMotionNum: Model.TorchEnableMotionNum.Value,
						thcMinVoltage: Model.ThcMinVoltage.Value,
						dryRunNet: Model.DryRunNet.Value,
						// non-adjustable properties carried over
						arcOkGpio: Model.ArcOkGpio,
						torchIsOnInputGpio: Model.TorchIsOnInputGpio,
						torchEnableGpio: Model.TorchEnableGpio,
						torchBreakGpio: Model.TorchBreakGpio,
						torchBreakLoopbackGpio: Model.TorchBreakLoopbackGpio);
				}, disposables, 250);

				this.WatchVmValue(SchedulerProvider, x => x.ThcEnableMotionNumVm.UserInput.Value, thcenmotnum =>
				{
					if (thcenmotnum == Model.ThcEnableMotionNum.Value) { return; }
					Model = new MachineBtintConfig(
						arcokMotionNum: Model.ArcOkMotionNum.Value,
						programArcVoltageMotionNum: Model.ProgramArcVoltageMotionNum.Value,
						thcEnableMotionNum: thcenmotnum,
						torchEnableMotionNum: Model.TorchEnableMotionNum.Value,
						thcMinVoltage: Model.ThcMinVoltage.Value,
						dryRunNet: Model.DryRunNet.Value,
						// non-adjustable properties carried over
						arcOkGpio: Model.ArcOkGpio,
						torchIsOnInputGpio: Model.TorchIsOnInputGpio,
						torchEnableGpio: Model.TorchEnableGpio,
						torchBreakGpio: Model.TorchBreakGpio,
						torchBreakLoopbackGpio: Model.TorchBreakLoopbackGpio);
				}, disposables, 250);

				this.WatchVmValue(SchedulerProvider, x => x.TorchEnableMotionNumVm.UserInput.Value, torchenmotnum =>
				{
					if (torchenmotnum == Model.TorchEnableMotionNum.Value) { return; }
					Model = new MachineBtintConfig(
						arcokMotionNum: Model.ArcOkMotionNum.Value,
						programArcVoltageMotionNum: Model.ProgramArcVoltageMotionNum.Value,
						thcEnableMotionNum: Model.ThcEnableMotionNum.Value,
						torchEnableMotionNum: torchenmotnum,
						thcMinVoltage: Model.ThcMinVoltage.Value,
						dryRunNet: Model.DryRunNet.Value,
						// non-adjustable properties carried over
						arcOkGpio: Model.ArcOkGpio,
						torchIsOnInputGpio: Model.TorchIsOnInputGpio,
						torchEnableGpio: Model.TorchEnableGpio,
						torchBreakGpio: Model.TorchBreakGpio,
						torchBreakLoopbackGpio: Model.TorchBreakLoopbackGpio);
				}, disposables, 250);

				this.WatchVmValue(SchedulerProvider, x => x.ThcMinVoltageVm.UserInput.Value, (thcminvolt) =>
				{
					// The double input is compared through IsEqual with
					// MachineBtintConfig.BTINT_SCALED_VAR as its extra argument instead of ==,
					// unlike the integer watchers.
					if (thcminvolt.IsEqual(Model.ThcMinVoltage.Value, MachineBtintConfig.BTINT_SCALED_VAR)) { return; }
					Model = new MachineBtintConfig(
						arcokMotionNum: Model.ArcOkMotionNum.Value,
						programArcVoltageMotionNum: Model.ProgramArcVoltageMotionNum.Value,
						thcEnableMotionNum: Model.ThcEnableMotionNum.Value,
						torchEnableMotionNum: Model.TorchEnableMotionNum.Value,
						thcMinVoltage: thcminvolt,
						dryRunNet: Model.DryRunNet.Value,
						// non-adjustable properties carried over
						arcOkGpio: Model.ArcOkGpio,
						torchIsOnInputGpio: Model.TorchIsOnInputGpio,
						torchEnableGpio: Model.TorchEnableGpio,
						torchBreakGpio: Model.TorchBreakGpio,
						torchBreakLoopbackGpio: Model.TorchBreakLoopbackGpio);
				}, disposables, 250);

				// String inputs are compared with ==, which in C# compares the characters, not the
				// references.
				this.WatchVmValue(SchedulerProvider, x => x.DryRunNetVm.Value, (dryrunnet) =>
				{
					if (dryrunnet == Model.DryRunNet.Value) { return; }
					Model = new MachineBtintConfig(
						arcokMotionNum: Model.ArcOkMotionNum.Value,
						programArcVoltageMotionNum: Model.ProgramArcVoltageMotionNum.Value,
						thcEnableMotionNum: Model.ThcEnableMotionNum.Value,
						torchEnableMotionNum: Model.TorchEnableMotionNum.Value,
						thcMinVoltage: Model.ThcMinVoltage.Value,
						dryRunNet: dryrunnet,
						// non-adjustable properties carried over
						arcOkGpio: Model.ArcOkGpio,
						torchIsOnInputGpio: Model.TorchIsOnInputGpio,
						torchEnableGpio: Model.TorchEnableGpio,
						torchBreakGpio: Model.TorchBreakGpio,
						torchBreakLoopbackGpio: Model.TorchBreakLoopbackGpio);
				}, disposables, 250);

				this.WatchVmValue(SchedulerProvider, x => x.DryRunNetVm.Value, (dryrunnet) =>
				{
					if (dryrunnet == Model.DryRunNet.Value) { return; }
					Model = new MachineBtintConfig(
						arcokMotionNum: Model.ArcOkMotionNum.Value,
						programArcVoltageMotionNum: Model.ProgramArcVoltageMotionNum.Value,
						thcEnableMotionNum: Model.ThcEnableMotionNum.Value,
						torchEnableMotionNum: Model.TorchEnableMotionNum.Value,
						thcMinVoltage: Model.ThcMinVoltage.Value,
						dryRunNet: dryrunnet,
						// non-adjustable properties carried over
						arcOkGpio: Model.ArcOkGpio,
						torchIsOnInputGpio: Model.TorchIsOnInputGpio,
						torchEnableGpio: Model.TorchEnableGpio,
						torchBreakGpio: Model.TorchBreakGpio,
						torchBreakLoopbackGpio: Model.TorchBreakLoopbackGpio);
				}, disposables, 250);

				// Watch GPIO Configs to update Model

				this.WatchVmValue(SchedulerProvider, x => x.ArcOkGpioVm.Model, (arcokgpio) =>
				{
					// This watcher and the four after it follow a GPIO editor's Model rather than
					// a text box, carrying the motion numbers and voltage over unchanged.
					if (arcokgpio == Model.ArcOkGpio) { return; }
					Model = new MachineBtintConfig(
						arcokMotionNum: Model.ArcOkMotionNum.Value,
						programArcVoltageMotionNum: Model.ProgramArcVoltageMotionNum.Value,
						thcEnableMotionNum: Model.ThcEnableMotionNum.Value,
						torchEnableMotionNum: Model.TorchEnableMotionNum.Value,
						thcMinVoltage: Model.ThcMinVoltage.Value,
						dryRunNet: Model.DryRunNet.Value,
						arcOkGpio: arcokgpio,
						// non-adjustable properties carried over
						torchIsOnInputGpio: Model.TorchIsOnInputGpio,
						torchEnableGpio: Model.TorchEnableGpio,
						torchBreakGpio: Model.TorchBreakGpio,
						torchBreakLoopbackGpio: Model.TorchBreakLoopbackGpio);
				}, disposables, 250);

				this.WatchVmValue(SchedulerProvider, x => x.TorchIsOnInputGpioVm.Model, (torchisongpio) =>
				{
					if (torchisongpio == Model.TorchIsOnInputGpio) { return; }
					Model = new MachineBtintConfig(
						arcokMotionNum: Model.ArcOkMotionNum.Value,
						programArcVoltageMotionNum: Model.ProgramArcVoltageMotionNum.Value,
						thcEnableMotionNum: Model.ThcEnableMotionNum.Value,
						torchEnableMotionNum: Model.TorchEnableMotionNum.Value,
						thcMinVoltage: Model.ThcMinVoltage.Value,
						dryRunNet: Model.DryRunNet.Value,
						arcOkGpio: Model.ArcOkGpio,
						torchIsOnInputGpio: torchisongpio,
						// non-adjustable properties carried over
						torchEnableGpio: Model.TorchEnableGpio,
						torchBreakGpio: Model.TorchBreakGpio,
						torchBreakLoopbackGpio: Model.TorchBreakLoopbackGpio);
				}, disposables, 250);

				this.WatchVmValue(SchedulerProvider, x => x.TorchEnableGpioVm.Model, (torchengpio) =>
				{
					if (torchengpio == Model.TorchEnableGpio) { return; }
					Model = new MachineBtintConfig(
						arcokMotionNum: Model.ArcOkMotionNum.Value,
						programArcVoltageMotionNum: Model.ProgramArcVoltageMotionNum.Value,
						thcEnableMotionNum: Model.ThcEnableMotionNum.Value,
						torchEnableMotionNum: Model.TorchEnableMotionNum.Value,
						thcMinVoltage: Model.ThcMinVoltage.Value,
						dryRunNet: Model.DryRunNet.Value,
						arcOkGpio: Model.ArcOkGpio,
						torchIsOnInputGpio: Model.TorchIsOnInputGpio,
						torchEnableGpio: torchengpio,
						torchBreakGpio: Model.TorchBreakGpio,
						torchBreakLoopbackGpio: Model.TorchBreakLoopbackGpio);
				}, disposables, 250);

				this.WatchVmValue(SchedulerProvider, x => x.TorchBreakGpioVm.Model, (torchbreakgpio) =>
				{
					if (torchbreakgpio == Model.TorchBreakGpio) { return; }
					Model = new MachineBtintConfig(
						arcokMotionNum: Model.ArcOkMotionNum.Value,
						programArcVoltageMotionNum: Model.ProgramArcVoltageMotionNum.Value,
						thcEnableMotionNum: Model.ThcEnableMotionNum.Value,
						torchEnableMotionNum: Model.TorchEnableMotionNum.Value,
						thcMinVoltage: Model.ThcMinVoltage.Value,
						dryRunNet: Model.DryRunNet.Value,
						arcOkGpio: Model.ArcOkGpio,
						torchIsOnInputGpio: Model.TorchIsOnInputGpio,
						torchEnableGpio: Model.TorchEnableGpio,
						torchBreakGpio: torchbreakgpio,
						torchBreakLoopbackGpio: Model.TorchBreakLoopbackGpio);
				}, disposables, 250);

				this.WatchVmValue(SchedulerProvider, x => x.TorchBreakLoopbackGpioVm.Model, (torchbreakloopgpio) =>
				{
					if (torchbreakloopgpio == Model.TorchBreakLoopbackGpio) { return; }
					Model = new MachineBtintConfig(
						arcokMotionNum: Model.ArcOkMotionNum.Value,
						programArcVoltageMotionNum: Model.ProgramArcVoltageMotionNum.Value,
						thcEnableMotionNum: Model.ThcEnableMotionNum.Value,
						torchEnableMotionNum: Model.TorchEnableMotionNum.Value,
						thcMinVoltage: Model.ThcMinVoltage.Value,
						dryRunNet: Model.DryRunNet.Value,
						arcOkGpio: Model.ArcOkGpio,
						torchIsOnInputGpio: Model.TorchIsOnInputGpio,
						torchEnableGpio: Model.TorchEnableGpio,
						torchBreakGpio: Model.TorchBreakGpio,
						torchBreakLoopbackGpio: torchbreakloopgpio);
				}, disposables, 250);


				// Watch for Model updates.
				this.WhenAnyValue(x => x.Model)
					.ObserveOn(SchedulerProvider.Dispatcher)
					.Subscribe((model) => UpdateVmsFromConfig(model))
					.DisposeWith(disposables);

			});
		}

		/// <summary>
		/// Reads titles from Model, so Model must already be non-null when this runs.
		/// </summary>
		private void CreateVms()
		{
			// Each title is passed through Translator before display; the lower bound 0 keeps
			// motion numbers from going negative.
			ArcOkMotionNumVm = new TitledIntTextBoxVm(Translator.Translate(Model.ArcOkMotionNum.Title), SchedulerProvider, Translator, 0, Int32.MaxValue);

			ProgramArcVoltageMotionNumVm = new TitledIntTextBoxVm(Translator.Translate(Model.ProgramArcVoltageMotionNum.Title), SchedulerProvider, Translator, 0, Int32.MaxValue);

			ThcEnableMotionNumVm = new TitledIntTextBoxVm(Translator.Translate(Model.ThcEnableMotionNum.Title), SchedulerProvider, Translator, 0, Int32.MaxValue);

			TorchEnableMotionNumVm = new TitledIntTextBoxVm(Translator.Translate(Model.TorchEnableMotionNum.Title), SchedulerProvider, Translator, 0, Int32.MaxValue);

			// The double box shares the same 0 lower bound, with Double.MaxValue as its upper
			// bound.
			ThcMinVoltageVm = new TitledDoubleTextBoxVm(Translator.Translate(Model.ThcMinVoltage.Title), SchedulerProvider, Translator, 0, Double.MaxValue);
			// we'll provide better control by different format spec override which is still based on Value
			ThcMinVoltageVm.SetValueFormat("0.0###########", 12);

			// Only the title is set here; its Value comes later from UpdateVmsFromConfig.
			DryRunNetVm = new TitledValueVm<string>
			{
				Title = Model.DryRunNet.Title,
			};

			// Each optional editor gets a fresh MachineGpioConfigVm built from the shared
			// Services, plus a fixed label string.
			ArcOkGpioVm = new OptionalEditableVm<MachineGpioConfig>(SchedulerProvider, Translator,
				new MachineGpioConfigVm(Services), "Arc-Ok HW Gpio");
			TorchIsOnInputGpioVm = new OptionalEditableVm<MachineGpioConfig>(SchedulerProvider, Translator,
				new MachineGpioConfigVm(Services), "Torch On Input HW Gpio");
			TorchEnableGpioVm = new OptionalEditableVm<MachineGpioConfig>(SchedulerProvider, Translator,
				new MachineGpioConfigVm(Services), "Torch Enable HW Gpio");
			TorchBreakGpioVm = new OptionalEditableVm<MachineGpioConfig>(SchedulerProvider, Translator,
				new MachineGpioConfigVm(Services), "Torch Break HW Gpio");
			TorchBreakLoopbackGpioVm = new OptionalEditableVm<MachineGpioConfig>(SchedulerProvider, Translator,
				new MachineGpioConfigVm(Services), "Torch Break Loopback HW Gpio");
		}

		/// <summary>
		/// A null model is ignored and the current Model kept. Otherwise the GPIO editors receive
		/// their sub-configs before the base stores the model.
		/// </summary>
		public override void AssignModel(MachineBtintConfig model)
		{
			if (model != null)
			{
				ArcOkGpioVm.AssignModel(model.ArcOkGpio);
				TorchIsOnInputGpioVm.AssignModel(model.TorchIsOnInputGpio);
				TorchEnableGpioVm.AssignModel(model.TorchEnableGpio);
				TorchBreakGpioVm.AssignModel(model.TorchBreakGpio);
				TorchBreakLoopbackGpioVm.AssignModel(model.TorchBreakLoopbackGpio);

				base.AssignModel(model);

				// Refreshes from Model as set by the base call, so the boxes show whatever the
				// base stored.
				UpdateVmsFromConfig(Model);
			}
		}

		/// <summary>
		/// A null config leaves every box showing its previous value.
		/// </summary>
		private void UpdateVmsFromConfig(MachineBtintConfig config)
		{
			if (config != null)
			{
				ArcOkMotionNumVm.SetValue(config.ArcOkMotionNum.Value);
				ProgramArcVoltageMotionNumVm.SetValue(config.ProgramArcVoltageMotionNum.Value);
				ThcEnableMotionNumVm.SetValue(config.ThcEnableMotionNum.Value);
				TorchEnableMotionNumVm.SetValue(config.TorchEnableMotionNum.Value);
				ThcMinVoltageVm.SetValue(config.ThcMinVoltage.Value);
				// DryRunNetVm has no SetValue, so its Value is assigned directly.
				DryRunNetVm.Value = config.DryRunNet.Value;
			}
		}

		#endregion
	}
}
