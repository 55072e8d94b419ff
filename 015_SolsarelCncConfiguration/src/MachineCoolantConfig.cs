/*
 * Describes flood coolant control through one GPIO output and writes its HAL section. The GPIO
 * instance is resolved through MachineConfigCommonComponents, and then the pin's HAL settings and
 * a net to iocontrol.0.coolant-flood are appended. The converter writes a type property followed
 * by the nested GPIO config.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Solsarel.Core;
using Solsarel.Core.Gui;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solsarel.Cnc.Configuration
{
    [JsonConverter(typeof(MachineCoolantConfigJsonConverter))]
    public class MachineCoolantConfig : IMachineComponentConfig, IHalEntry
    {
        public MachineCoolantConfig(MachineGpioConfig floodCoolantOutput)
        {
            this.FloodCoolantOutput = floodCoolantOutput;
        }

        public string ComponentConfigTitle => "Coolant";

        /// <summary>
        /// The coolant component reuses the probe priority value of 300.
        /// </summary>
        public int ComponentOutputPriority => MachineConfigGlobalProperties.MachineProbeHalPriority;

        public MachineGpioConfig FloodCoolantOutput
        {
            get;
        }

        public void AppendHalEntry(StringBuilder sb, MachineConfigCommonComponents commonComponents, IEnumerable<ConfigKvp> opts)
        {
            // The instance is null when the pin names an EtherCAT slave that is missing or is a
            // disabled CS1000.
            var inst = commonComponents.GetGpioInstance(this.FloodCoolantOutput);
            
            sb.AppendIniComment("Coolant");
            this.FloodCoolantOutput.AppendHalConfig(sb, inst);

            // The "cool-flood" net is added only when an instance was resolved, so an unresolved
            // pin gets the comment and pin settings but no net.
            if(inst != null)
                HalHelpers.AppendHalNewNetConnection(sb, "cool-flood", this.FloodCoolantOutput.GetHalGpioTag(inst), "iocontrol.0.coolant-flood");
        }

        public static MachineCoolantConfig GetDefaultConfig()
        {
            // The default pin is built from the arguments 0, true, false and an empty string.
            return new MachineCoolantConfig(new MachineGpioConfig(0, true, false, string.Empty));
        }
    }

    public class MachineCoolantConfigJsonConverter : JsonConverter
    {
        #region JsonConverter Overrides
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(MachineCoolantConfig);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A missing "FloodCoolantOutput" property yields a null GPIO config, and
            // AppendHalEntry would then pass that null on to GetGpioInstance.
            var eof = JsonHelpers.ReadProperty<MachineGpioConfig>(JObject.Load(reader), "FloodCoolantOutput", null);

            return new MachineCoolantConfig(eof);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var ccroco = value as MachineCoolantConfig;
            if (ccroco == null)
                return;

            writer.WriteStartObject();
            // The type property is written before the data. ReadJson never reads it back.
            JsonHelpers.WriteTypeProperty<MachineCoolantConfig>(writer, ccroco);
            JsonHelpers.WriteProperty(writer, "FloodCoolantOutput", ccroco.FloodCoolantOutput, serializer);
            writer.WriteEndObject();
        }
        #endregion
    }
}
