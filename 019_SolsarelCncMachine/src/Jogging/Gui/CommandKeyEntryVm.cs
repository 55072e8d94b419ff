/*
 * Edits one binding between a machine command and a key chord, keeping a command picker, a
 * key-code text box and the chord list in step with a CommandKeyEntry model. Every edit, whether
 * it comes from the key-code box, the command picker or SetChord, builds a fresh entry through
 * BuildModel and assigns it to Model instead of changing the current one. The two watchers are set
 * up only on activation, and activation first pushes the current Model into the child view models.
 * AssignModel does the same push for models supplied from outside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Jogging.Gui
{
    public class CommandKeyEntryVm : EditableVmBase<CommandKeyEntry>
    {
        public TitledIntTextBoxVm CommandKeyCodeVm { get; }
        private readonly List<MachineKeyCommandDescriptor> availableCommands_;
        private MachineKeyCommandDescriptor selectedCommand_;
        /// <summary>
        /// ChordKeyCodes returns this when no chord is set, so the view always gets one entry (a
        /// single 0) rather than an empty list.
        /// </summary>
        private static readonly IReadOnlyList<int> UnassignedChordKeys = new[] { 0 };

        public MachineKeyCommandDescriptor SelectedCommand
        {
            get => selectedCommand_;
            // The title, protected-chord flag and risk text are all computed from the selected
            // command, so each needs its own change notice whenever the selection changes.
            set
            {
                this.RaiseAndSetIfChanged(ref selectedCommand_, value);
                this.RaisePropertyChanged(nameof(SelectedCommandTitle));
                this.RaisePropertyChanged(nameof(RequiresProtectedChord));
                this.RaisePropertyChanged(nameof(RiskText));
            }
        }

        public string SelectedCommandTitle => SelectedCommand?.DisplayName ?? Translator.Translate("Command");

        public string CommandTitle => Translator.Translate("Command");

        public string ChordTitle => Translator.Translate("Chord");

        public bool RequiresProtectedChord => SelectedCommand?.RequiresProtectedChord ?? false;

        /// <summary>
        /// Translates the text form of the command's Risk value; with nothing selected it yields an
        /// empty string rather than a translation.
        /// </summary>
        public string RiskText => SelectedCommand == null ? string.Empty : Translator.Translate(SelectedCommand.Risk.ToString());

        public IReadOnlyList<int> ChordKeyCodes
        {
            get
            {
                // A missing chord and an empty chord both fall back to UnassignedChordKeys; for
                // example, a fresh entry holding KeyChord.Empty yields [0].
                if (Model?.Chord == null || Model.Chord.IsEmpty)
                {
                    return UnassignedChordKeys;
                }

                return Model.Chord.KeyCodes;
            }
        }

        public string TeachTitle { get; }

        public IReadOnlyList<MachineKeyCommandDescriptor> AvailableCommands => availableCommands_.AsReadOnly();

        public CommandKeyEntryVm(
            EditingVmCommonServices services,
            IEnumerable<MachineKeyCommandDescriptor> availableCommands)
            : base(services)
        {
            // A null command list becomes an empty one, so lookups in UpdateVmsWithModel find no
            // match instead of failing.
            availableCommands_ = availableCommands?.ToList() ?? new List<MachineKeyCommandDescriptor>();
            Model = new CommandKeyEntry();
            TeachTitle = Translator.Translate("Teach Key");
            CommandKeyCodeVm = new TitledIntTextBoxVm(
                Translator.Translate("Command Key"),
                SchedulerProvider,
                Translator,
                int.MinValue,
                int.MaxValue);

            this.WhenActivated(disposables =>
            {
                UpdateVmsWithModel(Model);

                this.WatchVmValue(
                    SchedulerProvider,
                    x => x.CommandKeyCodeVm.UserInput.Value,
                    keycode =>
                    {
                        // Both -1 and the current key code are ignored. Any other value replaces
                        // the chord with a one-key chord built from the typed code, and the
                        // command id comes from the current selection, so it is null when nothing
                        // is selected.
                        if (Model == null || keycode == Model.CommandKeyCode || keycode == -1)
                        {
                            return;
                        }

                        Model = BuildModel(SelectedCommand?.Id, KeyChord.FromKeyCode(keycode));
                        RaiseChordProperties();
                    },
                    disposables);

                this.WatchVmValue(
                    SchedulerProvider,
                    x => x.SelectedCommand,
                    command =>
                    {
                        // Ignores a cleared selection or the command already stored, comparing ids
                        // ordinally. The chord is carried over, so switching commands keeps the
                        // keys already assigned.
                        if (Model == null || command == null || string.Equals(command.Id, Model.CommandId, StringComparison.Ordinal))
                        {
                            return;
                        }

                        Model = BuildModel(command.Id, Model.Chord);
                        RaiseChordProperties();
                    },
                    disposables);
            });
        }

        public override void AssignModel(CommandKeyEntry model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            base.AssignModel(model);
            UpdateVmsWithModel(model);
        }

        public void SetChord(KeyChord chord)
        {
            if (Model == null)
            {
                return;
            }

            // With no selection the stored command id is kept, and a null chord is stored as
            // KeyChord.Empty, which ChordKeyCodes then shows as [0].
            Model = BuildModel(SelectedCommand?.Id ?? Model.CommandId, chord ?? KeyChord.Empty);
            RaiseChordProperties();
        }

        private void UpdateVmsWithModel(CommandKeyEntry model)
        {
            if (model == null)
            {
                return;
            }

            CommandKeyCodeVm.SetValue(model.CommandKeyCode);
            // An id with no ordinal match leaves SelectedCommand null, so the title falls back to
            // the translated "Command". In either case the command watcher returns at once,
            // because the value is null or its id already equals Model.CommandId.
            SelectedCommand = availableCommands_.FirstOrDefault(c => string.Equals(c.Id, model.CommandId, StringComparison.Ordinal));
            RaiseChordProperties();
        }

        private void RaiseChordProperties()
        {
            this.RaisePropertyChanged(nameof(ChordKeyCodes));
        }

        private static CommandKeyEntry BuildModel(string commandId, KeyChord chord)
        {
            // A null chord is normalised to KeyChord.Empty, so entries built here never hold a
            // null chord.
            return new CommandKeyEntry
            {
                CommandId = commandId,
                Chord = chord ?? KeyChord.Empty,
            };
        }
    }
}
