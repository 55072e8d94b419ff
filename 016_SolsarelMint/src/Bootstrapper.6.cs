/*
 * Sets up the per-machine settings scope by registering each settings object type, creating a
 * default object when the settings manager has none, and then normalizing what is stored. Axis
 * dynamics gain missing default entries. Lifter, attachment, tool changer and tilt head configs
 * are rewritten through the root unit provider. Jog key bindings are migrated out of the legacy
 * key jog object and filled in with default keys and commands. Optional settings are registered
 * only when the machine config declares the matching component. The scope is registered first, and
 * each type is registered before its object is looked up or added.
 */
using DynamicData;
using Solsarel.Core;
using Solsarel.Core.Units;
using Solsarel.Cnc.Core.Settings;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Interp.Gui;
using Solsarel.Cnc.Machine.Axis;
using Solsarel.Cnc.Machine.Attachments;
using Solsarel.Cnc.Machine.Jogging;
using Solsarel.Cnc.Machine.Jogging.Gui.WPF;
using Solsarel.Cnc.Machine.Lifter;
using Solsarel.Cnc.Machine.Tooling;
using Solsarel.Cnc.Nc.Rs274;
using Solsarel.Mint.Scopes;
using Solsarel.Mint.Settings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Solsarel.Mint;


public partial class Bootstrapper
{
    /// <summary>
    /// Works only on the given settings manager and the root scope's unit provider and local
    /// service scope. Every branch checks for an existing object before adding one, so objects that
    /// were already stored are kept and only normalized.
    /// </summary>
    private void RegisterMachineSettings(MachineConfigScope config, ISettingsManager settingsManager)
    {
        // The scope must exist before any type or object is registered under
        // config.SettingsScopeName below.
        settingsManager.RegisterSettingsScope(config.SettingsScopeName);

        settingsManager.RegisterSettingsObjectType(typeof(NotificationHistorySettings), config.SettingsScopeName);

        if (settingsManager.GetSettingsObject(typeof(NotificationHistorySettings)) == null)
        {
            var notificationHistorySettings = new NotificationHistorySettings();
            settingsManager.AddSettingsObject(notificationHistorySettings, config.SettingsScopeName);
        }

        settingsManager.RegisterSettingsObjectType(typeof(MdiHistorySettings), config.SettingsScopeName);

        if (settingsManager.GetSettingsObject(typeof(MdiHistorySettings)) == null)
        {
            var mdiHistorySettings = new MdiHistorySettings();
            settingsManager.AddSettingsObject(mdiHistorySettings, config.SettingsScopeName);
        }

        settingsManager.RegisterSettingsObjectType(typeof(NcParameterSettings), config.SettingsScopeName);

        if (settingsManager.GetSettingsObject(typeof(NcParameterSettings)) == null)
        {
            var ncParameterSettings = new NcParameterSettings();
            settingsManager.AddSettingsObject(ncParameterSettings, config.SettingsScopeName);
        }

        settingsManager.RegisterSettingsObjectType(typeof(ToolTableSettings), config.SettingsScopeName);

        if (settingsManager.GetSettingsObject(typeof(ToolTableSettings)) == null)
        {
            var toolTableSettings = new ToolTableSettings() {};
            settingsManager.AddSettingsObject(toolTableSettings, config.SettingsScopeName);
        }

        settingsManager.RegisterSettingsObjectType(typeof(NcRenderSettings), config.SettingsScopeName);

        if (settingsManager.GetSettingsObject(typeof(NcRenderSettings), config.SettingsScopeName) == null)
        {
            var ncRenderSetting = new NcRenderSettings();
            settingsManager.AddSettingsObject(ncRenderSetting, config.SettingsScopeName);
        }

        settingsManager.RegisterSettingsObjectType(typeof(AxisDynamicSettings), config.SettingsScopeName);

        // The object is held in a variable so the axis normalization below runs on a freshly
        // created object and on a loaded one alike.
        var axisDynamicSettings = settingsManager.GetSettingsObject(typeof(AxisDynamicSettings)) as AxisDynamicSettings;

        if (axisDynamicSettings == null)
        {
            axisDynamicSettings = new AxisDynamicSettings();
            settingsManager.AddSettingsObject(axisDynamicSettings, config.SettingsScopeName);
        }

        // A loaded object may come back without a collection, so one is created before AddRange is
        // called on it.
        if (axisDynamicSettings.DynamicAxes == null)
        {
            axisDynamicSettings.DynamicAxes = new ObservableCollection<AxisDynamicConfig>();
        }

        // Appends only what GetMissingDefaults returns for the configured axes, given the entries
        // already present and the machine units, so existing entries are kept as they are.
        axisDynamicSettings.DynamicAxes.AddRange(
            AxisDynamicConfigLoader.GetMissingDefaults(
                axisDynamicSettings.DynamicAxes,
                config.Axes,
                config.MachineLinearUnits,
                config.MachineAngularUnits
            )
        );

        // Only the type is registered here; no default ProbeSettings object is created.
        settingsManager.RegisterSettingsObjectType(typeof(ProbeSettings), config.SettingsScopeName);

        // Only the first positional-outputs component is used; lifter settings exist only when the
        // machine config declares one.
        var lifterOutputs = config.RawConfig.Components.FirstOrDefault(x => x is MachinePositionDependentOutputsConfig) 
            as MachinePositionDependentOutputsConfig;

        if (lifterOutputs != null)
        {
            settingsManager.RegisterSettingsObjectType(typeof(LifterSettings), config.SettingsScopeName);

            if (settingsManager.GetSettingsObject(typeof(LifterSettings)) == null)
            {
                var lifterConfigs = new List<LifterConfig>();

                // Contains is an ordinal, case-sensitive test, so only outputs whose instance name
                // holds lowercase "lift" become lifter candidates.
                foreach (var lifter in lifterOutputs.Outputs.Where(x => x.InstanceName.Contains("lift")))
                {
                    // The lifter number is what is left after "lift" is removed. For example,
                    // "lift3" becomes "3" and parses to 3. A bare "lift" leaves an empty string,
                    // and "toplift2" leaves "top2"; both fail to parse and are skipped.
                    var test = int.TryParse(lifter.InstanceName.ToLowerInvariant().Replace("lift".ToLowerInvariant(), string.Empty), out int result);

                    if (test)
                    {
                        // Each default lifter starts at 0, ends at 15 and steps by -5 in machine
                        // linear units, with echo firing off.
                        lifterConfigs.Add(
                            new LifterConfig(
                                lifter: result,
                                fireEcho: false,
                                distanceUnit: config.MachineLinearUnits,
                                distanceBegin: 0d,
                                distanceEnd: 15d,
                                distanceDelta: -5d)
                            );
                    }
                }

                var lifterSettings = new LifterSettings();

                lifterSettings.Lifters.AddRange(lifterConfigs);

                settingsManager.AddSettingsObject(lifterSettings, config.SettingsScopeName);
            }

            // Runs for new and loaded lifter settings alike, replacing every lifter with the copy
            // returned by ResolveConfigUnits.
            var lifterSettings2 = settingsManager.GetSettingsObject(typeof(LifterSettings)) as LifterSettings;

            if (lifterSettings2 != null)
            {
                var lifterConfigs = new List<LifterConfig>();

                foreach (var lifter in lifterSettings2.Lifters)
                {
                    lifterConfigs.Add(lifter.ResolveConfigUnits(rootScope_.UnitProvider));
                }

                // The resolved copies are collected first because the collection cannot change
                // while it is being enumerated. It is then cleared and refilled in place, so the
                // object already held by the settings manager carries the resolved values.
                lifterSettings2.Lifters.Clear();
                lifterSettings2.Lifters.AddRange(lifterConfigs);
            }
        }

        settingsManager.RegisterSettingsObjectType(typeof(AttachmentSettings), config.SettingsScopeName);

        // The declared attachment components are collected once and handed to both the migration
        // and the seeding helpers.
        var declaredAttachments = config.RawConfig.Components.OfType<MachineAttachmentConfig>().ToList();

        if (settingsManager.GetSettingsObject(typeof(AttachmentSettings)) == null)
        {
            settingsManager.AddSettingsObject(new AttachmentSettings(), config.SettingsScopeName);
        }

        var attachmentSettings = settingsManager.GetSettingsObject(typeof(AttachmentSettings)) as AttachmentSettings;

        if (attachmentSettings != null)
        {
            // Both helpers get the same settings object before pruning, so any rows they leave in
            // AttachmentParameters also go through the index filter and unit resolution below.
            MigrateLegacyAttachments(attachmentSettings, declaredAttachments, settingsManager, config.SettingsScopeName);

            SeedMissingAttachmentParameters(
                attachmentSettings,
                declaredAttachments,
                config.MachineLinearUnits,
                config.MachineAngularUnits
            );

            // When the machine config declared Attachment entries, only persist
            // parameter rows whose index matches one of those declared slots.
            var allowedIndices = new HashSet<int>(config.DeclaredAttachments.Select(c => c.Index.Value));
            // An empty declared set turns pruning off, and every row is kept. With declared
            // indices {1, 3}, rows with index 1, 2 and 3 reduce to 1 and 3.
            var pruneToDeclared = allowedIndices.Count > 0;
            var resolvedAttachmentParams = new List<AttachmentParams>();

            foreach (var p in attachmentSettings.AttachmentParameters)
            {
                if (!pruneToDeclared || allowedIndices.Contains(p.Index.Value))
                {
                    resolvedAttachmentParams.Add(p.ResolveConfigUnits(rootScope_.UnitProvider));
                }
            }

            // Same in-place replacement as for lifters: the existing collection is emptied and
            // refilled with the unit-resolved rows.
            attachmentSettings.AttachmentParameters.Clear();
            attachmentSettings.AttachmentParameters.AddRange(resolvedAttachmentParams);
        }

        settingsManager.RegisterSettingsObjectType(typeof(ToolChangerSettings), config.SettingsScopeName);

        if (settingsManager.GetSettingsObject(typeof(ToolChangerSettings)) == null)
        {
            // The default tool changer config takes the user's distance and angular units from the
            // unit provider, not the machine units that the axis and tilt defaults use.
            var toolChangerSettings = new ToolChangerSettings()
            {
                Config = ToolChangerConfig.GetDefaultConfig(rootScope_.UnitProvider.GetUserUnit(UnitDetailType.Distance), rootScope_.UnitProvider.GetUserUnit(UnitDetailType.AngularDistance))
            };

            settingsManager.AddSettingsObject(toolChangerSettings, config.SettingsScopeName);
        }

        var toolChangerSettings2 = settingsManager.GetSettingsObject(typeof(ToolChangerSettings)) as ToolChangerSettings;

        if (toolChangerSettings2 != null)
        {
            // The null-conditional keeps a missing Config as null rather than resolving it.
            toolChangerSettings2.Config = toolChangerSettings2.Config?.ResolveConfigUnits(rootScope_.UnitProvider);
        }

        settingsManager.RegisterSettingsObjectType(typeof(Rs274InterpSettings), config.SettingsScopeName);

        if (settingsManager.GetSettingsObject(typeof(Rs274InterpSettings)) == null)
        {
            var interpSettings = new Rs274InterpSettings();
            // The local NC directory is added as a path only when the interpreter settings are
            // first created, so stored paths are not touched on later runs.
            interpSettings.AddNcPath(config.LocalNcDirectory);
            settingsManager.AddSettingsObject(interpSettings, config.SettingsScopeName);
        }

        // Jog Controls

        settingsManager.RegisterSettingsObjectType(typeof(InputBindingSettings), config.SettingsScopeName);
        // KeyJogSettings is still registered so that a stored legacy object can be read and
        // migrated below.
        settingsManager.RegisterSettingsObjectType(typeof(KeyJogSettings), config.SettingsScopeName);

        // Migration runs only when no InputBindingSettings object exists yet.
        if (settingsManager.GetSettingsObject(typeof(InputBindingSettings)) == null)
        {
            var legacyKeyJogSettings = settingsManager.GetSettingsObject(typeof(KeyJogSettings)) as KeyJogSettings;

            // The legacy config is carried over only if it has a key map. Otherwise the arrow map
            // is used with low, medium and high jog feed percentages of 0.05, 0.5 and 1.0,
            // matching the argument order of the rebuild further down.
            var inputBindingSettings = new InputBindingSettings
            {
                Config = legacyKeyJogSettings?.Config?.KeyMap != null
                    ? legacyKeyJogSettings.Config
                    : new KeyJogConfig(new ArrowJogKeyMap(), 0.05d, 0.5d, 1.0d)
            };

            settingsManager.AddSettingsObject(inputBindingSettings, config.SettingsScopeName);

            if (legacyKeyJogSettings != null)
            {
                // The legacy object is removed only after its replacement has been added, so the
                // bindings are held by one object or the other throughout.
                settingsManager.RemoveSettingsObject(legacyKeyJogSettings, config.SettingsScopeName);
            }
        }

        // Normalization runs for migrated and loaded binding settings alike.
        if (settingsManager.GetSettingsObject(typeof(InputBindingSettings)) is InputBindingSettings inputBindingSettings2)
        {
            // A config without a key map is replaced by the same arrow-map default that migration
            // uses.
            if (inputBindingSettings2.Config?.KeyMap == null)
            {
                inputBindingSettings2.Config = new KeyJogConfig(new ArrowJogKeyMap(), 0.05d, 0.5d, 1.0d);
            }

            // The stored map name is compared with the two built-in map names. A map matching
            // neither still takes the arrow map as its source of default keys but skips the
            // command-key merge below.
            var useWasdf =
                inputBindingSettings2.Config.KeyMap.MapName.CompareLowerNoWhitespace("WASDF Key Map");
            var useArrows =
                inputBindingSettings2.Config.KeyMap.MapName.CompareLowerNoWhitespace("Arrow Key Map");

            KeyMap defaultKeyMap;

            if (useWasdf)
            {
                defaultKeyMap = new WasdfJogKeyMap();
            }
            else
            {
                defaultKeyMap = new ArrowJogKeyMap();
            }

            // The default entry for axis index 5 is copied only when the stored map has no entry
            // for that index, so an existing binding for it is never overwritten. Axis index 8
            // below follows the same rule.
            var defaultScroll = defaultKeyMap.Keys.FirstOrDefault(x => x.AxisIndex == 5);

            if (defaultScroll != null)
            {
                var existingScroll = inputBindingSettings2.Config.KeyMap.Keys.FirstOrDefault(x => x.AxisIndex == 5);

                if (existingScroll == null)
                {
                    // A new entry is built from the default's key codes rather than adding the
                    // default map's own instance.
                    var key = new JogKeyEntry()
                    {
                        AxisIndex = defaultScroll.AxisIndex,
                        PositiveKeyCode = defaultScroll.PositiveKeyCode,
                        NegativeKeyCode = defaultScroll.NegativeKeyCode,
                    };

                    inputBindingSettings2.Config.KeyMap.AddJogKey(key);
                }
            }

            var defaultTube = defaultKeyMap.Keys.FirstOrDefault(x => x.AxisIndex == 8);

            if (defaultTube != null)
            {
                var existingTube = inputBindingSettings2.Config.KeyMap.Keys.FirstOrDefault(x => x.AxisIndex == 8);

                if (existingTube == null)
                {
                    var key = new JogKeyEntry()
                    {
                        AxisIndex = defaultTube.AxisIndex,
                        PositiveKeyCode = defaultTube.PositiveKeyCode,
                        NegativeKeyCode = defaultTube.NegativeKeyCode,
                    };

                    inputBindingSettings2.Config.KeyMap.AddJogKey(key);
                }
            }

            // Command keys are merged only for maps recognized as one of the built-in maps.
            if (useArrows || useWasdf)
            {
                // The original list is kept apart from the merged copy so that its count can show
                // afterwards whether anything was added.
                var commandKeys = inputBindingSettings2.Config.KeyMap.CommandKeys?.ToList() ?? new List<CommandKeyEntry>();
                var mergedCommandKeys = commandKeys.ToList();

                foreach (var defaultCommand in defaultKeyMap.CommandKeys ?? Enumerable.Empty<CommandKeyEntry>())
                {
                    // Default commands with a blank id are skipped. Ids are matched ordinally, so
                    // a stored command keeps its own chord and only absent ids are appended.
                    if (!string.IsNullOrWhiteSpace(defaultCommand.CommandId)
                        && !mergedCommandKeys.Any(x => string.Equals(x.CommandId, defaultCommand.CommandId, StringComparison.Ordinal)))
                    {
                        mergedCommandKeys.Add(new CommandKeyEntry
                        {
                            CommandId = defaultCommand.CommandId,
                            Chord = defaultCommand.Chord
                        });
                    }
                }

                // The config is rebuilt only when commands were added. For example, 3 stored
                // commands plus 2 new defaults gives 5 ≠ 3, so a new KeyMap and KeyJogConfig are
                // built. They keep the map name, modifier chords, jog keys and the three feed
                // percentages.
                if (mergedCommandKeys.Count != commandKeys.Count)
                {
                    inputBindingSettings2.Config = new KeyJogConfig(
                        new KeyMap(
                            inputBindingSettings2.Config.KeyMap.MapName,
                            inputBindingSettings2.Config.KeyMap.MediumSpeedModifierChord,
                            inputBindingSettings2.Config.KeyMap.HighSpeedModifierChord,
                            inputBindingSettings2.Config.KeyMap.Keys,
                            mergedCommandKeys),
                        inputBindingSettings2.Config.LowJogFeedPercentage,
                        inputBindingSettings2.Config.MediumJogFeedPercentage,
                        inputBindingSettings2.Config.HighJogFeedPercentage);
                }
            }
        }

        // Both built-in key maps are registered as scope objects whichever map the settings use.
        rootScope_.LocalServiceScope.RegisterScopeObject(typeof(ArrowJogKeyMap), new ArrowJogKeyMap());
        rootScope_.LocalServiceScope.RegisterScopeObject(typeof(WasdfJogKeyMap), new WasdfJogKeyMap());

        // Tube stabilizer settings exist only when the HAL GUI component "gui-tube-stab" is
        // present.
        if (config.GetHalGuiCompByName("gui-tube-stab") != null)
        {
            settingsManager.RegisterSettingsObjectType(typeof(TubeStabilizerSettings), config.SettingsScopeName);

            if (settingsManager.GetSettingsObject(typeof(TubeStabilizerSettings)) == null)
            {
                settingsManager.AddSettingsObject(new TubeStabilizerSettings(), config.SettingsScopeName);
            }
        }

        // The property pattern matches any non-null first drill control component, and drill
        // settings are registered only in that case.
        if (config.RawConfig.Components.OfType<MachineDrillControlConfig>()
            .FirstOrDefault() is { } drillControl)
        {
            settingsManager.RegisterSettingsObjectType(typeof(DrillSettings), config.SettingsScopeName);

            if (settingsManager.GetSettingsObject(typeof(DrillSettings)) == null)
            {
                settingsManager.AddSettingsObject(new DrillSettings(), config.SettingsScopeName);
            }
        }

        if (config.GetHalGuiCompByName("gui-tilt") != null)
        {
            settingsManager.RegisterSettingsObjectType(typeof(TiltHeadSettings), config.SettingsScopeName);

            if (settingsManager.GetSettingsObject(typeof(TiltHeadSettings)) == null)
            {
                // The default tilt head config is built in machine linear and angular units.
                var defaultConfig = TiltHeadConfig.GetDefaultConfig(config.MachineLinearUnits, config.MachineAngularUnits);
                var defaultSettings = new TiltHeadSettings
                {
                    Config = defaultConfig
                };

                settingsManager.AddSettingsObject(defaultSettings, config.SettingsScopeName);
            }

            // Runs for new and loaded tilt head settings alike, replacing Config with the
            // unit-resolved copy.
            if (settingsManager.GetSettingsObject(typeof(TiltHeadSettings)) is TiltHeadSettings tiltHeadSettings)
            {
                var cfg = tiltHeadSettings.Config.ResolveConfigUnits(rootScope_.UnitProvider);
                tiltHeadSettings.Config = cfg;
            }
        }
    }
}
