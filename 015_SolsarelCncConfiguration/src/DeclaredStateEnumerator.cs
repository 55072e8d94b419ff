using System;
using System.Collections.Generic;
using System.Linq;

namespace Solsarel.Cnc.Configuration
{
    /// <summary>
    /// One option selection inside a declared state: option key + chosen variant.
    /// </summary>
    public sealed class DeclaredStateSelection
    {
        public string OptionKey { get; }
        /// <summary>Selected variant value; null means the option is deselected.</summary>
        public string Variant { get; }
        public DeclaredStateSelection(string optionKey, string variant)
        {
            OptionKey = optionKey;
            Variant = variant;
        }
    }

    /// <summary>
    /// ONE point in the declared-state space = one full option selection, translated by
    /// <see cref="Solsarel.Cnc.Configuration.VariantResolver"/> into a component set, then run through
    /// <see cref="Solsarel.Cnc.Configuration.GpioClaimConflictDetector"/>.
    /// </summary>
    public sealed class DeclaredState
    {
        public IReadOnlyList<DeclaredStateSelection> Selections { get; }
        /// <summary>GPIO claim conflicts of the resolved component set (empty = clean).</summary>
        public IReadOnlyList<string> Conflicts { get; }
        /// <summary>Non-null if the resolver itself rejected the combination.</summary>
        public string ResolveError { get; }
        public DeclaredState(
            IReadOnlyList<DeclaredStateSelection> selections,
            IReadOnlyList<string> conflicts,
            string resolveError)
        {
            Selections = selections;
            Conflicts = conflicts;
            ResolveError = resolveError;
        }

        public bool IsClean { get { return ResolveError == null && Conflicts.Count == 0; } }
        /// <summary>Human-readable state label of the form "key=variant, ...".</summary>
        public string Label
        {
            get
            {
                return string.Join(", ", Selections.Select(s => s.OptionKey + "=" + (s.Variant ?? "∅")));
            }
        }
    }

    /// <summary>Bounded enumeration result.</summary>
    public sealed class DeclaredStateSpace
    {
        public IReadOnlyList<DeclaredState> States { get; }
        /// <summary>True when the full Cartesian product exceeded the cap and enumeration was skipped.</summary>
        public bool Truncated { get; }
        /// <summary>Size of the un-truncated space (product of per-option domains), for reporting.</summary>
        public long TotalCombinations { get; }
        public DeclaredStateSpace(IReadOnlyList<DeclaredState> states, bool truncated, long totalCombinations)
        {
            States = states;
            Truncated = truncated;
            TotalCombinations = totalCombinations;
        }

        public int CleanCount { get { return States.Count(s => s.IsClean); } }
        public int ConflictCount { get { return States.Count(s => !s.IsClean); } }
    }

    /// <summary>
    /// Enumerates the DECLARED STATE SPACE of the option schema: the Cartesian product of
    /// { listed variants ∪ {None (deselect)} } over every loadout option.
    /// </summary>
    /// <remarks>
    /// Each state goes through <see cref="Solsarel.Cnc.Configuration.VariantResolver.Resolve"/> and the
    /// resolved components are checked for GPIO claim conflicts.
    /// </remarks>
    public static class DeclaredStateEnumerator
    {
        /// <summary>Cap on un-truncated state count (enumeration is skipped above this).</summary>
        public const int DefaultMaxCombinations = 10000;

        public static DeclaredStateSpace Enumerate(MachineMainConfig config, int maxCombinations = DefaultMaxCombinations)
        {
            var states = new List<DeclaredState>();
            // A null config yields an empty, untruncated space with zero combinations rather than
            // throwing.
            if (config == null) return new DeclaredStateSpace(states, false, 0);

            var engine = new LoadoutSelectionEngine(config);
            var options = engine.Options;
            // With no options there is nothing to enumerate; TotalCombinations is reported as 0,
            // not the empty product 1.
            if (options.Count == 0) return new DeclaredStateSpace(states, false, 0);

            // Per-option domain: listed variants + None (deselected).
            var domains = new List<List<string>>();
            long total = 1;
            foreach (var opt in options)
            {
                var d = opt.Variants.Select(v => v.Value).ToList();
                // Every option gets one extra slot for deselection, so an option with 3 variants
                // contributes a factor of 4.
                d.Add(null); // None == deselect
                domains.Add(d);
                // The product is checked only after the loop and is not guarded against long
                // overflow; for example, options with 2, 3 and 4 variants give 3 × 4 × 5 = 60
                // states.
                total *= d.Count;
            }
            // Above the cap, no state is resolved at all, so callers must check Truncated before
            // reading States.
            if (total > maxCombinations)
                return new DeclaredStateSpace(states, true, total);

            foreach (var combo in CartesianProduct(domains))
            {
                var state = new List<DeclaredStateSelection>();
                var selections = new List<ConfigKvp>();
                for (var i = 0; i < options.Count; i++)
                {
                    var opt = options[i];
                    var variant = combo[i];
                    state.Add(new DeclaredStateSelection(opt.Key, variant));
                    if (variant != null) selections.Add(new ConfigKvp(opt.Key, variant));
                    else if (opt.DefaultActive) selections.Add(new ConfigKvp(opt.Key, "off"));
                }

                string resolveError = null;
                var conflicts = new List<string>();
                // Resolver exceptions are caught per state so that one rejected combination is
                // recorded and enumeration continues.
                try
                {
                    var comps = VariantResolver.Resolve(config, selections).Components;
                    foreach (var c in GpioClaimConflictDetector.Detect(comps))
                        conflicts.Add(c.ToString());
                }
                catch (Exception ex)
                {
                    // The resolver itself rejected the combination.
                    resolveError = ex.Message;
                }
                states.Add(new DeclaredState(state, conflicts, resolveError));
            }
            return new DeclaredStateSpace(states, false, total);
        }

        /// <summary>
        /// This works like an odometer: the last index varies fastest, and the first combo uses
        /// index 0 everywhere. Each domain has at least one entry (the null), so indexing never
        /// goes out of range.
        /// </summary>
        private static IEnumerable<string[]> CartesianProduct(List<List<string>> domains)
        {
            var idx = new int[domains.Count];
            while (true)
            {
                // A fresh array is yielded each time because callers hold on to earlier combos
                // while later ones are produced.
                var combo = new string[domains.Count];
                for (var i = 0; i < domains.Count; i++) combo[i] = domains[i][idx[i]];
                yield return combo;
                var k = domains.Count - 1;
                for (; k >= 0; k--)
                {
                    idx[k]++;
                    if (idx[k] < domains[k].Count) break;
                    idx[k] = 0;
                }
                // k drops below 0 only after every index has wrapped back to 0, meaning all
                // combinations have been yielded.
                if (k < 0) break;
            }
        }
    }
}
