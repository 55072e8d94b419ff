/*
 * View models for editing flash-menu machine configuration. FlashConfigKeyVm holds one
 * configurable key and its editable value, which starts from a stored value or the key's default.
 * Keys are collected into named groups, and FlashLoadoutOptionVm holds those groups together with
 * the option's variants. Selecting a variant reports it through the VariantChanged callback unless
 * it was selected silently. FlashMachineConfigurationOptionVm keeps an immutable ConfigKvp model
 * and two titled text values in step, building a fresh ConfigKvp whenever either text changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Configuration.Gui;
using Solsarel.Core.Gui;
using Bellefen.Core;
using Newtonsoft.Json;
using ReactiveUI;
using Serilog;
using Task = System.Threading.Tasks.Task;

namespace Solsarel.Cnc.Machine.Launching.Gui
{
    public sealed class FlashConfigKeyVm : ReactiveObject
    {
        public string Key { get; }
        public string FriendlyName { get; }
        public FlashKeyType ValueType { get; }
        public string DefaultValue { get; }

        private string value_;
        public string Value
        {
            get { return value_; }
            set { this.RaiseAndSetIfChanged(ref value_, value); }
        }

        public FlashConfigKeyVm(FlashConfigurableKey key, string seeded)
        {
            Key = key.Key;
            FriendlyName = key.FriendlyName;
            ValueType = key.ValueType;
            DefaultValue = key.DefaultValue;
            // Only a null seed falls back to the default; an empty or blank seed is kept as is.
            value_ = seeded ?? key.DefaultValue;
        }

        public bool IsOverride
        {
            get
            {
                // The value counts as an override only when it is non-blank and differs from the
                // default after trimming, ignoring case. For example, " True " against a default
                // of "true" is not an override, and neither is a blank value.
                return !string.IsNullOrWhiteSpace(Value) &&
                    !string.Equals(Value?.Trim(), DefaultValue?.Trim(), StringComparison.OrdinalIgnoreCase);
            }
        }
    }

    public sealed class FlashConfigKeyGroupVm : ReactiveObject
    {
        public string GroupName { get; }
        public bool ShowHeader { get; set; } = true;
        public ObservableCollection<FlashConfigKeyVm> Keys { get; } = new ObservableCollection<FlashConfigKeyVm>();
        public FlashConfigKeyGroupVm(string groupName) { GroupName = groupName; }
    }

    // A flash-menu machine-configuration option. A multi-setting profile offers
    // a choice of its variants.
    public sealed class FlashLoadoutOptionVm : ReactiveObject
    {
        public string Key { get; }
        public string DisplayName { get; }
        public ObservableCollection<OptionVariant> Variants { get; } = new ObservableCollection<OptionVariant>();
        public ObservableCollection<FlashConfigKeyGroupVm> KeyGroups { get; } = new ObservableCollection<FlashConfigKeyGroupVm>();

        private string currentDisplay_;
        public string CurrentDisplay
        {
            get { return currentDisplay_; }
            set { this.RaiseAndSetIfChanged(ref currentDisplay_, value); }
        }

        bool suppressVariant_;
        private OptionVariant selectedVariant_;
        public OptionVariant SelectedVariant
        {
            get { return selectedVariant_; }
            set
            {
                // The field is stored before the callback runs, so a handler reading
                // SelectedVariant sees the new value. The callback fires on every non-null
                // assignment, including one that assigns the variant already selected.
                this.RaiseAndSetIfChanged(ref selectedVariant_, value);
                if (!suppressVariant_ && value != null)
                    VariantChanged?.Invoke(value);
            }
        }

        /// <summary>Selects a variant without firing VariantChanged.</summary>
        public void SetVariantSilently(OptionVariant v)
        {
            // The instance flag is set only around the property assignment, so the setter's check
            // skips the callback for this one call.
            suppressVariant_ = true;
            SelectedVariant = v;
            suppressVariant_ = false;
        }

        public Action<OptionVariant> VariantChanged { get; set; }

        public bool HasChoice
        {
            // A single variant gives nothing to choose between, so a choice needs two or more
            // variants.
            get { return Variants.Count > 1; }
        }

        public string ActionLabel { get; set; }
        public ReactiveUI.ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> Action { get; set; }

        public FlashLoadoutOptionVm(string key, string displayName)
        {
            Key = key;
            DisplayName = displayName;
        }
    }
    public class FlashMachineConfigurationOptionVm : EditableVmBase<ConfigKvp>
    {
        public TitledValueVm<string> KeyVm { get; private set; }
        public TitledValueVm<string> ValueVm { get; private set; }

        public FlashMachineConfigurationOptionVm(EditingVmCommonServices services) : base(services)
        {
            KeyVm = new TitledValueVm<string>()
            {
                Title = Translator.Translate("Key")
            };
            ValueVm = new TitledValueVm<string>()
            {
                Title = Translator.Translate("Value")
            };

            this.WhenActivated(disposables =>
            {
                // The equality guard stops a loop: a model change pushes the key into KeyVm
                // through UpdateVmsWithModel, and the watcher then sees the same key and returns
                // without building another model.
                this.WatchVmValue(SchedulerProvider, x => x.KeyVm.Value, key =>
                {
                    if (key == Model.Key) return;
                    // ConfigKvp is replaced rather than changed in place, so the current value
                    // carries over into the new pair.
                    Model = new ConfigKvp(key, Model.Value);
                }, disposables, 250d);

                this.WatchVmValue(SchedulerProvider, x => x.ValueVm.Value, value =>
                {
                    if (value == Model.Value) return;
                    Model = new ConfigKvp(Model.Key, value);
                }, disposables, 250d);

                // Every model change, whether it comes from an edit above or from outside, is
                // copied back into the two text values on the dispatcher scheduler.
                this.WhenAnyValue(x => x.Model)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(model => UpdateVmsWithModel(model))
                    .DisposeWith(disposables);
            });
        }

        public override void AssignModel(ConfigKvp model)
        {
            // A null model is rejected here, while UpdateVmsWithModel alone would just skip it.
            if (model == null) throw new ArgumentNullException(nameof(model));

            base.AssignModel(model);
            // The text values are filled at once, so they are correct even before the activation
            // subscriptions exist.
            UpdateVmsWithModel(Model);
        }

        private void UpdateVmsWithModel(ConfigKvp model)
        {
            if (model != null)
            {
                KeyVm.Value = model.Key;
                ValueVm.Value = model.Value;
            }
        }
    }
}
