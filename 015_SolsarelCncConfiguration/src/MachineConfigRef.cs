/*
 * Wraps a single string key in a TitledProperty so that one configuration can refer to another. It
 * supports overlaying on a base reference, with an empty-string default, and JSON conversion
 * through the single property "Key".
 */
using System;
using Solsarel.Core.Gui;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Solsarel.Core;

namespace Solsarel.Cnc.Configuration
{
    [JsonConverter(typeof(MachineConfigRefJsonConverter))]
    public class MachineConfigRef : IOverlayableConfig
    {
        public MachineConfigRef(string key)
        {
            Key = new TitledProperty<string>("Key", key);
        }

        public TitledProperty<string> Key
        {
            get;
        }

        public static MachineConfigRef GetDefaultConfig()
        {
            return new MachineConfigRef(string.Empty);
        }

        /// <summary>
        /// A null base returns this instance unchanged. Otherwise the key is resolved by
        /// OverlayHelpers against the base key and the empty default.
        /// </summary>
        public object OverlayOnBase(object baseConfig)
        {
            if (baseConfig == null)
                return this;

            var defaults = MachineConfigRef.GetDefaultConfig();
            var baseActual = (MachineConfigRef)baseConfig;
            return new MachineConfigRef(
                OverlayHelpers.OverlayOnBase(this.Key, baseActual.Key, defaults.Key));
        }
    }

    public class MachineConfigRefJsonConverter : JsonConverter
    {
        #region JsonConverter Overrides
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(MachineConfigRef);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jo = JObject.Load(reader);
            // A missing "Key" property reads back as an empty string, the same value
            // GetDefaultConfig uses.
            var key = JsonHelpers.ReadProperty(jo, "Key", string.Empty);

            return new MachineConfigRef(key);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A value of any other type writes nothing.
            MachineConfigRef machineHal = value as MachineConfigRef;
            if (machineHal == null)
                return;

            writer.WriteStartObject();
            JsonHelpers.WriteProperty(writer, "Key", machineHal.Key);
            writer.WriteEndObject();
        }
        #endregion
    }
}
