/*
 * Edits a flash machine configuration in a dialog with four parts: identity fields with a machine
 * type, baseline keys, loadout options, and raw key/value entries. AssignValues seeds the dialog
 * from a saved FlashMachineConfig. RebuildForType resolves the current type, loads the seeded
 * entries into a LoadoutSelectionEngine and refills each section. Result reads the sections back
 * into a new FlashMachineConfig. Every rebuild captures override edits before it clears the
 * collections, so typed values survive a re-render. Developer keys are hidden from the editable
 * lists and are carried through from the seed only while the seeded machine type stays current.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;
using Solsarel.Core;
using Solsarel.Core.Files;
using Solsarel.Core.Gui;
using Solsarel.Cnc.Configuration;

namespace Solsarel.Cnc.Machine.Launching.Gui
{
    public class FlashMachineConfigVm : VmBase
    {
        /// <summary>
        /// Matched after trimming and ignoring case by IsDeveloperFlashKey, so " OPT-TP-SHADOW "
        /// counts as this option too.
        /// </summary>
        private const string DeveloperShadowOption = "opt-tp-shadow";
        private bool close_;
        /// <summary>
        /// Left null when AssignValues finds that the saved type is hidden; CurrentMachineType then
        /// falls back to existingHiddenMachineType_.
        /// </summary>
        private FileSerializableImmutable<MachineMainConfig> selectedMachineType_;
        private FlashLoadoutOptionVm selectedAddable_;
        /// <summary>
        /// Assigned by Bind inside WhenActivated, so Advanced is null until the view model is first
        /// activated.
        /// </summary>
        private ReadOnlyObservableCollection<FlashMachineConfigurationOptionVm> advancedRo_;
        private FlashMachineConfigurationOptionVm selectedAdvanced_;
        private readonly MachineMainConfigFactory factory_;
        /// <summary>
        /// Keeps every supplied type, including those filtered out of AvailableMachineTypes, so
        /// AssignValues can still match a saved type that the picker does not offer.
        /// </summary>
        private readonly List<FileSerializableImmutable<MachineMainConfig>> allMachineTypes_;
        /// <summary>
        /// This list, not the bound view, is what GetFlashConfigFromVm reads, so section 4 saves
        /// correctly even before the dispatcher has delivered changes.
        /// </summary>
        private readonly SourceList<FlashMachineConfigurationOptionVm> advancedList_ = new SourceList<FlashMachineConfigurationOptionVm>();
        /// <summary>
        /// Set only when the saved type exists in allMachineTypes_ but resolves to a configuration
        /// with a MachineSimulationIoConfig component.
        /// </summary>
        private FileSerializableImmutable<MachineMainConfig> existingHiddenMachineType_;
        // The flash this dialog was seeded with + the machine it belongs to. While that
        // same machine is active its developer settings are preserved; switching to a
        // different machine discards them.
        private List<ConfigKvp> seededFlash_ = new List<ConfigKvp>();
        private string seededMachineType_;
        // Rebuilt for each machine type from the seeded flash.
        private LoadoutSelectionEngine engine_;
        private MachineMainConfig overlayed_; // resolved configuration of the current type

        public EditingVmCommonServices Services { get; }

        /// <summary>
        /// Built anew on every read from the current state of all sections; nothing is cached.
        /// </summary>
        public FlashMachineConfig Result => GetFlashConfigFromVm();

        public bool Close { get => close_; private set => this.RaiseAndSetIfChanged(ref close_, value); }

        public string MachineTypeTitle { get; }
        public string BaselineTitle { get; }
        public string OptionsTitle { get; }
        public string AdvancedTitle { get; }

        // Identity (owned by the app, no file to pick).
        public TitledValueVm<string> UuidVm { get; } = new TitledValueVm<string>();
        public TitledValueVm<string> MachineSerialVm { get; } = new TitledValueVm<string>();
        public TitledValueVm<string> ControlSerialVm { get; } = new TitledValueVm<string>();

        /// <summary>
        /// Only types whose resolved configuration has no MachineSimulationIoConfig component.
        /// </summary>
        public IEnumerable<FileSerializableImmutable<MachineMainConfig>> AvailableMachineTypes { get; }

        public FileSerializableImmutable<MachineMainConfig> SelectedMachineType
        {
            get => selectedMachineType_;
            set => this.RaiseAndSetIfChanged(ref selectedMachineType_, value);
        }

        // Section 2 — the selected type's flash-configurable baseline keys (editable by overriding).
        public ObservableCollection<FlashConfigKeyGroupVm> BaselineGroups { get; } =
            new ObservableCollection<FlashConfigKeyGroupVm>();

        // Section 3 — installed and addable options.
        public ObservableCollection<FlashLoadoutOptionVm> InstalledOptions { get; } =
            new ObservableCollection<FlashLoadoutOptionVm>();
        public ObservableCollection<FlashLoadoutOptionVm> AddableOptions { get; } =
            new ObservableCollection<FlashLoadoutOptionVm>();
        public FlashLoadoutOptionVm SelectedAddable
        {
            get => selectedAddable_;
            set => this.RaiseAndSetIfChanged(ref selectedAddable_, value);
        }
        public ReactiveCommand<Unit, Unit> AddOption { get; private set; }

        // Section 4 — advanced raw key/value cache.
        public ReadOnlyObservableCollection<FlashMachineConfigurationOptionVm> Advanced => advancedRo_;
        public ReactiveCommand<Unit, Unit> AddAdvanced { get; private set; }
        public ReactiveCommand<Unit, Unit> DeleteAdvanced { get; private set; }
        public FlashMachineConfigurationOptionVm SelectedAdvanced
        {
            get => selectedAdvanced_;
            set => this.RaiseAndSetIfChanged(ref selectedAdvanced_, value);
        }

        public FlashMachineConfigVm(EditingVmCommonServices services,
            IEnumerable<FileSerializableImmutable<MachineMainConfig>> availableMachineTypes,
            MachineMainConfigFactory factory)
            : base(services?.SchedulerProvider, services?.Translator)
        {
            Services = services ?? throw new ArgumentNullException(nameof(services));
            // factory_ must be assigned before the filter below, because ResolveMachineType builds
            // overlays from it for every supplied type.
            factory_ = factory ?? throw new ArgumentNullException(nameof(factory));

            Title = Translator.Translate("Enter Machine Parameters...");
            UuidVm.Title = Translator.Translate("UUID");
            // Default identity for a new machine; AssignValues replaces it with the saved UUID
            // when one is present.
            UuidVm.Value = Guid.NewGuid().ToString();
            MachineSerialVm.Title = Translator.Translate("Machine Serial");
            ControlSerialVm.Title = Translator.Translate("Controller Serial");
            MachineTypeTitle = Translator.Translate("Machine Type");
            BaselineTitle = Translator.Translate("Baseline Settings");
            OptionsTitle = Translator.Translate("Options");
            AdvancedTitle = Translator.Translate("Advanced (raw keys)");

            allMachineTypes_ = availableMachineTypes.ToList();
            AvailableMachineTypes = allMachineTypes_.Where(c =>
                !ResolveMachineType(c).Components.OfType<MachineSimulationIoConfig>().Any()).ToList();

            // The commands and the type-change subscription are created here, so AddOption,
            // AddAdvanced and DeleteAdvanced stay null until the first activation, and each
            // activation builds them again.
            this.WhenActivated(disposables =>
            {
                // ObserveOn moves changes onto the dispatcher, so the bound collection is only
                // modified on the UI thread.
                advancedList_.Connect().ObserveOn(SchedulerProvider.Dispatcher).Bind(out advancedRo_)
                    .Subscribe()
                    .DisposeWith(disposables);

                AddAdvanced = ReactiveCommand.Create(() =>
                {
                    var vm = new FlashMachineConfigurationOptionVm(Services);
                    // A new row starts with empty key and value; GetFlashConfigFromVm skips rows
                    // whose key or value is blank, so an untouched row is not saved.
                    vm.AssignModel(new ConfigKvp(string.Empty, string.Empty));
                    advancedList_.Add(vm);
                });

                var advCanDelete = this.WhenAnyValue(x => x.SelectedAdvanced).Select(x => x != null);
                DeleteAdvanced = ReactiveCommand.Create(() =>
                {
                    if (selectedAdvanced_ != null)
                        advancedList_.Remove(selectedAdvanced_);
                }, advCanDelete);

                var canAddOption = this.WhenAnyValue(x => x.SelectedAddable).Select(x => x != null);
                AddOption = ReactiveCommand.Create(() =>
                {
                    // Developer options cannot be added from here, and nothing happens before a
                    // type has built the engine.
                    if (engine_ == null || selectedAddable_ == null || IsDeveloperFlashKey(selectedAddable_.Key)) return;
                    // Installs the option with the first variant the engine reports as feasible
                    // for the current selection.
                    var v = engine_.FeasibleVariants(selectedAddable_.Key).FirstOrDefault();
                    if (v == null) return; // no feasible variant
                    engine_.Select(selectedAddable_.Key, v.Value);
                    // Both rebuilds capture override edits before clearing, so values typed in
                    // either section carry over.
                    RebuildOptionLists();
                    RebuildBaseline();
                }, canAddOption);

                // Switching machine type resets the dialog to that type's baseline;
                // unsaved edits to the previous type are discarded.
                this.WhenAnyValue(x => x.SelectedMachineType)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(_ => RebuildForType())
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// A null config is ignored and leaves the dialog as it was. Otherwise the identity fields,
        /// the seeded flash and the seeded type name are replaced, the type is matched by file name
        /// against all supplied types, and all sections are rebuilt from the seed.
        /// </summary>
        public void AssignValues(FlashMachineConfig config)
        {
            if (config == null) return;
            UuidVm.Value = !string.IsNullOrEmpty(config.Uuid) ? config.Uuid : Guid.NewGuid().ToString();
            // Missing serials become empty strings rather than null.
            MachineSerialVm.Value = !string.IsNullOrEmpty(config.MachineSerial) ? config.MachineSerial : string.Empty;
            ControlSerialVm.Value = !string.IsNullOrEmpty(config.ControlSerial) ? config.ControlSerial : string.Empty;

            seededFlash_ = config.Options?.ToList() ?? new List<ConfigKvp>();
            seededMachineType_ = config.MachineType;
            // Cleared first, so a hidden type from an earlier call cannot stay in effect.
            existingHiddenMachineType_ = null;
            var preservedType = allMachineTypes_.FirstOrDefault(x =>
                System.IO.Path.GetFileNameWithoutExtension(x.Path).CompareLowerNoWhitespace(config.MachineType));
            if (preservedType != null && !AvailableMachineTypes.Contains(preservedType))
                existingHiddenMachineType_ = preservedType;
            // When the saved type is hidden, the picker shows no selection while the hidden type
            // still drives the dialog. If the view is active, this change also schedules a rebuild
            // through the dispatcher subscription, besides the direct call below.
            SelectedMachineType = existingHiddenMachineType_ == null ? preservedType : null;
            // Rebuild the dialog for the seeded machine type.
            RebuildForType();
        }

        // The machine type currently driving the dialog. Normal user selections
        // win; a type preserved from an odd saved flash owns the UI otherwise.
        private FileSerializableImmutable<MachineMainConfig> CurrentMachineType => SelectedMachineType ?? existingHiddenMachineType_;

        // Developer settings survive only while this same machine remains active.
        // Explicit user selection of another description intentionally discards them.
        private bool PreserveDeveloperSettings =>
            CurrentMachineType != null &&
            System.IO.Path.GetFileNameWithoutExtension(CurrentMachineType.Path)
                .CompareLowerNoWhitespace(seededMachineType_);

        // The shadow option and its tp_shadow_ keys are developer settings.
        private static bool IsDeveloperFlashKey(string key)
        {
            // A null key gives false on both tests. For example, " tp_shadow_gain" is trimmed and
            // matches the prefix regardless of case.
            return string.Equals(key?.Trim(), DeveloperShadowOption, StringComparison.OrdinalIgnoreCase)
                || (key?.Trim().StartsWith("tp_shadow_", StringComparison.OrdinalIgnoreCase) ?? false);
        }

        // Resolve a file-backed description. If it cannot be resolved, retain the
        // file's own configuration so a one-off type can still be saved.
        private MachineMainConfig ResolveMachineType(
            FileSerializableImmutable<MachineMainConfig> machineType)
        {
            // Any exception while building the overlay falls back to the file's own configuration.
            // This includes the calls made by the constructor's type filter.
            try
            {
                var overlayed = new OverlayedMachineMainConfig(factory_);
                overlayed.BuildFromTop(machineType);
                return overlayed.OverlayedConfig;
            }
            catch
            {
                return machineType.Immutable;
            }
        }

        // Rebuild sections 2–4 (baseline groups, option lists, advanced cache) for the
        // current machine type from the seeded flash.
        private void RebuildForType()
        {
            // All four sections are cleared and the engine is dropped first, so a missing type or
            // a blank path leaves every section empty.
            BaselineGroups.Clear();
            InstalledOptions.Clear();
            AddableOptions.Clear();
            advancedList_.Clear();

            engine_ = null;
            overlayed_ = null;
            if (CurrentMachineType == null || string.IsNullOrWhiteSpace(CurrentMachineType.Path))
                return;

            overlayed_ = ResolveMachineType(CurrentMachineType);
            if (overlayed_ == null)
            {
                return;
            }

            engine_ = new LoadoutSelectionEngine(overlayed_);
            // The filter runs lazily inside LoadFromFlash. Developer keys reach the engine only
            // when the current type matches the seeded type.
            var seededOwnedFlash = seededFlash_.Where(o => PreserveDeveloperSettings ||
                                                            !IsDeveloperFlashKey(o.Key));
            engine_.LoadFromFlash(seededOwnedFlash);
            // After loading, the engine keeps the shadow option only when the type is preserved
            // and the seed names that option explicitly.
            if (!PreserveDeveloperSettings ||
                !seededFlash_.Any(o => string.Equals(o.Key?.Trim(), DeveloperShadowOption, StringComparison.OrdinalIgnoreCase)))
            {
                engine_.Remove(DeveloperShadowOption);
            }

            // InstalledOptions is still empty here, and BaselineGroups was cleared above, so
            // CaptureEdits finds nothing and baseline values come only from the seed.
            RebuildBaseline();

            // Section 4 — every key the engine owns or the type can flash is reachable
            // above, so any seeded key still unclaimed is the raw cache.
            var owned = new HashSet<string>(engine_.OwnedKeys
                .Where(k => !string.IsNullOrWhiteSpace(k)).Select(k => k.Trim()), StringComparer.OrdinalIgnoreCase);
            foreach (var c in overlayed_.Components.OfType<IFlashConfigurableKeys>())
                foreach (var k in c.GetFlashConfigurableKeys())
                    owned.Add(k.Key.Trim());
            // Developer keys never enter the raw cache. When the type is preserved they are added
            // back at save time from the seed.
            foreach (var kv in seededFlash_)
            {
                if (!string.IsNullOrWhiteSpace(kv.Key) && !owned.Contains(kv.Key.Trim()) &&
                    !IsDeveloperFlashKey(kv.Key))
                {
                    var vm = new FlashMachineConfigurationOptionVm(Services);
                    vm.AssignModel(kv);
                    advancedList_.Add(vm);
                }
            }

            // Runs last, so the option rows see the baseline that was just built when they capture
            // edits.
            RebuildOptionLists();
        }

        // Section 2 — rebuild the baseline groups from the resolved type, leaving out
        // shadow components and keys owned by an option (shown under that option).
        // Preserves edits across a rebuild.
        private void RebuildBaseline()
        {
            if (overlayed_ == null) return;
            var edits = CaptureEdits();
            // Keys owned by any option's base or variant members are hidden from the baseline,
            // whether or not that option is installed.
            var optionOwned = OptionMemberKeys();
            BaselineGroups.Clear();
            foreach (var group in overlayed_.Components.OfType<IFlashConfigurableKeys>()
                         .Where(c => !(c is MachineTpShadowConfig))
                         .Where(c => !string.IsNullOrWhiteSpace(c.FlashConfigGroup))
                         .Where(c => { var k = (c as IKeyedConfig)?.Key?.Value;
                             return string.IsNullOrWhiteSpace(k) || !optionOwned.Contains(k); })
                         .GroupBy(c => c.FlashConfigGroup, StringComparer.Ordinal))
            {
                var vm = new FlashConfigKeyGroupVm(group.Key);
                foreach (var contributor in group)
                    foreach (var k in contributor.GetFlashConfigurableKeys())
                        vm.Keys.Add(BuildKeyVm(k, edits));
                // Groups that yield no keys are dropped.
                if (vm.Keys.Count > 0) BaselineGroups.Add(vm);
            }
        }

        // Section 3 — rebuild the Installed / Addable lists from the engine, with the
        // installed options' member keys rendered inside each option. Preserves edits
        // across a rebuild.
        private void RebuildOptionLists()
        {
            if (engine_ == null) return;
            var edits = CaptureEdits();
            InstalledOptions.Clear();
            foreach (var opt in engine_.Options)
            {
                // Only installed options that are not developer options get a row.
                if (IsDeveloperFlashKey(opt.Key) || !engine_.IsInstalled(opt.Key)) continue;
                var row = new FlashLoadoutOptionVm(opt.Key, opt.DisplayName)
                {
                    CurrentDisplay = engine_.SelectedDisplay(opt.Key),
                    ActionLabel = "Remove",
                };
                foreach (var v in engine_.FeasibleVariants(opt.Key)) row.Variants.Add(v);
                // The engine's current selection is matched against the feasible variants ignoring
                // case; if none matches, the row shows no variant.
                var cur = row.Variants.FirstOrDefault(v => v.Value.Equals(engine_.Selected(opt.Key), StringComparison.OrdinalIgnoreCase));
                // The variant is set before VariantChanged is attached below.
                if (cur != null) row.SetVariantSilently(cur);
                FillOptionKeys(row, edits);
                // Changing a variant refills only this row's keys with the current edits, then the
                // addable list and the baseline. The installed list is not rebuilt, so this row
                // object stays in place.
                row.VariantChanged = v =>
                {
                    engine_.Select(row.Key, v.Value);
                    row.CurrentDisplay = engine_.SelectedDisplay(row.Key);
                    FillOptionKeys(row, CaptureEdits());
                    RebuildAddable();
                    RebuildBaseline();
                };
                // Removing an option rebuilds the option lists and the baseline from the engine,
                // capturing current edits first.
                row.Action = ReactiveCommand.Create(() => { engine_.Remove(row.Key); RebuildOptionLists(); RebuildBaseline(); });
                InstalledOptions.Add(row);
            }
            RebuildAddable();
        }

        private void RebuildAddable()
        {
            AddableOptions.Clear();
            if (engine_ == null) return;
            foreach (var opt in engine_.Options)
            {
                // An option is addable only if it is not a developer option, not installed, and
                // has at least one feasible variant.
                if (!IsDeveloperFlashKey(opt.Key) && !engine_.IsInstalled(opt.Key) && engine_.FeasibleVariants(opt.Key).Count > 0)
                    AddableOptions.Add(new FlashLoadoutOptionVm(opt.Key, opt.DisplayName));
            }
            // Resets to the first addable option, or to null when there is none; null disables
            // AddOption through canAddOption.
            SelectedAddable = AddableOptions.FirstOrDefault();
        }

        // Member keys inside an installed option (option members plus those of the
        // selected variant), rendered in place with any in-session edits so user edits
        // persist across re-renders.
        private void FillOptionKeys(FlashLoadoutOptionVm row, Dictionary<string, string> edits)
        {
            row.KeyGroups.Clear();
            // The first optional component whose key equals the row key, ignoring case; when there
            // is none, the row keeps no key groups.
            var option = overlayed_.Components.OfType<MachineOptionalComponentConfig>()
                .FirstOrDefault(o => !string.IsNullOrWhiteSpace(o.Key.Value) && o.Key.Value.Equals(row.Key, StringComparison.OrdinalIgnoreCase));
            if (option == null) return;

            var memberKeys = new HashSet<string>(MemberKeys(option.Members), StringComparer.OrdinalIgnoreCase);
            var sel = engine_.Selected(row.Key);
            var variant = option.Variants.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x.Key.Value) && x.Key.Value.Equals(sel, StringComparison.OrdinalIgnoreCase));
            // Member keys are the option's own members together with those of its selected variant
            // only.
            if (variant != null) foreach (var k in MemberKeys(variant.Members)) memberKeys.Add(k);

            foreach (var c in overlayed_.Components.OfType<IFlashConfigurableKeys>())
            {
                // Shadow components are skipped here just as in the baseline.
                if (c is MachineTpShadowConfig) continue;
                var ck = (c as IKeyedConfig)?.Key?.Value;
                if (string.IsNullOrWhiteSpace(ck) || !memberKeys.Contains(ck)) continue;
                if (string.IsNullOrWhiteSpace(c.FlashConfigGroup)) continue;
                var vm = new FlashConfigKeyGroupVm(c.FlashConfigGroup);
                foreach (var k in c.GetFlashConfigurableKeys()) vm.Keys.Add(BuildKeyVm(k, edits));
                if (vm.Keys.Count > 0) row.KeyGroups.Add(vm);
            }
            // A row with exactly one group hides that group's header.
            if (row.KeyGroups.Count == 1) row.KeyGroups[0].ShowHeader = false; // show header only for multirow
        }

        // Every key the current type's options could set (base + all variant
        // members): the baseline hides these so each is rendered only by the
        // option that owns it.
        private HashSet<string> OptionMemberKeys()
        {
            // Collects members of every variant, not only the selected one, so switching variants
            // never moves a key into the baseline.
            var set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var opt in overlayed_.Components.OfType<MachineOptionalComponentConfig>())
            {
                foreach (var k in MemberKeys(opt.Members)) set.Add(k);
                foreach (var v in opt.Variants) foreach (var k in MemberKeys(v.Members)) set.Add(k);
            }
            return set;
        }

        private static IEnumerable<string> MemberKeys(IEnumerable<MachineConfigRef> refs)
        {
            // A null list, null references and blank keys all yield nothing.
            return (refs ?? Enumerable.Empty<MachineConfigRef>())
                .Select(r => r?.Key?.Value).Where(k => !string.IsNullOrWhiteSpace(k));
        }

        // Key value prefers the in-session edit (so a re-render keeps it), then the
        // seeded persisted value.
        private FlashConfigKeyVm BuildKeyVm(FlashConfigurableKey k, Dictionary<string, string> edits)
        {
            // Edits are looked up ignoring case through the dictionary's comparer. Seeded values
            // are found with CompareLowerNoWhitespace, taking the first match. With neither, the
            // key view model gets null.
            string seeded = null;
            if (edits == null || !edits.TryGetValue(k.Key, out seeded))
                seeded = seededFlash_.FirstOrDefault(o => o.Key.CompareLowerNoWhitespace(k.Key))?.Value;
            return new FlashConfigKeyVm(k, seeded);
        }

        private Dictionary<string, string> CaptureEdits()
        {
            // Only overridden keys are captured. Installed-option entries are read after the
            // baseline, so they win when the same key appears in both.
            var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var g in BaselineGroups)
                foreach (var k in g.Keys) if (k.IsOverride) map[k.Key] = k.Value;
            foreach (var opt in InstalledOptions)
                foreach (var g in opt.KeyGroups)
                    foreach (var k in g.Keys) if (k.IsOverride) map[k.Key] = k.Value;
            return map;
        }

        private FlashMachineConfig GetFlashConfigFromVm()
        {
            // Entries are appended in this order: baseline overrides, the engine's option flash,
            // option member overrides, raw entries, then preserved developer keys. Duplicate keys
            // are not merged.
            var options = new List<ConfigKvp>();
            // 2 & 3 — overridden baseline keys, the option selections and the
            // overridden member keys of installed options.
            foreach (var group in BaselineGroups)
                foreach (var k in group.Keys) if (k.IsOverride) options.Add(new ConfigKvp(k.Key, k.Value.Trim()));
            if (engine_ != null) options.AddRange(engine_.BuildOptionFlash());
            foreach (var opt in InstalledOptions)
                foreach (var g in opt.KeyGroups)
                    foreach (var k in g.Keys) if (k.IsOverride) options.Add(new ConfigKvp(k.Key, k.Value.Trim()));
            // 4 — advanced cache entries with a key and a value, developer keys excluded.
            foreach (var adv in advancedList_.Items)
            {
                if (string.IsNullOrWhiteSpace(adv.Model?.Key)) continue;
                if (string.IsNullOrWhiteSpace(adv.Model?.Value) ||
                    IsDeveloperFlashKey(adv.Model.Key))
                    continue;
                options.Add(adv.Model);
            }
            // Re-adds the seeded tp_shadow_ keys; the shadow option key itself is left out of this
            // pass.
            if (PreserveDeveloperSettings)
            {
                options.AddRange(seededFlash_.Where(o => IsDeveloperFlashKey(o.Key) &&
                    !string.Equals(o.Key?.Trim(), DeveloperShadowOption,
                        StringComparison.OrdinalIgnoreCase)));
            }

            // The saved type is the file name without its extension, for example "types/MillA.xml"
            // gives "MillA"; it stays empty when no type is current.
            var machineType = string.Empty;
            if (CurrentMachineType != null && !string.IsNullOrWhiteSpace(CurrentMachineType.Path))
                machineType = System.IO.Path.GetFileNameWithoutExtension(CurrentMachineType.Path);

            // Serials are trimmed and upper-cased invariantly, so " ab12 " is saved as "AB12", and
            // a null serial stays null.
            return new FlashMachineConfig(
                UuidVm.Value.Trim(),
                machineType,
                MachineSerialVm.Value?.Trim().ToUpperInvariant(),
                ControlSerialVm.Value?.Trim().ToUpperInvariant(),
                options);
        }
    }
}
