/*
 * Holds the EMC section of a machine INI file together with the component configs that make up a
 * machine, and writes all of them into one INI text. CreateStandardComponents adds a default for
 * each standard component type not already present. AppendIniData aligns the trajectory axes with
 * the axes config and then writes each component that carries INI data. OverlayOnBase merges this
 * config over a base config component by component, matching components by an overlay identity
 * that defaults to their type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Solsarel.Core;
using Solsarel.Core.Gui;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solsarel.Cnc.Configuration
{
    [JsonConverter(typeof(MachineMainConfigJsonConverter))]
    public class MachineMainConfig : IniSection, IOverlayableConfig
    {
        // [EMC]
        // MACHINE = name of config
        public IniTitledProperty<string> MachineName { get; }
        /// <summary>
        /// Description is a plain TitledProperty and is not written to the INI output by
        /// AppendIniData.
        /// </summary>
        public TitledProperty<string> Description { get; }
        // DEBUG = debug level
        public IniTitledProperty<int> DebugLevel { get; }

        // Base config
        public TitledProperty<string> BaseConfigPath { get; }

        // Loaded config segments
        public IReadOnlyCollection<IMachineComponentConfig> Components => components_.AsReadOnly();
        /// <summary>
        /// Order in this list is the order in which components write their INI sections.
        /// </summary>
        private readonly List<IMachineComponentConfig> components_ = new List<IMachineComponentConfig>();

        public MachineMainConfig(string name, string description, string baseConfigPath = default, int debugLevel = 0, IEnumerable<IMachineComponentConfig> components = null)
        {
            // The section title is fixed to EMC for every instance.
            IniSectionTitle = "EMC";
            MachineName = new IniTitledProperty<string>("Machine Name", "MACHINE", name);
            Description = new TitledProperty<string>("Description", description);
            DebugLevel = new IniTitledProperty<int>("Debug Level", "DEBUG", debugLevel);
            BaseConfigPath = new TitledProperty<string>("Base Config Path", baseConfigPath);

            if (components != null)
                foreach (var comp in components)
                    components_.Add(comp);
        }

        public void CreateStandardComponents()
        {
            // Each standard type is added only if no component of exactly that type exists, so
            // loaded components keep their values and defaults are appended after them in this
            // order.
            FindOrAddComponent(
                typeof(MachineDisplayConfig), MachineDisplayConfig.GetDefaultConfig()
            );

            FindOrAddComponent(
                typeof(MachineHalFileConfig), MachineHalFileConfig.GetDefaultConfig()
            );

            FindOrAddComponent(
                typeof(MachineMotionConfig), MachineMotionConfig.GetDefaultConfig()
            );

            FindOrAddComponent(
                typeof(MachineInterpConfig), MachineInterpConfig.GetDefaultConfig()
            );

            FindOrAddComponent(
                typeof(MachineTaskConfig), MachineTaskConfig.GetDefaultConfig()
            );

            FindOrAddComponent(
                typeof(MachineTrajectoryConfig), MachineTrajectoryConfig.GetDefaultConfig()
            );

            FindOrAddComponent(
                typeof(MachineIoModConfig), MachineIoModConfig.GetDefaultConfig()
            );

            FindOrAddComponent(
                typeof(MachineEnableConfig), MachineEnableConfig.GetDefaultConfig()
            );

            FindOrAddComponent(
                typeof(MachineHalEstopConfig), MachineHalEstopConfig.GetDefaultConfig()
            );

            // This one is built with its parameterless constructor rather than a GetDefaultConfig
            // factory.
            FindOrAddComponent(
                typeof(MachineHaltalkConfig), new MachineHaltalkConfig()
            );

            FindOrAddComponent(
                typeof(MachineAxesConfig), MachineAxesConfig.GetDefaultConfig()
            );

            FindOrAddComponent(
                typeof(MachineHalGuiCompsConfig), MachineHalGuiCompsConfig.GetDefaultConfig()
            );
        }

        private void FindOrAddComponent(Type type, IMachineComponentConfig defaultComp)
        {
            // The test compares exact runtime types, so a subclass of a standard type does not
            // count as present.
            if (!components_.Exists(x => x.GetType() == type))
                components_.Add(defaultComp);
        }

        public static MachineMainConfig GetDefaultConfig()
        {
            // The description is null by default.
            return new MachineMainConfig("New Machine", null);
        }

        public override void AppendIniData(StringBuilder sb, IEnumerable<ConfigKvp> opts)
        {
            // The base section output comes before MACHINE and DEBUG, and a blank line then closes
            // the section.
            base.AppendIniData(sb, opts);

            MachineName.AppendDefault(sb);
            DebugLevel.AppendDefault(sb);

            sb.AppendUnixNewLine();

            // Line up the axes config and the trajectory config
            // This way expected motion axes and actual emitted axes match up
            var axesConfig = components_.FirstOrDefault(x => x.GetType() == typeof(MachineAxesConfig)) as MachineAxesConfig;
            // AssignAxes changes the trajectory config, so it must run before the loop below
            // writes that component. If either config is missing, the trajectory section is
            // written as it stands.
            if (axesConfig != null)
            {
                var trajConfig = components_.FirstOrDefault(x => x.GetType() == typeof(MachineTrajectoryConfig)) as MachineTrajectoryConfig;
                if (trajConfig != null)
                    trajConfig.AssignAxes(axesConfig.GetEmittedAxes());
            }

            foreach (var comp in components_)
            {
                // Components without IIniData are skipped, and each written component is followed
                // by one blank line.
                if (comp is IIniData iniComp)
                {
                    iniComp.AppendIniData(sb, opts);
                    sb.AppendUnixNewLine();
                }
            }
        }

        public object OverlayOnBase(object baseConfig)
        {
            // Unlike the other configs, a null base is an error here rather than a reason to
            // return this.
            if (baseConfig == null)
                throw new ArgumentNullException(nameof(baseConfig));

            var baseCfg = (MachineMainConfig)baseConfig;
            var defaults = GetDefaultConfig();
            // Base identities are computed once and kept in a list so matched entries can be
            // removed as they are used.
            var baseComps = baseCfg.Components
                .Select(c => (compKey: GetOverlayIdentity(c).ToList(), component: c))
                .ToList();

            var overlaidComponents = new List<IMachineComponentConfig>();
            foreach (var comp in Components)
            {
                var compKey = GetOverlayIdentity(comp).ToList();
                // Keys are compared element by element with SequenceEqual, so two type-only
                // identities match when the types are equal.
                var baseIndex = baseComps.FindIndex(x => x.compKey.SequenceEqual(compKey));

                if (baseIndex >= 0)
                {
                    var baseComp = baseComps[baseIndex].component;
                    // Removing the matched base entry pairs components one to one. If the overlay
                    // has two components with the same key and the base has one, the first is
                    // overlaid and the second is kept unchanged.
                    baseComps.RemoveAt(baseIndex);

                    // A match where either side cannot be overlaid aborts the whole merge with an
                    // exception.
                    if (baseComp is IOverlayableConfig && comp is IOverlayableConfig overlaidComp)
                        overlaidComponents.Add(overlaidComp.OverlayOnBase(baseComp) as IMachineComponentConfig);
                    else
                        throw new ArgumentException("Unable to overlay components that do not implement IOverlayableConfig");
                }
                else
                    overlaidComponents.Add(comp);
            }

            // Base components that matched nothing are appended after all overlay components, in
            // their base order.
            foreach (var remaining in baseComps)
                overlaidComponents.Add(remaining.component);

            // BaseConfigPath is taken from the base as it is, while name, description and debug
            // level go through the overlay helper with a fresh default config.
            return new MachineMainConfig(
                OverlayHelpers.OverlayOnBase(MachineName, baseCfg.MachineName, defaults.MachineName),
                OverlayHelpers.OverlayOnBase(Description, baseCfg.Description, defaults.Description),
                baseCfg.BaseConfigPath.Value,
                OverlayHelpers.OverlayOnBase(DebugLevel, baseCfg.DebugLevel, defaults.DebugLevel),
                overlaidComponents
            );
        }

        private static IEnumerable<object> GetOverlayIdentity(IMachineComponentConfig comp)
        {
            // A component can supply its own identity; otherwise the identity is a one-element
            // sequence holding the type, which allows one match per type.
            if (comp is IComponentOverlayIdentity identity)
                return identity.GetOverlayIdentity();

            return new object[] { comp.GetType() };
        }
    }
}
