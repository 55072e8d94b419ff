/*
 * Edits one position-dependent output config as a leaf of the configuration tree, with one small
 * VM per field plus two GPIO sub-VMs. Values flow both ways. UpdateVmsWithConfig copies the model
 * into the field VMs, and while the VM is active each field watcher calls RebuildModel, which
 * replaces Model with a new config that differs only in that field. Every replacement of Model is
 * pushed back to the field VMs. The watchers skip values that already equal the model, which stops
 * that round trip from looping.
 */
using Solsarel.Core.Gui;
using DynamicData;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Solsarel.Cnc.Configuration.Gui
{
    public class MachinePositionDependentOutputConfigVm  : MachineEditableVmBase<MachinePositionDependentOutputConfig>,
        IHierarchicalVm
    {
        public string HierarchicalName { get { return hierarchicalName_; } set { this.RaiseAndSetIfChanged(ref hierarchicalName_, value); } }

        /// <summary>
        /// Leaf node: Children is always null.
        /// </summary>
        public ReadOnlyObservableCollection<IHierarchicalVm> Children => null;


        public IHierarchicalVm SelectedChild { get { return selectedChild_; } set { this.RaiseAndSetIfChanged(ref selectedChild_, value); } }



        public TitledIntTextBoxVm AxisIndexVm { get; private set; }
        public TitledIntTextBoxVm PriorityVm { get; private set; }
        public MachineGpioConfigVm OutputGpioVm { get; private set; }
        public OptionalEditableVm<MachineGpioConfig> FaultGpioVm { get; private set; }
        public TitledValueVm<string> InstanceNameOverrideVm { get; private set; }
        public TitledValueVm<string> DisplayNameVm { get; private set; }
        public TitledValueVm<string> ForceNetNameVm { get; private set; }
        public TitledValueVm<MachinePositionDependentOutputForceValue> ForceValueVm { get; private set; }
        public TitledValueVm<MachineDeviceOutputEmergencyPolicy> EmergencyPolicyVm { get; private set; }
        public TitledValueVm<bool> ManualOverrideEnabledVm { get; private set; }

        private string hierarchicalName_;
        private IHierarchicalVm selectedChild_;

        public MachinePositionDependentOutputConfigVm(EditingVmCommonServices services) : base(services)
        {
            Model = MachinePositionDependentOutputConfig.GetDefaultConfig();
            // Any int is accepted, so no range is enforced here for the axis index or the
            // priority.
            AxisIndexVm = new TitledIntTextBoxVm(Translator.Translate(Model.AxisIndex.Title), SchedulerProvider, Translator, int.MinValue, int.MaxValue);
            PriorityVm = new TitledIntTextBoxVm(Translator.Translate(Model.Priority.Title), SchedulerProvider, Translator, int.MinValue, int.MaxValue);
            OutputGpioVm = new MachineGpioConfigVm(Services);
            FaultGpioVm = new OptionalEditableVm<MachineGpioConfig>(SchedulerProvider, Translator, new MachineGpioConfigVm(Services), "Fault Gpio");
            InstanceNameOverrideVm = new TitledValueVm<string>() { Title = Translator.Translate(Model.InstanceNameOverride.Title) };
            DisplayNameVm = new TitledValueVm<string>() { Title = Translator.Translate(Model.DisplayName.Title) };
            ForceNetNameVm = new TitledValueVm<string>() { Title = Translator.Translate(Model.ForceNetName.Title) };
            ForceValueVm = new TitledValueVm<MachinePositionDependentOutputForceValue>() { Title = Translator.Translate(Model.ForceValue.Title) };
            EmergencyPolicyVm = new TitledValueVm<MachineDeviceOutputEmergencyPolicy> { Title = Translator.Translate(Model.EmergencyPolicy.Title) };
            ManualOverrideEnabledVm = new TitledValueVm<bool> { Title = Translator.Translate(Model.ManualOverrideEnabled.Title) };

            // Fills the field VMs from the default model at construction, before any activation.
            UpdateVmsWithConfig(Model);
            this.WhenActivated(disposables =>
            {
                // The Model subscription below lives only while the VM is active, so the field VMs
                // and GPIO sub-VMs are refreshed from the current Model on each activation.
                UpdateVmsWithConfig(Model);
                if (Model is not null)
                {
                    OutputGpioVm.AssignModel(Model.Output);
                    FaultGpioVm.AssignModel(Model.Fault);
                }

                this.WatchVmValue(SchedulerProvider, x => x.AxisIndexVm.UserInput.Value, index =>
                {
                    // Each watcher returns early when the value already matches the model. Without
                    // this check, the write-back that UpdateVmsWithConfig does after every rebuild
                    // would trigger yet another rebuild.
                    if (index == Model.AxisIndex.Value) return;
                    RebuildModel(axisIndex: index);
                }, disposables, 250);

                this.WatchVmValue(SchedulerProvider, x => x.PriorityVm.UserInput.Value, priority =>
                {
                    if (priority == Model.Priority.Value) return;
                    RebuildModel(priority: priority);
                }, disposables, 250);

                this.WatchVmValue(SchedulerProvider, x => x.InstanceNameOverrideVm.Value, name =>
                {
                    // Names are trimmed before comparing and storing, so "  Out1 " is stored as
                    // "Out1", and after the model update the text box shows the trimmed value too.
                    // A null name stays null.
                    var trimmedName = name?.Trim();
                    if (trimmedName == Model.InstanceNameOverride.Value) return;
                    // The update flag is needed because a null name is a real value here, not a
                    // sign of no change.
                    RebuildModel(instanceNameOverride: trimmedName, updateInstanceNameOverride: true);

                }, disposables, 250);

                this.WatchVmValue(SchedulerProvider, x => x.DisplayNameVm.Value, displayName =>
                {
                    var trimmedDisplayName = displayName?.Trim();
                    if (trimmedDisplayName == Model.DisplayName.Value) return;
                    RebuildModel(displayName: trimmedDisplayName, updateDisplayName: true);

                }, disposables, 250);

                this.WatchVmValue(SchedulerProvider, x => x.ForceNetNameVm.Value, name =>
                {
                    var trimmedName = name?.Trim();
                    if (trimmedName == Model.ForceNetName.Value) return;
                    RebuildModel(forceNetName: trimmedName, updateForceNetName: true);

                }, disposables, 250);

                this.WatchVmValue(SchedulerProvider, x => x.ForceValueVm.Value, forceVal =>
                {
                    if (forceVal == Model.ForceValue.Value) return;
                    RebuildModel(forceValue: forceVal);

                }, disposables, 250);

                this.WatchVmValue(SchedulerProvider, x => x.EmergencyPolicyVm.Value, policy =>
                {
                    if (policy == Model.EmergencyPolicy.Value) return;
                    RebuildModel(emergencyPolicy: policy);

                }, disposables, 250);

                this.WatchVmValue(SchedulerProvider, x => x.ManualOverrideEnabledVm.Value, enabled =>
                {
                    if (enabled == Model.ManualOverrideEnabled.Value) return;
                    RebuildModel(manualOverrideEnabled: enabled);

                }, disposables, 250);

                // The GPIO sub-VMs report whole configs, compared with ==. A null config is passed
                // on with updateOutput set, so it replaces the current output.
                this.WatchVmValue(SchedulerProvider, x => x.OutputGpioVm.Model, outgpio =>
                {
                    if (outgpio == Model.Output) return;
                    RebuildModel(output: outgpio, updateOutput: true);

                }, disposables, 250);

                this.WatchVmValue(SchedulerProvider, x => x.FaultGpioVm.Model, faultgpio =>
                {
                    if (faultgpio == Model.Fault) return;
                    RebuildModel(fault: faultgpio, updateFault: true);

                }, disposables, 250);

                // Every new Model, including the current one at subscription, is copied into the
                // field VMs on the dispatcher; this closes the round trip started by the watchers
                // above.
                this.WhenAnyValue(x => x.Model).ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(model =>
                {
                    UpdateVmsWithConfig(model);
                }).DisposeWith(disposables);

            });
        }

        public override void AssignModel(MachinePositionDependentOutputConfig model)
        {
            if(model is null) { throw new ArgumentNullException(nameof(model)); }
            // The sub-VMs receive their parts before base.AssignModel stores the model, and the
            // field VMs are refreshed last from the stored Model.
            OutputGpioVm.AssignModel(model.Output);
            FaultGpioVm.AssignModel(model.Fault);
            
            base.AssignModel(model);
            UpdateVmsWithConfig(Model);
        }

        private void UpdateVmsWithConfig(MachinePositionDependentOutputConfig? config)
        {
            if(config is not null)
            {
                // Name shown in the tree: DisplayName unless it is null or whitespace; else "New
                // Output" when InstanceNameOverride is null or empty; else the override. E.g.
                // DisplayName " " with override "Out1" gives "Out1", and both null gives "New
                // Output". An override made only of whitespace is shown as is.
                HierarchicalName = !string.IsNullOrWhiteSpace(config.DisplayName.Value) ? config.DisplayName.Value
                    : string.IsNullOrEmpty(config.InstanceNameOverride.Value) ? "New Output"
                    : config.InstanceNameOverride.Value;
                InstanceNameOverrideVm.Value = config.InstanceNameOverride.Value;
                DisplayNameVm.Value = config.DisplayName.Value;
                ForceNetNameVm.Value = config.ForceNetName.Value;
                // The integer boxes are set through SetValue, not through the Value property used
                // for the other fields.
                AxisIndexVm.SetValue(config.AxisIndex.Value);
                PriorityVm.SetValue(config.Priority.Value);
                ForceValueVm.Value = config.ForceValue.Value;
                EmergencyPolicyVm.Value = config.EmergencyPolicy.Value;
                ManualOverrideEnabledVm.Value = config.ManualOverrideEnabled.Value;

            }

        }

        /// <summary>
        /// Builds a replacement config from the current Model plus whatever arguments are given.
        /// For value types, a null argument means keep the current value. Reference-type arguments
        /// may be a legitimate null, so each has an update flag, and without the flag the argument
        /// is ignored. E.g. RebuildModel(priority: 5) keeps every other field, while
        /// RebuildModel(fault: null, updateFault: true) clears the fault GPIO.
        /// </summary>
        private void RebuildModel(
        int? axisIndex = null,
        int? priority = null,
        MachineGpioConfig output = null,
        MachineGpioConfig fault = null,
        string instanceNameOverride = null,
        string displayName = null,
        string forceNetName = null,
        MachinePositionDependentOutputForceValue? forceValue = null,
        MachineDeviceOutputEmergencyPolicy? emergencyPolicy = null,
        bool? manualOverrideEnabled = null,
        bool updateOutput = false,
        bool updateFault = false,
        bool updateInstanceNameOverride = false,
        bool updateDisplayName = false,
        bool updateForceNetName = false)
        {
            var i = axisIndex ?? Model.AxisIndex.Value;
            var k = priority ?? Model.Priority.Value;
            // Here the flag alone decides: with updateOutput false, even a non-null output is
            // ignored.
            MachineGpioConfig m = updateOutput ? output : Model.Output;
            MachineGpioConfig o = updateFault ? fault : Model.Fault;
            string p = updateInstanceNameOverride ? instanceNameOverride : Model.InstanceNameOverride.Value;
            string r = updateForceNetName ? forceNetName : Model.ForceNetName.Value;
            MachinePositionDependentOutputForceValue s = forceValue ?? Model.ForceValue.Value;
            MachineDeviceOutputEmergencyPolicy t = emergencyPolicy ?? Model.EmergencyPolicy.Value;
            bool y = manualOverrideEnabled ?? Model.ManualOverrideEnabled.Value;
            string d = updateDisplayName ? displayName : Model.DisplayName.Value;

            // The display name is passed last, after the manual-override flag.
            Model = new MachinePositionDependentOutputConfig(i, k, m, o, p, r, s, t, y, d);
        }
    }
}
