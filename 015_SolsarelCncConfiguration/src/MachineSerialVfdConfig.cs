/*
 * Describes a serial VFD spindle drive and writes the Machinekit HAL commands that load its
 * user-space driver on a serial device and wire its pins into the motion controller.
 * AppendHalEntry does all of the writing, and only when the machine options carry a nameplate RPM
 * entry. Options read from the same list set the nameplate, limit and minimum speeds. As a side
 * effect it records the maximum and minimum spindle speed in MinSpindleSpeed and MaxSpindleSpeed.
 * A companion JSON converter reads and writes the serial settings in a fixed property order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Solsarel.Core;
using Solsarel.Core.Gui;
using static System.FormattableString;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Solsarel.Cnc.Configuration
{
    [JsonConverter(typeof(MachineSerialVfdConfigJsonConverter))]
    public class MachineSerialVfdConfig : IHalEntry
    {
        /// <summary>
        /// Option keys looked up in the opts passed to AppendHalEntry; MachineSpindleConfig exposes
        /// the same four speed keys as flash-configurable values, so the names must stay in step
        /// between the two classes.
        /// </summary>
        public const string OPT_KEY_SPINDLE_RPM = "VFD_SPINDLE_RPM";
        public const string OPT_KEY_SPINDLE_HZ = "VFD_SPINDLE_HZ";
        public const string OPT_KEY_SPINDLE_RPM_LIM = "VFD_SPINDLE_RPM_LIM";
        public const string OPT_KEY_SPINDLE_RPM_MIN_LIM = "VFD_SPINDLE_RPM_MIN_LIM";
        /// <summary>
        /// Used by GetDefaultConfig as the default SerialDevice value.
        /// </summary>
        public const string OPT_KEY_SPINDLE_PORT = "/dev/ttyS0";

        public TitledProperty<string> ModuleName { get; }
        public TitledProperty<string> HalName { get; }
        public TitledProperty<int> SlaveAddress { get; }
        public TitledProperty<string> SerialDevice { get; }
        public TitledProperty<int> Baud { get; }
        public TitledProperty<int> DataBits { get; }
        public TitledProperty<SerialVfdParityType> Parity { get; }
        public TitledProperty<int> StopBits { get; }
        public MachineGpioConfig PowerControlGpio { get; }

        /// <summary>
        /// Both speed properties keep 0 until AppendHalEntry parses a matching option, so they are
        /// only meaningful after HAL generation has run with those options.
        /// </summary>
        public double MinSpindleSpeed { get; private set; }
        public double MaxSpindleSpeed { get; private set; }

        public MachineSerialVfdConfig(
            string moduleName,
            string halName,
            int slaveAddress,
            string serialDevice,
            int baud,
            int databits,
            SerialVfdParityType parity,
            int stopbits,
            MachineGpioConfig powerControlGpio)
        {
            ModuleName = new TitledProperty<string>("Module Name", moduleName);
            HalName = new TitledProperty<string>("Hal Name", halName);
            SlaveAddress = new TitledProperty<int>("Slave Address", slaveAddress);
            SerialDevice = new TitledProperty<string>("Serial Device", serialDevice);
            Baud = new TitledProperty<int>("Baud Rate", baud);
            DataBits = new TitledProperty<int>("Data Bits", databits);
            Parity = new TitledProperty<SerialVfdParityType>("Parity", parity);
            StopBits = new TitledProperty<int>("Stop Bits", stopbits);
            PowerControlGpio = powerControlGpio;
        }

        /// <summary>
        /// Emits the whole VFD section or nothing. The driver is loaded with its own name as both
        /// module and instance, on the configured serial device. Then spindle enable, speed command
        /// and at-speed are netted to motion, the alarm is netted, and err-reset is set. The
        /// optional power-control GPIO follows, and last come the speed setp lines taken from the
        /// options.
        /// </summary>
        public void AppendHalEntry(StringBuilder sb, MachineConfigCommonComponents commonComps, IEnumerable<ConfigKvp> opts)
        {
            // If opts is null the null-conditional makes the whole expression null, so a missing
            // option list is treated the same as a missing VFD_SPINDLE_RPM key and not even the
            // section comment is written.
            if (opts?.FirstOrDefault(
                x => x.Key.CompareLowerNoWhitespace(OPT_KEY_SPINDLE_RPM)) == null)
            {
                return;
            }

            sb.AppendIniComment("Serial VFD");
            sb.AppendUnixLine(Invariant($"loadusr -W {ModuleName.Value} -m {ModuleName.Value} -p {SerialDevice.Value}"));
            sb.AppendHalNewNetConnection("spindle-on", "motion.spindle-on", $"{ModuleName.Value}.spindle-on");
            sb.AppendHalNewNetConnection("spindle-speed", "motion.spindle-speed-out", $"{ModuleName.Value}.speed-command");
            sb.AppendHalNewNetConnection("spindle-at-speed", $"{ModuleName.Value}.at-speed", "motion.spindle-at-speed");
            sb.AppendHalNetConnection("spindle-err", $"{ModuleName.Value}.gated-alarm");
            sb.AppendUnixLine("setp " + ModuleName.Value + ".err-reset 1");

            if (PowerControlGpio != null)
            {
                // AppendHalConfig is called even when no GPIO instance is found; only the mach-en
                // net depends on a non-null instance.
                var instance = commonComps.GetGpioInstance(PowerControlGpio);
                PowerControlGpio.AppendHalConfig(sb, instance);
                if (instance != null)
                {
                    sb.AppendHalNetConnection("mach-en", PowerControlGpio.GetHalGpioTag(instance));
                }
            }

            // Starts as the nameplate RPM and is replaced by VFD_SPINDLE_RPM_LIM when that key is
            // present. For example, RPM 24000 with limit 18000 gives nameplate-RPM 24000 but
            // rpm-limit, spindle-speed-max and MaxSpindleSpeed of 18000.
            string definedSpeed = null;
            var spindle_rpm_opt = opts?.FirstOrDefault(
                x => x.Key.CompareLowerNoWhitespace(OPT_KEY_SPINDLE_RPM));
            if (spindle_rpm_opt != null)
            {
                // Values are trimmed but otherwise passed to HAL as raw text; no numeric check
                // happens before the setp line is written.
                definedSpeed = spindle_rpm_opt.Value.Trim();
                sb.AppendUnixLine(Invariant($"setp {ModuleName.Value}.nameplate-RPM {definedSpeed}"));
            }
            var spindle_hz_opt = opts?.FirstOrDefault(
                x => x.Key.CompareLowerNoWhitespace(OPT_KEY_SPINDLE_HZ));
            if (spindle_hz_opt != null)
            {
                sb.AppendUnixLine(Invariant($"setp {ModuleName.Value}.nameplate-HZ {spindle_hz_opt.Value.Trim()}"));
            }


            var spindle_lim_opt = opts?.FirstOrDefault(
                x => x.Key.CompareLowerNoWhitespace(OPT_KEY_SPINDLE_RPM_LIM));
            if (spindle_lim_opt != null)
            {
                definedSpeed = spindle_lim_opt.Value.Trim();
            }
            if (definedSpeed != null)
            {
                sb.AppendUnixLine(Invariant($"setp {ModuleName.Value}.rpm-limit {definedSpeed}"));
                sb.AppendUnixLine(Invariant($"setp motion.spindle-speed-max {definedSpeed}"));
                // TryParse uses the current culture; a non-numeric value still reaches the HAL
                // lines but leaves MaxSpindleSpeed at its previous value.
                if (double.TryParse(definedSpeed, out double mspeed))
                {
                    MaxSpindleSpeed = mspeed;
                }
            }

            var spindle_min_opt = opts?.FirstOrDefault(
                x => x.Key.CompareLowerNoWhitespace(OPT_KEY_SPINDLE_RPM_MIN_LIM));
            if (spindle_min_opt != null)
            {
                var rpm = spindle_min_opt.Value.Trim();
                sb.AppendUnixLine(Invariant($"setp {ModuleName.Value}.rpm-min-limit {rpm}"));
                sb.AppendUnixLine(Invariant($"setp motion.spindle-speed-min {rpm}"));
                // Same pattern as the maximum: the raw text goes to both setp lines and
                // MinSpindleSpeed changes only if the text parses as a double.
                if (double.TryParse(spindle_min_opt.Value.Trim(), out double mspeed))
                {
                    MinSpindleSpeed = mspeed;
                }
            }
        }

        /// <summary>
        /// Defaults are slave address 1, 19200 baud, 8 data bits, even parity and 1 stop bit, with
        /// an empty module name and a default power-control GPIO.
        /// </summary>
        public static MachineSerialVfdConfig GetDefaultConfig()
        {
            return new MachineSerialVfdConfig(
                string.Empty,
                "spindle-vfd",
                1,
                OPT_KEY_SPINDLE_PORT,
                19200,
                8,
                SerialVfdParityType.Even,
                1,
                MachineGpioConfig.GetDefaultConfig());
        }

        /// <summary>
        /// Maps Even to "E" and Odd to "O"; every other parity value, including any future enum
        /// member, falls through to "N".
        /// </summary>
        private string GetParityChar()
        {
            if (Parity.Value == SerialVfdParityType.Even)
            {
                return "E";
            }
            else if (Parity.Value == SerialVfdParityType.Odd)
            {
                return "O";
            }
            else
            {
                return "N";
            }
        }
    }

    public class MachineSerialVfdConfigJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(MachineSerialVfdConfig);
        }

        /// <summary>
        /// Missing fields fall back to empty strings, address 1 and zero for the numeric serial
        /// settings, not to the GetDefaultConfig values. Parity is read as an integer and cast, so
        /// a stored number outside the enum's members is kept as is.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jo = JObject.Load(reader);
            var moduleName = jo.ReadProperty("ModuleName", string.Empty);
            var halName = jo.ReadProperty("HalName", string.Empty);
            var slaveAddress = jo.ReadProperty("SlaveAddress", 1);

            var serialDevice = jo.ReadProperty("SerialDevice", string.Empty);
            var baud = jo.ReadProperty("Baud", 0);
            var databits = jo.ReadProperty("DataBits", 0);
            var parity = jo.ReadProperty("Parity", 0);
            var stopbits = jo.ReadProperty("StopBits", 0);

            var powerControlGpio = jo.ReadProperty<MachineGpioConfig>("PowerControlGpio", null);
            return new MachineSerialVfdConfig(moduleName, halName, slaveAddress, serialDevice, baud, databits, (SerialVfdParityType)parity, stopbits, powerControlGpio);
        }

        /// <summary>
        /// Properties are written under the same names ReadJson looks for, so a file written here
        /// reads back into an equal configuration.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // custom ordering for better user experience while editing file
            if (!(value is MachineSerialVfdConfig mah))
            {
                // A value of any other type produces no output at all, not even an empty object.
                return;
            }

            writer.WriteStartObject();
            writer.WriteProperty("ModuleName", mah.ModuleName);
            writer.WriteProperty("HalName", mah.HalName);
            writer.WriteProperty("SlaveAddress", mah.SlaveAddress);

            writer.WriteProperty("SerialDevice", mah.SerialDevice);
            writer.WriteProperty("Baud", mah.Baud);
            writer.WriteProperty("DataBits", mah.DataBits);
            writer.WriteProperty("Parity", mah.Parity);
            writer.WriteProperty("StopBits", mah.StopBits);

            writer.WriteProperty("PowerControlGpio", mah.PowerControlGpio, serializer);
            writer.WriteEndObject();
        }
    }
}
