/*
 * Rewrites a flashed option list in four passes. First, legacy axdis_ and ROT entries are dropped
 * and other entries kept. Next, each optional component with variants is resolved to one variant
 * token, either from an explicit entry or from which of its legacy axes stay enabled, and
 * variant-less components with a legacy default get that default when the flash omits them. Last,
 * the working set is re-emitted through LoadoutSelectionEngine. The local functions share the
 * materialized option list and the lookup dictionaries built up front, and result.Changes gets one
 * human-readable line per drop, inference or warning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solsarel.Core;

namespace Solsarel.Cnc.Configuration
{
    /// <summary>
    /// One-shot rewrite of a flashed v1 option set (legacy <c>axdis_&lt;coord&gt;</c> and <c>ROT</c> keys) into
    /// the v2 vocabulary: optional-component variant keys and per-variant member flags — the same shape
    /// <c>LoadoutSelectionEngine.BuildOptionFlash()</c> emits. The output is EXPANDED: every owned option
    /// and every owned variant member is materialized, so no default-vs-value ambiguity remains.
    /// </summary>
    public static class FlashOptionMigrator
    {
        /// <summary>
        /// Matched against the start of each trimmed key, so every axdis_ entry is dropped in step
        /// 1; IsAxisEnabled appends a coordinate to this prefix to find the entry for one axis.
        /// </summary>
        private const string AxdisPrefix = "axdis_";
        private const string RotKey = "ROT";         // legacy rotary claim

        /// <summary>
        /// A null config throws, while null rawOptions act as an empty flash. rawOptions is
        /// enumerated once into opts, which every later lookup reads; result.Options is the working
        /// set that step 4 rebuilds.
        /// </summary>
        public static FlashOptionMigrationResult Migrate(MachineMainConfig config, IEnumerable<ConfigKvp> rawOptions)
        {
            if (config == null) { throw new ArgumentNullException("config"); }
            List<ConfigKvp> opts = rawOptions != null ? rawOptions.ToList() : new List<ConfigKvp>();
            FlashOptionMigrationResult result = new FlashOptionMigrationResult();

            // Maps axis key to coordinate ignoring case; when two axes share a key the first
            // listed wins, and blank keys are skipped so MembersToCoordinates never maps them.
            Dictionary<string, string> coordByAxisKey = config.Components.OfType<MachineAxisConfig>()
                .Where(a => !string.IsNullOrWhiteSpace(a.Key.Value))
                .GroupBy(a => a.Key.Value, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First().Coordinate.Value, StringComparer.OrdinalIgnoreCase);

            // Only components with at least one variant and a non-blank key are resolved in step
            // 2.
            List<MachineOptionalComponentConfig> variantOptions = config.Components.OfType<MachineOptionalComponentConfig>()
                .Where(o => o.Variants.Count > 0 && !string.IsNullOrWhiteSpace(o.Key.Value)).ToList();
            HashSet<string> variantOptionKeys = new HashSet<string>(variantOptions.Select(o => o.Key.Value), StringComparer.OrdinalIgnoreCase);

            // Variant-less components qualify for step 2b only when they also declare a legacy
            // default to fall back on.
            List<MachineOptionalComponentConfig> singleFlagOptions = config.Components.OfType<MachineOptionalComponentConfig>()
                .Where(o => o.Variants.Count == 0 && !string.IsNullOrWhiteSpace(o.Key.Value) && !string.IsNullOrWhiteSpace(o.LegacyDefaultVariant.Value)).ToList();

            // Indexes flash-configurable components by key, first wins on duplicates; a component
            // that is not IKeyedConfig gets a null key and is left out. GetVariantFlashKeys reads
            // this map.
            Dictionary<string, IFlashConfigurableKeys> flashByKey = config.Components.OfType<IFlashConfigurableKeys>()
                .Select(c => new { c, k = (c as IKeyedConfig)?.Key?.Value })
                .Where(x => !string.IsNullOrWhiteSpace(x.k))
                .GroupBy(x => x.k, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First().c, StringComparer.OrdinalIgnoreCase);

            // 1. drop legacy v1 driver claims outright
            foreach (ConfigKvp kvp in opts)
            {
                if (kvp.Key != null && kvp.Key.TrimStart().StartsWith(AxdisPrefix, StringComparison.OrdinalIgnoreCase))
                {
                    result.Changes.Add("dropped legacy " + kvp.Key + "=" + kvp.Value);
                    continue;
                }
                if (kvp.Key.CompareLowerNoWhitespace(RotKey))
                {
                    result.Changes.Add("dropped legacy ROT=" + kvp.Value + " (rotary axis now declared via render role)");
                    continue;
                }
                // Entries for variant options are held back here because step 2 adds an explicit
                // entry itself, so it appears only once.
                if (variantOptionKeys.Contains(kvp.Key))
                {
                    continue;
                }
                result.Options.Add(kvp);
            }

            // 2. resolve each variant option into a single (option, value) token
            foreach (MachineOptionalComponentConfig opt in variantOptions)
            {
                string optKey = opt.Key.Value;
                // An explicit flash entry for the option wins outright; if several exist only the
                // first is kept, and its value is passed through as is.
                ConfigKvp explicitForOpt = opts.FirstOrDefault(o => o.Key.CompareLowerNoWhitespace(optKey));
                if (explicitForOpt != null)
                {
                    result.Options.Add(explicitForOpt);
                    continue;
                }

                // Coordinates of every axis owned by any variant of this option; members that are
                // not known axes contribute nothing.
                HashSet<string> owned = new HashSet<string>(
                    opt.Variants.SelectMany(v => MembersToCoordinates(v.Members)),
                    StringComparer.OrdinalIgnoreCase);

                // No variant owns an axis, so the axdis_ entries cannot say anything about this
                // option.
                if (owned.Count == 0)
                {
                    // nothing to derive from -- fall back on the legacy default
                    if (!string.IsNullOrWhiteSpace(opt.LegacyDefaultVariant.Value))
                    {
                        // Preference order: a variant whose flash keys already appear in the raw
                        // flash, then a variant with no flash keys at all, and only then the
                        // variant named by the legacy default. If none is found the option stays
                        // unset and nothing is logged.
                        MachineOptionalVariantConfig legacy = opt.Variants.FirstOrDefault(IsPreferredEmptyTrayVariant)
                            ?? opt.Variants.FirstOrDefault(IsEmptyVariant)
                            ?? opt.Variants.FirstOrDefault(v => v.Key.Value.CompareLowerNoWhitespace(opt.LegacyDefaultVariant.Value));
                        if (legacy != null)
                        {
                            result.Options.Add(new ConfigKvp(optKey, legacy.Key.Value));
                            result.Changes.Add(optKey + "=" + legacy.Key.Value + " (inferred from flash)");
                        }
                    }
                    continue;
                }

                // E.g. owned {X, A} with axdis_A=true leaves enabled {X}; with no axdis_ entries
                // both stay enabled.
                HashSet<string> enabled = new HashSet<string>(owned.Where(IsAxisEnabled), StringComparer.OrdinalIgnoreCase);
                if (enabled.Count == 0)
                {
                    continue; // every axis for this option was disabled -> option left off
                }

                // The variant must own exactly the enabled set, ignoring case, and the first such
                // variant wins: with enabled {X}, a variant owning {X} matches but one owning {X,
                // A} does not.
                MachineOptionalVariantConfig match = opt.Variants.FirstOrDefault(v => MembersToCoordinates(v.Members).SetEquals(enabled));
                if (match != null)
                {
                    result.Options.Add(new ConfigKvp(optKey, match.Key.Value));
                    // Coordinates are sorted so the log line does not depend on set order.
                    result.Changes.Add(optKey + "=" + match.Key.Value + " (from legacy axes " + string.Join("+", enabled.OrderBy(x => x)) + ")");
                }
                else
                {
                    // The mismatch is only logged, so no token for this option reaches step 3.
                    result.Changes.Add("WARNING: legacy axes {" + string.Join("+", enabled.OrderBy(x => x)) + "} match no '" + optKey + "' variant; option left off");
                }
            }

            // 2b. options without variants that the flash leaves unset get their legacy default
            foreach (MachineOptionalComponentConfig opt in singleFlagOptions)
            {
                string optKey = opt.Key.Value;
                // Any flash entry with this key, whatever its value, suppresses the default.
                if (!opts.Any(o => o.Key.CompareLowerNoWhitespace(optKey)))
                {
                    result.Options.Add(new ConfigKvp(optKey, opt.LegacyDefaultVariant.Value));
                    result.Changes.Add(optKey + "=" + opt.LegacyDefaultVariant.Value + " (legacy default)");
                }
            }

            // 3. re-emit through LoadoutSelectionEngine so the output is the same full,
            //    manifest-shaped set a fresh loadout produces (resolved options + one flag per
            //    OWNED variant member), not a sparse subset of the v1 options.
            LoadoutSelectionEngine engine = new LoadoutSelectionEngine(config);
            engine.LoadFromFlash(result.Options);
            List<ConfigKvp> expanded = engine.BuildOptionFlash();
            // OwnedKeys is read after loading and trimmed, matching how steps 3 and 4 trim
            // result.Options keys before testing them.
            HashSet<string> ownedKeys = new HashSet<string>(engine.OwnedKeys.Where(k => !string.IsNullOrWhiteSpace(k)).Select(k => k.Trim()), StringComparer.OrdinalIgnoreCase);

            // Trimmed, lower-cased key=value, so after sorting the before/after comparison ignores
            // case, padding and order.
            string Norm(ConfigKvp o) { return o.Key?.Trim().ToLowerInvariant() + "=" + o.Value?.Trim().ToLowerInvariant(); }
            // Only owned entries are compared, because non-owned ones are carried over unchanged
            // in step 4.
            List<string> beforeNorm = result.Options.Where(o => o.Key != null && ownedKeys.Contains(o.Key.Trim())).Select(Norm).OrderBy(x => x).ToList();
            List<string> afterNorm = expanded.Select(Norm).OrderBy(x => x).ToList();

            // 4. keep non-owned ("invisible") assignments untouched, then the owned manifest
            List<ConfigKvp> invisible = result.Options.Where(o => o.Key == null || !ownedKeys.Contains(o.Key.Trim())).ToList();
            // Non-owned entries, null keys included, keep their order and come first; the engine
            // output then replaces every owned entry.
            result.Options.Clear();
            result.Options.AddRange(invisible);
            result.Options.AddRange(expanded);

            // A flash already in full manifest form adds no summary line here.
            if (!beforeNorm.SequenceEqual(afterNorm))
            {
                result.Changes.Add(string.Format("expanded options to a full manifest ({0} explicit)", expanded.Count));
            }
            return result;

            // Null refs, blank keys and members that are not axes are skipped; the resulting
            // coordinate set ignores case.
            HashSet<string> MembersToCoordinates(IEnumerable<MachineConfigRef> members)
            {
                return new HashSet<string>(
                    members.Select(m => m?.Key?.Value)
                        .Where(k => !string.IsNullOrWhiteSpace(k) && coordByAxisKey.ContainsKey(k))
                        .Select(k => coordByAxisKey[k]),
                    StringComparer.OrdinalIgnoreCase);
            }

            bool IsAxisEnabled(string coord)
            {
                ConfigKvp axdis = opts.FirstOrDefault(o => o.Key.CompareLowerNoWhitespace(AxdisPrefix + coord));
                if (axdis == null)
                {
                    return true;
                }
                bool disabled;
                // Only a value that parses as true disables the axis, so axdis_A=TRUE disables A,
                // while false, blank or axdis_A=yes leave it enabled.
                return !(bool.TryParse(axdis.Value?.Trim(), out disabled) && disabled);
            }

            IEnumerable<FlashConfigurableKey> GetVariantFlashKeys(MachineOptionalVariantConfig v)
            {
                IEnumerable<MachineConfigRef> members = v.Members;
                // A null member list yields nothing; each member found in flashByKey contributes
                // every flash key its component reports.
                return (members ?? Enumerable.Empty<MachineConfigRef>()).Select(m => m?.Key?.Value)
                    .Where(k => !string.IsNullOrWhiteSpace(k) && flashByKey.ContainsKey(k))
                    .SelectMany(k => flashByKey[k].GetFlashConfigurableKeys());
            }

            bool IsEmptyVariant(MachineOptionalVariantConfig v)
            {
                // A variant with no members, or whose members report no flash keys, counts as
                // empty.
                return !GetVariantFlashKeys(v).Any();
            }

            bool IsPreferredEmptyTrayVariant(MachineOptionalVariantConfig v)
            {
                // True when at least one of the variant's flash keys is already a key in the raw
                // flash.
                return GetVariantFlashKeys(v).Any(fk => opts.Any(o => o.Key.CompareLowerNoWhitespace(fk.Key)));
            }
        }
    }
}
