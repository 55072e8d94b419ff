/*
 * Describes one CS1000-family EtherCAT slave: its id, slave type, whether it is the default GPIO
 * provider and whether it is optional, plus an optional DC config. The slave id serves as its
 * instance name, its EtherCAT file name and part of its overlay identity, so several slaves can
 * coexist when their ids differ. AppendIniData sets the enabled flag: a non-optional slave is
 * always enabled, and an optional one only when the CS1000_EN option names its id.
 * MachineConfigCommonComponents.GetGpioInstance reads IsEnabled, so AppendIniData must run before
 * any GPIO lookup that targets this slave by id.
 */
using Solsarel.Core;
using Solsarel.Core.Gui;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Solsarel.Cnc.Configuration
{
    [JsonConverter(typeof(MachineCs1000ConfigJsonConverter))]
    public class MachineCs1000Config : 
        IMachineComponentConfig, 
        IEthercatDcSlaveConfig, 
        IEthercatSlaveConfig,
        IOverlayableConfig, 
        IMachineGpioInstanceProvider, 
        IIniData, 
        IComponentOverlayIdentity,
        IAllowMultipleInstances
    {
        /// <summary>
        /// dcConfig may be omitted and stays null. OverlayOnBase passes it through without a
        /// default.
        /// </summary>
        public MachineCs1000Config(string slaveId, string slaveType, bool defaultGpioProvider, bool optional, MachineEthercatDcConfig dcConfig = null)
        {
            this.SlaveIdProp = new TitledProperty<string>("Ethercat Slave Id", slaveId);
            this.SlaveTypeProp = new TitledProperty<string>("Slave Type", slaveType);
            this.DefaultGpioProvider = new TitledProperty<bool>("Default Gpio Provider", defaultGpioProvider);
            this.Optional = new TitledProperty<bool>("Optional", optional);
            this.DcConfig = dcConfig;
        }

        public TitledProperty<string> SlaveIdProp
        {
            get;
        }

        public TitledProperty<string> SlaveTypeProp
        {
            get;
        }

        public TitledProperty<bool> DefaultGpioProvider
        {
            get;
        }

        public TitledProperty<bool> Optional
        {
            get;
        }

        public MachineEthercatDcConfig DcConfig
        {
            get;
        }

        public string SlaveId => this.SlaveIdProp.Value;

        public string EthercatSlaveType => this.SlaveTypeProp.Value;

        /// <summary>
        /// The EtherCAT file name is the slave id itself, so renaming the slave also changes the
        /// file it maps to.
        /// </summary>
        public string EthercatFileName => this.SlaveId;

        public string ComponentConfigTitle => "CS1000";

        /// <summary>
        /// The component uses Int32.MinValue, the non-HAL priority.
        /// </summary>
        public int ComponentOutputPriority => MachineConfigGlobalProperties.MachineNonHalPriority;

        public bool IsDefaultGpioProvider => this.DefaultGpioProvider.Value;

        //machine option key for enabling CS1000
        public const string OPT_KEY_ENABLE = "CS1000_EN";

        /// <summary>
        /// Together with DOUBLE_MIN_VAL, this sets a symmetric range of ±10^13.
        /// </summary>
        public const double DOUBLE_MAX_VAL = 1e13;
        public const double DOUBLE_MIN_VAL = -1e13;

        public static MachineCs1000Config GetDefaultConfig()
        {
            return new MachineCs1000Config("Slave1", "CS1000", false, false);
        }

        /// <summary>
        /// The flag starts false and is set only by AppendIniData; nothing in the class clears it
        /// again.
        /// </summary>
        bool isEnabled_;

        //optional ethercat machinery may need to know this
        public bool IsEnabled => this.isEnabled_;

        public bool IsOptional => this.Optional.Value;

        /// <summary>
        /// For an optional slave, the first option whose key matches CS1000_EN is compared with
        /// SlaveId. For example, opts holding CS1000_EN = "Slave1" enables the slave with id
        /// "Slave1" and leaves "Slave2" disabled. A null opts, or a missing key, leaves the flag
        /// unchanged.
        /// </summary>
        public void AppendIniData(StringBuilder sb, IEnumerable<ConfigKvp> opts)
        {
            if (!this.IsOptional)
            {
                //if it isnt optional, its ALWAYS enabled
                this.isEnabled_ = true;
                return;
            }

            //optional req an option value is set for this machine
            var opt = opts == null ? null : opts.FirstOrDefault(x => StringExtensions.CompareLowerNoWhitespace(x.Key, OPT_KEY_ENABLE));
            if (opt != null && StringExtensions.CompareLowerNoWhitespace(opt.Value, this.SlaveId))
                this.isEnabled_ = true;
        }

        /// <summary>
        /// A null base returns this instance unchanged. The four titled properties are resolved
        /// against the base and the defaults ("Slave1", "CS1000", false, false), while DcConfig is
        /// overlaid with no default. A base of another type makes the cast throw.
        /// </summary>
        public object OverlayOnBase(object baseConfig)
        {
            if (baseConfig == null)
                return this;
            var defaults = MachineCs1000Config.GetDefaultConfig();
            var baseActual = (MachineCs1000Config)baseConfig;
            return new MachineCs1000Config(
                OverlayHelpers.OverlayOnBase(this.SlaveIdProp, baseActual.SlaveIdProp, defaults.SlaveIdProp),
                OverlayHelpers.OverlayOnBase(this.SlaveTypeProp, baseActual.SlaveTypeProp, defaults.SlaveTypeProp),
                OverlayHelpers.OverlayOnBase(this.DefaultGpioProvider, baseActual.DefaultGpioProvider, defaults.DefaultGpioProvider),
                OverlayHelpers.OverlayOnBase(this.Optional, baseActual.Optional, defaults.Optional),
                OverlayHelpers.OverlayOnBase(this.DcConfig, baseActual.DcConfig));
        }

        /// <summary>
        /// The argument is ignored, and the result is always the slave id.
        /// </summary>
        public string GetInstanceName(object arg)
        {
            return this.SlaveId;
        }

        /// <summary>
        /// Overlay matching uses the type plus the slave id, so a slave with id "Slave1" overlays
        /// only another CS1000 config with that same id.
        /// </summary>
        public IEnumerable<object> GetOverlayIdentity()
        {
            return new object[] { typeof(MachineCs1000Config), this.SlaveIdProp.Value };
        }
    }

    public class MachineCs1000ConfigJsonConverter : JsonConverter
    {
        #region JsonConverter Overrides
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(MachineCs1000Config);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jo = JObject.Load(reader);
            // Missing properties fall back to empty strings, false and a null DC config. These
            // differ from the "Slave1" and "CS1000" defaults in GetDefaultConfig.
            var slaveId = JsonHelpers.ReadProperty(jo, "SlaveIdProp", string.Empty);
            var slaveType = JsonHelpers.ReadProperty(jo, "SlaveTypeProp", string.Empty);
            var defaultGpioProvider = JsonHelpers.ReadProperty(jo, "DefaultGpioProvider", false);
            var optional = JsonHelpers.ReadProperty(jo, "Optional", false);
            var dcConfig = JsonHelpers.ReadProperty(jo, "DcConfig", null as MachineEthercatDcConfig);

            return new MachineCs1000Config(slaveId, slaveType, defaultGpioProvider, optional, dcConfig);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            MachineCs1000Config cs1000Config = value as MachineCs1000Config;
            if (cs1000Config == null)
                return;

            writer.WriteStartObject();
            // A type property is written before the data, and ReadJson does not read it back.
            JsonHelpers.WriteTypeProperty(writer, cs1000Config);
            JsonHelpers.WriteProperty(writer, "SlaveIdProp", cs1000Config.SlaveIdProp);
            JsonHelpers.WriteProperty(writer, "SlaveTypeProp", cs1000Config.SlaveTypeProp);
            JsonHelpers.WriteProperty(writer, "DefaultGpioProvider", cs1000Config.DefaultGpioProvider);
            JsonHelpers.WriteProperty(writer, "Optional", cs1000Config.Optional);
            JsonHelpers.WriteProperty(writer, "DcConfig", cs1000Config.DcConfig, serializer);
            writer.WriteEndObject();
        }
        #endregion
    }
}
