/*
 * Describes an optional component: a keyed set of configuration references, optionally offered as
 * named variants, with a default variant and a legacy default variant. Several of them can exist
 * at once. GetOverlayIdentity makes two instances with the same key count as the same component.
 * OverlayOnBase then merges them, pairing the member lists on each reference's key. The variant
 * list is taken as a whole from one side.
 */
using System.Collections.Generic;
using Solsarel.Core;
using Solsarel.Core.Gui;
using Newtonsoft.Json;

namespace Solsarel.Cnc.Configuration
{
    [JsonConverter(typeof(MachineOptionalComponentConfigJsonConverter))]
    public class MachineOptionalComponentConfig : IMachineComponentConfig, IOverlayableConfig, IComponentOverlayIdentity, IAllowMultipleInstances, IKeyedConfig
    {
        private readonly List<MachineConfigRef> members_ = new List<MachineConfigRef>();
        private readonly List<MachineOptionalVariantConfig> variants_ = new List<MachineOptionalVariantConfig>();

        public string ComponentConfigTitle => "Optional Component";
        public int ComponentOutputPriority => int.MinValue;

        public TitledProperty<string> Key { get; }

        public TitledProperty<string> DisplayName { get; }

        public TitledProperty<string> DefaultVariant { get; }

        public TitledProperty<string> LegacyDefaultVariant { get; }

        /// <summary>
        /// Each read returns a new read-only wrapper over the same list.
        /// </summary>
        public IReadOnlyCollection<MachineConfigRef> Members => members_.AsReadOnly();

        /// <summary>
        /// Returns the list itself, typed as a read-only list.
        /// </summary>
        public IReadOnlyList<MachineOptionalVariantConfig> Variants => variants_;

        public MachineOptionalComponentConfig(
            string key,
            string displayName,
            IEnumerable<MachineConfigRef> members = null,
            string defaultVariant = null,
            IEnumerable<MachineOptionalVariantConfig> variants = null,
            string legacyDefaultVariant = null)
        {
            Key = new TitledProperty<string>("Key", key);
            DisplayName = new TitledProperty<string>("Display Name", displayName);
            // A null default variant or legacy default variant is kept as null, and that is what
            // GetDefaultConfig uses.
            DefaultVariant = new TitledProperty<string>("Default Variant", defaultVariant);
            LegacyDefaultVariant = new TitledProperty<string>("Legacy Default Variant", legacyDefaultVariant);
            // Null members or variants arguments give empty lists.
            if (members != null)
            {
                foreach (var reference in members)
                {
                    members_.Add(reference);
                }
            }

            if (variants != null)
            {
                foreach (var variant in variants)
                {
                    variants_.Add(variant);
                }
            }
        }

        public static MachineOptionalComponentConfig GetDefaultConfig()
        {
            return new MachineOptionalComponentConfig(string.Empty, string.Empty);
        }

        public IEnumerable<object> GetOverlayIdentity()
        {
            // The identity is the type plus the key string, so an optional component with key
            // "probe" is matched only with another optional component whose key is "probe".
            return new object[] { typeof(MachineOptionalComponentConfig), Key.Value };
        }

        public object OverlayOnBase(object baseConfig)
        {
            // A null base returns this same instance.
            if (baseConfig == null)
                return this;
            var defaultConfig = GetDefaultConfig();
            // The cast throws if the base is not a MachineOptionalComponentConfig.
            var baseOptional = (MachineOptionalComponentConfig)baseConfig;
            // The arguments follow the constructor order, with members third and defaultVariant
            // fourth. Members are paired on "Key.Value", the string inside each reference's Key.
            return new MachineOptionalComponentConfig(
                OverlayHelpers.OverlayOnBase(Key, baseOptional.Key, defaultConfig.Key),
                OverlayHelpers.OverlayOnBase(DisplayName, baseOptional.DisplayName, defaultConfig.DisplayName),
                OverlayHelpers.OverlayOnBase(Members, baseOptional.Members, nameof(MachineConfigRef.Key) + ".Value"),
                OverlayHelpers.OverlayOnBase(DefaultVariant, baseOptional.DefaultVariant, defaultConfig.DefaultVariant),
                variants_.Count > 0 ? Variants : baseOptional.Variants,
                OverlayHelpers.OverlayOnBase(LegacyDefaultVariant, baseOptional.LegacyDefaultVariant, defaultConfig.LegacyDefaultVariant));
        }
    }
}
