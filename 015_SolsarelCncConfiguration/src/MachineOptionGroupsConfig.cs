/*
 * Holds the machine's collection of option groups as one component configuration. OverlayOnBase
 * merges two collections group by group, matched on each group's name.
 */
using System.Collections.Generic;
using Solsarel.Core;
using Solsarel.Core.Gui;
using Newtonsoft.Json;

namespace Solsarel.Cnc.Configuration
{
    [JsonConverter(typeof(MachineOptionGroupsConfigJsonConverter))]
    public class MachineOptionGroupsConfig : IMachineComponentConfig, IOverlayableConfig
    {
        private readonly List<MachineOptionGroupConfig> groups_ = new List<MachineOptionGroupConfig>();

        public string ComponentConfigTitle => "Option Groups";

        /// <summary>
        /// The same value, int.MinValue, is used by the motion and optional component configs.
        /// </summary>
        public int ComponentOutputPriority => int.MinValue;

        public IReadOnlyCollection<MachineOptionGroupConfig> Groups => groups_.AsReadOnly();

        public MachineOptionGroupsConfig(IEnumerable<MachineOptionGroupConfig> groups = null)
        {
            // A null argument gives an empty collection, which is what GetDefaultConfig returns.
            if (groups != null)
            {
                foreach (var group in groups)
                {
                    groups_.Add(group);
                }
            }
        }

        public static MachineOptionGroupsConfig GetDefaultConfig()
        {
            return new MachineOptionGroupsConfig();
        }

        public object OverlayOnBase(object baseConfig)
        {
            // A null base returns this same instance.
            if (baseConfig == null)
                return this;
            // The cast throws if the base is not a MachineOptionGroupsConfig.
            var baseGroups = (MachineOptionGroupsConfig)baseConfig;
            return new MachineOptionGroupsConfig(OverlayHelpers.OverlayOnBase(
                Groups, baseGroups.Groups, nameof(MachineOptionGroupConfig.Name) + ".Value"));
        }
    }
}
