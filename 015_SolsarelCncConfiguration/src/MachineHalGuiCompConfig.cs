/*
 * Describes one GUI HAL component and its pins, and writes that component's HAL block. The block
 * holds a comment, "newcomp", one "newpin" per pin, "ready", and then each pin's net connections.
 * The options are scanned for a "gpiog" key with the value "CS1000", both compared ignoring case
 * and whitespace. If found, a flag goes to every pin's net connection. OverlayOnBase merges this
 * config onto a base one, matching pins by "Name.Value".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Solsarel.Core;
using Solsarel.Core.Gui;

namespace Solsarel.Cnc.Configuration
{
    [JsonConverter(typeof(MachineHalGuiCompConfigJsonConverter))]
    public class MachineHalGuiCompConfig : IHalComponent, IHalEntry, IOverlayableConfig
    {
        private const string OPT_KEY_GPIOGATEWAY = "gpiog";
        private const string OPT_VAL_CS1000 = "CS1000";

        public TitledProperty<string> Name { get; }

        /// <summary>
        /// Used as both the component name and the instance passed to each pin, so pin names become
        /// "&lt;name&gt;.&lt;pin&gt;".
        /// </summary>
        public string ComponentName => Name.Value;

        /// <summary>
        /// Not read by AppendHalEntry, which uses ComponentName instead, and not kept by
        /// OverlayOnBase or the JSON converter.
        /// </summary>
        public string Instance { get; set; }

        public IReadOnlyCollection<MachineHalGuiPinConfig> Pins => pins_.AsReadOnly();
        private readonly List<MachineHalGuiPinConfig> pins_ = new List<MachineHalGuiPinConfig>();

        /// <summary>
        /// A null pins argument leaves the component with no pins; otherwise pins keep their input
        /// order.
        /// </summary>
        public MachineHalGuiCompConfig(string name, params IEnumerable<MachineHalGuiPinConfig> pins)
        {
            // Set name from options....
            Name = new TitledProperty<string>("Name", name);

            if (pins != null)
            {
                foreach (var pin in pins)
                {
                    pins_.Add(pin);
                }
            }
        }

        /// <summary>
        /// All pin declarations are written between newcomp and ready. The net connections come
        /// only after ready, once every pin exists.
        /// </summary>
        public void AppendHalEntry(StringBuilder sb, MachineConfigCommonComponents commonComponents, IEnumerable<ConfigKvp> opts)
        {
            // Start decleration...
            sb.AppendIniComment($"Gui Component - {ComponentName}");
            sb.AppendUnixLine(FormattableString.Invariant($"newcomp {ComponentName}"));

            // Add pin decleration....
            foreach (var pin in pins_)
            {
                pin.AppendPinDecleration(sb, ComponentName);
            }

            // Complete...
            sb.AppendUnixLine(FormattableString.Invariant($"ready {ComponentName}"));

            // Check to see if cs1000 swap is in place....
            var swapCs1000 = false;
            if (opts != null)
            {
                // Any single matching entry turns the swap on; with no match FirstOrDefault
                // returns null and the flag stays false.
                var gpiog = opts.FirstOrDefault((x) => (x.Key.CompareLowerNoWhitespace(OPT_KEY_GPIOGATEWAY)) && (x.Value.CompareLowerNoWhitespace(OPT_VAL_CS1000)));
                if (gpiog != null)
                {
                    swapCs1000 = true;
                }
            }

            // Append pin gpio connection....
            foreach (var pin in pins_)
            {
                // Each pin also receives the shared common components, which it uses to find its
                // child GPIO instance.
                pin.AppendNetConnection(sb, ComponentName, commonComponents, swapCs1000);
            }
        }

        public static MachineHalGuiCompConfig GetDefaultConfig()
        {
            // An empty name and null pins give a component with no pins.
            return new MachineHalGuiCompConfig(string.Empty, null);
        }

        /// <summary>
        /// A null base returns this object unchanged. Otherwise a new component is built: its name
        /// is resolved from this, the base and a default, and its pins are merged by matching pin
        /// name.
        /// </summary>
        public object OverlayOnBase(object baseConfig)
        {
            if (baseConfig == null)
            {
                return this;
            }

            var bc = GetDefaultConfig();
            // The cast throws InvalidCastException if the base is of another type.
            var o = (MachineHalGuiCompConfig)baseConfig;
            return new MachineHalGuiCompConfig(
                OverlayHelpers.OverlayOnBase(Name, o.Name, bc.Name),
                OverlayHelpers.OverlayOnBase<MachineHalGuiPinConfig>(Pins, o.Pins, "Name.Value")
            );
        }
    }

    public class MachineHalGuiCompConfigJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(MachineHalGuiCompConfig);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jObject = JObject.Load(reader);

            var name = jObject.ReadProperty("Name", string.Empty);
            var pins = jObject.ReadList<MachineHalGuiPinConfig>("Pins");

            // Only Name and Pins are read, so Instance is unset on objects read from JSON.
            return new MachineHalGuiCompConfig(
                name, 
                pins
                );
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var cfg = value as MachineHalGuiCompConfig;
            if (cfg == null)
            {
                return;
            }

            writer.WriteStartObject();

            writer.WriteProperty("Name", cfg.Name);
            writer.WriteArray("Pins", cfg.Pins, serializer);

            writer.WriteEndObject();
        }
    }
}
