/*
 * Describes a named option group with a display name, a default and a list of choices.
 * OverlayOnBase merges the scalar properties one by one against an all-empty default. The choice
 * lists are merged item by item, matched on each choice's value.
 */
using System.Collections.Generic;
using Solsarel.Core;
using Solsarel.Core.Gui;
using Newtonsoft.Json;

namespace Solsarel.Cnc.Configuration
{
    [JsonConverter(typeof(MachineOptionGroupConfigJsonConverter))]
    public class MachineOptionGroupConfig : IOverlayableConfig
    {
        /// <summary>
        /// Filled only by the constructor; it is never changed afterwards.
        /// </summary>
        private readonly List<MachineOptionGroupChoiceConfig> choices_ = new List<MachineOptionGroupChoiceConfig>();

        public TitledProperty<string> Name { get; }

        public TitledProperty<string> DisplayName { get; }

        public TitledProperty<string> Default { get; }

        /// <summary>
        /// Each read returns a new read-only wrapper over the same list.
        /// </summary>
        public IReadOnlyCollection<MachineOptionGroupChoiceConfig> Choices => choices_.AsReadOnly();

        public MachineOptionGroupConfig(
            string name,
            string displayName,
            string defaultValue,
            IEnumerable<MachineOptionGroupChoiceConfig> choices = null)
        {
            Name = new TitledProperty<string>("Name", name);
            DisplayName = new TitledProperty<string>("Display Name", displayName);
            Default = new TitledProperty<string>("Default", defaultValue);
            // A null choices argument leaves the group with an empty choice list.
            if (choices != null)
            {
                foreach (var choice in choices)
                {
                    choices_.Add(choice);
                }
            }
        }

        public static MachineOptionGroupConfig GetDefaultConfig()
        {
            return new MachineOptionGroupConfig(string.Empty, string.Empty, string.Empty);
        }

        public object OverlayOnBase(object baseConfig)
        {
            // A null base returns this same instance.
            if (baseConfig == null)
                return this;
            var defaultConfig = GetDefaultConfig();
            // The cast throws if the base is not a MachineOptionGroupConfig.
            var baseGroup = (MachineOptionGroupConfig)baseConfig;
            return new MachineOptionGroupConfig(
                OverlayHelpers.OverlayOnBase(Name, baseGroup.Name, defaultConfig.Name),
                OverlayHelpers.OverlayOnBase(DisplayName, baseGroup.DisplayName, defaultConfig.DisplayName),
                OverlayHelpers.OverlayOnBase(Default, baseGroup.Default, defaultConfig.Default),
                OverlayHelpers.OverlayOnBase(Choices, baseGroup.Choices, nameof(MachineOptionGroupChoiceConfig.Value) + ".Value"));
        }
    }
}
