/*
 * Holds the generation options as one GroupSelectionRow per machine option group plus free
 * key/value rows, and BuildCurrent turns them into a GenerateOptions snapshot.
 * SyncAvailableOptionGroups reshapes the group rows to match a machine's option groups, reusing
 * rows whose names match ignoring case. Every change to either collection, and every later edit to
 * a subscribed row, is pushed through the CurrentChanged stream. The two CollectionChanged
 * handlers attach and dispose the per-row subscriptions, which are kept in two dictionaries keyed
 * by row.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Linq;
using Solsarel.Core.Gui;
using ReactiveUI;

namespace Solsarel.Cnc.Configuration.Gui
{
    // Label + choice list for one selectable option group.
    public class GroupSelectionRow : ReactiveObject
    {
        private string selectedValue_;

        /// <summary>
        /// The label falls back to the group's Name when DisplayName is null or empty. The
        /// selection starts at the group's Default when the initial value passed in is null or
        /// empty.
        /// </summary>
        public GroupSelectionRow(MachineOptionGroupConfig group, string initialValue)
        {
            GroupName = group.Name.Value;
            DisplayName = string.IsNullOrEmpty(group.DisplayName.Value) ? group.Name.Value : group.DisplayName.Value;
            // Copied into a new list, so later changes to the group's Choices collection don't
            // alter this row's list.
            Choices = group.Choices.ToList();
            selectedValue_ = string.IsNullOrEmpty(initialValue) ? group.Default.Value : initialValue;
        }

        public string GroupName { get; }

        public string DisplayName { get; }

        public IReadOnlyList<MachineOptionGroupChoiceConfig> Choices { get; }

        public string SelectedValue
        {
            get => selectedValue_;
            set => this.RaiseAndSetIfChanged(ref selectedValue_, value);
        }
    }

    // Edits option-group selections and raw key=value options for GenerateOptions.
    public class GenerateOptionsVm : MachineEditableVmBase<GenerateOptions>, IHierarchicalVm
    {
        /// <summary>
        /// Emits a payload-free signal whenever rows are added, removed, moved or reset, or a
        /// subscribed row's values change; it is exposed as CurrentChanged.
        /// </summary>
        private readonly System.Reactive.Subjects.Subject<System.Reactive.Unit> currentChanged_ = new System.Reactive.Subjects.Subject<System.Reactive.Unit>();
        /// <summary>
        /// Per-row subscription handles, so a row leaving the collection can have its change
        /// watcher disposed.
        /// </summary>
        private readonly Dictionary<GroupSelectionRow, IDisposable> groupRowSubs_ = new Dictionary<GroupSelectionRow, IDisposable>();
        private readonly Dictionary<RawOptionRow, IDisposable> rawRowSubs_ = new Dictionary<RawOptionRow, IDisposable>();
        private IHierarchicalVm selectedChild_;

        public GenerateOptionsVm(EditingVmCommonServices services)
            : base(services)
        {
            Model = new GenerateOptions();

            AddRawOption = ReactiveCommand.Create(() => RawOptions.Add(new RawOptionRow()));
            // A null parameter is ignored, and removing a row that is not in the collection does
            // nothing.
            DeleteRawOption = ReactiveCommand.Create<RawOptionRow>(row =>
            {
                if (row != null)
                {
                    RawOptions.Remove(row);
                }
            });

            // Hooked in the constructor so that rows added through any path, including the Add
            // command, get a watcher and raise CurrentChanged.
            GroupSelections.CollectionChanged += OnGroupCollectionChanged;
            RawOptions.CollectionChanged += OnRawCollectionChanged;
        }

        public string HierarchicalName => "Generate Options";

        public IObservable<System.Reactive.Unit> CurrentChanged => currentChanged_;

        /// <summary>
        /// Null: this node has no child nodes in the hierarchy.
        /// </summary>
        public ReadOnlyObservableCollection<IHierarchicalVm> Children => null;

        public IHierarchicalVm SelectedChild
        {
            get => selectedChild_;
            set => this.RaiseAndSetIfChanged(ref selectedChild_, value);
        }

        public ObservableCollection<GroupSelectionRow> GroupSelections { get; } = new ObservableCollection<GroupSelectionRow>();

        public ObservableCollection<RawOptionRow> RawOptions { get; } = new ObservableCollection<RawOptionRow>();

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> AddRawOption { get; }

        public ReactiveCommand<RawOptionRow, System.Reactive.Unit> DeleteRawOption { get; }

        private void OnGroupCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // For a Replace both lists are set, so the new row is watched before the old one is
            // released; for a Reset from Clear both are null.
            if (e.NewItems != null)
            {
                foreach (GroupSelectionRow row in e.NewItems)
                {
                    SubscribeGroupRow(row);
                }
            }

            if (e.OldItems != null)
            {
                foreach (GroupSelectionRow row in e.OldItems)
                {
                    UnsubscribeGroupRow(row);
                }
            }

            // Clear raises Reset with no OldItems, so every stored subscription is disposed here
            // instead of row by row.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (IDisposable sub in groupRowSubs_.Values)
                {
                    sub.Dispose();
                }

                groupRowSubs_.Clear();
            }

            // Signalled for every collection change, including moves, after the subscription
            // bookkeeping is done.
            currentChanged_.OnNext(System.Reactive.Unit.Default);
        }

        private void OnRawCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (RawOptionRow row in e.NewItems)
                {
                    SubscribeRawRow(row);
                }
            }

            if (e.OldItems != null)
            {
                foreach (RawOptionRow row in e.OldItems)
                {
                    UnsubscribeRawRow(row);
                }
            }

            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (IDisposable sub in rawRowSubs_.Values)
                {
                    sub.Dispose();
                }

                rawRowSubs_.Clear();
            }

            currentChanged_.OnNext(System.Reactive.Unit.Default);
        }

        private void SubscribeGroupRow(GroupSelectionRow row)
        {
            // WhenAnyValue emits the current value on subscription; Skip(1) drops that emission so
            // only later edits of SelectedValue signal a change.
            IDisposable sub = row.WhenAnyValue(x => x.SelectedValue)
                .Skip(1)
                .Subscribe(_ => currentChanged_.OnNext(System.Reactive.Unit.Default));
            // Indexer assignment replaces any entry already stored for this row.
            groupRowSubs_[row] = sub;
        }

        private void UnsubscribeGroupRow(GroupSelectionRow row)
        {
            // A row that was never subscribed, or was already released, is ignored.
            if (groupRowSubs_.TryGetValue(row, out IDisposable sub))
            {
                sub.Dispose();
                groupRowSubs_.Remove(row);
            }
        }

        private void SubscribeRawRow(RawOptionRow row)
        {
            // Each of the two WhenAnyValue streams emits its current value once on subscription,
            // so Skip(2) drops both initial emissions; after that each edit of Key or Value
            // signals once.
            IDisposable sub = row.WhenAnyValue(x => x.Key)
                .Select(_ => System.Reactive.Unit.Default)
                .Merge(row.WhenAnyValue(x => x.Value).Select(_ => System.Reactive.Unit.Default))
                .Skip(2)
                .Subscribe(_ => currentChanged_.OnNext(System.Reactive.Unit.Default));
            rawRowSubs_[row] = sub;
        }

        private void UnsubscribeRawRow(RawOptionRow row)
        {
            if (rawRowSubs_.TryGetValue(row, out IDisposable sub))
            {
                sub.Dispose();
                rawRowSubs_.Remove(row);
            }
        }

        // Sync the group rows to the machine's available option groups, preserving
        // any existing selection per group name.
        public void SyncAvailableOptionGroups(MachineOptionGroupsConfig groups)
        {
            // A null groups argument or a null Groups list counts as empty, which removes every
            // row. Names compare ignoring case throughout, and the ToDictionary calls throw if two
            // current rows share a name ignoring case.
            List<MachineOptionGroupConfig> available = groups?.Groups?.ToList() ?? new List<MachineOptionGroupConfig>();
            var availableNames = new HashSet<string>(
                available.Select(g => g.Name.Value),
                StringComparer.OrdinalIgnoreCase);

            // Remember existing picks before tearing the rows down.
            var previous = GroupSelections.ToDictionary(r => r.GroupName, r => r.SelectedValue, StringComparer.OrdinalIgnoreCase);

            // Walks backwards so that RemoveAt does not shift the indexes still to be visited.
            for (int i = GroupSelections.Count - 1; i >= 0; i--)
            {
                if (!availableNames.Contains(GroupSelections[i].GroupName))
                {
                    GroupSelections.RemoveAt(i);
                }
            }

            var existing = GroupSelections.ToDictionary(r => r.GroupName, StringComparer.OrdinalIgnoreCase);

            // Puts the rows in the order of available. For example, rows [B, A, X] and groups [A,
            // B, C]: X was already removed, giving [B, A]; A moves from 1 to 0, giving [A, B]; B
            // stays at 1; C is inserted at 2, giving [A, B, C].
            for (int i = 0; i < available.Count; i++)
            {
                MachineOptionGroupConfig group = available[i];

                // A matched row is moved, not recreated, so it keeps its current SelectedValue.
                if (existing.TryGetValue(group.Name.Value, out GroupSelectionRow row))
                {
                    int currentIndex = GroupSelections.IndexOf(row);
                    // Move needs both indexes inside the collection, and these checks guard that.
                    if (currentIndex != i && currentIndex >= 0 && i < GroupSelections.Count)
                    {
                        GroupSelections.Move(currentIndex, i);
                    }
                }
                else
                {
                    // When no earlier pick is found, initialValue stays null and the new row
                    // starts at the group's Default.
                    previous.TryGetValue(group.Name.Value, out string initialValue);
                    var fresh = new GroupSelectionRow(group, initialValue);
                    // Math.Min keeps the insert index inside the collection.
                    GroupSelections.Insert(Math.Min(i, GroupSelections.Count), fresh);
                }
            }
        }

        // Build the GenerateOptions snapshot from the current rows: chosen values
        // keyed by group name, then raw key=value escape hatches appended.
        public GenerateOptions BuildCurrent()
        {
            // This dictionary uses the default, case-sensitive comparer and throws if two rows
            // have exactly the same group name.
            var options = GroupSelections.ToDictionary(r => r.GroupName, r => r.SelectedValue);

            // Rows with a null, empty or whitespace key are left out, and a null Value is sent as
            // an empty string.
            IEnumerable<ConfigKvp> raw = RawOptions
                .Where(r => !string.IsNullOrWhiteSpace(r.Key))
                .Select(r => new ConfigKvp(r.Key, r.Value ?? string.Empty));

            return new GenerateOptions(options, raw);
        }
    }
}
