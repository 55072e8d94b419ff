/*
 * Turns a config that contains overlays into a resolved MachineMainConfig. It first works out each
 * active selection, either from optional-component overlays (carriage mode) or from option groups,
 * taking flash options before declared defaults. It then drops components that are gated off or
 * tagged for an inactive value, and groups the survivors by overlay identity, composing an active
 * tagged variant onto its untagged baseline. After that it filters nested probes, aux inputs and
 * aux outputs by their tags and folds the axes into one MachineAxesConfig. It throws when an
 * identity has more than one active variant or baseline, when a flash value is not a declared
 * choice, or when a pair cannot be composed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solsarel.Core;

namespace Solsarel.Cnc.Configuration
{
    /// <summary>
    /// Applies option-group / variant overlays onto a base MachineConfig.
    /// </summary>
    /// <remarks>
    /// <para>Variant overlays come in two granularities:</para>
    /// <list type="bullet">
    /// <item><see cref="MachineOptionalComponentConfig"/> — gates a whole
    ///  component (or a block of components) behind a key and a selected
    ///  variant. Keyed components survive only when they are members of the
    ///  base components, of an active overlay, or of that overlay's active
    ///  variant.</item>
    /// <item><see cref="MachineOptionGroupsConfig"/> — sub-variants of a single
    ///  parameter (e.g. probe count "2" / "4" / "6"). Tagged components and
    ///  nested probes / aux inputs / aux outputs are kept only when their
    ///  Option-Group resolves to their Option-Value.</item>
    /// </list>
    /// </remarks>
    public static class VariantResolver
    {
        /// <summary>
        /// Only overlayed must be non-null; flashOpts may be null, in which case every selection
        /// comes from declared defaults. Components that need no change are placed in the result as
        /// the same instances.
        /// </summary>
        public static MachineMainConfig Resolve(MachineMainConfig overlayed, IEnumerable<ConfigKvp> flashOpts)
        {
            if (overlayed == null) throw new ArgumentNullException(nameof(overlayed));

            Dictionary<string, string> activeSelections;
            var baseComp = overlayed.Components.OfType<MachineBaseComponentsConfig>().FirstOrDefault();
            var optionalComps = overlayed.Components.OfType<MachineOptionalComponentConfig>().ToList();
            // The presence of any base or optional component selects carriage mode, and in that
            // mode any MachineOptionGroupsConfig is not consulted.
            bool isCarriageComposed = baseComp != null || optionalComps.Count > 0;

            // Stays null outside carriage mode; it is read only when isCarriageComposed is true.
            HashSet<string> carriageActiveKeys = null;
            List<OverlayIdentityGroup> identityGroups;
            List<IMachineComponentConfig> resolved;
            if (isCarriageComposed)
            {
                // Build map of overlay-key -> optional entry for quick lookup.
                var overlayByKey = new Dictionary<string, MachineOptionalComponentConfig>(StringComparer.OrdinalIgnoreCase);
                foreach (var oc in optionalComps)
                {
                    // Empty keys are skipped, and for keys that differ only in case, the first
                    // optional component wins the lookup.
                    if (!string.IsNullOrEmpty(oc.Key.Value) && !overlayByKey.ContainsKey(oc.Key.Value))
                        overlayByKey[oc.Key.Value] = oc;
                }

                // Resolve each overlay's active variant via flashOpts.
                activeSelections = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                var activeOverlayKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var oc in optionalComps)
                {
                    var overlayKey = oc.Key.Value;
                    if (string.IsNullOrEmpty(overlayKey)) continue;
                    // A null result means the overlay is deactivated, so neither its members nor
                    // any of its variants' members become active.
                    var selected = ResolveDirectOptionalVariant(oc, flashOpts);
                    if (selected != null)
                    {
                        activeSelections[overlayKey] = selected;
                        activeOverlayKeys.Add(overlayKey);
                    }
                }

                // Gate the baseline: keyed components only survive when their
                // Keys are base members, direct members of an active overlay
                // or members of that overlay's active variant.
                carriageActiveKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                if (baseComp != null)
                {
                    // Base members are active no matter which overlays are selected.
                    foreach (var key in MemberKeys(baseComp.Members))
                    {
                        carriageActiveKeys.Add(key);
                    }
                }
                foreach (var overlayKey in activeOverlayKeys)
                {
                    if (!overlayByKey.TryGetValue(overlayKey, out var owner))
                    {
                        continue;
                    }
                    foreach (var key in MemberKeys(owner.Members))
                    {
                        carriageActiveKeys.Add(key);
                    }

                    // Variant keys are compared case-insensitively. If the selected value names no
                    // declared variant, only the overlay's direct members are added.
                    if (owner.Variants.Count > 0 && activeSelections.TryGetValue(overlayKey, out var variantVal))
                    {
                        var active = owner.Variants.FirstOrDefault(v =>
                            !string.IsNullOrEmpty(v.Key.Value) &&
                            v.Key.Value.Equals(variantVal, StringComparison.OrdinalIgnoreCase));
                        if (active != null)
                        {
                            foreach (var key in MemberKeys(active.Members))
                            {
                                carriageActiveKeys.Add(key);
                            }
                        }
                    }
                }
            }
            else
            {
                // Option-group mode uses only the first MachineOptionGroupsConfig found.
                var optionGroups = overlayed.Components.OfType<MachineOptionGroupsConfig>().FirstOrDefault();
                activeSelections = ResolveActiveSelections(optionGroups, flashOpts);
            }

            // Collect classified candidates grouped by overlay identity.
            identityGroups = new List<OverlayIdentityGroup>();
            foreach (var comp in overlayed.Components)
            {
                if (isCarriageComposed && IsGateableFlatConfig(comp))
                {
                    if (comp is IKeyedConfig kc)
                    {
                        // A missing key becomes empty, and MemberKeys never yields an empty key,
                        // so in carriage mode a keyed component without a key is always dropped.
                        var compKey = kc.Key.Value ?? string.Empty;
                        if (!carriageActiveKeys.Contains(compKey))
                            continue;
                    }
                }
                // In carriage mode activeSelections maps overlay keys to variant values, so a
                // component's OptionGroup is matched against overlay keys there.
                var membership = ClassifyComponent(comp, activeSelections);
                if (membership == VariantMembership.InactiveTagged) continue;

                var identityKey = GetOverlayIdentityKey(comp).ToList();
                // A linear search that compares identity lists element by element; groups keep the
                // order in which their identities first appear.
                var group = identityGroups.FirstOrDefault(s => s.Key.SequenceEqual(identityKey));
                if (group == null)
                {
                    group = new OverlayIdentityGroup { Key = identityKey };
                    identityGroups.Add(group);
                }

                if (membership == VariantMembership.ActiveTagged)
                {
                    group.ActiveTagged.Add(comp);
                }
                else
                {
                    group.Untagged.Add(comp);
                }
            }

            resolved = new List<IMachineComponentConfig>();
            foreach (var group in identityGroups)
            {
                // Each identity may have at most one active tagged component and at most one
                // untagged baseline.
                if (group.ActiveTagged.Count > 1)
                {
                    throw new InvalidOperationException(
                        "Multiple active variants resolved for overlay identity " +
                        DescribeOverlayIdentity(group.Key) +
                        ": " +
                        string.Join(", ", group.ActiveTagged.Select(DescribeTagged)));
                }
                if (group.Untagged.Count > 1)
                {
                    throw new InvalidOperationException(
                        "Multiple untagged baselines for overlay identity " +
                        DescribeOverlayIdentity(group.Key) +
                        " - identity should be unique.");
                }

                // Inactive tagged components were skipped earlier, so every group holds at least
                // one component and falls into one of these three branches.
                if (group.ActiveTagged.Count == 1 && group.Untagged.Count == 1)
                {
                    resolved.Add(ComposeVariantOntoBaseline(group.ActiveTagged[0], group.Untagged[0]));
                }
                else if (group.ActiveTagged.Count == 1)
                {
                    resolved.Add(group.ActiveTagged[0]);
                }
                else if (group.Untagged.Count == 1)
                {
                    resolved.Add(group.Untagged[0]);
                }
            }

            // Nested filtering runs after composition, so it sees the composed component rather
            // than the separate baseline and variant.
            for (int i = 0; i < resolved.Count; i++)
            {
                if (resolved[i] is MachineProbeConfig probes && probes.Probes.Count > 0)
                {
                    // Untagged probes pass through unchanged; kept tagged probes are replaced by
                    // their AsResolvedActiveProbe form.
                    var filteredProbes = probes.Probes
                        .Where(p => IsNestedVariantActive(p, activeSelections))
                        .Select(p => string.IsNullOrEmpty(p.OptionGroup) ? p : p.AsResolvedActiveProbe())
                        .ToList();

                    // The config is rebuilt only when a probe was dropped or any probe was tagged;
                    // otherwise the original instance stays in place.
                    if (filteredProbes.Count != probes.Probes.Count ||
                        probes.Probes.Any(p => !string.IsNullOrEmpty(p.OptionGroup)))
                    {
                        resolved[i] = new MachineProbeConfig(probes.MasterProbeInput, filteredProbes);
                    }
                }

                if (resolved[i] is MachineAuxInputsConfig auxInputs && auxInputs.Inputs.Count > 0)
                {
                    var filtered = auxInputs.Inputs
                        .Where(input => IsNestedVariantActive(input, activeSelections))
                        .Select(input => string.IsNullOrEmpty(input.OptionGroup) ? input : input.AsResolvedActiveInput())
                        .ToList();

                    if (filtered.Count != auxInputs.Inputs.Count ||
                        auxInputs.Inputs.Any(input => !string.IsNullOrEmpty(input.OptionGroup)))
                    {
                        resolved[i] = new MachineAuxInputsConfig(filtered);
                    }
                }

                if (resolved[i] is MachineAuxOutputsConfig auxOutputs && auxOutputs.Outputs.Count > 0)
                {
                    var filtered = auxOutputs.Outputs
                        .Where(output => IsNestedVariantActive(output, activeSelections))
                        .Select(output => string.IsNullOrEmpty(output.OptionGroup) ? output : output.AsResolvedActiveOutput())
                        .ToList();

                    if (filtered.Count != auxOutputs.Outputs.Count ||
                        auxOutputs.Outputs.Any(output => !string.IsNullOrEmpty(output.OptionGroup)))
                    {
                        // The rebuilt outputs config keeps the component's own OptionGroup and
                        // OptionValue.
                        resolved[i] = new MachineAuxOutputsConfig(filtered, auxOutputs.OptionGroup, auxOutputs.OptionValue);
                    }
                }
            }

            // Collapse every surviving axis into one machine-wide
            // MachineAxesConfig at the first axis position.
            var resolvedAxes = resolved.OfType<MachineAxisConfig>().ToList();
            // The merge happens only when at least one single MachineAxisConfig survived;
            // MachineAxesConfig entries on their own are left as they are.
            if (resolvedAxes.Count > 0)
            {
                // Axes from existing MachineAxesConfig entries come first and single axes follow;
                // the combined list passes through GetEmittedAxes before it is wrapped again.
                var merged = new MachineAxesConfig(
                    new MachineAxesConfig(
                        resolved.OfType<MachineAxesConfig>().SelectMany(a => a.Axes).Concat(resolvedAxes))
                    .GetEmittedAxes());
                int firstAxisIdx = resolved.FindIndex(c => c is MachineAxisConfig || c is MachineAxesConfig);
                resolved.RemoveAll(c => c is MachineAxisConfig || c is MachineAxesConfig);
                // The index is clamped because removal shortens the list. For example, [A, Axis1,
                // B, Axes2] gives index 1; after removal the list is [A, B], and the merged axes
                // go in at 1, giving [A, merged, B].
                resolved.Insert(firstAxisIdx < 0 ? resolved.Count : Math.Min(firstAxisIdx, resolved.Count), merged);
            }

            // Only these four header values and the resolved component list are carried into the
            // new config.
            return new MachineMainConfig(
                overlayed.MachineName.Value,
                overlayed.Description.Value,
                overlayed.BaseConfigPath.Value,
                overlayed.DebugLevel.Value,
                resolved);
        }

        /// <summary>Untagged items are always active; tagged items are active
        /// only when their Option-Group resolves to their Option-Value.</summary>
        private static bool IsNestedVariantActive(IOptionTaggable tagged, Dictionary<string, string> activeSelections)
        {
            if (string.IsNullOrEmpty(tagged.OptionGroup))
                return true;
            // A tagged item whose group has no active selection is dropped.
            if (activeSelections.TryGetValue(tagged.OptionGroup, out var activeOptionValue))
                return string.Equals(activeOptionValue, tagged.OptionValue, StringComparison.OrdinalIgnoreCase);
            return false;
        }

        /// <summary>
        /// Builds the group-to-value map for option-group mode. A non-empty flash value must match
        /// a declared choice, and the stored value takes the choice's declared spelling. For
        /// example, default "2" with flash "4" and a declared choice "4" stores "4". An empty flash
        /// value falls back to the default, which is not checked against the choices. A group that
        /// resolves to empty gets no entry.
        /// </summary>
        private static Dictionary<string, string> ResolveActiveSelections(MachineOptionGroupsConfig optionGroups, IEnumerable<ConfigKvp> flashOpts)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (optionGroups == null) return result;

            foreach (var group in optionGroups.Groups)
            {
                var groupName = group.Name.Value;
                if (string.IsNullOrEmpty(groupName)) continue;

                var defaultValue = group.Default.Value;
                var flashEntry = flashOpts?.FirstOrDefault(kvp => kvp.Key.CompareLowerNoWhitespace(groupName));
                if (flashEntry != null && !string.IsNullOrEmpty(flashEntry.Value))
                {
                    var selectedChoice = group.Choices.FirstOrDefault(c =>
                        c.Value.Value.CompareLowerNoWhitespace(flashEntry.Value));
                    if (selectedChoice == null)
                    {
                        throw new InvalidOperationException(
                            $"Flash value '{flashEntry.Value}' for option group '{groupName}' is not a declared choice.");
                    }

                    defaultValue = selectedChoice.Value.Value;
                }

                if (!string.IsNullOrEmpty(defaultValue))
                    result[groupName] = defaultValue;
            }

            return result;
        }

        private static string ResolveDirectOptionalVariant(MachineOptionalComponentConfig oc, IEnumerable<ConfigKvp> flashOpts)
        {
            var overlayKey = oc.Key.Value;
            var flashEntry = flashOpts?.FirstOrDefault(kvp => kvp.Key.CompareLowerNoWhitespace(overlayKey));
            // An entry that is present decides the result even when its value is empty: the empty
            // value counts as a deselect and yields null. A present value is only trimmed and is
            // not checked against the overlay's variants.
            if (flashEntry != null)
            {
                // A present flash entry that is an explicit "deactivate"
                // resolves to no variant.
                var flash = flashEntry.Value?.Trim();
                return IsDeselect(flash) ? null : flash;
            }

            // Without a flash entry the overlay's declared default decides;
            // an empty default means deactivated.
            var def = oc.DefaultVariant.Value;
            return string.IsNullOrWhiteSpace(def) ? null : def.Trim();
        }

        /// <summary>The "deactivated" spellings: empty, or
        /// "off"/"none"/"false"/"0".</summary>
        private static bool IsDeselect(string value)
        {
            // For example, "  Off " trims and lowercases to "off" and counts as deactivated.
            if (string.IsNullOrWhiteSpace(value)) return true;
            var v = value.Trim().ToLowerInvariant();
            return v == "off" || v == "none" || v == "false" || v == "0";
        }

        private static IEnumerable<string> MemberKeys(IEnumerable<MachineConfigRef> refs)
        {
            // Null lists, null references, null keys and empty keys all yield nothing.
            if (refs == null) yield break;
            foreach (var r in refs)
            {
                var k = r?.Key?.Value;
                if (!string.IsNullOrEmpty(k)) yield return k;
            }
        }

        /// <summary>
        /// True for non-optional keyed components. Optional components are
        /// excluded — they are the gates themselves, not gate-dependent
        /// content.
        /// </summary>
        private static bool IsGateableFlatConfig(IMachineComponentConfig comp)
        {
            // Checked first, so optional components are never gated.
            if (comp is MachineOptionalComponentConfig) return false;
            return comp is IKeyedConfig;
        }

        private enum VariantMembership
        {
            Untagged,
            ActiveTagged,
            InactiveTagged
        }

        private class OverlayIdentityGroup
        {
            /// <summary>
            /// Compared with SequenceEqual, so two groups match when their identity elements are
            /// equal pairwise and in the same order.
            /// </summary>
            public List<object> Key { get; set; }
            public List<IMachineComponentConfig> ActiveTagged { get; } = new List<IMachineComponentConfig>();
            public List<IMachineComponentConfig> Untagged { get; } = new List<IMachineComponentConfig>();
        }

        private static VariantMembership ClassifyComponent(
            IMachineComponentConfig comp,
            Dictionary<string, string> activeSelections)
        {
            // A component that is not taggable, or has no OptionGroup, is an untagged baseline.
            if (!(comp is IVariantTaggable tagged) || string.IsNullOrEmpty(tagged.OptionGroup))
                return VariantMembership.Untagged;

            if (activeSelections.TryGetValue(tagged.OptionGroup, out var active) &&
                string.Equals(active, tagged.OptionValue, StringComparison.OrdinalIgnoreCase))
                return VariantMembership.ActiveTagged;

            return VariantMembership.InactiveTagged;
        }

        private static IEnumerable<object> GetOverlayIdentityKey(IMachineComponentConfig comp)
        {
            // Variant-taggable components are identified by type alone;
            // others use their own overlay identity when they declare one,
            // else their type.
            if (comp is IVariantTaggable)
                return new object[] { comp.GetType() };
            if (comp is IComponentOverlayIdentity overlay)
                return overlay.GetOverlayIdentity();
            return new object[] { comp.GetType() };
        }

        /// <summary>
        /// Aux outputs compose as baseline outputs followed by variant outputs, and the result
        /// keeps the variant's tag. Other pairs delegate to the active component's OverlayOnBase,
        /// and any other pairing throws.
        /// </summary>
        private static IMachineComponentConfig ComposeVariantOntoBaseline(
            IMachineComponentConfig active,
            IMachineComponentConfig baseline)
        {
            // MachineAuxOutputsConfig keeps its specialized rule: baseline
            // outputs followed by the variant's outputs. Other components
            // go through IOverlayableConfig.
            if (active is MachineAuxOutputsConfig activeAuxOutputs &&
                baseline is MachineAuxOutputsConfig baseAuxOutputs)
            {
                return new MachineAuxOutputsConfig(
                    baseAuxOutputs.Outputs.Concat(activeAuxOutputs.Outputs),
                    activeAuxOutputs.OptionGroup,
                    activeAuxOutputs.OptionValue);
            }

            if (active is IOverlayableConfig activeOverlay &&
                baseline is IOverlayableConfig)
            {
                return activeOverlay.OverlayOnBase(baseline) as IMachineComponentConfig;
            }

            throw new InvalidOperationException(
                $"Cannot compose variant {active.GetType().Name} onto its untagged baseline: " +
                "neither component-specific composition rule nor IOverlayableConfig applies.");
        }

        private static string DescribeOverlayIdentity(IList<object> key)
        {
            // For example, a key holding a Type and a null element reads "[<full type name>,
            // null]".
            return "[" + string.Join(", ", key.Select(k => k?.ToString() ?? "null")) + "]";
        }

        private static string DescribeTagged(IMachineComponentConfig comp)
        {
            // Tagged components print as type name followed by "(group=value)"; untagged ones
            // print their type name only.
            if (!(comp is IVariantTaggable tagged))
            {
                return comp.GetType().Name;
            }

            return comp.GetType().Name + "(" + tagged.OptionGroup + "=" + tagged.OptionValue + ")";
        }
    }
}
