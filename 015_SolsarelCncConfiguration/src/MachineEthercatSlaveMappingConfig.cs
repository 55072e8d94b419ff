/*
 * Maps one EtherCAT slave, named by the SlaveId string, to an Index and to the domain indexes used
 * for reading and for writing, with a flag marking it optional. The master configuration holds
 * these in a list that it sorts and overlays by Index. OverlayOnBase resolves each of the five
 * fields through OverlayHelpers from the override, the base and GetDefaultConfig. The JSON
 * converter passes those same default values as fallbacks when reading.
 */
using Solsarel.Core;
using Solsarel.Core.Gui;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace Solsarel.Cnc.Configuration
{
    [JsonConverter(typeof(MachineEthercatSlaveMappingConfigJsonConverter))]
    public class MachineEthercatSlaveMappingConfig : IOverlayableConfig
    {
        public TitledProperty<int> Index { get; }
        public TitledProperty<int> ReadDomainIndex { get; }
        public TitledProperty<int> WriteDomainIndex { get; }
        public TitledProperty<string> SlaveId { get; }
        public TitledProperty<bool> IsOptional { get; }

        public MachineEthercatSlaveMappingConfig(
            int index, int readDomain, int writeDomain,
            string slaveId, bool isOptional)
        {
            this.Index = new TitledProperty<int>("Index", index);
            this.ReadDomainIndex = new TitledProperty<int>("Read Domain", readDomain);
            this.WriteDomainIndex = new TitledProperty<int>("Write Domain", writeDomain);
            this.SlaveId = new TitledProperty<string>("Slave Id", slaveId);
            this.IsOptional = new TitledProperty<bool>("Optional", isOptional);
        }

        /// <summary>
        /// slaveId defaults to null, unlike the empty-string names in the other configurations, so
        /// any code reading SlaveId.Value must allow for null.
        /// </summary>
        public static MachineEthercatSlaveMappingConfig GetDefaultConfig()
        {
            return new MachineEthercatSlaveMappingConfig(
                index: 0, readDomain: 0, writeDomain: 0,
                slaveId: null, isOptional: false);
        }

        public object OverlayOnBase(object baseConfig)
        {
            // With no base, this same instance is returned, not a copy.
            if (baseConfig == null) return this;
            var defaultConfig = MachineEthercatSlaveMappingConfig.GetDefaultConfig();
            // A base of any other type makes this cast throw InvalidCastException.
            var baseCompConfig = (MachineEthercatSlaveMappingConfig)baseConfig;
            return new MachineEthercatSlaveMappingConfig(
                index: OverlayHelpers.OverlayOnBase(this.Index, baseCompConfig.Index, defaultConfig.Index),
                readDomain: OverlayHelpers.OverlayOnBase(this.ReadDomainIndex, baseCompConfig.ReadDomainIndex, defaultConfig.ReadDomainIndex),
                writeDomain: OverlayHelpers.OverlayOnBase(this.WriteDomainIndex, baseCompConfig.WriteDomainIndex, defaultConfig.WriteDomainIndex),
                slaveId: OverlayHelpers.OverlayOnBase(this.SlaveId, baseCompConfig.SlaveId, defaultConfig.SlaveId),
                isOptional: OverlayHelpers.OverlayOnBase(this.IsOptional, baseCompConfig.IsOptional, defaultConfig.IsOptional));
        }
    }

    public class MachineEthercatSlaveMappingConfigJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(MachineEthercatSlaveMappingConfig);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jo = JObject.Load(reader);
            var ind = JsonHelpers.ReadProperty<int>(jo, "Index", 0);
            var rdI = JsonHelpers.ReadProperty<int>(jo, "ReadDomainIndex", 0);
            var wrI = JsonHelpers.ReadProperty<int>(jo, "WriteDomainIndex", 0);
            // The null fallback matches GetDefaultConfig's slaveId.
            var sId = JsonHelpers.ReadProperty<string>(jo, "SlaveId", null);
            var opt = JsonHelpers.ReadProperty<bool>(jo, "IsOptional", false);
            return new MachineEthercatSlaveMappingConfig(ind, rdI, wrI, sId, opt);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var cast = value as MachineEthercatSlaveMappingConfig;
            if (cast == null) return;
            // This converter does not call WriteTypeProperty, so the object holds only data keys.
            writer.WriteStartObject();
            JsonHelpers.WriteProperty<int>(writer, "Index", cast.Index, null);
            JsonHelpers.WriteProperty<int>(writer, "ReadDomainIndex", cast.ReadDomainIndex, null);
            JsonHelpers.WriteProperty<int>(writer, "WriteDomainIndex", cast.WriteDomainIndex, null);
            // IsOptional is written even when it is false, while SlaveId below is written only
            // when it is non-empty.
            JsonHelpers.WriteProperty<bool>(writer, "IsOptional", cast.IsOptional, null);
            // IsNullOrEmpty also covers the null default, so a mapping without an id writes no
            // SlaveId key. Because reading uses null as the fallback, an empty-string id comes
            // back as null.
            if (!string.IsNullOrEmpty(cast.SlaveId.Value))
            {
                JsonHelpers.WriteProperty<string>(writer, "SlaveId", cast.SlaveId, null);
            }
            writer.WriteEndObject();
            return;
        }
    }
}
