/*
 * Edits one auxiliary output as a leaf of the configuration hierarchy. Each field of the immutable
 * MachineAuxOutputConfig has its own editor VM, and the output and fault GPIO configs have nested
 * editors. While the view is activated, one watcher per editor copies a changed value into a newly
 * built Model with only that field replaced. A Model observer then pushes each new Model back into
 * all editors through UpdateVmsWithConfig. Every watcher compares against the current Model before
 * rebuilding, which ends the round trip after one pass, and AssignModel loads a whole config from
 * outside.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using DynamicData;
using DynamicData.Binding;
using Solsarel.Core.Gui;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Solsarel.Cnc.Configuration.Gui
{
    public class MachineAuxOutputConfigVm : 
        MachineEditableVmBase<MachineAuxOutputConfig>,
        IHierarchicalVm
    {
        #region IHierarchicalVm
        private string hierarchicalName_;
        public string HierarchicalName
        {
            get => hierarchicalName_;
            set => this.RaiseAndSetIfChanged(ref hierarchicalName_, value);
        }
        /// <summary>
        /// An output has no sub-nodes, so this is always null.
        /// </summary>
        public ReadOnlyObservableCollection<IHierarchicalVm> Children => null;

        private IHierarchicalVm selectedChild_ = null;
        public IHierarchicalVm SelectedChild
        {
            get => selectedChild_;
            set => this.RaiseAndSetIfChanged(ref selectedChild_, value);
        }
        #endregion

        public TitledIntTextBoxVm UserOutputNumVm { get; private set; }
        public MachineGpioConfigVm OutputGpioVm { get; private set; }
        /// <summary>
        /// The fault GPIO is optional, so its editor wraps a GPIO editor in an OptionalEditableVm
        /// labelled "Fault Gpio".
        /// </summary>
        public OptionalEditableVm<MachineGpioConfig> FaultGpioVm { get; private set; }
        public TitledIntTextBoxVm MotionOutputNumVm { get; private set; }
        public TitledValueVm<string> NetNameOverrideVm { get; private set; }

        public TitledValueVm<string> CommandNetOverrideVm { get; private set; }

        public TitledValueVm<string> DisplayNameVm { get; private set; }

        public TitledValueVm<MachineDeviceOutputEmergencyPolicy> EmergencyPolicyVm { get; private set; }

        public TitledValueVm<bool> ManualOverrideEnabledVm { get; private set; }

        public TitledValueVm<string> OptionGroupVm { get; private set; }

        public TitledValueVm<string> OptionValueVm { get; private set; }


        public MachineAuxOutputConfigVm(EditingVmCommonServices services) : base(services)
        {
            // Model is set first because every editor's title below is read from the matching
            // property of Model.
            Model = MachineAuxOutputConfig.GetDefaultConfig();
            // The integer editors accept the whole int range, so no bound is enforced here.
            UserOutputNumVm = new TitledIntTextBoxVm(Translator.Translate(Model.UserOutputNumber.Title), 
                SchedulerProvider, Translator, int.MinValue, int.MaxValue);
            OutputGpioVm = new MachineGpioConfigVm(Services);
            FaultGpioVm = new OptionalEditableVm<MachineGpioConfig>(SchedulerProvider, Translator, 
                new MachineGpioConfigVm(Services), "Fault Gpio");
            MotionOutputNumVm = new TitledIntTextBoxVm(Translator.Translate(Model.MotionOutputNumber.Title),
                SchedulerProvider, Translator, int.MinValue, int.MaxValue);

            NetNameOverrideVm = new TitledValueVm<string>()
            {
                Title = Translator.Translate(Model.NetNameOverride.Title)
            };

            CommandNetOverrideVm = new TitledValueVm<string>()
            {
                Title = Translator.Translate(Model.CommandNetOverride.Title)
            };

            DisplayNameVm = new TitledValueVm<string>()
            {
                Title = Translator.Translate(Model.DisplayName.Title)
            };

            EmergencyPolicyVm = new TitledValueVm<MachineDeviceOutputEmergencyPolicy>()
            {
                Title = Translator.Translate(Model.EmergencyPolicy.Title)
            };

            ManualOverrideEnabledVm = new TitledValueVm<bool>()
            {
                Title = Translator.Translate(Model.ManualOverrideEnabled.Title)
            };

            OptionGroupVm = new TitledValueVm<string>()
            {
                Title = Translator.Translate(Model.OptionGroupProp.Title)
            };

            OptionValueVm = new TitledValueVm<string>()
            {
                Title = Translator.Translate(Model.OptionValueProp.Title)
            };

            // Filling the editors from the default lets them show values even before the view is
            // activated.
            UpdateVmsWithConfig(Model);

            // The watchers exist only while the view is active, because all of them are registered
            // on disposables and torn down on deactivation. Each activation begins by overwriting
            // the editors from Model, which discards editor values that were never copied into it.
            this.WhenActivated((CompositeDisposable disposables) =>
            {
                UpdateVmsWithConfig(Model);
                // The GPIO editors are refreshed only when there is a Model, since they receive
                // parts of it.
                if (Model != null)
                {
                    OutputGpioVm.AssignModel(Model.Output);
                    FaultGpioVm.AssignModel(Model.Fault);
                }

                // Every watcher here follows one pattern. It receives the editor's value and, only
                // when that value differs from the matching Model field, builds a new
                // MachineAuxOutputConfig that copies every other field from the current Model.
                // That check ends the loop: the new Model makes UpdateVmsWithConfig write the same
                // value back, and the watcher then finds no difference.
                this.WatchVmValue(SchedulerProvider, x => x.UserOutputNumVm.UserInput.Value, 
                        (int usernum) =>
                        {
                            if (usernum != Model.UserOutputNumber.Value)
                            {
                                Model = new MachineAuxOutputConfig(usernum, Model.Output, Model.Fault,
                                    Model.MotionOutputNumber.Value, Model.NetNameOverride.Value,
                                    Model.EmergencyPolicy.Value, Model.ManualOverrideEnabled.Value, Model.DisplayName.Value, Model.CommandNetOverride.Value,
                                    Model.OptionGroup, Model.OptionValue);
                            }
                        }, disposables);

                this.WatchVmValue(SchedulerProvider, x => x.MotionOutputNumVm.UserInput.Value,
                    (int motionnum) =>
                    {
                        if (motionnum != Model.MotionOutputNumber.Value)
                        {
                            Model = new MachineAuxOutputConfig(Model.UserOutputNumber.Value, Model.Output, Model.Fault,
                                motionnum, Model.NetNameOverride.Value, Model.EmergencyPolicy.Value,
                                Model.ManualOverrideEnabled.Value, Model.DisplayName.Value, Model.CommandNetOverride.Value,
                                Model.OptionGroup, Model.OptionValue);
                        }
                    }, disposables);

                this.WatchVmValue(SchedulerProvider, x => x.NetNameOverrideVm.Value, 
                    (string netname) =>
                    {
                        // Text is trimmed before the comparison. Typing " X " stores "X", the
                        // Model observer writes "X" back to the editor, and the next comparison
                        // matches, so no further Model is built. A null value stays null.
                        var trimmedNetname = netname?.Trim();
                        if (trimmedNetname != Model.NetNameOverride.Value)
                        {
                            Model = new MachineAuxOutputConfig(Model.UserOutputNumber.Value, Model.Output, Model.Fault,
                                Model.MotionOutputNumber.Value, trimmedNetname, Model.EmergencyPolicy.Value,
                                Model.ManualOverrideEnabled.Value, Model.DisplayName.Value, Model.CommandNetOverride.Value,
                                Model.OptionGroup, Model.OptionValue);
                        }
                    }, disposables);

                this.WatchVmValue(SchedulerProvider, x => x.CommandNetOverrideVm.Value,
                    (string netname) =>
                    {
                        // This value is trimmed the same way as the net name override, and a null
                        // editor value stays null in Model.
                        var trimmedNetname = netname?.Trim();
                        if (trimmedNetname != Model.CommandNetOverride.Value)
                        {
                            Model = new MachineAuxOutputConfig(Model.UserOutputNumber.Value, Model.Output, Model.Fault,
                                Model.MotionOutputNumber.Value, Model.NetNameOverride.Value, Model.EmergencyPolicy.Value,
                                Model.ManualOverrideEnabled.Value, Model.DisplayName.Value, trimmedNetname,
                                Model.OptionGroup, Model.OptionValue);
                        }
                    }, disposables);

                this.WatchVmValue(SchedulerProvider, x => x.DisplayNameVm.Value,
                    (string displayName) =>
                    {
                        // Trimming turns whitespace-only input into an empty string, and the node
                        // title then falls back past the display name.
                        var trimmedDisplayName = displayName?.Trim();
                        if (trimmedDisplayName != Model.DisplayName.Value)
                        {
                            Model = new MachineAuxOutputConfig(Model.UserOutputNumber.Value, Model.Output, Model.Fault,
                                Model.MotionOutputNumber.Value, Model.NetNameOverride.Value, Model.EmergencyPolicy.Value,
                                Model.ManualOverrideEnabled.Value, trimmedDisplayName, Model.CommandNetOverride.Value,
                                Model.OptionGroup, Model.OptionValue);
                        }
                    }, disposables);

                this.WatchVmValue(SchedulerProvider, x => x.EmergencyPolicyVm.Value,
                    (MachineDeviceOutputEmergencyPolicy policy) =>
                    {
                        if (policy != Model.EmergencyPolicy.Value)
                        {
                            Model = new MachineAuxOutputConfig(Model.UserOutputNumber.Value, Model.Output, Model.Fault,
                                Model.MotionOutputNumber.Value, Model.NetNameOverride.Value, policy,
                                Model.ManualOverrideEnabled.Value, Model.DisplayName.Value, Model.CommandNetOverride.Value,
                                Model.OptionGroup, Model.OptionValue);
                        }
                    }, disposables);

                this.WatchVmValue(SchedulerProvider, x => x.ManualOverrideEnabledVm.Value,
                    (bool manualOverrideEnabled) =>
                    {
                        if (manualOverrideEnabled != Model.ManualOverrideEnabled.Value)
                        {
                            Model = new MachineAuxOutputConfig(Model.UserOutputNumber.Value, Model.Output, Model.Fault,
                                Model.MotionOutputNumber.Value, Model.NetNameOverride.Value, Model.EmergencyPolicy.Value,
                                manualOverrideEnabled, Model.DisplayName.Value, Model.CommandNetOverride.Value,
                                Model.OptionGroup, Model.OptionValue);
                        }
                    }, disposables);

                // The option group and option value share ReplaceOptionMetadata. It keeps the
                // other value from Model and skips the rebuild when neither value changed.
                this.WatchVmValue(SchedulerProvider, x => x.OptionGroupVm.Value,
                    (string optionGroup) =>
                    {
                        ReplaceOptionMetadata(optionGroup?.Trim(), Model.OptionValue);
                    }, disposables);

                this.WatchVmValue(SchedulerProvider, x => x.OptionValueVm.Value,
                    (string optionValue) =>
                    {
                        ReplaceOptionMetadata(Model.OptionGroup, optionValue?.Trim());
                    }, disposables);

                // The GPIO configs come from the nested editors' Model and are compared with
                // MachineGpioConfig's != operator. A differing instance is stored as it is.
                this.WatchVmValue(SchedulerProvider, x => x.OutputGpioVm.Model, 
                    (MachineGpioConfig outgpio) => {
                        if (outgpio != Model.Output)
                        {
                            Model = new MachineAuxOutputConfig(Model.UserOutputNumber.Value, outgpio, Model.Fault,
                                Model.MotionOutputNumber.Value, Model.NetNameOverride.Value, Model.EmergencyPolicy.Value,
                                Model.ManualOverrideEnabled.Value, Model.DisplayName.Value, Model.CommandNetOverride.Value,
                                Model.OptionGroup, Model.OptionValue);
                        }
                    }, disposables);

                this.WatchVmValue(SchedulerProvider, x => x.FaultGpioVm.Model,
                    (MachineGpioConfig faultgpio) => {
                        if (faultgpio != Model.Fault)
                        {
                            Model = new MachineAuxOutputConfig(Model.UserOutputNumber.Value, Model.Output, faultgpio,
                                Model.MotionOutputNumber.Value, Model.NetNameOverride.Value, Model.EmergencyPolicy.Value,
                                Model.ManualOverrideEnabled.Value, Model.DisplayName.Value, Model.CommandNetOverride.Value,
                                Model.OptionGroup, Model.OptionValue);
                        }
                    }, disposables);

                // Every new Model, whether it comes from a watcher or from AssignModel, is pushed
                // into all editors on the dispatcher. This is the other half of the round trip
                // that the watchers rely on.
                this.WhenAnyValue(x => x.Model)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe((MachineAuxOutputConfig model) => {
                        UpdateVmsWithConfig(model);
                    })
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// A null model is rejected before anything changes. The GPIO sub-editors are loaded from
        /// model first, then base.AssignModel stores it, and the editors are refreshed from the
        /// stored Model rather than from the argument.
        /// </summary>
        public override void AssignModel(MachineAuxOutputConfig model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            OutputGpioVm.AssignModel(model.Output);
            FaultGpioVm.AssignModel(model.Fault);

            base.AssignModel(model);

            UpdateVmsWithConfig(Model);
        }

        private void UpdateVmsWithConfig(MachineAuxOutputConfig config)
        {
            if (config != null)
            {
                // A non-blank display name wins for the title, then a non-blank net name override,
                // else "User " plus the user number. With display name "", net override null and
                // user number 4, the node reads "Auxiliary Output User 4".
                var displayname = !string.IsNullOrWhiteSpace(config.DisplayName.Value)
                    ? config.DisplayName.Value
                    : string.IsNullOrWhiteSpace(config.NetNameOverride.Value)
                        ? $"User {config.UserOutputNumber.Value}"
                        : config.NetNameOverride.Value;
                HierarchicalName = "Auxiliary Output " + displayname;
                // Editors receive the untrimmed Model values. A loaded net name " A " therefore
                // shows as " A ", and an active watcher trims it and stores "A" as a new Model.
                UserOutputNumVm.SetValue(config.UserOutputNumber.Value);
                MotionOutputNumVm.SetValue(config.MotionOutputNumber.Value);
                NetNameOverrideVm.Value = config.NetNameOverride.Value;
                CommandNetOverrideVm.Value = config.CommandNetOverride.Value;
                DisplayNameVm.Value = config.DisplayName.Value;
                EmergencyPolicyVm.Value = config.EmergencyPolicy.Value;
                ManualOverrideEnabledVm.Value = config.ManualOverrideEnabled.Value;
                OptionGroupVm.Value = config.OptionGroup;
                OptionValueVm.Value = config.OptionValue;
            }
        }

        /// <summary>
        /// Both values are compared with Model's current ones, and nothing happens if both match.
        /// Otherwise one new Model carries the pair, so changing only the group keeps
        /// Model.OptionValue.
        /// </summary>
        private void ReplaceOptionMetadata(string optionGroup, string optionValue)
        {
            if (optionGroup == Model.OptionGroup && optionValue == Model.OptionValue)
            {
                return;
            }

            Model = new MachineAuxOutputConfig(Model.UserOutputNumber.Value, Model.Output, Model.Fault,
                Model.MotionOutputNumber.Value, Model.NetNameOverride.Value, Model.EmergencyPolicy.Value,
                Model.ManualOverrideEnabled.Value, Model.DisplayName.Value, Model.CommandNetOverride.Value,
                optionGroup, optionValue);
        }
    }
}
