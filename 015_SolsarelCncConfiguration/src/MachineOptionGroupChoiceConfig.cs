/*
 * Holds one selectable choice of an option group: a stored value plus the text shown for it.
 * OverlayOnBase merges this choice over a base choice property by property. The all-empty default
 * config is passed alongside, so OverlayHelpers can consult it.
 */
using Solsarel.Core;
using Solsarel.Core.Gui;
using Newtonsoft.Json;

namespace Solsarel.Cnc.Configuration
{
    [JsonConverter(typeof(MachineOptionGroupChoiceConfigJsonConverter))]
    public class MachineOptionGroupChoiceConfig : IOverlayableConfig
    {
        public TitledProperty<string> Value { get; }

        public TitledProperty<string> DisplayName { get; }

        public MachineOptionGroupChoiceConfig(string value, string displayName)
        {
            Value = new TitledProperty<string>("Value", value);
            DisplayName = new TitledProperty<string>("Display Name", displayName);
        }

        public static MachineOptionGroupChoiceConfig GetDefaultConfig()
        {
            return new MachineOptionGroupChoiceConfig(string.Empty, string.Empty);
        }

        /// <summary>
        /// A null base returns this same instance, not a copy.
        /// </summary>
        public object OverlayOnBase(object baseConfig)
        {
            if (baseConfig == null)
                return this;
            var defaultConfig = GetDefaultConfig();
            // The cast throws if the base is not a MachineOptionGroupChoiceConfig.
            var baseChoice = (MachineOptionGroupChoiceConfig)baseConfig;
            // Each property is resolved from this choice, the base choice and the default
            // together, and the result is a new choice object.
            return new MachineOptionGroupChoiceConfig(
                OverlayHelpers.OverlayOnBase(Value, baseChoice.Value, defaultConfig.Value),
                OverlayHelpers.OverlayOnBase(DisplayName, baseChoice.DisplayName, defaultConfig.DisplayName));
        }
    }
}
