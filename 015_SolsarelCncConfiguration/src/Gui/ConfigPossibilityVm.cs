/*
 * Builds the possibility-space report for the configuration tree. Refresh rebuilds both row lists
 * from a config: it adds one row per declared option, listing its variants plus an off entry, and
 * then enumerates the combinations up to a fixed cap, adding one row per combination with its
 * resolve outcome. Every path through Refresh rewrites Summary and, through SetName, the tree
 * title, which carries the number of resolve failures. The model is the shared empty
 * ConfigPossibilityState, so nothing here is persisted, and Children is null, so the node is a
 * leaf in the tree.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Solsarel.Core.Gui;
using ReactiveUI;

namespace Solsarel.Cnc.Configuration.Gui
{
    /// <summary>
    /// The tree's possibility-space report. Derived entirely from the loaded
    /// config: lists the declared options and their variants, then
    /// enumerates the resolvable combinations via
    /// <see cref="DeclaredStateEnumerator"/> and reports each one's result.
    /// Oversized spaces are summarized by their size instead of enumerating.
    /// </summary>
    public class ConfigPossibilityVm
        : MachineEditableVmBase<ConfigPossibilityState>, IHierarchicalVm
    {
        private IHierarchicalVm selectedChild_;
        private string summary_;

        /// <summary>
        /// A plain auto setter that raises no change notification by itself; SetName announces each
        /// change explicitly.
        /// </summary>
        public string HierarchicalName { get; private set; } = "Possibilities";

        public ObservableCollection<OptionPossibilityRow> Options { get; } =
            new ObservableCollection<OptionPossibilityRow>();

        public ObservableCollection<StatePossibilityRow> States { get; } =
            new ObservableCollection<StatePossibilityRow>();

        /// <summary>
        /// Null rather than an empty collection: the report node has no child nodes.
        /// </summary>
        public ReadOnlyObservableCollection<IHierarchicalVm> Children => null;

        public IHierarchicalVm SelectedChild
        {
            get => selectedChild_;
            set => this.RaiseAndSetIfChanged(ref selectedChild_, value);
        }

        public string Summary
        {
            get => summary_;
            private set => this.RaiseAndSetIfChanged(ref summary_, value);
        }

        public ConfigPossibilityVm(EditingVmCommonServices services) : base(services)
        {
            Model = ConfigPossibilityState.Instance;
            // Shown until the first Refresh replaces it.
            Summary = "No options declared.";
        }

        /// <summary>
        /// Refreshes the option and state rows from the given config.
        /// </summary>
        public void Refresh(MachineMainConfig config)
        {
            // Both lists are cleared before the null check, so a null config leaves an empty
            // report rather than stale rows.
            Options.Clear();
            States.Clear();
            if (config == null)
            {
                Summary = "No configuration.";
                SetName(0);
                return;
            }
            var engine = new LoadoutSelectionEngine(config);
            foreach (var opt in engine.Options)
            {
                var variants = opt.Variants.Select(v => v.Display).ToList();
                // Off is listed for every option, so variants "A" and "B" display as "A, B, ∅
                // (off)".
                variants.Add("∅ (off)");
                Options.Add(new OptionPossibilityRow(
                    opt.DisplayName, string.Join(", ", variants)));
            }
            // Checked after the listing loop; with no options there are no option rows, and the
            // enumerator is not called.
            if (engine.Options.Count == 0)
            {
                Summary = "No options declared — the machine has a single fixed state.";
                SetName(0);
                return;
            }
            const int PossibilityStateCap = 10000;
            // The cap is passed to the enumerator; when it reports Truncated, no state rows are
            // added and only TotalCombinations is shown.
            var space = DeclaredStateEnumerator.Enumerate(config, PossibilityStateCap);
            if (space.Truncated)
            {
                // Too big to enumerate — report the size instead.
                Summary = $"{space.TotalCombinations} combinations — too many to enumerate (cap {PossibilityStateCap}).";
                // The title shows no error count here because none of the combinations were
                // resolved.
                SetName(0);
                return;
            }
            foreach (var state in space.States)
            {
                // A resolve error takes precedence over conflicts; otherwise the conflicts are
                // joined with "; ", or the status is "OK" when there are none.
                var status = state.ResolveError != null
                    ? $"resolve error: {state.ResolveError}"
                    : state.Conflicts.Count == 0
                        ? "OK"
                        : $"exclusive: {string.Join("; ", state.Conflicts)}";
                // IsClean is false only for a resolve error; a state with conflicts still gets
                // IsClean true.
                States.Add(new StatePossibilityRow(state.Label, status,
                    state.ResolveError == null));
            }
            var resolveFails = space.States.Count(s => s.ResolveError != null);
            // Excludes resolve failures, so no state is counted both as exclusive and as a resolve
            // error.
            var exclusive = space.States.Count(s => s.ResolveError == null
                                                    && s.Conflicts.Count > 0);
            // CleanCount comes from the enumerator, not from these rows. For example, 5 states
            // with CleanCount 3, 1 exclusive and 1 failure read "5 state(s) — 3 clean, 1
            // exclusive, 1 resolve error(s)".
            Summary = $"{space.States.Count} state(s) — {space.CleanCount} clean, " +
                      $"{exclusive} exclusive" +
                      (resolveFails > 0 ? $", {resolveFails} resolve error(s)" : "");
            SetName(resolveFails);
        }

        /// <summary>
        /// Only resolve failures reach the title: 2 failures give "Possibilities (2 error)", and 0
        /// gives the bare name. The event is raised on every call because the setter does not raise
        /// one.
        /// </summary>
        private void SetName(int problems)
        {
            HierarchicalName = problems == 0
                ? "Possibilities"
                : $"Possibilities ({problems} error)";
            this.RaisePropertyChanged(nameof(HierarchicalName));
        }
    }

    /// <summary>One declared option and its allowed variants (off is always
    /// listed).</summary>
    public class OptionPossibilityRow
    {
        public string Option { get; }
        public string Variants { get; }

        public OptionPossibilityRow(string option, string variants)
        {
            Option = option;
            Variants = variants;
        }
    }

    /// <summary>One resolvable combination: its label and the result of
    /// resolving it.</summary>
    public class StatePossibilityRow
    {
        public string State { get; }
        public string Status { get; }
        public bool IsClean { get; }

        public StatePossibilityRow(string state, string status, bool isClean)
        {
            State = state;
            Status = status;
            IsClean = isClean;
        }
    }
}
