/*
 * Edits a MachineOptionGroupConfig: its name, display name and default, plus a list of choice rows
 * the user can add and delete. Text edits are trimmed and watched while the view is active.
 * Changes to the row collection, and edits to any row's Value or DisplayName, call RebuildModel,
 * which makes a new config from the current rows. UpdateVmsWithConfig sends model changes back to
 * the editors and rows. It sets suppressRebuild_ so its own writes cause no rebuilds, and it
 * recreates the rows only when they differ from the model's choices.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using ReactiveUI;

namespace Solsarel.Cnc.Configuration.Gui
{
    public class MachineOptionGroupConfigVm : MachineEditableVmBase<MachineOptionGroupConfig>, IHierarchicalVm, IDisposable
    {
        private bool disposed_;
        private string hierarchicalName_;
        private IHierarchicalVm selectedChild_;
        /// <summary>
        /// True only while UpdateVmsWithConfig runs; RebuildModel returns at once while it is set.
        /// </summary>
        private bool suppressRebuild_;

        // One tracker per row so editing a value/displayName — not just
        // adding or removing a row — recomputes the live model.
        private readonly CompositeDisposable cleanup_ = new CompositeDisposable();
        /// <summary>
        /// Keyed by row instance, so removing a row disposes exactly that row's subscription.
        /// </summary>
        private readonly Dictionary<OptionChoiceRow, IDisposable> rowSubs_ =
            new Dictionary<OptionChoiceRow, IDisposable>();

        public ObservableCollection<OptionChoiceRow> Choices { get; } = new ObservableCollection<OptionChoiceRow>();

        public string HierarchicalName
        {
            get => hierarchicalName_;
            private set => this.RaiseAndSetIfChanged(ref hierarchicalName_, value);
        }

        public ReadOnlyObservableCollection<IHierarchicalVm> Children => null;

        public IHierarchicalVm SelectedChild
        {
            get => selectedChild_;
            set => this.RaiseAndSetIfChanged(ref selectedChild_, value);
        }

        public TitledValueVm<string> NameVm { get; }
        public TitledValueVm<string> DisplayNameVm { get; }
        public TitledValueVm<string> DefaultVm { get; }

        public ReactiveCommand<Unit, Unit> AddChoice { get; }
        public ReactiveCommand<OptionChoiceRow, Unit> DeleteChoice { get; }

        public MachineOptionGroupConfigVm(EditingVmCommonServices services)
            : base(services)
        {
            Model = MachineOptionGroupConfig.GetDefaultConfig();

            NameVm = new TitledValueVm<string>
            {
                Title = Translator.Translate(Model.Name.Title),
            };

            DisplayNameVm = new TitledValueVm<string>
            {
                Title = Translator.Translate(Model.DisplayName.Title),
            };

            DefaultVm = new TitledValueVm<string>
            {
                Title = Translator.Translate(Model.Default.Title),
            };

            // Adds a blank row. CollectionChanged subscribes it and rebuilds, but blank values are
            // filtered out, so the model's choices stay the same until the row gets a value.
            AddChoice = ReactiveCommand.Create(() => { Choices.Add(new OptionChoiceRow()); });

            // A null parameter is ignored; removing a row that is not in the list does nothing.
            DeleteChoice = ReactiveCommand.Create<OptionChoiceRow>(row =>
            {
                if (row != null)
                {
                    Choices.Remove(row);
                }
            });

            // Hooked before the first UpdateVmsWithConfig, so rows seeded from the model also get
            // subscriptions; the rebuilds those seeds would cause are suppressed.
            Choices.CollectionChanged += OnChoicesChanged;

            // Fills the editors and rows from the default config at construction, before any view
            // activates.
            UpdateVmsWithConfig(Model);

            this.WhenActivated(disposables =>
            {
                UpdateVmsWithConfig(Model);

                this.WatchVmValue(SchedulerProvider, x => x.NameVm.Value, name =>
                {
                    // Trimmed before comparing, so " Main " against a model name "Main" causes no
                    // rebuild.
                    var normalized = name?.Trim();
                    if (normalized == Model.Name.Value)
                    {
                        return;
                    }

                    RebuildModel(name: normalized);
                }, disposables, 250.0);

                this.WatchVmValue(SchedulerProvider, x => x.DisplayNameVm.Value, displayName =>
                {
                    var normalized = displayName?.Trim();
                    if (normalized == Model.DisplayName.Value)
                    {
                        return;
                    }

                    RebuildModel(displayName: normalized);
                }, disposables, 250.0);

                this.WatchVmValue(SchedulerProvider, x => x.DefaultVm.Value, def =>
                {
                    var normalized = def?.Trim();
                    if (normalized == Model.Default.Value)
                    {
                        return;
                    }

                    RebuildModel(defaultValue: normalized);
                }, disposables, 250.0);

                this.WhenAnyValue(x => x.Model)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(UpdateVmsWithConfig)
                    .DisposeWith(disposables);
            });
        }

        /// <summary>
        /// Subscribes added rows, unsubscribes removed ones, clears everything on Reset, and then
        /// always rebuilds; that last step is skipped while suppressRebuild_ is set.
        /// </summary>
        private void OnChoicesChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (OptionChoiceRow row in e.NewItems)
                {
                    SubscribeRow(row);
                }
            }

            if (e.OldItems != null)
            {
                foreach (OptionChoiceRow row in e.OldItems)
                {
                    UnsubscribeRow(row);
                }
            }

            // ObservableCollection.Clear raises Reset without OldItems, so the removed rows'
            // subscriptions can only be disposed here.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                foreach (var sub in rowSubs_.Values)
                {
                    sub.Dispose();
                }

                rowSubs_.Clear();
            }

            RebuildModel();
        }

        private void SubscribeRow(OptionChoiceRow row)
        {
            // Skip the initial value of each property so the seeding does not
            // rebuild, then rebuild whenever either property changes.
            var sub = row.WhenAnyValue(x => x.Value).Select(_ => Unit.Default)
                .Merge(row.WhenAnyValue(x => x.DisplayName).Select(_ => Unit.Default))
                .Skip(2)
                .Subscribe(_ => RebuildModel());

            // Indexer assignment replaces any existing entry for the row instead of throwing.
            rowSubs_[row] = sub;
        }

        private void UnsubscribeRow(OptionChoiceRow row)
        {
            // Rows with no recorded subscription are ignored.
            if (rowSubs_.TryGetValue(row, out var sub))
            {
                sub.Dispose();
                rowSubs_.Remove(row);
            }
        }

        /// <summary>
        /// Rebuilds the model from the current choices, with any explicitly
        /// provided overrides for name, display name and default.
        /// </summary>
        private void RebuildModel(string name = null, string displayName = null, string defaultValue = null)
        {
            // A null argument means "keep the current value", so an override cannot set a field to
            // null, while an empty string does replace it.
            if (suppressRebuild_)
            {
                return;
            }

            // Only rows with a non-blank value become choices, each trimmed, and a null display
            // name becomes empty. For example, rows ("a ", null) and ("  ", "x") produce the
            // single choice ("a", "").
            Model = new MachineOptionGroupConfig(
                name: name ?? Model.Name.Value,
                displayName: displayName ?? Model.DisplayName.Value,
                defaultValue: defaultValue ?? Model.Default.Value,
                choices: Choices
                    .Where(c => !string.IsNullOrWhiteSpace(c.Value))
                    .Select(c => new MachineOptionGroupChoiceConfig(
                        c.Value?.Trim(),
                        c.DisplayName?.Trim() ?? string.Empty)));
        }

        public override void AssignModel(MachineOptionGroupConfig model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            // Refreshes the editors directly, because the Model subscription exists only while the
            // view is active.
            base.AssignModel(model);
            UpdateVmsWithConfig(model);
        }

        private void UpdateVmsWithConfig(MachineOptionGroupConfig config)
        {
            if (config == null)
            {
                return;
            }

            // Set so that writing into the editors and refilling the rows does not feed back into
            // RebuildModel; finally clears it even if a write throws.
            suppressRebuild_ = true;
            try
            {
                // A null or empty name is shown in the hierarchy as "New Group".
                HierarchicalName = string.IsNullOrEmpty(config.Name.Value) ? "New Group" : config.Name.Value;
                NameVm.Value = config.Name.Value;
                DisplayNameVm.Value = config.DisplayName.Value;
                DefaultVm.Value = config.Default.Value;

                // Rows are rebuilt only on a mismatch. Because blank rows are ignored by the
                // comparison, a freshly added empty row survives the rebuild its own addition
                // caused.
                if (!ChoicesMatchModel(config.Choices))
                {
                    // Clear raises Reset, which disposes every row subscription; each Add then
                    // subscribes the new row.
                    Choices.Clear();
                    foreach (var choice in config.Choices)
                    {
                        Choices.Add(new OptionChoiceRow(choice.Value.Value, choice.DisplayName.Value));
                    }
                }
            }
            finally
            {
                suppressRebuild_ = false;
            }
        }

        /// <summary>
        /// Compares non-blank rows with the model's choices by position, trimming both sides and
        /// treating null as empty. Rows ["a", "", "b"] therefore match model choices [a, b].
        /// </summary>
        private bool ChoicesMatchModel(IReadOnlyCollection<MachineOptionGroupChoiceConfig> modelChoices)
        {
            var rows = Choices.Where(c => !string.IsNullOrWhiteSpace(c.Value)).ToList();
            if (rows.Count != modelChoices.Count)
            {
                return false;
            }

            var modelList = modelChoices.ToList();
            for (int idx = 0; idx < modelList.Count; idx++)
            {
                var rowValue = (rows[idx].Value ?? string.Empty).Trim();
                var rowDisplay = (rows[idx].DisplayName ?? string.Empty).Trim();
                if (rowValue != (modelList[idx].Value.Value ?? string.Empty).Trim())
                {
                    return false;
                }

                if (rowDisplay != (modelList[idx].DisplayName.Value ?? string.Empty).Trim())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Unhooks the collection handler and disposes every per-row subscription; later calls skip
        /// this work.
        /// </summary>
        public void Dispose()
        {
            if (!disposed_)
            {
                Choices.CollectionChanged -= OnChoicesChanged;
                foreach (var sub in rowSubs_.Values)
                {
                    sub.Dispose();
                }

                rowSubs_.Clear();
                cleanup_.Dispose();
                disposed_ = true;
            }

            GC.SuppressFinalize(this);
        }
    }
}
