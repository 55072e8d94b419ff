/*
 * Keeps an immutable probe config as Model and swaps in a freshly built one whenever an editor
 * field, a child GPIO sub-VM or the contributed-cycle list changes. The constructor seeds a
 * default config, creates the editors and fills them from it. Activation wires the watchers: child
 * sub-VM models are throttled and rebuilt into the outer config, each scalar editor feeds an Apply
 * method that rebuilds only when the value differs, and every new Model is pushed back into the
 * editors. Rebuild treats null, int.MinValue and false clear flags as "keep the current value".
 * Because of this round trip, each Apply method must return early on an unchanged value.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core.Gui;
using Solsarel.Cnc.Configuration.Gui;
using ReactiveUI;

namespace Solsarel.Cnc.Configuration.Gui;

/// <summary>
/// Probe-configuration component-config editor. Edits the HAL instance name,
/// display name, the wired <see cref="MachineGpioConfig"/> children (input,
/// activate and optional override), the probe index, the paired
/// enable/disable M-codes, the two digital-output indices, the activation
/// settings, the option group/value, and the contributed G-code cycle names.
/// </summary>
/// <remarks>
/// An empty HAL name is written back as <c>null</c> after trimming.
/// </remarks>
public class MachineGpioProbeConfigVm : MachineEditableVmBase<MachineGpioProbeConfig>, IHierarchicalVm
{
    /// <summary>Backing field for <see cref="HierarchicalName"/>.</summary>
    private string hierarchicalName_;

    /// <summary>Selected descendant VM; unused, as there are no drillable children.</summary>
    private IHierarchicalVm selectedChild_;



    /// <summary>Breadcrumb label, derived from the probe config.</summary>
    public string HierarchicalName
    {
        get => hierarchicalName_;
        // Set only by UpdateVmsWithConfig, so the breadcrumb follows the current Model.
        private set => this.RaiseAndSetIfChanged(ref hierarchicalName_, value);
    }

    /// <summary>No drillable children; returns null.</summary>
    public System.Collections.ObjectModel.ReadOnlyObservableCollection<IHierarchicalVm> Children => null;

    /// <summary>No drill-target children, so unused.</summary>
    public IHierarchicalVm SelectedChild
    {
        get => selectedChild_;
        set => this.RaiseAndSetIfChanged(ref selectedChild_, value);
    }

    /// <summary>Sub-VM for the probe-input GPIO wiring; rebuilds the outer model on edit.</summary>
    public MachineGpioConfigVm ProbeInputGpioVm { get; private set; }

    /// <summary>Sub-VM for the probe-activate GPIO wiring; rebuilds the outer model on edit.</summary>
    public MachineGpioConfigVm ProbeActivateGpioVm { get; private set; }

    /// <summary>
    /// Optional override GPIO sub-VM. Edits are rebuilt into the outer config.
    /// </summary>
    public MachineGpioConfigVm OverrideGpioVm { get; private set; }

    /// <summary>HAL instance-suffix textbox.</summary>
    public TitledValueVm<string> HalNameVm { get; private set; }

    /// <summary>Display-name textbox; empty -> null.</summary>
    public TitledValueVm<string> DisplayNameVm { get; private set; }

    /// <summary>Probe index free-entry textbox.</summary>
    public TitledIntTextBoxVm ProbeIndexVm { get; private set; }

    /// <summary>Enable M-code.</summary>
    public TitledIntTextBoxVm EnableMCodeVm { get; private set; }

    /// <summary>Disable M-code.</summary>
    public TitledIntTextBoxVm DisableMCodeVm { get; private set; }

    /// <summary>Arm digital-output index.</summary>
    public TitledIntTextBoxVm DigitalOutputIndexVm { get; private set; }

    /// <summary>Actuate digital-output index.</summary>
    public TitledIntTextBoxVm ActuateDigitalOutputIndexVm { get; private set; }

    /// <summary>Emergency policy of the activation output.</summary>
    public TitledValueVm<MachineDeviceOutputEmergencyPolicy> ActivationEmergencyPolicyVm { get; private set; }

    /// <summary>Toggle for the manual activation override.</summary>
    public TitledValueVm<bool> ActivationManualOverrideEnabledVm { get; private set; }

    /// <summary>Dwell seconds after activation.</summary>
    public TitledDoubleTextBoxVm ActivationDwellSecondsVm { get; private set; }

    /// <summary>
    /// Option group label.
    /// </summary>
    public TitledValueVm<string> OptionGroupVm { get; private set; }

    /// <summary>Option value within the option group.</summary>
    public TitledValueVm<string> OptionValueVm { get; private set; }

    /// <summary>Contributed cycle-name entry textbox.</summary>
    public string NewCycle
    {
        get => newCycle_;
        set => this.RaiseAndSetIfChanged(ref newCycle_, value);
    }

    /// <summary>Selected contributed cycle (drives Remove).</summary>
    public object SelectedCycle
    {
        get => selectedCycle_;
        set => this.RaiseAndSetIfChanged(ref selectedCycle_, value);
    }

    /// <summary>
    /// Starts empty rather than null, though AddCycle still guards against null.
    /// </summary>
    private string newCycle_ = string.Empty;
        private object selectedCycle_;

    /// <summary>Contributed G-code cycle names.</summary>
    public ObservableCollection<string> ContributedCycles { get; } = new ObservableCollection<string>();

    /// <summary>Append the typed cycle name (no-op on blank/duplicate).</summary>
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> AddCycle { get; }

    /// <summary>Remove the selected cycle name.</summary>
    public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> RemoveCycle { get; }

    /// <summary>
    /// Constructor; seeds from <see cref="MachineGpioProbeConfig.GetDefaultConfig"/>
    /// and builds the inner GPIO sub-VMs.
    /// </summary>
    public MachineGpioProbeConfigVm(EditingVmCommonServices services) : base(services)
    {
        // Must run first: the activation editors below take their titles from Model's properties,
        // and UpdateVmsWithConfig reads it.
        Model = MachineGpioProbeConfig.GetDefaultConfig();

        // Trims the entry, ignores blank or already-listed names, then rebuilds. The list is
        // changed before Rebuild because Rebuild copies its cycles from ContributedCycles, not
        // from Model.
        AddCycle = ReactiveCommand.Create(() =>
        {
            string name = (NewCycle ?? string.Empty).Trim();
            if (string.IsNullOrWhiteSpace(name))
            {
                return;
            }

            // Ordinal-ignore-case dedupe: "Change Tool" and "change tool" are the
            // same cycle name.
            if (ContributedCycles.Contains(name, StringComparer.OrdinalIgnoreCase))
            {
                return;
            }

            ContributedCycles.Add(name);
            // Cleared only after a successful add, so a rejected duplicate stays in the box.
            NewCycle = string.Empty;

            // Rebuild takes the just-updated ContributedCycles, so the new name reaches the config
            // here.
            Model = Rebuild();
        });

        // SelectedCycle is typed object; a null or non-string selection leaves the list and Model
        // unchanged.
        RemoveCycle = ReactiveCommand.Create(() =>
        {
            if (!(SelectedCycle is string pick))
            {
                return;
            }

            // Finds the stored spelling case-insensitively, e.g. a selection of "change tool"
            // removes a stored "Change Tool".
            string victim = ContributedCycles.FirstOrDefault(
                c => string.Equals(c, pick, StringComparison.OrdinalIgnoreCase));
            if (victim == null)
            {
                return;
            }

            ContributedCycles.Remove(victim);

            // Same order as in AddCycle: the list first, then a Rebuild that reads it.
            Model = Rebuild();
        });

        // Each of the three sub-VMs is created even when the config has no override GPIO.
        // OverrideGpioVm only receives a model when Model.OverrideGpio is non-null.
        ProbeInputGpioVm = new MachineGpioConfigVm(Services);
        ProbeActivateGpioVm = new MachineGpioConfigVm(Services);
        OverrideGpioVm = new MachineGpioConfigVm(Services);

        HalNameVm = new TitledValueVm<string> { Title = Translator.Translate("HAL Name") };
        DisplayNameVm = new TitledValueVm<string> { Title = Translator.Translate("Display Name") };
        ProbeIndexVm = new TitledIntTextBoxVm(
            Translator.Translate("Probe Index"), SchedulerProvider, Translator);
        EnableMCodeVm = new TitledIntTextBoxVm(
            Translator.Translate("Enable M-Code"), SchedulerProvider, Translator);
        DisableMCodeVm = new TitledIntTextBoxVm(
            Translator.Translate("Disable M-Code"), SchedulerProvider, Translator);
        DigitalOutputIndexVm = new TitledIntTextBoxVm(
            Translator.Translate("Arm Digital Output Index"), SchedulerProvider, Translator);
        ActuateDigitalOutputIndexVm = new TitledIntTextBoxVm(
            Translator.Translate("Actuate Digital Output Index"), SchedulerProvider, Translator);
        // These titles come from the Model's own setting objects, so Model must already be
        // assigned above.
        ActivationEmergencyPolicyVm = new TitledValueVm<MachineDeviceOutputEmergencyPolicy>
        {
            Title = Translator.Translate(Model.ActivationEmergencyPolicy.Title)
        };
        ActivationManualOverrideEnabledVm = new TitledValueVm<bool>
        {
            Title = Translator.Translate(Model.ActivationManualOverrideEnabled.Title)
        };
        ActivationDwellSecondsVm = new TitledDoubleTextBoxVm(
            Translator.Translate(Model.ActivationDwellSeconds.Title), SchedulerProvider, Translator);
        // In .NET custom numeric notation this format keeps at least one decimal and allows up to
        // twelve more. For example, 2 shows as "2.0" and 0.25 as "0.25".
        ActivationDwellSecondsVm.SetValueFormat("0.0###########", 12);
        OptionGroupVm = new TitledValueVm<string> { Title = Translator.Translate("Option Group") };
        OptionValueVm = new TitledValueVm<string> { Title = Translator.Translate("Option Value") };

        // Fills the editors right away, before any watcher exists, so these writes trigger no
        // rebuilds.
        UpdateVmsWithConfig(Model);

        // Everything below is set up on each activation and disposed with the disposables on
        // deactivation.
        this.WhenActivated(disposables =>
        {
            // Refreshes the editors from the current Model, which AssignModel may have replaced
            // while the view was inactive.
            UpdateVmsWithConfig(Model);
            if (Model != null)
            {
                // The children are re-seeded from Model before their pipes subscribe, so the first
                // values the pipes see are the config's own GPIO entries.
                ProbeInputGpioVm.AssignModel(Model.ProbeInputGpio);
                ProbeActivateGpioVm.AssignModel(Model.ProbeActivateGpio);
                if (Model.OverrideGpio != null)
                {
                    OverrideGpioVm.AssignModel(Model.OverrideGpio);
                }
            }

            // One throttled pipe per wired child: each child edit is
            // rebuilt into the outer Model.
            this.WhenAnyValue(
                    x => x.ProbeInputGpioVm.Model,
                    probeInput => Rebuild(probeInputGpio: probeInput))
                .Throttle(TimeSpan.FromMilliseconds(500))
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(config =>
                {
                    // A null result leaves Model as it is.
                    if (config != null)
                    {
                        this.Model = config;
                    }
                })
                .DisposeWith(disposables);

            // WhenAnyValue emits the current value on subscription, so each child pipe also fires
            // once on activation. The 500 ms throttle keeps only the last child model of a burst.
            // For example, three edits 100 ms apart give one rebuild 500 ms after the last.
            // ObserveOn then assigns Model on the dispatcher.
            this.WhenAnyValue(
                    x => x.ProbeActivateGpioVm.Model,
                    probeActivate => Rebuild(probeActivateGpio: probeActivate))
                .Throttle(TimeSpan.FromMilliseconds(500))
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(config =>
                {
                    if (config != null)
                    {
                        this.Model = config;
                    }
                })
                .DisposeWith(disposables);

            // A null child model reaches Rebuild as overrideGpio null, which falls back to
            // Model.OverrideGpio, so this pipe cannot remove an existing override.
            this.WhenAnyValue(
                    x => x.OverrideGpioVm.Model,
                    overrideGpio => Rebuild(overrideGpio: overrideGpio))
                .Throttle(TimeSpan.FromMilliseconds(500))
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(config =>
                {
                    if (config != null)
                    {
                        this.Model = config;
                    }
                })
                .DisposeWith(disposables);

            // Scalar-field watchers (each rebuilds the outer Model on change).
            this.WatchVmValue(
                SchedulerProvider,
                x => x.HalNameVm.Value,
                raw => ApplyHalName(raw), disposables);
            // Like the HAL name watcher, an empty display name is stored as null by
            // ApplyDisplayName.
            this.WatchVmValue(
                SchedulerProvider,
                x => x.DisplayNameVm.Value,
                raw => ApplyDisplayName(raw), disposables);
            // The numeric text-box editors are watched through UserInput.Value rather than a Value
            // property.
            this.WatchVmValue(
                SchedulerProvider,
                x => x.ProbeIndexVm.UserInput.Value,
                val => ApplyProbeIndex(val), disposables);
            this.WatchVmValue(
                SchedulerProvider,
                x => x.EnableMCodeVm.UserInput.Value,
                val => ApplyEnableMCode(val), disposables);
            this.WatchVmValue(
                SchedulerProvider,
                x => x.DisableMCodeVm.UserInput.Value,
                val => ApplyDisableMCode(val), disposables);
            this.WatchVmValue(
                SchedulerProvider,
                x => x.DigitalOutputIndexVm.UserInput.Value,
                val => ApplyDigitalOutputIndex(val), disposables);
            this.WatchVmValue(
                SchedulerProvider,
                x => x.ActuateDigitalOutputIndexVm.UserInput.Value,
                val => ApplyActuateDigitalOutputIndex(val), disposables);
            // The enum and bool editors are plain TitledValueVm instances, watched through Value.
            this.WatchVmValue(
                SchedulerProvider,
                x => x.ActivationEmergencyPolicyVm.Value,
                policy => ApplyActivationEmergencyPolicy(policy), disposables);
            this.WatchVmValue(
                SchedulerProvider,
                x => x.ActivationManualOverrideEnabledVm.Value,
                enabled => ApplyActivationManualOverrideEnabled(enabled), disposables);
            // The double editor's value goes through ApplyActivationDwellSeconds, which ignores
            // differences below 1e-6.
            this.WatchVmValue(
                SchedulerProvider,
                x => x.ActivationDwellSecondsVm.UserInput.Value,
                val => ApplyActivationDwellSeconds(val), disposables);
            this.WatchVmValue(
                SchedulerProvider,
                x => x.OptionGroupVm.Value,
                raw => ApplyOptionGroup(raw), disposables);
            this.WatchVmValue(
                SchedulerProvider,
                x => x.OptionValueVm.Value,
                raw => ApplyOptionValue(raw), disposables);

            // Model changes are reflected back into the VM's own editor state.
            this.WhenAnyValue(x => x.Model)
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(UpdateVmsWithConfig)
                .DisposeWith(disposables);
        });
    }

    /// <summary>
    /// Rebuild the probe config from the current model and cycle-list state,
    /// substituting any explicitly-supplied overrides for the VM's
    /// current model's values.
    /// </summary>
    private MachineGpioProbeConfig Rebuild(
        MachineGpioConfig probeInputGpio = null,
        MachineGpioConfig probeActivateGpio = null,
        MachineGpioConfig overrideGpio = null,
        bool clearOverrideGpio = false,
        string halName = null,
        bool clearHalName = false,
        string displayName = null,
        bool clearDisplayName = false,
        int probeIndex = int.MinValue,
        int enableMCode = int.MinValue,
        int disableMCode = int.MinValue,
        int digitalOutputIndex = int.MinValue,
        int actuateDigitalOutputIndex = int.MinValue,
        MachineDeviceOutputEmergencyPolicy? activationEmergencyPolicy = null,
        bool? activationManualOverrideEnabled = null,
        double? activationDwellSeconds = null,
        string optionGroup = null,
        bool clearOptionGroup = false,
        string optionValue = null,
        bool clearOptionValue = false
    )
    {
        // A null argument means "keep the current child", so Rebuild can never set the input or
        // activate GPIO to null.
        var probeInput = probeInputGpio ?? Model.ProbeInputGpio;
        var probeActivate = probeActivateGpio ?? Model.ProbeActivateGpio;
        // Precedence is the clear flag first, then an explicit override, then the current
        // Model.OverrideGpio.
        var overrideGpioModel = clearOverrideGpio ? null : overrideGpio ?? Model.OverrideGpio;
        // Null means "keep", so clearing the name needs clearHalName; the Apply methods pass both
        // for the same reason.
        string resolvedHalName = clearHalName
            ? null
            : halName ?? Model.HalName;
        string resolvedDisplayName = clearDisplayName
            ? null
            : displayName ?? Model.DisplayName;
        // int.MinValue marks "not supplied", so that value itself can never be written. For
        // example, Rebuild(probeIndex: int.MinValue) keeps Model.ProbeIndex.
        int resolvedProbeIndex = probeIndex == int.MinValue
            ? Model.ProbeIndex
            : probeIndex;
        int resolvedEnableMCode = enableMCode == int.MinValue
            ? Model.EnableMCode
            : enableMCode;
        int resolvedDisableMCode = disableMCode == int.MinValue
            ? Model.DisableMCode
            : disableMCode;
        int resolvedDigitalOutputIndex = digitalOutputIndex == int.MinValue
            ? Model.DigitalOutputIndex
            : digitalOutputIndex;
        int resolvedActuateDigitalOutputIndex = actuateDigitalOutputIndex == int.MinValue
            ? Model.ActuateDigitalOutputIndex
            : actuateDigitalOutputIndex;
        // Cycles always come from the observable list, and a new List copies it, so later list
        // edits do not alter a config already built.
        var resolvedCycles = new System.Collections.Generic.List<string>(ContributedCycles);
        string resolvedOptionGroup = clearOptionGroup
            ? null
            : optionGroup ?? Model.OptionGroup;
        string resolvedOptionValue = clearOptionValue
            ? null
            : optionValue ?? Model.OptionValue;
        // Carry Role, ActivationEmergencyPolicy, ActivationManualOverrideEnabled
        // and ActivationDwellSeconds through so a re-fire from any input watcher
        // does not revert them.
        var resolvedRole = Model.Role.Value;
        // Nullable parameters serve as the "not supplied" marker for the enum, bool and double
        // settings, and each falls back to the setting's current Value.
        var resolvedActivationEmergencyPolicy = activationEmergencyPolicy ?? Model.ActivationEmergencyPolicy.Value;
        var resolvedActivationManualOverrideEnabled = activationManualOverrideEnabled ?? Model.ActivationManualOverrideEnabled.Value;
        var resolvedActivationDwellSeconds = activationDwellSeconds
            ?? Model.ActivationDwellSeconds.Value;
        // Arguments are positional, so their order must match the MachineGpioProbeConfig
        // constructor.
        return new MachineGpioProbeConfig(
            probeInput,
            probeActivate,
            overrideGpioModel,
            resolvedHalName,
            resolvedDisplayName,
            resolvedProbeIndex,
            resolvedEnableMCode,
            resolvedDisableMCode,
            resolvedDigitalOutputIndex,
            resolvedActuateDigitalOutputIndex,
            resolvedCycles,
            resolvedOptionGroup,
            resolvedOptionValue,
            resolvedRole,
            resolvedActivationEmergencyPolicy,
            resolvedActivationManualOverrideEnabled,
            resolvedActivationDwellSeconds
        );
    }

    /// <summary>Override to also push the config into the wired child GPIO sub-VMs.</summary>
    public override void AssignModel(MachineGpioProbeConfig model)
    {
        // A null model is rejected here, unlike UpdateVmsWithConfig, which silently ignores null.
        if (model == null)
        {
            throw new ArgumentNullException(nameof(model));
        }

        // The children are seeded before the base assignment. When the new config has no override,
        // OverrideGpioVm keeps whatever model it already held.
        ProbeInputGpioVm.AssignModel(model.ProbeInputGpio);
        ProbeActivateGpioVm.AssignModel(model.ProbeActivateGpio);
        if (model.OverrideGpio != null)
        {
            OverrideGpioVm.AssignModel(model.OverrideGpio);
        }

        base.AssignModel(model);
        // Refreshes the editors from Model after base.AssignModel has run.
        UpdateVmsWithConfig(Model);
    }

    /// <summary>
    /// Push the probe config into the editor VMs and recompute the breadcrumb.
    /// </summary>
    private void UpdateVmsWithConfig(MachineGpioProbeConfig config)
    {
        // A null config leaves every editor and the breadcrumb unchanged.
        if (config == null)
        {
            return;
        }

        // Null strings are shown as empty. The Apply methods turn empty or whitespace back into
        // null, so the round trip does not trigger a rebuild.
        HalNameVm.Value = config.HalName ?? string.Empty;
        DisplayNameVm.Value = config.DisplayName ?? string.Empty;
        ProbeIndexVm.SetValue(config.ProbeIndex);
        EnableMCodeVm.SetValue(config.EnableMCode);
        DisableMCodeVm.SetValue(config.DisableMCode);
        DigitalOutputIndexVm.SetValue(config.DigitalOutputIndex);
        ActuateDigitalOutputIndexVm.SetValue(config.ActuateDigitalOutputIndex);
        ActivationEmergencyPolicyVm.Value = config.ActivationEmergencyPolicy.Value;
        ActivationManualOverrideEnabledVm.Value = config.ActivationManualOverrideEnabled.Value;
        ActivationDwellSecondsVm.SetValue(config.ActivationDwellSeconds.Value);
        OptionGroupVm.Value = config.OptionGroup ?? string.Empty;
        OptionValueVm.Value = config.OptionValue ?? string.Empty;
        // Editor writes above fire the watchers, but each Apply method finds the value equal to
        // Model and returns without rebuilding.
        SyncContributedCycles(config.ContributedCycles);

        // Worked example: title "Probe", HalName "p1", OptionGroup "tool" and OptionValue "a" give
        // "Probe (p1) (tool=a)". Without a HalName this gives "Probe (tool=a)", and a group with a
        // null value gives "Probe (p1) (tool=)".
        string baseTitle =
            string.IsNullOrEmpty(config.HalName)
                ? config.ComponentConfigTitle
                : $"{config.ComponentConfigTitle} ({config.HalName})";
        HierarchicalName = string.IsNullOrEmpty(config.OptionGroup)
            ? baseTitle
            : $"{baseTitle} ({config.OptionGroup}={config.OptionValue})";
    }

    /// <summary>Replace the observable ContributedCycles list contents with the model's cycle names.</summary>
    private void SyncContributedCycles(IReadOnlyList<string> cycles)
    {
        // A null cycle list is treated as empty, which clears the observable list.
        var target = cycles ?? Array.Empty<string>();
        // Comparison is ordinal, so a case-only change such as "Probe" to "probe" still rebuilds
        // the list. An identical list is left alone, which avoids needless clear and add
        // notifications.
        if (ContributedCycles.SequenceEqual(target, StringComparer.Ordinal))
        {
            return;
        }

        ContributedCycles.Clear();
        foreach (var entry in target)
        {
            ContributedCycles.Add(entry);
        }
    }

    /// <summary>Apply an edited HAL instance-suffix string.</summary>
    private void ApplyHalName(string raw)
    {
        // Whitespace-only input becomes null and other input is trimmed, e.g. "  p1 " becomes
        // "p1". If that equals the current HalName, nothing is rebuilt, which ends the
        // Model-to-editor feedback loop.
        var trimmed = string.IsNullOrWhiteSpace(raw) ? null : raw.Trim();
        if (trimmed == Model.HalName)
        {
            return;
        }

        // The clear flag is needed because a null halName alone would make Rebuild keep the old
        // name.
        Model = Rebuild(halName: trimmed, clearHalName: trimmed == null);
    }

    /// <summary>Apply an edited display name.</summary>
    private void ApplyDisplayName(string raw)
    {
        // Same normalisation as the HAL name: whitespace-only becomes null and other input is
        // trimmed.
        var trimmed = string.IsNullOrWhiteSpace(raw) ? null : raw.Trim();
        if (trimmed == Model.DisplayName)
        {
            return;
        }

        Model = Rebuild(displayName: trimmed, clearDisplayName: trimmed == null);
    }

    /// <summary>Apply an edited probe index.</summary>
    private void ApplyProbeIndex(int val)
    {
        // The equality check prevents a rebuild when UpdateVmsWithConfig writes the Model's own
        // value back into the editor.
        if (val == Model.ProbeIndex)
        {
            return;
        }

        Model = Rebuild(probeIndex: val);
    }

    /// <summary>Apply an edited Enable M-Code.</summary>
    private void ApplyEnableMCode(int val)
    {
        if (val == Model.EnableMCode)
        {
            return;
        }

        Model = Rebuild(enableMCode: val);
    }

    /// <summary>Apply an edited Disable M-Code.</summary>
    private void ApplyDisableMCode(int val)
    {
        if (val == Model.DisableMCode)
        {
            return;
        }

        Model = Rebuild(disableMCode: val);
    }

    /// <summary>Apply an edited Digital Output Index.</summary>
    private void ApplyDigitalOutputIndex(int val)
    {
        if (val == Model.DigitalOutputIndex)
        {
            return;
        }

        Model = Rebuild(digitalOutputIndex: val);
    }

    /// <summary>Apply an edited Actuate Digital Output Index.</summary>
    private void ApplyActuateDigitalOutputIndex(int val)
    {
        if (val == Model.ActuateDigitalOutputIndex)
        {
            return;
        }

        Model = Rebuild(actuateDigitalOutputIndex: val);
    }

    /// <summary>Apply an edited activation emergency policy.</summary>
    private void ApplyActivationEmergencyPolicy(MachineDeviceOutputEmergencyPolicy policy)
    {
        // Rebuild receives the policy as a nullable, so a non-null value here always replaces the
        // current one.
        if (policy == Model.ActivationEmergencyPolicy.Value)
        {
            return;
        }

        Model = Rebuild(activationEmergencyPolicy: policy);
    }

    /// <summary>Apply an edited ActivationManualOverrideEnabled toggle.</summary>
    private void ApplyActivationManualOverrideEnabled(bool enabled)
    {
        if (enabled == Model.ActivationManualOverrideEnabled.Value)
        {
            return;
        }

        Model = Rebuild(activationManualOverrideEnabled: enabled);
    }

    /// <summary>Apply an edited ActivationDwellSeconds value.</summary>
    private void ApplyActivationDwellSeconds(double val)
    {
        // A tolerance is used instead of exact equality. For example, 0.5 against 0.5000004 counts
        // as unchanged.
        if (Math.Abs(val - Model.ActivationDwellSeconds.Value) < 1e-6)
        {
            return;
        }

        Model = Rebuild(activationDwellSeconds: val);
    }

    /// <summary>Apply an edited option_group. Empty / null clears the breadcrumb tag.</summary>
    private void ApplyOptionGroup(string raw)
    {
        // A null group also drops the "(group=value)" suffix from the breadcrumb on the next
        // UpdateVmsWithConfig.
        var trimmed = string.IsNullOrWhiteSpace(raw) ? null : raw.Trim();
        if (trimmed == Model.OptionGroup)
        {
            return;
        }

        Model = Rebuild(optionGroup: trimmed, clearOptionGroup: trimmed == null);
    }

    /// <summary>Apply an edited option_value. Empty / null clears.</summary>
    private void ApplyOptionValue(string raw)
    {
        // Clearing the value alone keeps the group, so the breadcrumb then ends in "(group=)".
        var trimmed = string.IsNullOrWhiteSpace(raw) ? null : raw.Trim();
        if (trimmed == Model.OptionValue)
        {
            return;
        }

        Model = Rebuild(optionValue: trimmed, clearOptionValue: trimmed == null);
    }
}
