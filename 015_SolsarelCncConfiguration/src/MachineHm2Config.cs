/*
 * Configures the hostmot2 driver. It writes a HOSTMOT2 INI section with the driver, board, device
 * name and a quoted config string. It also writes HAL lines that load hostmot2 and create an
 * instance, with arguments that refer back to those INI keys. It acts as a GPIO and stepgen
 * provider, and both prefixes come from GetHostPrefix. The constructor always registers "read" and
 * "write" on servo-thread. The converter stores a type tag and the five settings; the function
 * list is rebuilt on construction.
 */
using System;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Solsarel.Core;
using Solsarel.Core.Gui;

namespace Solsarel.Cnc.Configuration
{
    [JsonConverter(typeof(MachineHm2ConfigJsonConverter))]
    public class MachineHm2Config : IniSection, IHalModule, IMachineComponentConfig, IMachineGpioInstanceProvider, IMachineStepgenProvider
    {
        public string ComponentConfigTitle => "HM2";

        public int ComponentOutputPriority => int.MinValue;

        public string ModuleName => "hostmot2";

        /// <summary>
        /// This is the same text as the GPIO and stepgen prefixes, built by GetHostPrefix.
        /// </summary>
        public string InstancePrefix => GetHostPrefix();

        /// <summary>
        /// Reads the current value of DefaultGpioProvider on each call.
        /// </summary>
        public bool IsDefaultGpioProvider => DefaultGpioProvider.Value;

        public bool IsOptional => false;

        public IniTitledProperty<string> Board { get; }

        public IniTitledProperty<string> Configuration { get; }

        public IniTitledProperty<string> DeviceName { get; }

        public IniTitledProperty<string> Driver { get; }

        public TitledProperty<bool> DefaultGpioProvider { get; }

        public System.Collections.Generic.IEnumerable<MachineHalFunctConfig> Functions
        {
            get
            {
                return funcs_;
            }
        }

        public System.Collections.Generic.IEnumerable<System.Type> Depends
        {
            get
            {
                return depends_;
            }
        }

        private readonly System.Collections.Generic.List<MachineHalFunctConfig> funcs_ = new System.Collections.Generic.List<MachineHalFunctConfig>();
        /// <summary>
        /// depends_ is never filled here, so Depends is an empty list rather than null.
        /// </summary>
        private readonly System.Collections.Generic.List<System.Type> depends_ = new System.Collections.Generic.List<System.Type>();

        public MachineHm2Config(string board, string configuration, string deviceName, string driver, bool defaultGpioProvider)
        {
            IniSectionTitle = "HOSTMOT2";

            Board = new IniTitledProperty<string>("Board", "BOARD", board);
            Configuration = new IniTitledProperty<string>("Configuration", "CONFIG", configuration);
            DeviceName = new IniTitledProperty<string>("Device Name", "DEVNAME", deviceName);
            Driver = new IniTitledProperty<string>("Driver", "DRIVER", driver);
            DefaultGpioProvider = new TitledProperty<bool>("Default GPIO Provider", defaultGpioProvider);

            // Both functions run on servo-thread, with "read" at priority 1000 and "write" at
            // priority 10.
            funcs_.Add(new MachineHalFunctConfig("read", "servo-thread", 1000));
            funcs_.Add(new MachineHalFunctConfig("write", "servo-thread", 10));
        }

        /// <summary>
        /// After the base output, the order is DRIVER, BOARD, DEVNAME, then CONFIG as a quoted
        /// string.
        /// </summary>
        public override void AppendIniData(StringBuilder sb, System.Collections.Generic.IEnumerable<ConfigKvp> opts)
        {
            // Base appended...
            base.AppendIniData(sb, opts);

            Driver.AppendDefault(sb);
            Board.AppendDefault(sb);
            DeviceName.AppendDefault(sb);
            Configuration.AppendQuotedString(sb);
        }

        public void AppendHalModuleInstantiate(StringBuilder sb, System.Collections.Generic.IEnumerable<ConfigKvp> opts)
        {
            sb.AppendUnixLine(FormattableString.Invariant($"loadrt {ModuleName}"));
            // Only INI keys are inserted, not values, giving "newinst [HOSTMOT2](DRIVER)
            // [HOSTMOT2](DEVNAME) -- config=[HOSTMOT2](CONFIG)".
            sb.AppendUnixLine(FormattableString.Invariant($"newinst [{IniSectionTitle}]({Driver.Key}) [{IniSectionTitle}]({DeviceName.Key}) -- config=[{IniSectionTitle}]({Configuration.Key})"));
        }

        public string GetGpioPrefix()
        {
            return GetHostPrefix();
        }

        public string GetStepgenPrefix()
        {
            return GetHostPrefix();
        }

        public static MachineHm2Config GetDefaultConfig()
        {
            // The default sets only the driver, "hm2_soc_ol", leaves the rest empty, and is not
            // the default GPIO provider.
            return new MachineHm2Config(string.Empty, string.Empty, string.Empty, "hm2_soc_ol", false);
        }

        /// <summary>
        /// Example: "HM2" lowercased, section "HOSTMOT2" and Board.Key "BOARD" give
        /// "hm2_[HOSTMOT2](BOARD).INST". The board's value itself is never inserted.
        /// </summary>
        private string GetHostPrefix()
        {
            return FormattableString.Invariant($"{ComponentConfigTitle.ToLowerInvariant()}_[{IniSectionTitle}]({Board.Key}).INST");
        }
    }

    // Serlializer for machine configuration....
    public class MachineHm2ConfigJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(MachineHm2Config);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jObject = JObject.Load(reader);

            var board = jObject.ReadProperty("Board", string.Empty);
            var cfg = jObject.ReadProperty("Configuration", string.Empty);
            var devn = jObject.ReadProperty("DeviceName", string.Empty);
            // A missing Driver reads as an empty string, not as the default config's "hm2_soc_ol".
            var driver = jObject.ReadProperty("Driver", string.Empty);
            var defGpio = jObject.ReadProperty("DefaultGpioProvider", false);

            return new MachineHm2Config(board, cfg, devn, driver, defGpio);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var cfg = value as MachineHm2Config;
            if (cfg == null)
            {
                return;
            }

            writer.WriteStartObject();

            writer.WriteTypeProperty(cfg);
            writer.WriteProperty("Board", cfg.Board);
            writer.WriteProperty("Configuration", cfg.Configuration);
            writer.WriteProperty("DeviceName", cfg.DeviceName);
            writer.WriteProperty("Driver", cfg.Driver);
            writer.WriteProperty("DefaultGpioProvider", cfg.DefaultGpioProvider);

            writer.WriteEndObject();
        }
    }
}
