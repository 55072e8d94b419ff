/*
 * Builds the HAL section of an INI file, holding a main HAL file, any extra HAL files and the HAL
 * UI entry. AppendIniData writes them after the base section output. The JSON converter stores
 * only a type tag and the extra file names. Reading back therefore rebuilds MainFile and HalUi
 * from their constructor defaults, "machine.hal" and "halui".
 */
using System;
using System.Collections.Generic;
using System.Text;
using Solsarel.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solsarel.Cnc.Configuration
{
    // Configuration file for machine....
    [JsonConverter(typeof(MachineHalConfigJsonConverter))]
    public class MachineHalFileConfig : IniSection, IMachineComponentConfig
    {
        public string ComponentConfigTitle => "Hal Files";

        public int ComponentOutputPriority => int.MinValue;

        // Hal file main...
        public IniTitledProperty<string> MainFile { get; }

        public IniTitledProperty<string> HalUi { get; }

        /// <summary>
        /// Each entry uses the same title and "HALFILE" key as MainFile, so the section gets one
        /// more HALFILE line per extra file.
        /// </summary>
        public List<IniTitledProperty<string>> AppendedFiles { get; } = new List<IniTitledProperty<string>>();

        /// <summary>
        /// A null appendedFiles leaves the list empty; otherwise each name becomes its own HALFILE
        /// property, kept in input order.
        /// </summary>
        public MachineHalFileConfig(IEnumerable<string> appendedFiles = null)
        {
            IniSectionTitle = "HAL";

            MainFile = new IniTitledProperty<string>("Hal File", "HALFILE", "machine.hal");

            HalUi = new IniTitledProperty<string>("Hal Ui", "HALUI", "halui");

            if (appendedFiles != null)
            {
                foreach (var af in appendedFiles)
                {
                    AppendedFiles.Add(new IniTitledProperty<string>("Hal File", "HALFILE", af));
                }
            }
        }

        /// <summary>
        /// Output order is the base section data, then the main HALFILE, then the extra HALFILE
        /// lines in list order, and HALUI last.
        /// </summary>
        public override void AppendIniData(StringBuilder sb, IEnumerable<ConfigKvp> opts)
        {
            // Base append...
            base.AppendIniData(sb, opts);

            MainFile.AppendDefault(sb);

            foreach (var af in AppendedFiles)
            {
                af.AppendDefault(sb);
            }

            HalUi.AppendDefault(sb);
        }

        /// <summary>
        /// The default has no extra files, so its section holds only the base data, HALFILE and
        /// HALUI.
        /// </summary>
        public static MachineHalFileConfig GetDefaultConfig()
        {
            return new MachineHalFileConfig();
        }
    }

    // Serlializer for machine configuration....
    public class MachineHalConfigJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(MachineHalFileConfig);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jObject = JObject.Load(reader);

            // Only the extra file names are read; MainFile and HalUi are not taken from the JSON.
            var appended = jObject.ReadList<string>("AppendedFiles");

            return new MachineHalFileConfig(appended);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var cfg = value as MachineHalFileConfig;
            if (cfg == null)
            {
                return;
            }

            writer.WriteStartObject();

            writer.WriteTypeProperty(cfg);

            // Only each file's Value is kept, so titles and keys come back from the constructor
            // when the JSON is read.
            if (cfg.AppendedFiles != null)
            {
                var af = cfg.AppendedFiles;
                var afs = new List<string>();
                foreach (var f in af)
                {
                    afs.Add(f.Value);
                }

                writer.WriteArray("AppendedFiles", afs);
            }

            writer.WriteEndObject();
        }
    }
}
