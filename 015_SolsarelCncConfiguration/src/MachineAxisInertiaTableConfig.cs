/*
 * Holds an axis's list of MachineAxisInertiaConfig entries. Overlaying one table on another passes
 * both lists to OverlayHelpers together with the property path MaxInertia.Value.
 */
using System.Collections.Generic;
using System.Linq;
using Solsarel.Core;
using Solsarel.Core.Gui;
using Newtonsoft.Json;

namespace Solsarel.Cnc.Configuration
{
    [JsonConverter(typeof(MachineAxisInertiaTableConfigJsonConverter))]
    public class MachineAxisInertiaTableConfig : IOverlayableConfig
    {
        private readonly List<MachineAxisInertiaConfig> inertiaEntries_;
        /// <summary>
        /// Each access wraps the list in a new read-only view, so callers cannot add or remove
        /// entries through it.
        /// </summary>
        public IReadOnlyCollection<MachineAxisInertiaConfig> InertiaEntries => inertiaEntries_.AsReadOnly();

        /// <summary>
        /// The given entries are copied into a new list with ToList, so later changes to the
        /// caller's sequence are not seen. Null gives an empty table, which is also what
        /// GetDefaultConfig returns.
        /// </summary>
        public MachineAxisInertiaTableConfig(IEnumerable<MachineAxisInertiaConfig> inertiaEntries = null)
        {
            if (inertiaEntries != null)
            {
                inertiaEntries_ = inertiaEntries.ToList();
            }
            else
            {
                inertiaEntries_ = new List<MachineAxisInertiaConfig>();
            }
        }

        public static MachineAxisInertiaTableConfig GetDefaultConfig()
        {
            return new MachineAxisInertiaTableConfig();
        }

        public object OverlayOnBase(object baseConfig)
        {
            // A null base returns this instance. Otherwise nameof builds the path string
            // "MaxInertia.Value", and no table defaults are passed.
            if (baseConfig == null) return this;

            var configAs = (MachineAxisInertiaTableConfig) baseConfig;
            var retVal = new MachineAxisInertiaTableConfig(
                OverlayHelpers.OverlayOnBase(InertiaEntries, configAs.InertiaEntries, $"{nameof(MachineAxisInertiaConfig.MaxInertia)}.{nameof(TitledProperty<double>.Value)}")
            );
            return retVal;
        }
    }
}
