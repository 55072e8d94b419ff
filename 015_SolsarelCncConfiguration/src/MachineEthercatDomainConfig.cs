/*
 * Holds one EtherCAT domain's index, update-cycle count and name as titled properties, and
 * converts it to and from JSON through the attached converter. OverlayOnBase lays this object over
 * a base one and, when a base exists, builds a new object whose fields are each resolved by
 * OverlayHelpers from this object's value, the base's value and GetDefaultConfig's value. The
 * converter's read fallbacks (0, 1, empty string) match GetDefaultConfig. WriteJson leaves out an
 * empty or null name, so such a name reads back as an empty string.
 */
using Solsarel.Core;
using Solsarel.Core.Gui;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Solsarel.Cnc.Configuration
{
    [JsonConverter(typeof(MachineEthercatDomainConfigJsonConverter))]
    public class MachineEthercatDomainConfig : IOverlayableConfig
    {
        public TitledProperty<int> Index { get; }
        public TitledProperty<int> UpdateCycles { get; }
        public TitledProperty<string> Name { get; }

        public MachineEthercatDomainConfig(
            int index, int updateCycles,
            string name)
        {
            this.Index = new TitledProperty<int>("Index", index);
            this.UpdateCycles = new TitledProperty<int>("Update Cycles", updateCycles);
            this.Name = new TitledProperty<string>("Name", name);
        }

        public static MachineEthercatDomainConfig GetDefaultConfig()
        {
            return new MachineEthercatDomainConfig(
                index: 0,
                updateCycles: 1,
                name: string.Empty);
        }

        public object OverlayOnBase(object baseConfig)
        {
            // With no base, this same instance is returned, not a copy.
            if (baseConfig == null) return this;
            var defaultConfig = MachineEthercatDomainConfig.GetDefaultConfig();
            // A base of any other type makes this cast throw InvalidCastException.
            var baseCompConfig = (MachineEthercatDomainConfig)baseConfig;
            return new MachineEthercatDomainConfig(
                index: OverlayHelpers.OverlayOnBase(this.Index, baseCompConfig.Index, defaultConfig.Index),
                updateCycles: OverlayHelpers.OverlayOnBase(this.UpdateCycles, baseCompConfig.UpdateCycles, defaultConfig.UpdateCycles),
                name: OverlayHelpers.OverlayOnBase(this.Name, baseCompConfig.Name, defaultConfig.Name));
        }
    }

    public class MachineEthercatDomainConfigJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(MachineEthercatDomainConfig);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jo = JObject.Load(reader);
            var ind = JsonHelpers.ReadProperty<int>(jo, "Index", 0);
            var upc = JsonHelpers.ReadProperty<int>(jo, "UpdateCycles", 1);
            var nam = JsonHelpers.ReadProperty<string>(jo, "Name", string.Empty);
            return new MachineEthercatDomainConfig(ind, upc, nam);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var cast = value as MachineEthercatDomainConfig;
            if (cast == null) return;
            writer.WriteStartObject();
            JsonHelpers.WriteProperty<int>(writer, "Index", cast.Index, null);
            JsonHelpers.WriteProperty<int>(writer, "UpdateCycles", cast.UpdateCycles, null);
            // Name is omitted when null or empty, and ReadJson then passes string.Empty as the
            // fallback, so a null name becomes empty after a round trip.
            if (!string.IsNullOrEmpty(cast.Name.Value))
            {
                JsonHelpers.WriteProperty<string>(writer, "Name", cast.Name, null);
            }
            writer.WriteEndObject();
            return;
        }
    }
}
