/*
 * Turns the optional components declared in a MachineMainConfig into selectable options and tracks
 * one selection per option key. Each option's variants come from its declaration, from components
 * and probes tagged with the same option group, and from its default variant. Selections start
 * from the defaults and can be reloaded from flash key/value pairs or changed with Select and
 * Remove. "Off" is stored as OffSentinel. Feasible tests a trial selection by resolving it with
 * VariantResolver and requiring that GpioClaimConflictDetector reports no conflicts. BuildFlash
 * turns selections back into pairs, writing "off" for options that are not selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solsarel.Core;

namespace Solsarel.Cnc.Configuration
{
    public sealed class OptionVariant
    {
        public string Value { get; }
        public string Display { get; }

        public OptionVariant(string value, string display)
        {
            Value = value;
            Display = display;
        }

        public override string ToString() => Display;
    }

    public sealed class LoadoutOption
    {
        public string Key { get; }
        public string DisplayName { get; }
        public IReadOnlyList<OptionVariant> Variants { get; }
        public bool DefaultActive { get; }
        public string DefaultVariant { get; }

        public LoadoutOption(string key, string displayName, IReadOnlyList<OptionVariant> variants,
            bool defaultActive, string defaultVariant)
        {
            Key = key;
            DisplayName = displayName;
            Variants = variants;
            DefaultActive = defaultActive;
            DefaultVariant = defaultVariant;
        }
    }

    public sealed class LoadoutSelectionEngine
    {
        /// <summary>
        /// The stored off marker is kept apart from any variant text; BuildFlash writes it out as
        /// the literal "off".
        /// </summary>
        public const string OffSentinel = "\0off";

        private readonly MachineMainConfig config_;
        public IReadOnlyList<LoadoutOption> Options => options_;
        private readonly List<LoadoutOption> options_ = new List<LoadoutOption>();
        private readonly Dictionary<string, string> selections_ =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public LoadoutSelectionEngine(MachineMainConfig config)
        {
            config_ = config ?? throw new ArgumentNullException(nameof(config));
            BuildOptions();
            // Every option starts at its default variant if it declares one, otherwise off.
            foreach (var option in options_)
                selections_[option.Key] = option.DefaultActive ? option.DefaultVariant : OffSentinel;
        }

        public void LoadFromFlash(IEnumerable<ConfigKvp> flash)
        {
            // A null flash is treated as empty, which resets every option to its default.
            var flashList = flash?.ToList() ?? new List<ConfigKvp>();
            foreach (var option in options_)
            {
                // An option missing from flash falls back to its default. A blank value, or "off",
                // "none", "false" or "0", deselects it. Any other value is stored trimmed, even if
                // it is not one of the option's Variants.
                var kvp = flashList.FirstOrDefault(k => k.Key.CompareLowerNoWhitespace(option.Key));
                if (kvp == null)
                    selections_[option.Key] = option.DefaultActive ? option.DefaultVariant : OffSentinel;
                else
                    selections_[option.Key] = IsDeselect(kvp.Value) ? OffSentinel : kvp.Value?.Trim();
            }
        }

        public IEnumerable<string> OwnedKeys => options_.Select(o => o.Key);
        /// <summary>
        /// Returns false for an unknown key, a null selection, or off.
        /// </summary>
        public bool IsInstalled(string key) => selections_.TryGetValue(key, out var c) && c != null && c != OffSentinel;
        /// <summary>
        /// Returns null both for off and for a key with no selection.
        /// </summary>
        public string Selected(string key) => selections_.TryGetValue(key, out var c) && c != OffSentinel ? c : null;
        /// <summary>
        /// A null variant is ignored. The key is not checked against options_, and BuildFlash only
        /// emits known options.
        /// </summary>
        public void Select(string key, string variant) { if (variant != null) selections_[key] = variant; }
        public void Remove(string key) => selections_[key] = OffSentinel;

        public bool Feasible(string key, string variant)
        {
            // The trial works on a copy, so the check never changes the real selections. Any
            // exception while resolving counts as not feasible.
            var trial = new Dictionary<string, string>(selections_, StringComparer.OrdinalIgnoreCase);
            trial[key] = variant;
            try
            {
                var resolved = VariantResolver.Resolve(config_, BuildFlash(trial));
                return GpioClaimConflictDetector.Detect(resolved.Components).Count == 0;
            }
            catch { return false; }
        }

        public IReadOnlyList<OptionVariant> FeasibleVariants(string key)
        {
            var option = options_.FirstOrDefault(o => o.Key.Equals(key, StringComparison.OrdinalIgnoreCase));
            if (option == null) return Array.Empty<OptionVariant>();
            // Each variant costs one full resolve and conflict check.
            return option.Variants.Where(v => Feasible(key, v.Value)).ToList();
        }

        public string SelectedDisplay(string key)
        {
            var chosen = Selected(key);
            if (chosen == null) return null;
            var option = options_.FirstOrDefault(o => o.Key.Equals(key, StringComparison.OrdinalIgnoreCase));
            // Falls back to the raw stored value when it matches no known variant.
            return option?.Variants.FirstOrDefault(v => v.Value.Equals(chosen, StringComparison.OrdinalIgnoreCase))?.Display ?? chosen;
        }

        public MachineMainConfig ResolveCurrent() => VariantResolver.Resolve(config_, BuildFlash(selections_));

        public List<ConfigKvp> BuildOptionFlash() => BuildFlash(selections_);

        private List<ConfigKvp> BuildFlash(Dictionary<string, string> selections)
        {
            var list = new List<ConfigKvp>();
            foreach (var option in options_)
            {
                // A key absent from the selections leaves value null, so that option is written as
                // "off".
                selections.TryGetValue(option.Key, out var value);
                if (value != null && value != OffSentinel)
                    list.Add(new ConfigKvp(option.Key, value));
                else
                    list.Add(new ConfigKvp(option.Key, "off"));
            }
            return list;
        }

        private void BuildOptions()
        {
            // Declarations with a blank key are skipped. When keys repeat, ignoring case, only the
            // first declaration is used.
            var declared = config_.Components.OfType<MachineOptionalComponentConfig>()
                .Where(o => !string.IsNullOrWhiteSpace(o.Key.Value))
                .GroupBy(o => o.Key.Value, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

            // Probes inside each MachineProbeConfig are tagged one by one. Only sources with both
            // a group and a value count.
            var taggedSources = config_.Components.OfType<IVariantTaggable>()
                .Concat(config_.Components.OfType<MachineProbeConfig>().SelectMany(p => p.Probes))
                .Where(t => !string.IsNullOrWhiteSpace(t.OptionGroup) && !string.IsNullOrWhiteSpace(t.OptionValue))
                .ToList();

            foreach (var opt in declared.Values)
            {
                var variantOptions = new List<OptionVariant>();
                foreach (var v in opt.Variants)
                {
                    if (!string.IsNullOrWhiteSpace(v.Key.Value))
                        variantOptions.Add(new OptionVariant(v.Key.Value,
                            string.IsNullOrWhiteSpace(v.DisplayName.Value) ? v.Key.Value : v.DisplayName.Value));
                }

                IEnumerable<string> taggedValues = taggedSources.Where(t => t.OptionGroup.Equals(opt.Key.Value, StringComparison.OrdinalIgnoreCase)).Select(t => t.OptionValue);
                if (!string.IsNullOrWhiteSpace(opt.DefaultVariant.Value))
                    taggedValues = taggedValues.Concat(new[] { opt.DefaultVariant.Value });

                // Example: declared variant "a" shown as "A", tagged values "A" and "b", and
                // default "c" give a, b and c. Tagged "A" matches "a" ignoring case, so it is not
                // added twice.
                foreach (var tv in taggedValues.Distinct(StringComparer.OrdinalIgnoreCase))
                {
                    if (!variantOptions.Any(x => x.Value.Equals(tv, StringComparison.OrdinalIgnoreCase)))
                        variantOptions.Add(new OptionVariant(tv, tv));
                }
                // An option with no variants at all still gets a single "on" variant so that it
                // can be selected.
                if (variantOptions.Count == 0)
                    variantOptions.Add(new OptionVariant("on", "on"));

                // DefaultActive is true only when a non-blank default variant is declared.
                options_.Add(new LoadoutOption(
                    opt.Key.Value,
                    string.IsNullOrWhiteSpace(opt.DisplayName.Value) ? opt.Key.Value : opt.DisplayName.Value,
                    variantOptions,
                    !string.IsNullOrWhiteSpace(opt.DefaultVariant.Value),
                    opt.DefaultVariant.Value));
            }
        }

        private static bool IsDeselect(string value)
        {
            // Null, empty and whitespace values count as deselection.
            if (string.IsNullOrWhiteSpace(value)) return true;
            var v = value.Trim().ToLowerInvariant();
            return v == "off" || v == "none" || v == "false" || v == "0";
        }
    }
}
