/*
 * Groups the static HAL signals under one component entry. It writes them in list order beneath a
 * single section comment. When merging over a base list, it matches entries by each signal's name
 * value.
 */
using System.Collections.Generic;
using System.Text;
using Solsarel.Core.Gui;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Solsarel.Core;
using System.Diagnostics.CodeAnalysis;

namespace Solsarel.Cnc.Configuration
{
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Controls json serializer")]
    [JsonConverter(typeof(MachineStaticHalSignalsConfigJsonConverter))]
    public class MachineStaticHalSignalsConfig : IMachineComponentConfig, IHalEntry, IOverlayableConfig
    {
        public string ComponentConfigTitle => "Static HAL Signals";
        public int ComponentOutputPriority => 201;

        public IReadOnlyCollection<MachineStaticHalSignalConfig> Signals => signals_.AsReadOnly();
        private readonly List<MachineStaticHalSignalConfig> signals_ = new List<MachineStaticHalSignalConfig>();

        /// <summary>
        /// Entries are copied in the given order, and that is the order their HAL lines are
        /// written; null gives an empty list.
        /// </summary>
        public MachineStaticHalSignalsConfig(
            IEnumerable<MachineStaticHalSignalConfig> signals = null)
        {
            if (signals != null)
            {
                foreach (var entry in signals)
                {
                    signals_.Add(entry);
                }
            }
        }

        public void AppendHalEntry(StringBuilder sb, MachineConfigCommonComponents commonComponents, IEnumerable<ConfigKvp> opts)
        {
            // An empty list writes not even the section comment; individual signals may still skip
            // themselves if incomplete.
            if (signals_.Count == 0)
            {
                return;
            }

            sb.AppendIniComment("Static HAL Signals");
            foreach (var signal in signals_)
            {
                signal.AppendHalEntry(sb);
            }
        }

        public static MachineStaticHalSignalsConfig GetDefaultConfig()
        {
            return new MachineStaticHalSignalsConfig();
        }

        /// <summary>
        /// A null base returns this instance. Otherwise both lists go to OverlayHelpers with the
        /// property path "Name.Value" as the key for pairing entries, and a new collection is built
        /// from the result.
        /// </summary>
        public object OverlayOnBase(object baseConfig)
        {
            if (baseConfig == null)
            {
                return this;
            }
            var basec = (MachineStaticHalSignalsConfig)baseConfig;
            return new MachineStaticHalSignalsConfig(
                OverlayHelpers.OverlayOnBase<MachineStaticHalSignalConfig>(Signals, basec.Signals, nameof(MachineStaticHalSignalConfig.Name) + ".Value"));
        }
    }
}
