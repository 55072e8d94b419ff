/*
 * Backs an editor for a keyboard map: per-axis jog keys, the two feed-modifier chords and command
 * shortcut chords. Model is an immutable KeyMap, so every edit builds a new KeyMap named by
 * CUSTOM_NAME and assigns it to Model. Two SourceLists of per-entry view models are created on
 * each activation and filled from Model; when an entry view model's Model changes, a new KeyMap is
 * assembled from the lists. A watcher on Model then refreshes MapName, ValidationText and
 * BindingRows, a flat header-plus-row list whose rows carry callbacks that also rebuild Model.
 * Before activation the lists are null, so syncing is skipped and only validation and rows update.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using DynamicData.Kernel;
using Solsarel.Cnc.Configuration;
using Solsarel.Core.Gui;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Jogging.Gui {
    public class JogKeyMapVm : EditableVmBase<KeyMap> {
        /// <summary>
        /// Translated and used as the map name for every KeyMap built from an edit, so any change
        /// renames the map away from its preset name.
        /// </summary>
        private const string CUSTOM_NAME = "Custom";
        private readonly IEnumerable<MachineAxisConfig> axesConfigs_;
        private readonly IMachineKeyCommandRegistry commandRegistry_;
        /// <summary>
        /// Null until the activation block runs; SyncKeyList and SyncCommandList return early while
        /// their list is null.
        /// </summary>
        private SourceList<JogKeyEntryVm> jogKeyEntryVms_;
        /// <summary>
        /// Filled by Bind on the dispatcher inside the activation block, so JogKeyEntryVms is null
        /// until the view model is first activated.
        /// </summary>
        private ReadOnlyObservableCollection<JogKeyEntryVm> jogKeyEntryVmsRo_;
        private SourceList<CommandKeyEntryVm> commandKeyEntryVms_;
        private ReadOnlyObservableCollection<CommandKeyEntryVm> commandKeyEntryVmsRo_;
        /// <summary>
        /// BuildFamilyFilters assigns this directly rather than through the setter, so no rebuild
        /// or change notification happens during construction.
        /// </summary>
        private InputBindingFamilyFilterVm selectedFamilyFilter_;
        private string validationText_;

        public ReadOnlyObservableCollection<JogKeyEntryVm> JogKeyEntryVms => jogKeyEntryVmsRo_;
        public ReadOnlyObservableCollection<CommandKeyEntryVm> CommandKeyEntryVms => commandKeyEntryVmsRo_;
        /// <summary>
        /// Holds, for each family, one header row followed by that family's rows; it is cleared and
        /// refilled on every RebuildBindingRows call.
        /// </summary>
        public ObservableCollection<InputBindingRowVm> BindingRows { get; } = new ObservableCollection<InputBindingRowVm>();
        public List<InputBindingFamilyFilterVm> FamilyFilters { get; } = new List<InputBindingFamilyFilterVm>();
        /// <summary>
        /// Copied from the registry once in the constructor; its order sets the order of command
        /// rows and of CommandKeyEntryVms.
        /// </summary>
        public List<MachineKeyCommandDescriptor> AvailableCommands { get; } = new List<MachineKeyCommandDescriptor>();
        public string MapName => Model?.MapName;
        public IntInputTextBoxVm LowJogFeedPercentageInput { get; private set; }
        public IntInputTextBoxVm MediumJogFeedPercentageInput { get; private set; }
        public IntInputTextBoxVm HighJogFeedPercentageInput { get; private set; }
        public string TeachTitle => Translator.Translate("Teach");
        public string FeedModifierTitle => Translator.Translate("Feed Modifiers");
        public string DeviceTitle => Translator.Translate("Keyboard");
        public string JogControlsTitle => Translator.Translate("Jog Controls");
        public string CommandShortcutsTitle => Translator.Translate("Command Shortcuts");
        public string BindingFilterTitle => Translator.Translate("Show");
        public string BindingActionTitle => Translator.Translate("Action");
        public string BindingChordTitle => Translator.Translate("Binding");
        /// <summary>
        /// The setter rebuilds the rows on every assignment, even when the value is unchanged.
        /// </summary>
        public InputBindingFamilyFilterVm SelectedFamilyFilter {
            get => selectedFamilyFilter_;
            set {
                this.RaiseAndSetIfChanged(ref selectedFamilyFilter_, value);
                RebuildBindingRows();
            }
        }
        /// <summary>
        /// Empty when validation finds no issues, otherwise one issue message per line.
        /// </summary>
        public string ValidationText {
            get => validationText_;
            private set => this.RaiseAndSetIfChanged(ref validationText_, value);
        }

        public JogKeyMapVm(EditingVmCommonServices services, IEnumerable<MachineAxisConfig> axesConfigs, IMachineKeyCommandRegistry commandRegistry) : base(services) {
            axesConfigs_ = axesConfigs ?? throw new ArgumentNullException(nameof(axesConfigs));
            commandRegistry_ = commandRegistry ?? throw new ArgumentNullException(nameof(commandRegistry));
            Title = Translator.Translate("Preset");
            // A default map is set before activation so MapName, validation and rows have a map to
            // work from.
            Model = KeyMap.GetDefault();
            AvailableCommands.AddRange(commandRegistry_.Commands);
            BuildFamilyFilters();
            // Runs on each activation; both lists are recreated each time and disposed with that
            // activation's disposables.
            this.WhenActivated(disposables => {
                // The lists do not exist yet on the first activation, so this call only refreshes
                // validation and rows; the syncs below fill the new lists.
                UpdateVmsWithModel(Model);
                jogKeyEntryVms_ = new SourceList<JogKeyEntryVm>();
                commandKeyEntryVms_ = new SourceList<CommandKeyEntryVm>();
                if (Model != null) {
                    SyncKeyList(Model.Keys);
                    SyncCommandList(Model.CommandKeys);
                }

                jogKeyEntryVms_.Connect()
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Bind(out jogKeyEntryVmsRo_)
                    .Subscribe()
                    .DisposeWith(disposables);
                // notifyOnInitialValue emits each entry's current model; those are already in
                // Model.Keys (Contains uses the entry type's Equals) and return early. An edited
                // entry that is not found causes a new map built from all listed entries, keeping
                // the chords and command keys. Only configured, non-faked axes are in the list, so
                // only they reach the rebuilt map.
                jogKeyEntryVms_.Connect()
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .WhenValueChanged(x => x.Model, notifyOnInitialValue: true)
                    .Subscribe(entry => {
                        if (Model.Keys.Contains(entry)) return;
                        Model = new KeyMap(Translator.Translate(CUSTOM_NAME),
                            Model.MediumSpeedModifierChord, Model.HighSpeedModifierChord,
                            GetJogKeys(), Model.CommandKeys);
                    })
                    .DisposeWith(disposables);
                // Disposing the list with the activation ends both connections above along with
                // it.
                jogKeyEntryVms_.DisposeWith(disposables);

                commandKeyEntryVms_.Connect()
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Bind(out commandKeyEntryVmsRo_)
                    .Subscribe()
                    .DisposeWith(disposables);
                // Same pattern as the jog list, but GetCommandKeys drops entries with no command
                // id or an empty chord, so clearing a chord in an entry view model removes that
                // binding from the map.
                commandKeyEntryVms_.Connect()
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .WhenValueChanged(x => x.Model, notifyOnInitialValue: true)
                    .Subscribe(entry => {
                        if (Model.CommandKeys.Contains(entry)) return;
                        Model = new KeyMap(Translator.Translate(CUSTOM_NAME),
                            Model.MediumSpeedModifierChord, Model.HighSpeedModifierChord,
                            Model.Keys, GetCommandKeys());
                    })
                    .DisposeWith(disposables);
                commandKeyEntryVms_.DisposeWith(disposables);

                // WhenAnyValue emits the current Model on subscribe, so MapName, validation and
                // rows are refreshed once on every activation as well as on every later Model
                // change.
                this.WhenAnyValue(x => x.Model)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(_ => {
                        this.RaisePropertyChanged(nameof(MapName));
                        RefreshValidation();
                        RebuildBindingRows();
                    })
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Returns a deferred query over the list's items at the time it is enumerated, not a
        /// snapshot.
        /// </summary>
        private IEnumerable<JogKeyEntry> GetJogKeys() {
            return jogKeyEntryVms_.Items.Select(x => x.Model);
        }

        private IEnumerable<CommandKeyEntry> GetCommandKeys() {
            return commandKeyEntryVms_.Items.Select(x => x.Model)
                .Where(x => x != null && !string.IsNullOrWhiteSpace(x.CommandId) && x.Chord != null && !x.Chord.IsEmpty);
        }

        /// <summary>
        /// Null is rejected before the base assignment; the lists are then resynced from the new
        /// map, which is a no-op before activation.
        /// </summary>
        public override void AssignModel(KeyMap model) {
            if (model == null) throw new ArgumentNullException(nameof(model));
            base.AssignModel(model);
            UpdateVmsWithModel(model);
        }

        /// <summary>
        /// A null model leaves lists, validation and rows untouched.
        /// </summary>
        private void UpdateVmsWithModel(KeyMap model) {
            if (model == null) return;
            SyncKeyList(model.Keys);
            SyncCommandList(model.CommandKeys);
            RefreshValidation();
            RebuildBindingRows();
        }

        /// <summary>
        /// The ids here must match the FamilyId strings produced by AddJogRows, AddFeedRows and
        /// GetCommandFamilyId; "all" is handled specially in RebuildBindingRows. The first entry,
        /// "all", becomes the initial selection.
        /// </summary>
        private void BuildFamilyFilters() {
            FamilyFilters.Clear();
            FamilyFilters.Add(new InputBindingFamilyFilterVm("all", Translator.Translate("All")));
            FamilyFilters.Add(new InputBindingFamilyFilterVm("jogging", Translator.Translate("Jogging")));
            FamilyFilters.Add(new InputBindingFamilyFilterVm("feed", Translator.Translate("Feed")));
            FamilyFilters.Add(new InputBindingFamilyFilterVm("auto", Translator.Translate("Auto")));
            FamilyFilters.Add(new InputBindingFamilyFilterVm("machine", Translator.Translate("Machine")));
            FamilyFilters.Add(new InputBindingFamilyFilterVm("io", Translator.Translate("IO")));
            FamilyFilters.Add(new InputBindingFamilyFilterVm("workOffset", Translator.Translate("Work Offset")));
            FamilyFilters.Add(new InputBindingFamilyFilterVm("probe", Translator.Translate("Probe")));
            FamilyFilters.Add(new InputBindingFamilyFilterVm("other", Translator.Translate("Other")));
            selectedFamilyFilter_ = FamilyFilters.FirstOrDefault();
        }

        /// <summary>
        /// GroupBy keeps the order in which keys first appear, so groups come out as jogging, feed,
        /// then command families in registry order. With the "io" filter and two IO commands the
        /// result is one IO header and two rows; a filter with no matching rows leaves BindingRows
        /// empty, without a header.
        /// </summary>
        private void RebuildBindingRows() {
            if (Model == null) return;
            var rows = new List<InputBindingRowVm>();
            AddJogRows(rows);
            AddFeedRows(rows);
            AddCommandRows(rows);

            // A null filter is treated as showing everything.
            string selectedFamily = SelectedFamilyFilter?.Id ?? "all";
            var filteredRows = selectedFamily == "all"
                ? rows
                : rows.Where(x => x.FamilyId == selectedFamily).ToList();

            BindingRows.Clear();
            // The group key includes the title, so rows share a header only when both id and
            // translated title match; unknown commands use the same "Other" title as unmatched
            // registered commands and so share their header.
            foreach (var group in filteredRows.GroupBy(x => new { x.FamilyId, x.FamilyTitle })) {
                BindingRows.Add(InputBindingRowVm.CreateHeader(group.Key.FamilyId, group.Key.FamilyTitle));
                foreach (var row in group) {
                    BindingRows.Add(row);
                }
            }
        }

        /// <summary>
        /// Adds a plus and a minus row for each map entry whose axis is configured and not faked.
        /// Each callback captures the entry's axis index and passes the chord's primary key code,
        /// or 0 when the chord is cleared.
        /// </summary>
        private void AddJogRows(List<InputBindingRowVm> rows) {
            foreach (var entry in Model.Keys ?? Enumerable.Empty<JogKeyEntry>()) {
                // Axes are matched on Index.Value; an entry whose axis index has no config gets no
                // rows.
                var axisConfig = axesConfigs_.FirstOrDefault(x => x.Index.Value == entry.AxisIndex);
                if (axisConfig == null || axisConfig.AxisIsFaked) continue;
                string axisName = GetAxisName(entry.AxisIndex);
                rows.Add(new InputBindingRowVm("jogging", Translator.Translate("Jogging"), Translator.Translate("Jog") + " " + axisName + "+",
                    KeyChord.FromKeyCode(entry.PositiveKeyCode),
                    false,
                    chord => UpdateJogKey(entry.AxisIndex, true, chord?.PrimaryKeyCode ?? 0)));
                rows.Add(new InputBindingRowVm("jogging", Translator.Translate("Jogging"), Translator.Translate("Jog") + " " + axisName + "-",
                    KeyChord.FromKeyCode(entry.NegativeKeyCode),
                    false,
                    chord => UpdateJogKey(entry.AxisIndex, false, chord?.PrimaryKeyCode ?? 0)));
            }
        }

        /// <summary>
        /// Numeric rows appear only after AssignFeedRateInputs supplies the inputs. The order is
        /// low %, medium modifier, medium %, high modifier, high %.
        /// </summary>
        private void AddFeedRows(List<InputBindingRowVm> rows) {
            if (LowJogFeedPercentageInput != null) {
                rows.Add(new InputBindingRowVm("feed", Translator.Translate("Feed"), Translator.Translate("Low Feed (%)"),
                    null, InputBindingRowKind.Numeric, false, null, false, null) {
                    NumericInput = LowJogFeedPercentageInput
                });
            }
            // A null chord from the editor is stored as KeyChord.Empty, never as null.
            rows.Add(new InputBindingRowVm("feed", Translator.Translate("Feed"), Translator.Translate("Medium Feed Modifier"), Model.MediumSpeedModifierChord, true,
                chord => UpdateFeedModifier(true, chord ?? KeyChord.Empty)));
            if (MediumJogFeedPercentageInput != null) {
                rows.Add(new InputBindingRowVm("feed", Translator.Translate("Feed"), Translator.Translate("Medium Feed (%)"),
                    null, InputBindingRowKind.Numeric, false, null, false, null) {
                    NumericInput = MediumJogFeedPercentageInput
                });
            }
            rows.Add(new InputBindingRowVm("feed", Translator.Translate("Feed"), Translator.Translate("High Feed Modifier"), Model.HighSpeedModifierChord, true,
                chord => UpdateFeedModifier(false, chord ?? KeyChord.Empty)));
            if (HighJogFeedPercentageInput != null) {
                rows.Add(new InputBindingRowVm("feed", Translator.Translate("Feed"), Translator.Translate("High Feed (%)"),
                    null, InputBindingRowKind.Numeric, false, null, false, null) {
                    NumericInput = HighJogFeedPercentageInput
                });
            }
        }

        /// <summary>
        /// Adds one row per registered command, using an empty chord when the map has no binding
        /// for it. Map entries whose id is not registered go afterwards under "other", with
        /// "Unknown command" as their extra text.
        /// </summary>
        private void AddCommandRows(List<InputBindingRowVm> rows) {
            var commandKeys = Model.CommandKeys?.ToList() ?? new List<CommandKeyEntry>();
            foreach (var descriptor in AvailableCommands) {
                // Only the first entry for an id is shown; later entries with a registered id
                // match neither loop and get no row.
                var entry = commandKeys.FirstOrDefault(x => string.Equals(x.CommandId, descriptor.Id, StringComparison.Ordinal))
                    ?? new CommandKeyEntry { CommandId = descriptor.Id, Chord = KeyChord.Empty };
                rows.Add(new InputBindingRowVm(GetCommandFamilyId(descriptor), GetCommandFamilyTitle(descriptor),
                    descriptor.DisplayName, entry.Chord ?? KeyChord.Empty, true,
                    chord => UpdateCommandChord(descriptor.Id, chord ?? KeyChord.Empty), descriptor.RequiresProtectedChord, string.Empty));
            }

            foreach (var unknown in commandKeys.Where(x => AvailableCommands.All(c => !string.Equals(c.Id, x.CommandId, StringComparison.Ordinal)))) {
                rows.Add(new InputBindingRowVm("other", Translator.Translate("Other"), unknown.CommandId,
                    unknown.Chord ?? KeyChord.Empty, true,
                    chord => UpdateCommandChord(unknown.CommandId, chord ?? KeyChord.Empty),
                    false, Translator.Translate("Unknown command")));
            }
        }

        /// <summary>
        /// Rebuilds every entry with a matching axis, replacing only the chosen direction's key
        /// code. For example, axis 0, positive false, keyCode 0 clears axis 0's negative key. If no
        /// entry has the axis, the keys are unchanged but the map is still renamed to Custom.
        /// </summary>
        private void UpdateJogKey(int axisIndex, bool positive, int keyCode) {
            var jogKeys = Model.Keys.Select(entry => {
                if (entry.AxisIndex != axisIndex) return entry;
                return new JogKeyEntry {
                    AxisIndex = entry.AxisIndex,
                    PositiveKeyCode = positive ? keyCode : entry.PositiveKeyCode,
                    NegativeKeyCode = positive ? entry.NegativeKeyCode : keyCode
                };
            });
            SetKeyMap(Model.MediumSpeedModifierChord, Model.HighSpeedModifierChord, jogKeys, Model.CommandKeys);
        }

        /// <summary>
        /// medium true replaces the medium chord and keeps the high one; false does the opposite.
        /// </summary>
        private void UpdateFeedModifier(bool medium, KeyChord chord) {
            SetKeyMap(medium ? chord : Model.MediumSpeedModifierChord,
                medium ? Model.HighSpeedModifierChord : chord,
                Model.Keys,
                Model.CommandKeys);
        }

        /// <summary>
        /// Removes every entry for the id using an ordinal comparison, then appends one new entry
        /// only for a non-empty chord. An empty chord therefore unbinds the command, and a rebound
        /// command moves to the end of the list.
        /// </summary>
        private void UpdateCommandChord(string commandId, KeyChord chord) {
            var commandKeys = Model.CommandKeys?
                .Where(x => !string.Equals(x.CommandId, commandId, StringComparison.Ordinal))
                .ToList()
                ?? new List<CommandKeyEntry>();
            if (chord != null && !chord.IsEmpty) {
                commandKeys.Add(new CommandKeyEntry { CommandId = commandId, Chord = chord });
            }
            SetKeyMap(Model.MediumSpeedModifierChord, Model.HighSpeedModifierChord, Model.Keys, commandKeys);
        }

        /// <summary>
        /// All row callbacks end here; assigning Model lets the watcher set up in the constructor
        /// refresh MapName, validation and rows.
        /// </summary>
        private void SetKeyMap(KeyChord mediumSpeedModifierChord, KeyChord highSpeedModifierChord, IEnumerable<JogKeyEntry> jogKeys, IEnumerable<CommandKeyEntry> commandKeys) {
            Model = new KeyMap(Translator.Translate(CUSTOM_NAME), mediumSpeedModifierChord, highSpeedModifierChord, jogKeys, commandKeys);
        }

        /// <summary>
        /// A null input leaves its numeric row out of the feed family; the rows are rebuilt at once
        /// to reflect the change.
        /// </summary>
        public void AssignFeedRateInputs(IntInputTextBoxVm lowJogFeedPercentageInput,
            IntInputTextBoxVm mediumJogFeedPercentageInput, IntInputTextBoxVm highJogFeedPercentageInput) {
            LowJogFeedPercentageInput = lowJogFeedPercentageInput;
            MediumJogFeedPercentageInput = mediumJogFeedPercentageInput;
            HighJogFeedPercentageInput = highJogFeedPercentageInput;
            RebuildBindingRows();
        }

        /// <summary>
        /// Risk is checked before the id prefix, so a ProgramControl command goes to "auto"
        /// whatever its id. Prefixes are matched case-sensitively, and an id matching none of them
        /// goes to "other".
        /// </summary>
        private static string GetCommandFamilyId(MachineKeyCommandDescriptor descriptor) {
            switch (descriptor.Risk) {
                case MachineKeyCommandRisk.ProgramControl:
                    return "auto";
                case MachineKeyCommandRisk.Io:
                    return "io";
            }
            if (descriptor.Id.StartsWith("workOffset.", StringComparison.Ordinal)) return "workOffset";
            if (descriptor.Id.StartsWith("jog.", StringComparison.Ordinal)) return "jogging";
            if (descriptor.Id.StartsWith("probe.", StringComparison.Ordinal)) return "probe";
            if (descriptor.Id.StartsWith("machine.", StringComparison.Ordinal)) return "machine";
            return "other";
        }

        /// <summary>
        /// Recomputes the family id and maps it to the same translated title that FamilyFilters
        /// uses; any id without a case here gets the "Other" title.
        /// </summary>
        private string GetCommandFamilyTitle(MachineKeyCommandDescriptor descriptor) {
            switch (GetCommandFamilyId(descriptor)) {
                case "auto": return Translator.Translate("Auto");
                case "io": return Translator.Translate("IO");
                case "workOffset": return Translator.Translate("Work Offset");
                case "probe": return Translator.Translate("Probe");
                case "machine": return Translator.Translate("Machine");
                default: return Translator.Translate("Other");
            }
        }

        /// <summary>
        /// An index outside AxisNames gives a generic name, for example 7 becomes "Axis 7".
        /// </summary>
        private static string GetAxisName(int axisIndex) {
            if (axisIndex >= 0 && axisIndex < MachineStrings.AxisNames.Length) {
                return MachineStrings.AxisNames[axisIndex];
            }
            return $"Axis {axisIndex}";
        }

        /// <summary>
        /// Clears the list, then adds view models only for configured, non-faked axes, sorted by
        /// axis index. The new view models emit their initial values into the watcher above, and
        /// those values match Model.Keys.
        /// </summary>
        private void SyncKeyList(IEnumerable<JogKeyEntry> mapkeys) {
            if (jogKeyEntryVms_ == null) return;
            jogKeyEntryVms_.Clear();
            var newVms = new List<JogKeyEntryVm>();
            foreach (JogKeyEntry k in mapkeys) {
                var axisConfig = axesConfigs_.FirstOrDefault(x => x.Index.Value == k.AxisIndex);
                if (axisConfig == null || axisConfig.AxisIsFaked) continue;
                var vm = new JogKeyEntryVm(Services);
                vm.AssignModel(k);
                newVms.Add(vm);
            }
            jogKeyEntryVms_.AddRange(newVms.OrderBy(x => x.Model?.AxisIndex));
        }

        /// <summary>
        /// Builds view models in the same order as AddCommandRows: every registered command first,
        /// unbound ones with an empty chord, then entries whose id is not registered.
        /// </summary>
        private void SyncCommandList(IEnumerable<CommandKeyEntry> mapkeys) {
            if (commandKeyEntryVms_ == null) return;
            commandKeyEntryVms_.Clear();
            var availableEntries = mapkeys?.ToList() ?? new List<CommandKeyEntry>();
            var newVms = new List<CommandKeyEntryVm>();
            foreach (var descriptor in AvailableCommands) {
                var entry = availableEntries.FirstOrDefault(x => string.Equals(x.CommandId, descriptor.Id, StringComparison.Ordinal))
                    ?? new CommandKeyEntry { CommandId = descriptor.Id, Chord = KeyChord.Empty };
                var vm = new CommandKeyEntryVm(Services, AvailableCommands);
                vm.AssignModel(entry);
                newVms.Add(vm);
            }
            foreach (var unknown in availableEntries.Where(x => AvailableCommands.All(c => !string.Equals(c.Id, x.CommandId, StringComparison.Ordinal)))) {
                var vm = new CommandKeyEntryVm(Services, AvailableCommands);
                vm.AssignModel(unknown);
                newVms.Add(vm);
            }
            commandKeyEntryVms_.AddRange(newVms);
        }

        /// <summary>
        /// Validates the current Model against the registry and joins all issue messages into
        /// ValidationText.
        /// </summary>
        private void RefreshValidation() {
            var issues = KeyMapValidationService.Validate(Model, commandRegistry_);
            ValidationText = issues.Count == 0
                ? string.Empty
                : string.Join(Environment.NewLine, issues.Select(x => x.Message));
        }
    }

    /// <summary>
    /// A filter choice for the binding list; Id is compared with row family ids and "all" shows
    /// every row.
    /// </summary>
    public class InputBindingFamilyFilterVm {
        public string Id { get; }
        public string Title { get; }

        public InputBindingFamilyFilterVm(string id, string title) {
            Id = id;
            Title = title;
        }

        /// <summary>
        /// Returning the title lets a list control without a template display the translated name.
        /// </summary>
        public override string ToString() {
            return Title;
        }
    }
}
