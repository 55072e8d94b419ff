/*
 * Checks a merged machine configuration and gathers every problem it finds into a list of issues
 * instead of stopping at the first one. Validate first checks the authored graph itself: option
 * group declarations, option tags, how flat configs are grouped into base and optional components,
 * and every combination of declared option states. It then resolves the one build selected by the
 * options and checks that active build for GPIO conflicts, probe settings, EtherCAT domains,
 * device outputs and abort cause latches. The helpers share only the issues list they append to,
 * so their order affects only the order of the issues.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solsarel.Cnc.Configuration
{
    /// <summary>
    /// Author-time cross-reference + variant-resolution validation over a merged machine graph.
    /// Returns issues rather than throwing, so the config editor can present the full list.
    /// </summary>
    public static class ConfigValidator
    {
        /// <summary>
        /// Returns an empty list for a null config. The author-time checks run before the
        /// active-build check. A null templates registry only turns off the probe template checks,
        /// and every other check still runs.
        /// </summary>
        public static IReadOnlyList<ValidationIssue> Validate(MachineMainConfig config, GenerateOptions opts, ISystemNcTemplateRegistry templates = null)
        {
            var issues = new List<ValidationIssue>();
            if (config == null) return issues;

            // Only the first option groups section is used. Both the group declaration check and
            // the tag check receive this same instance, so any later section is ignored by both.
            var optionGroups = config.Components.OfType<MachineOptionGroupsConfig>().FirstOrDefault();
            ValidateGroupDeclarations(optionGroups, issues);
            ValidateComponentTags(config, optionGroups, issues);
            ValidateBuckets(config, issues);
            ValidateAllDeclaredStates(config, issues);
            ValidateActiveBuildSpecification(config, opts, templates, issues);
            return issues;
        }

        static void ValidateAllDeclaredStates(MachineMainConfig config, List<ValidationIssue> issues)
        {
            // The typed-configs author-time checker: walk the cross product of every declared
            // group, and resolve each combination, surfacing EVERY variant-authoring issue up front
            // rather than one "last failure" the moment an instance is created. The input states
            // are the human-reviewable artifact; resolution of each is the check.
            var space = DeclaredStateEnumerator.Enumerate(config, 10000);
            // Past the 10000-combination cap no state is resolved at all. The method returns after
            // this one warning, so an oversized space produces no per-state errors, even for
            // states that would fail.
            if (space.Truncated)
            {
                issues.Add(new ValidationIssue(
                    ValidationSeverity.Warning,
                    $"Declared state space is {space.TotalCombinations} combinations - exceeds the {10000} checked exhaustively at author time. The remainder is unverified.",
                    "Declared States"));
                return;
            }

            // The key includes both the state label and the error text, compared ordinally. The
            // same error on two differently labelled states is reported twice. A state with the
            // same label and error seen again is reported once.
            var seen = new HashSet<string>(StringComparer.Ordinal);
            foreach (var state in space.States)
            {
                // States that resolved cleanly carry a null ResolveError and produce no issue.
                if (state.ResolveError == null) continue;
                var key = state.Label + "|EX|" + state.ResolveError;
                if (!seen.Add(key)) continue;
                issues.Add(new ValidationIssue(
                    ValidationSeverity.Error,
                    $"Declared state [{state.Label}] fails to resolve: {state.ResolveError}",
                    "Declared States"));
            }
        }

        /// <summary>
        /// Checks how flat component configs are grouped into BaseComponents and optional
        /// components, matching Keys without regard to case. An empty BaseConfigPath marks this
        /// config as a base. That turns on the required-section error and the completeness warning.
        /// A derived config only gets the key uniqueness and member reference checks.
        /// </summary>
        static void ValidateBuckets(MachineMainConfig config, List<ValidationIssue> issues)
        {
            var baseSection = config.Components.OfType<MachineBaseComponentsConfig>().FirstOrDefault();
            var optionals = config.Components.OfType<MachineOptionalComponentConfig>().ToList();

            // A base config is the always-on provider, so it must declare the section even when
            // its own BaseConfigPath is empty (meaning it IS the resolved base for any instance).
            if (string.IsNullOrEmpty(config.BaseConfigPath.Value) && baseSection == null)
                issues.Add(new ValidationIssue(ValidationSeverity.Error,
                    "A base configuration must declare a BaseComponents section - it defines the always-on flat configs. Add a BaseComponents component.",
                    "MachineBaseComponentsConfig"));

            // With neither section there is nothing to cross-reference. A base config missing both
            // sections therefore gets only the error above, with no key or completeness checks.
            if (baseSection == null && optionals.Count == 0) return;

            // Optional components and flat configs are gathered together because they share one
            // Key namespace for the uniqueness check.
            var keyedAll = config.Components.OfType<IKeyedConfig>().ToList();

            // 1. Cross-section key uniqueness: a Key resolves unambiguously to exactly one member.
            var seenKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var kc in keyedAll)
            {
                // Blank keys are skipped here, and the optional-component loop reports them
                // instead. Each repeat after the first adds one error, so three configs keyed
                // 'Spindle', 'spindle' and 'SPINDLE' give two errors.
                if (!string.IsNullOrWhiteSpace(kc.Key.Value) && !seenKeys.Add(kc.Key.Value))
                    issues.Add(new ValidationIssue(ValidationSeverity.Error,
                        $"Config Key '{kc.Key.Value}' is declared more than once - Keys must be unique across optional components and flat configs.",
                        $"{kc.GetType().Name}({kc.Key.Value})"));
            }

            // Only keyed configs that are not optional components are valid member targets. A
            // member that names another optional component's Key is therefore reported as
            // unresolved.
            var flatKeys = new HashSet<string>(
                keyedAll.Where(k => !(k is MachineOptionalComponentConfig))
                        .Where(k => !string.IsNullOrWhiteSpace(k.Key.Value))
                        .Select(k => k.Key.Value), StringComparer.OrdinalIgnoreCase);

            // 2. Base Components members must each resolve to a flat-config Key.
            if (baseSection != null)
                ValidateMemberRefs(baseSection.Members, flatKeys, "flat config", "Base Components", issues);

            // 3. Each optional component's always-on Members must each resolve to a flat-config Key.
            foreach (var opt in optionals)
            {
                // The null-coalesce keeps the source label well formed when the optional
                // component's Key value is null.
                var src = $"MachineOptionalComponentConfig({opt.Key.Value ?? string.Empty})";
                if (string.IsNullOrWhiteSpace(opt.Key.Value))
                    issues.Add(new ValidationIssue(ValidationSeverity.Error,
                        "Optional component has an empty Key - required as its identity and link target.", src));
                // An empty Key on the optional component does not stop its members and variants
                // from being checked against the same flat key set.
                ValidateMemberRefs(opt.Members, flatKeys, "flat config", src, issues);

                foreach (var variant in opt.Variants)
                    ValidateMemberRefs(variant.Members, flatKeys, "flat config", $"{src}.variant({variant.Key.Value ?? string.Empty})", issues);
            }

            // 4. Completeness (for a base config): every flat component config must be claimed by
            //    either BaseComponents or some optional component's parts, else it never generates.
            if (string.IsNullOrEmpty(config.BaseConfigPath.Value))
            {
                // Claims from base members, optional members and variant members all count
                // equally, so a flat config listed in only one variant still counts as claimed.
                // Null members and blank keys are skipped here because ValidateMemberRefs has
                // already reported them.
                var claimed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                if (baseSection != null)
                    foreach (var m in baseSection.Members)
                        if (!string.IsNullOrWhiteSpace(m?.Key?.Value)) claimed.Add(m.Key.Value);
                foreach (var o in optionals)
                {
                    foreach (var m in o.Members)
                        if (!string.IsNullOrWhiteSpace(m?.Key?.Value)) claimed.Add(m.Key.Value);
                    foreach (var v in o.Variants)
                        foreach (var m in v.Members)
                            if (!string.IsNullOrWhiteSpace(m?.Key?.Value)) claimed.Add(m.Key.Value);
                }

                foreach (var kc in keyedAll)
                {
                    // Optional components are never members of anything, so they are left out of
                    // the completeness check. Blank keys were already reported by the uniqueness
                    // pass.
                    if (kc is MachineOptionalComponentConfig) continue;
                    var key = kc.Key.Value;
                    if (string.IsNullOrWhiteSpace(key)) continue;
                    // A warning rather than an error, because the config still generates; it just
                    // omits the unclaimed component.
                    if (!claimed.Contains(key))
                        issues.Add(new ValidationIssue(ValidationSeverity.Warning,
                            $"Component '{key}' is in neither BaseComponents nor any optional component; it will be dropped when the config is generated. Add it to BaseComponents or an optional component.",
                            $"{kc.GetType().Name}({key})"));
                }
            }
        }

        /// <summary>
        /// Adds one error for each blank or unknown member key. The null-conditional chain treats a
        /// null member or a null Key the same as a blank key rather than throwing. targetKind only
        /// shapes the message text, and the lookup ignores case because flatKeys was built that
        /// way.
        /// </summary>
        static void ValidateMemberRefs(IEnumerable<MachineConfigRef> members, HashSet<string> flatKeys, string targetKind, string source, List<ValidationIssue> issues)
        {
            foreach (var m in members)
            {
                var key = m?.Key?.Value;
                if (string.IsNullOrWhiteSpace(key))
                {
                    issues.Add(new ValidationIssue(ValidationSeverity.Error, "Member reference has an empty Key.", source));
                    continue;
                }
                if (!flatKeys.Contains(key))
                    issues.Add(new ValidationIssue(ValidationSeverity.Error,
                        $"Member '{key}' does not resolve to any {targetKind}.", source));
            }
        }

        /// <summary>
        /// Does nothing when no option groups section exists. Tags that point at such groups are
        /// reported by ValidateComponentTags instead.
        /// </summary>
        static void ValidateGroupDeclarations(MachineOptionGroupsConfig groups, List<ValidationIssue> issues)
        {
            if (groups == null) return;
            var seenNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var group in groups.Groups)
            {
                // A group with a blank name is only warned about and skipped, so its choices and
                // default are not checked.
                var groupName = group.Name?.Value;
                if (string.IsNullOrWhiteSpace(groupName))
                {
                    issues.Add(new ValidationIssue(ValidationSeverity.Warning, "Option group has an empty Name.", "Option Groups"));
                    continue;
                }
                // Names compare without regard to case. A duplicate group still has its own
                // choices and default checked below.
                if (!seenNames.Add(groupName))
                    issues.Add(new ValidationIssue(ValidationSeverity.Error, $"Option group '{groupName}' is declared more than once.", "Option Groups"));

                // Null choice values become the empty string, so they still count toward the
                // choice total. Duplicate values that differ only in case collapse into one entry.
                var choiceValues = new HashSet<string>(group.Choices.Select(c => c.Value?.Value ?? string.Empty), StringComparer.OrdinalIgnoreCase);
                if (choiceValues.Count == 0)
                    issues.Add(new ValidationIssue(ValidationSeverity.Warning, $"Option group '{groupName}' has no Choices.", $"OptionGroup({groupName})"));

                var defaultValue = group.Default?.Value;
                // An empty or null default is allowed. A nonempty default must match one of the
                // choices, ignoring case.
                if (!string.IsNullOrEmpty(defaultValue) && !choiceValues.Contains(defaultValue))
                    issues.Add(new ValidationIssue(ValidationSeverity.Error,
                        $"Option group '{groupName}' Default '{defaultValue}' is not a declared Choice.", $"OptionGroup({groupName})"));
            }
        }

        /// <summary>
        /// Each tag is resolved against optional components first and explicit option groups
        /// second. A tag whose group name matches an optional component's Key is checked only
        /// against that component's values, even if an explicit group has the same name.
        /// </summary>
        static void ValidateComponentTags(MachineMainConfig config, MachineOptionGroupsConfig optionGroups, List<ValidationIssue> issues)
        {
            // Optional-component-derived groups are themselves declarations, in addition to any
            // explicitly declared MachineOptionGroupsConfig groups.
            var optionalVariantValues = BuildOptionalVariantValues(config);

            foreach (var tagged in EnumerateOptionTaggables(config.Components))
            {
                // A part with neither field set is a baseline part and is always included, so
                // there is nothing to check.
                if (string.IsNullOrEmpty(tagged.OptionGroup) && string.IsNullOrEmpty(tagged.OptionValue)) continue;
                var source = $"{tagged.GetType().Name}({tagged.OptionGroup}={tagged.OptionValue})";

                // The XOR is true when exactly one of the two fields is set, for example
                // OptionGroup 'Coolant' with a blank OptionValue. Checks for both half-tagged
                // cases then stop here.
                if (string.IsNullOrEmpty(tagged.OptionGroup) ^ string.IsNullOrEmpty(tagged.OptionValue))
                {
                    issues.Add(new ValidationIssue(ValidationSeverity.Error,
                        "Half-tagged: must set both OptionGroup and OptionValue, or leave both blank for the baseline.", source));
                    continue;
                }

                // The dictionary ignores case, so 'coolant' finds an optional component keyed
                // 'Coolant'. The value check against the HashSet also ignores case.
                if (optionalVariantValues.TryGetValue(tagged.OptionGroup, out var optionalValues))
                {
                    if (!optionalValues.Contains(tagged.OptionValue))
                        issues.Add(new ValidationIssue(ValidationSeverity.Error,
                            $"Value '{tagged.OptionValue}' is not a declared variant of optional component '{tagged.OptionGroup}'.", source));
                    continue;
                }

                // This point is reached only when the group is not an optional component. Tags
                // aimed at optional components therefore need no explicit groups section.
                if (optionGroups == null)
                {
                    issues.Add(new ValidationIssue(ValidationSeverity.Error,
                        $"References OptionGroup '{tagged.OptionGroup}' but no MachineOptionGroupsConfig is declared.", source));
                    continue;
                }

                // Group names and choice values are both compared without regard to case, matching
                // the comparers used in ValidateGroupDeclarations.
                var group = optionGroups.Groups.FirstOrDefault(g => string.Equals(g.Name?.Value, tagged.OptionGroup, StringComparison.OrdinalIgnoreCase));
                if (group == null)
                    issues.Add(new ValidationIssue(ValidationSeverity.Error,
                        $"References undeclared OptionGroup '{tagged.OptionGroup}'.", source));
                else if (!group.Choices.Any(c => string.Equals(c.Value?.Value, tagged.OptionValue, StringComparison.OrdinalIgnoreCase)))
                    issues.Add(new ValidationIssue(ValidationSeverity.Error,
                        $"Value '{tagged.OptionValue}' is not a declared Choice of group '{tagged.OptionGroup}'.", source));
            }
        }

        /// <summary>
        /// Maps each keyed optional component to the values a tag may use with it: its variant
        /// keys, its default variant, and any value that a taggable part already uses with that
        /// component's Key. Because values used by tagged parts are added, ValidateComponentTags
        /// accepts any value a part uses with an optional component's Key.
        /// </summary>
        static Dictionary<string, HashSet<string>> BuildOptionalVariantValues(MachineMainConfig config)
        {
            var result = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (var optional in config.Components.OfType<MachineOptionalComponentConfig>().Where(o => !string.IsNullOrWhiteSpace(o.Key.Value)))
            {
                var values = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var variant in optional.Variants)
                    if (!string.IsNullOrWhiteSpace(variant.Key.Value)) values.Add(variant.Key.Value);
                if (!string.IsNullOrWhiteSpace(optional.DefaultVariant.Value)) values.Add(optional.DefaultVariant.Value);
                foreach (var part in EnumerateOptionTaggables(config.Components))
                    if (string.Equals(part.OptionGroup, optional.Key.Value, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(part.OptionValue))
                        values.Add(part.OptionValue);
                // An optional component with no variants, no default and no tagged parts accepts
                // only the value 'on'.
                if (values.Count == 0) values.Add("on");
                // Assigning through the indexer means a later optional component whose Key matches
                // an earlier one, ignoring case, replaces that entry instead of throwing.
                result[optional.Key.Value] = values;
            }
            return result;
        }

        /// <summary>
        /// Yields each component that is itself taggable, plus the nested probes, aux inputs and
        /// aux outputs inside their containers. A container that is also taggable yields itself
        /// first and then its children. A null sequence yields nothing.
        /// </summary>
        static IEnumerable<IOptionTaggable> EnumerateOptionTaggables(IEnumerable<IMachineComponentConfig> components)
        {
            foreach (var component in components ?? Enumerable.Empty<IMachineComponentConfig>())
            {
                if (component is IOptionTaggable tagged) yield return tagged;
                if (component is MachineProbeConfig probes)
                    foreach (var probe in probes.Probes) yield return probe;
                if (component is MachineAuxInputsConfig inputs)
                    foreach (var input in inputs.Inputs) yield return input;
                if (component is MachineAuxOutputsConfig outputs)
                    foreach (var output in outputs.Outputs) yield return output;
            }
        }

        /// <summary>
        /// Resolves the single build chosen by opts and runs every active-build check on the
        /// resolved components. When opts is null, null flash options reach the resolver. All
        /// checks share one try block, so an exception from resolution or from any check skips the
        /// remaining checks and adds one error carrying only the exception message.
        /// </summary>
        static void ValidateActiveBuildSpecification(MachineMainConfig config, GenerateOptions opts,
                                                       ISystemNcTemplateRegistry templates, List<ValidationIssue> issues)
        {
            try
            {
                // The same flash options are passed to ValidateDeviceOutputHalNames, so the
                // channel descriptors are built for the same selection that the resolver used.
                var flashOpts = opts?.ToFlashOpts();
                var resolved = VariantResolver.Resolve(config, flashOpts);
                // Each conflict the detector reports becomes its own error, described by the
                // conflict's string form.
                foreach (var conflict in GpioClaimConflictDetector.Detect(resolved.Components))
                {
                    issues.Add(new ValidationIssue(ValidationSeverity.Error,
                        $"GPIO conflict: {conflict}", "Conflict Detector"));
                }

                ValidateProbeHalNames(resolved.Components, issues);
                // Unlike its neighbours, this check returns a new list instead of appending, so
                // its results are copied in here.
                issues.AddRange(ValidateEthercatDomains(resolved.Components));
                ValidateProbeRoles(resolved.Components, issues);
                ValidateProbeMCodeAssignments(resolved.Components, issues);
                ValidateProbeOverrideGpios(resolved.Components, issues);
                ValidateProbeContributedCycles(resolved.Components, templates, issues);
                ValidateDeviceOutputPolicies(resolved.Components, issues);
                ValidateDeviceOutputHalNames(resolved.Components, flashOpts, issues);
                ValidateAbortCauseLatches(resolved.Components, issues);
            }
            catch (Exception ex)
            {
                issues.Add(new ValidationIssue(ValidationSeverity.Error,
                    ex.Message, "Variant Resolver"));
            }
        }

        /// <summary>
        /// Machines with no masters skip the check. With masters, there must be exactly one domains
        /// section; zero or two sections both stop the remaining checks. Then each repeated domain
        /// index adds one error, and each slave's read and write domain indexes must name declared
        /// domains.
        /// </summary>
        internal static IReadOnlyList<ValidationIssue> ValidateEthercatDomains(IEnumerable<IMachineComponentConfig> components)
        {
            var collected = components.ToArray();
            var masters = collected.OfType<MachineEthercatConfig>().SelectMany(c => c.Masters).ToArray();
            var issues = new List<ValidationIssue>();
            if (masters.Length == 0) return issues;
            var domainSections = collected.OfType<MachineEthercatDomainsConfig>().ToArray();
            if (domainSections.Length != 1)
            {
                issues.Add(new ValidationIssue(ValidationSeverity.Error, "An EtherCAT machine must declare exactly one EtherCAT domains section.", "EtherCAT domains"));
                return issues;
            }
            var domains = domainSections[0].Domains;
            // One error is added per repeated index, not per copy. For example, indexes 0, 1, 1, 1
            // give a single error for domain 1.
            foreach (var duplicate in domains.GroupBy(d => d.Index.Value).Where(g => g.Count() > 1))
                issues.Add(new ValidationIssue(ValidationSeverity.Error, $"EtherCAT domain {duplicate.Key} is declared more than once.", "EtherCAT domains"));
            // The set collapses duplicates, so the slave lookups below still treat a repeated
            // index as declared.
            var indexes = new HashSet<int>(domains.Select(d => d.Index.Value));
            // Every slave of every master is checked. The read and write indexes are tested
            // separately, so one slave can add two errors.
            foreach (var master in masters)
            foreach (var slave in master.SlaveMaps)
            {
                var source = $"EtherCAT master {master.Index.Value}, device '{slave.SlaveId.Value}'";
                if (!indexes.Contains(slave.ReadDomainIndex.Value))
                    issues.Add(new ValidationIssue(ValidationSeverity.Error, $"{source} references missing read domain {slave.ReadDomainIndex.Value}.", "EtherCAT domains"));
                if (!indexes.Contains(slave.WriteDomainIndex.Value))
                    issues.Add(new ValidationIssue(ValidationSeverity.Error, $"{source} references missing write domain {slave.WriteDomainIndex.Value}.", "EtherCAT domains"));
            }
            return issues;
        }

        /// <summary>
        /// Each latch is checked on its own. An empty cause list adds one error and skips the rest
        /// of that latch. Repeated indexes and repeated keys each add one error per repeated value;
        /// key comparison ignores case and leaves out blank keys. After that, every cause is
        /// checked field by field.
        /// </summary>
        static void ValidateAbortCauseLatches(IEnumerable<IMachineComponentConfig> components, List<ValidationIssue> issues)
        {
            foreach (var latch in components.OfType<MachineAbortCauseLatchConfig>())
            {
                if (latch.Causes.Count == 0)
                {
                    issues.Add(new ValidationIssue(ValidationSeverity.Error, "Abort Cause Latch must declare at least one hardware cause.", "MachineAbortCauseLatchConfig"));
                    continue;
                }
                foreach (var duplicateIndex in latch.Causes.GroupBy(c => c.Index).Where(g => g.Count() > 1))
                    issues.Add(new ValidationIssue(ValidationSeverity.Error, $"Abort cause index {duplicateIndex.Key} is declared more than once.", "MachineAbortCauseLatchConfig"));
                foreach (var duplicateKey in latch.Causes.Where(c => !string.IsNullOrWhiteSpace(c.Key)).GroupBy(c => c.Key, StringComparer.OrdinalIgnoreCase).Where(g => g.Count() > 1))
                    issues.Add(new ValidationIssue(ValidationSeverity.Error, $"Abort cause key '{duplicateKey.Key}' is declared more than once.", "MachineAbortCauseLatchConfig"));
                foreach (var cause in latch.Causes)
                {
                    // The label falls back to the index only when Key is null. A whitespace Key is
                    // kept as it is, and the required-Key check below reports it.
                    var source = $"MachineAbortCauseLatchConfig({cause.Key ?? cause.Index.ToString()})";
                    // The accepted range is 0 to 31 inclusive, so -1 and 32 both fail.
                    if (cause.Index < 0 || cause.Index > 31)
                        issues.Add(new ValidationIssue(ValidationSeverity.Error, $"Abort cause index {cause.Index} is outside the supported range 0..31.", source));
                    if (string.IsNullOrWhiteSpace(cause.Key))
                        issues.Add(new ValidationIssue(ValidationSeverity.Error, "Abort cause Key is required.", source));
                    if (string.IsNullOrWhiteSpace(cause.DisplayName))
                        issues.Add(new ValidationIssue(ValidationSeverity.Error, "Abort cause DisplayName is required.", source));
                    if (string.IsNullOrWhiteSpace(cause.InputNet))
                        issues.Add(new ValidationIssue(ValidationSeverity.Error, "Abort cause InputNet is required.", source));
                    // Enum.IsDefined catches numeric values cast into the enum that match no named
                    // member.
                    if (!Enum.IsDefined(typeof(MachineAbortCausePresentation), cause.Presentation))
                        issues.Add(new ValidationIssue(ValidationSeverity.Error, $"Abort cause Presentation value '{cause.Presentation}' is unknown.", source));
                }
            }
        }

        /// <summary>
        /// Applies the same two rules to aux outputs, new-system probe activation outputs and
        /// position-dependent outputs. A manual override cannot use the Direct emergency policy.
        /// Any policy other than Direct needs a Device Outputs component somewhere in the resolved
        /// build.
        /// </summary>
        static void ValidateDeviceOutputPolicies(IEnumerable<IMachineComponentConfig> components, List<ValidationIssue> issues)
        {
            // Presence is checked once for the whole resolved build, not per output, so any single
            // Device Outputs component satisfies every output.
            var hasDeviceOutputs = components.OfType<MachineDeviceOutputsConfig>().Any();
            foreach (var outputs in components.OfType<MachineAuxOutputsConfig>())
                foreach (var output in outputs.Outputs)
                {
                    if (output.ManualOverrideEnabled.Value
                        && output.EmergencyPolicy.Value == MachineDeviceOutputEmergencyPolicy.Direct)
                    {
                        // When there is no net name override, the output is identified by its user
                        // output number.
                        issues.Add(new ValidationIssue(
                            ValidationSeverity.Error,
                            $"Aux output '{output.NetNameOverride.Value ?? output.UserOutputNumber.Value.ToString()}' has manual override enabled, but its emergency policy is Direct. Select HoldLast, ForceOff, or ForceOn so the output is routed through solsarel_device_output.",
                            "MachineAuxOutputsConfig"));
                    }

                    if (output.EmergencyPolicy.Value != MachineDeviceOutputEmergencyPolicy.Direct
                        && !hasDeviceOutputs)
                    {
                        issues.Add(new ValidationIssue(
                            ValidationSeverity.Error,
                            $"Aux output '{output.NetNameOverride.Value ?? output.UserOutputNumber.Value.ToString()}' uses device-output policy {output.EmergencyPolicy.Value}, but no Device Outputs component is present to load solsarel_device_output.",
                            "MachineAuxOutputsConfig"));
                    }
                }

            // Legacy compatibility probes, as judged by AppearsNewSystem, are exempt from the
            // activation policy rules.
            foreach (var probe in EnumerateAllProbes(components).Where(AppearsNewSystem))
            {
                if (probe.ActivationManualOverrideEnabled.Value
                    && probe.ActivationEmergencyPolicy.Value == MachineDeviceOutputEmergencyPolicy.Direct)
                {
                    issues.Add(new ValidationIssue(
                        ValidationSeverity.Error,
                        $"GPIO Probe '{probe.HalName ?? string.Empty}' has activation manual override enabled, but its activation emergency policy is Direct. Select HoldLast, ForceOff, or ForceOn so the activation output is routed through solsarel_device_output.",
                        $"MachineGpioProbeConfig({probe.HalName ?? string.Empty})"));
                }

                if (probe.ActivationEmergencyPolicy.Value != MachineDeviceOutputEmergencyPolicy.Direct
                    && !hasDeviceOutputs)
                {
                    issues.Add(new ValidationIssue(
                        ValidationSeverity.Error,
                        $"GPIO Probe '{probe.HalName ?? string.Empty}' uses activation device-output policy {probe.ActivationEmergencyPolicy.Value}, but no Device Outputs component is present to load solsarel_device_output.",
                        $"MachineGpioProbeConfig({probe.HalName ?? string.Empty})"));
                }
            }

            // Position-dependent outputs are identified by their instance name override, falling
            // back to an empty label.
            foreach (var outputs in components.OfType<MachinePositionDependentOutputsConfig>())
                foreach (var output in outputs.Outputs)
                {
                    if (output.ManualOverrideEnabled.Value
                        && output.EmergencyPolicy.Value == MachineDeviceOutputEmergencyPolicy.Direct)
                    {
                        issues.Add(new ValidationIssue(
                            ValidationSeverity.Error,
                            $"Position dependent output '{output.InstanceNameOverride.Value ?? string.Empty}' has manual override enabled, but its emergency policy is Direct. Select HoldLast, ForceOff, or ForceOn so the output is routed through solsarel_device_output.",
                            "MachinePositionDependentOutputsConfig"));
                    }
                    if (output.EmergencyPolicy.Value != MachineDeviceOutputEmergencyPolicy.Direct
                        && !hasDeviceOutputs)
                    {
                        issues.Add(new ValidationIssue(
                            ValidationSeverity.Error,
                            $"Position dependent output '{output.InstanceNameOverride.Value ?? string.Empty}' uses device-output policy {output.EmergencyPolicy.Value}, but no Device Outputs component is present to load solsarel_device_output.",
                            "MachinePositionDependentOutputsConfig"));
                    }
                }
        }

        /// <summary>
        /// Builds channel descriptors for the resolved components and then checks each channel's
        /// HAL name. A blank name is an error and skips that channel's other checks. A repeated
        /// name, ignoring case, is reported against the channel that first claimed it. The derived
        /// signal and pin names must also fit the legacy length limit.
        /// </summary>
        static void ValidateDeviceOutputHalNames(IEnumerable<IMachineComponentConfig> components, IEnumerable<ConfigKvp> opts, List<ValidationIssue> issues)
        {
            var descriptors = MachineDeviceOutputsConfig.BuildChannelDescriptors(components, opts);
            var halNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var descriptor in descriptors)
            {
                var source = $"Device Output ({descriptor.ChannelName})";
                var halName = descriptor.HalSafeName;
                if (string.IsNullOrWhiteSpace(halName))
                {
                    issues.Add(new ValidationIssue(ValidationSeverity.Error, $"Device output channel '{descriptor.ChannelName}' has no HAL name.", source));
                    continue;
                }

                // Only the first owner is remembered, so a third channel using the same name is
                // also reported against the first channel.
                if (halNames.TryGetValue(halName, out var existingChannel))
                {
                    issues.Add(new ValidationIssue(
                        ValidationSeverity.Error,
                        $"Device output HAL name '{halName}' is used by both '{existingChannel}' and '{descriptor.ChannelName}'. Device output HAL names must be unique in the active build.",
                        source));
                }
                else
                {
                    halNames[halName] = descriptor.ChannelName;
                }

                // The channel name and its '-cmd' signal are length-checked for every channel,
                // including duplicates.
                ValidateLegacyHalNameLength(descriptor.ChannelName, "device output signal", source, issues);
                ValidateLegacyHalNameLength($"{halName}-cmd", "device output command signal", source, issues);

                // Manual override adds eight more suffixed names. Each one is checked twice, as a
                // GUI pin and as a signal, so a long HAL name can produce up to sixteen more
                // errors.
                if (descriptor.ManualOverrideEnabled)
                {
                    ValidateManualDeviceOutputName(halName, "override-set", source, issues);
                    ValidateManualDeviceOutputName(halName, "override-release", source, issues);
                    ValidateManualDeviceOutputName(halName, "override-value", source, issues);
                    ValidateManualDeviceOutputName(halName, "override-enabled", source, issues);
                    ValidateManualDeviceOutputName(halName, "out", source, issues);
                    ValidateManualDeviceOutputName(halName, "saved-cmd", source, issues);
                    ValidateManualDeviceOutputName(halName, "override-active", source, issues);
                    ValidateManualDeviceOutputName(halName, "normal-blocked", source, issues);
                }
            }
        }

        static void ValidateManualDeviceOutputName(string halName, string suffix, string source, List<ValidationIssue> issues)
        {
            // For halName 'spindle' and suffix 'out', these are 'gui-devout.spindle-out' and
            // 'spindle-out'. The pin name is always longer by the prefix, so it fails the limit
            // whenever the signal name does.
            var guiPinSource = $"gui-devout.{halName}-{suffix}";
            var guiSignalSource = $"{halName}-{suffix}";
            ValidateLegacyHalNameLength(guiPinSource, "device output GUI pin", source, issues);
            ValidateLegacyHalNameLength(guiSignalSource, "device output GUI signal", source, issues);
        }

        /// <summary>
        /// The length rule itself lives in HalHelpers. The message reports the UTF-8 byte count, in
        /// which a non-ASCII character counts as more than one byte.
        /// </summary>
        static void ValidateLegacyHalNameLength(string name, string description, string source, List<ValidationIssue> issues)
        {
            if (HalHelpers.IsLegacyHalNameLengthValid(name))
                return;

            issues.Add(new ValidationIssue(
                ValidationSeverity.Error,
                $"{description} '{name}' is {System.Text.Encoding.UTF8.GetByteCount(name)} bytes. Machinekit link/net names must be {41} bytes or less.",
                source));
        }

        /// <summary>
        /// Only new-system probes that have an override GPIO object are checked. A GpioNum of zero
        /// or less counts as unassigned and does not need to be an output.
        /// </summary>
        static void ValidateProbeOverrideGpios(IEnumerable<IMachineComponentConfig> components, List<ValidationIssue> issues)
        {
            foreach (var probe in EnumerateAllProbes(components).Where(AppearsNewSystem))
            {
                if (probe.OverrideGpio == null) continue;
                if (probe.OverrideGpio.GpioNum.Value > 0 && !probe.OverrideGpio.IsOutput.Value)
                {
                    issues.Add(new ValidationIssue(ValidationSeverity.Error,
                        "Override GPIO must be configured as an output - the override net targets it to mirror the resolved override state to external hardware.",
                        $"MachineGpioProbeConfig({probe.HalName ?? string.Empty})"));
                }
            }
        }

        /// <summary>
        /// Skipped entirely when no template registry is supplied. For each new-system probe, an
        /// activation path requires 'probe_on' and 'probe_off'. A work probe with activation also
        /// needs 'work_probe_offset'. Ohmic and work probes with activation need
        /// 'probe_cycle_wrapper'. Finally, each nonblank ContributedCycles kind must name a
        /// registered template.
        /// </summary>
        static void ValidateProbeContributedCycles(IEnumerable<IMachineComponentConfig> components,
                                                   ISystemNcTemplateRegistry templates, List<ValidationIssue> issues)
        {
            if (templates == null) return;
            foreach (var probe in EnumerateAllProbes(components).Where(AppearsNewSystem))
            {
                var source = $"MachineGpioProbeConfig({probe.HalName ?? string.Empty})";
                if (probe.HasActivationPath())
                {
                    if (!templates.TryGetTemplate("probe_on", out _))
                        issues.Add(new ValidationIssue(ValidationSeverity.Error,
                            "Probe activation is configured but template 'probe_on' is missing from the system NC template registry.",
                            source));
                    if (!templates.TryGetTemplate("probe_off", out _))
                        issues.Add(new ValidationIssue(ValidationSeverity.Error,
                            "Probe activation is configured but template 'probe_off' is missing from the system NC template registry.",
                            source));
                }
                // A work probe without an activation path gets no template error here.
                // ValidateProbeMCodeAssignments reports the missing path instead.
                if (probe.Role.Value == ProbeRole.WorkProbe
                    && probe.HasActivationPath()
                    && !templates.TryGetTemplate("work_probe_offset", out _))
                {
                    issues.Add(new ValidationIssue(ValidationSeverity.Error,
                        "Work probe role is configured but template 'work_probe_offset' is missing from the system NC template registry.",
                        source));
                }
                if (probe.Role.Value == ProbeRole.Ohmic || probe.Role.Value == ProbeRole.WorkProbe)
                {
                    if (probe.HasActivationPath() && !templates.TryGetTemplate("probe_cycle_wrapper", out _))
                        issues.Add(new ValidationIssue(ValidationSeverity.Error,
                            $"Probe role '{probe.Role.Value}' is configured but template 'probe_cycle_wrapper' is missing from the system NC template registry.",
                            source));
                }
                // A null ContributedCycles list means no extra cycles; blank entries inside it are
                // skipped.
                if (probe.ContributedCycles == null) continue;
                foreach (var kind in probe.ContributedCycles)
                {
                    if (string.IsNullOrWhiteSpace(kind)) continue;
                    // The message lists the registry's known kinds so the author can pick a valid
                    // one.
                    if (!templates.TryGetTemplate(kind, out _))
                        issues.Add(new ValidationIssue(ValidationSeverity.Error,
                            $"ContributedCycles entry '{kind}' is not a known template. Available kinds: {string.Join(", ", templates.KnownKinds)}.",
                            source));
                }
            }
        }

        /// <summary>
        /// Yields standalone probe configs and the non-null probes inside probe collections. A null
        /// component sequence, or a collection whose Probes is null, yields nothing for that part.
        /// </summary>
        static IEnumerable<MachineGpioProbeConfig> EnumerateAllProbes(IEnumerable<IMachineComponentConfig> components)
        {
            if (components == null) yield break;
            foreach (var comp in components)
            {
                if (comp is MachineGpioProbeConfig probe)
                {
                    yield return probe;
                }
                if (comp is MachineProbeConfig probesConfig && probesConfig.Probes != null)
                {
                    foreach (var p in probesConfig.Probes)
                    {
                        if (p != null) yield return p;
                    }
                }
            }
        }

        /// <summary>
        /// A probe definition is treated as a new-system source rather than a legacy compatibility
        /// source when it carries any non-default explicit taxonomy or topology value, including a
        /// nonblank HAL name. Legacy compatibility probes leave every new-system field at its
        /// "not set" default.
        /// </summary>
        static bool AppearsNewSystem(MachineGpioProbeConfig probe)
            => !string.IsNullOrEmpty(probe.OptionGroup)
               || !string.IsNullOrEmpty(probe.HalName)
               || probe.ProbeIndex != -1
               || probe.EnableMCode != -1
               || probe.DisableMCode != -1
               || probe.DigitalOutputIndex != -1
               || probe.ActuateDigitalOutputIndex != -1;

        /// <summary>
        /// Unlike the other probe checks, this one includes legacy probes. Any non-None role held
        /// by two or more probes adds one error naming all of them, with blank HAL names shown as
        /// '(unnamed)'.
        /// </summary>
        static void ValidateProbeRoles(IEnumerable<IMachineComponentConfig> components, List<ValidationIssue> issues)
        {
            var allProbes = EnumerateAllProbes(components).ToList();
            var rolesInUse = allProbes
                .Where(p => p.Role.Value != ProbeRole.None)
                .GroupBy(p => p.Role.Value);
            foreach (var group in rolesInUse.Where(g => g.Count() > 1))
            {
                var role = group.Key;
                var names = string.Join(", ", group.Select(p => string.IsNullOrWhiteSpace(p.HalName) ? "(unnamed)" : p.HalName));
                issues.Add(new ValidationIssue(
                    ValidationSeverity.Error,
                    $"Multiple active probes declare role {role}: {names}. Each non-None probe role must be unique in a resolved build.",
                    "Probe Roles"));
            }
        }

        /// <summary>
        /// Uniqueness is keyed on HalSafeName, compared ordinally. Two HAL names that map to the
        /// same safe name collide, while safe names that differ only in case do not.
        /// </summary>
        static void ValidateProbeHalNames(IEnumerable<IMachineComponentConfig> components, List<ValidationIssue> issues)
        {
            var activeProbes = EnumerateAllProbes(components).Where(AppearsNewSystem).ToList();
            var halNames = new HashSet<string>(StringComparer.Ordinal);
            foreach (var probe in activeProbes)
            {
                var halName = probe.HalName;
                var safe = probe.HalSafeName;
                var source = $"MachineGpioProbeConfig({halName ?? string.Empty})";
                // A blank safe name is reported and never added to the set, so several unnamed
                // probes are not also reported as duplicates of each other.
                if (string.IsNullOrWhiteSpace(safe))
                {
                    issues.Add(new ValidationIssue(ValidationSeverity.Error,
                        "GPIO Probe has no HAL Name - required as the HAL identifier and the prefix for generated probe subroutines.",
                        source));
                    continue;
                }
                if (!halNames.Add(safe))
                {
                    issues.Add(new ValidationIssue(ValidationSeverity.Error,
                        $"GPIO Probe HAL Name '{safe}' is used by more than one active probe - names must be unique within the active build specification.",
                        source));
                }
            }
        }

        /// <summary>
        /// Checks each new-system probe's index, M-codes and digital output indexes. The four
        /// dictionaries map a used number to the HAL name of the first probe that claimed it, so a
        /// later clash names that first owner. A number is recorded only when it is still
        /// unclaimed.
        /// </summary>
        static void ValidateProbeMCodeAssignments(IEnumerable<IMachineComponentConfig> components, List<ValidationIssue> issues)
        {
            var activeProbes = EnumerateAllProbes(components).Where(AppearsNewSystem).ToList();
            var enableSeen = new Dictionary<int, string>();
            var disableSeen = new Dictionary<int, string>();
            var outputSeen = new Dictionary<int, string>();
            var probeIndexSeen = new Dictionary<int, string>();

            foreach (var probe in activeProbes)
            {
                var source = $"MachineGpioProbeConfig({probe.HalName ?? string.Empty})";

                // The index must be 1 or more, and -1 is the not-set default. An index that is too
                // low is neither compared with others nor recorded.
                if (probe.ProbeIndex < 1)
                {
                    issues.Add(new ValidationIssue(ValidationSeverity.Error,
                        $"GPIO Probe has no Probe Index assigned - required to align with the runtime parameter slot, HAL probe-mux pin, and contributed cycle wrappers. Must be ≥ 1.",
                        source));
                }
                else if (probeIndexSeen.TryGetValue(probe.ProbeIndex, out var probeIndexOwner))
                {
                    issues.Add(new ValidationIssue(ValidationSeverity.Error,
                        $"Probe Index {probe.ProbeIndex} is also used by probe '{probeIndexOwner}'. Indices must be unique across active probes.",
                        source));
                }
                else
                {
                    probeIndexSeen[probe.ProbeIndex] = probe.HalName ?? string.Empty;
                }
                // M-codes count as set only when positive, but output indexes count from zero.
                // Digital output 0 is therefore a real output, while M-code 0 means unset.
                var hasEnable = probe.EnableMCode > 0;
                var hasDisable = probe.DisableMCode > 0;
                var hasOutput = probe.DigitalOutputIndex >= 0;
                var hasActuateOutput = probe.ActuateDigitalOutputIndex >= 0;
                var hasActivateSignal = probe.ProbeActivateGpio != null && probe.ProbeActivateGpio.GpioNum.Value > 0;

                // Partial configuration is almost always operator error — catch it before generating
                // a config that runs in unexpected modes (always-on vs gated, etc.).
                var presence = (hasEnable ? 1 : 0) + (hasDisable ? 1 : 0) + (hasOutput ? 1 : 0);
                // presence counts the three arm fields: 0 means an always-live probe and 3 means
                // M-code activation. For example, Enable 100 and Disable 101 with output -1 give
                // 2, which reports the missing Arm Digital Output Index.
                if (presence > 0 && presence < 3)
                {
                    var missing = new List<string>();
                    if (!hasEnable) missing.Add("Enable M-Code");
                    if (!hasDisable) missing.Add("Disable M-Code");
                    if (!hasOutput) missing.Add("Arm Digital Output Index");
                    issues.Add(new ValidationIssue(ValidationSeverity.Error,
                        $"GPIO Probe activation is partially configured - missing: {string.Join(", ", missing)}. Either set all of (Enable M-Code, Disable M-Code, Arm Digital Output Index) for a probe with M-code activation, or leave all three unset for an always-live probe.",
                        source));
                }
                // The actuate output drives a physical target, so it needs an Activate GPIO with a
                // positive GpioNum.
                if (hasActuateOutput && !hasActivateSignal)
                {
                    issues.Add(new ValidationIssue(ValidationSeverity.Error,
                        "GPIO Probe has an Actuate Digital Output Index but no Activate GPIO. Split actuation needs a physical GPIO target.",
                        source));
                }
                // An Activate GPIO alone, without an arm output index, is reported even when both
                // M-codes are set.
                if (hasActivateSignal && !hasOutput)
                {
                    issues.Add(new ValidationIssue(ValidationSeverity.Error,
                        "GPIO Probe has an Activate GPIO but no Arm Digital Output Index. Physical actuator outputs require an M-code arm path.",
                        source));
                }
                if (probe.ActivationDwellSeconds.Value < 0)
                {
                    issues.Add(new ValidationIssue(ValidationSeverity.Error,
                        $"GPIO Probe Activation Dwell Seconds must be zero or greater.",
                        source));
                }
                // Only checked when both M-codes are set, so two unset values of -1 are not
                // reported as equal.
                if (hasEnable && hasDisable && probe.EnableMCode == probe.DisableMCode)
                {
                    issues.Add(new ValidationIssue(ValidationSeverity.Error,
                        $"GPIO Probe Enable M-Code and Disable M-Code are both M{probe.EnableMCode} - they must be different M-codes.",
                        source));
                }
                // Enable and disable codes use separate dictionaries. One probe's enable code
                // equal to another probe's disable code is therefore not reported here.
                if (hasEnable)
                {
                    if (enableSeen.TryGetValue(probe.EnableMCode, out var owner))
                    {
                        issues.Add(new ValidationIssue(ValidationSeverity.Error,
                            $"Enable M-Code M{probe.EnableMCode} is also used by probe '{owner}'. M-codes must be unique across all active probes.",
                            source));
                    }
                    else enableSeen[probe.EnableMCode] = probe.HalName ?? string.Empty;
                }
                if (hasDisable)
                {
                    if (disableSeen.TryGetValue(probe.DisableMCode, out var owner))
                    {
                        issues.Add(new ValidationIssue(ValidationSeverity.Error,
                            $"Disable M-Code M{probe.DisableMCode} is also used by probe '{owner}'. M-codes must be unique across all active probes.",
                            source));
                    }
                    else disableSeen[probe.DisableMCode] = probe.HalName ?? string.Empty;
                }
                if (hasOutput)
                {
                    if (outputSeen.TryGetValue(probe.DigitalOutputIndex, out var owner))
                    {
                        issues.Add(new ValidationIssue(ValidationSeverity.Error,
                            $"Arm Digital Output Index {probe.DigitalOutputIndex} is also used by probe '{owner}'. Each active probe output needs its own motion.digital-out-N.",
                            source));
                    }
                    else outputSeen[probe.DigitalOutputIndex] = probe.HalName ?? string.Empty;
                }
                // Arm and actuate indexes share outputSeen. An actuate index equal to any earlier
                // arm or actuate index clashes, including the same probe's own arm index, which
                // was recorded just above.
                if (hasActuateOutput)
                {
                    if (outputSeen.TryGetValue(probe.ActuateDigitalOutputIndex, out var owner))
                    {
                        issues.Add(new ValidationIssue(ValidationSeverity.Error,
                            $"Actuate Digital Output Index {probe.ActuateDigitalOutputIndex} is also used by probe '{owner}'. Each active probe output needs its own motion.digital-out-N.",
                            source));
                    }
                    else outputSeen[probe.ActuateDigitalOutputIndex] = probe.HalName ?? string.Empty;
                }
                // A work probe with no activation path gets this error whether or not a template
                // registry was supplied.
                if (probe.Role.Value == ProbeRole.WorkProbe && !probe.HasActivationPath())
                {
                    issues.Add(new ValidationIssue(ValidationSeverity.Error,
                        "Work probe role requires an activation path so G16 can safely deploy and lease the mechanical probe.",
                        source));
                }
            }
        }
    }
}
