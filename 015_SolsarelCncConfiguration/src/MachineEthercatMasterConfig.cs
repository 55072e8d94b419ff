/*
 * Describes one EtherCAT master: its index, name, time period, reference clock sync cycle count
 * and a list of slave mappings that the constructor keeps sorted by each mapping's Index value.
 * OverlayOnBase builds a new master. Each scalar field is resolved by OverlayHelpers from the
 * override, the base and the defaults, and the slave list is merged by OverlayHelpers keyed on
 * "Index.Value". The JSON converter reads each field with a fallback equal to its GetDefaultConfig
 * value. On write it emits a type property, the scalars, the name only when it is non-empty, and
 * the SlaveMaps array.
 */
using Solsarel.Core;
using Solsarel.Core.Gui;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solsarel.Cnc.Configuration
{
    [JsonConverter(typeof(MachineEthercatMasterConfigJsonConverter))]
    public class MachineEthercatMasterConfig : IOverlayableConfig
    {
        private readonly List<MachineEthercatSlaveMappingConfig> slaveMaps_;
        public TitledProperty<int> Index { get; }
        public TitledProperty<string> Name { get; }
        public TitledProperty<int> TimePeriod { get; }
        public TitledProperty<int> RefClockSyncCycles { get; }
        public IReadOnlyCollection<MachineEthercatSlaveMappingConfig> SlaveMaps => this.slaveMaps_.AsReadOnly();

        public MachineEthercatMasterConfig(
            int index,
            string name,
            int timePeriod,
            int refClockSyncCycles,
            IEnumerable<MachineEthercatSlaveMappingConfig> slaveMaps)
        {
            this.Index = new TitledProperty<int>("Index", index);
            this.Name = new TitledProperty<string>("Name", name);
            this.TimePeriod = new TitledProperty<int>("Time Period", timePeriod);
            this.RefClockSyncCycles = new TitledProperty<int>("Reference Clock Sync Cycles", refClockSyncCycles);
            // A null sequence gives an empty list, so slaveMaps_ is never null and SlaveMaps never
            // returns null. The sort is stable, so mappings that share an Index keep their input
            // order.
            if (slaveMaps != null)
            {
                this.slaveMaps_ = slaveMaps.OrderBy(x => x.Index.Value).ToList();
            }
            else
            {
                this.slaveMaps_ = new List<MachineEthercatSlaveMappingConfig>();
            }
        }

        public static MachineEthercatMasterConfig GetDefaultConfig()
        {
            // The null slaveMaps here becomes an empty list through the constructor.
            return new MachineEthercatMasterConfig(
                index: 0,
                name: string.Empty,
                timePeriod: 1000000,
                refClockSyncCycles: 1000,
                slaveMaps: null);
        }

        public object OverlayOnBase(object baseConfig)
        {
            // With no base, this same instance is returned, not a copy.
            if (baseConfig == null) return this;
            // A fresh default is built on every call, and it only supplies the third argument of
            // each scalar overlay.
            var defaultConfig = MachineEthercatMasterConfig.GetDefaultConfig();
            var baseCompConfig = (MachineEthercatMasterConfig)baseConfig;
            return new MachineEthercatMasterConfig(
                index: OverlayHelpers.OverlayOnBase(this.Index, baseCompConfig.Index, defaultConfig.Index),
                name: OverlayHelpers.OverlayOnBase(this.Name, baseCompConfig.Name, defaultConfig.Name),
                timePeriod: OverlayHelpers.OverlayOnBase(this.TimePeriod, baseCompConfig.TimePeriod, defaultConfig.TimePeriod),
                refClockSyncCycles: OverlayHelpers.OverlayOnBase(this.RefClockSyncCycles, baseCompConfig.RefClockSyncCycles, defaultConfig.RefClockSyncCycles),
                slaveMaps: OverlayHelpers.OverlayOnBase<MachineEthercatSlaveMappingConfig>(this.SlaveMaps, baseCompConfig.SlaveMaps, "Index.Value"));
        }
    }

    public class MachineEthercatMasterConfigJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(MachineEthercatMasterConfig);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jo = JObject.Load(reader);
            var ind = JsonHelpers.ReadProperty<int>(jo, "Index", 0);
            var nam = JsonHelpers.ReadProperty<string>(jo, "Name", string.Empty);
            // The fallbacks 1000000 and 1000 equal timePeriod and refClockSyncCycles in
            // GetDefaultConfig, so keep the two in step when changing either.
            var timPer = JsonHelpers.ReadProperty<int>(jo, "TimePeriod", 1000000);
            var refClk = JsonHelpers.ReadProperty<int>(jo, "RefClockSyncCycles", 1000);
            // The list goes straight to the constructor, which sorts it by Index and also accepts
            // null by turning it into an empty list.
            var slaves = JsonHelpers.ReadList<MachineEthercatSlaveMappingConfig>(jo, "SlaveMaps");
            return new MachineEthercatMasterConfig(ind, nam, timPer, refClk, slaves);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var cast = value as MachineEthercatMasterConfig;
            if (cast == null) return;
            writer.WriteStartObject();
            JsonHelpers.WriteTypeProperty(writer, cast);
            JsonHelpers.WriteProperty<int>(writer, "Index", cast.Index, null);
            // A null or empty name is left out, and ReadJson then supplies string.Empty as the
            // fallback.
            if (!string.IsNullOrEmpty(cast.Name.Value))
            {
                JsonHelpers.WriteProperty<string>(writer, "Name", cast.Name, null);
            }
            JsonHelpers.WriteProperty<int>(writer, "TimePeriod", cast.TimePeriod, null);
            JsonHelpers.WriteProperty<int>(writer, "RefClockSyncCycles", cast.RefClockSyncCycles, null);
            if (cast.SlaveMaps != null)
            {
                JsonHelpers.WriteArray<MachineEthercatSlaveMappingConfig>(writer, "SlaveMaps", cast.SlaveMaps, serializer);
            }
            writer.WriteEndObject();
            return;
        }
    }
}
