/*
 * Describes one pin of a GUI component: it declares the pin with "newpin" and connects it to a
 * net, optionally through a child pin. AppendNetConnection chooses the child: ChildOverride comes
 * first, else ChildGpio. ChildGpio is looked up through the common components and also writes that
 * GPIO's own HAL config. Output pins connect from the GUI pin to the child. Input pins connect
 * from the child to the GUI pin, or just join the net when there is no child. When the CS1000 flag
 * is set, the "enable" pin of "gui-laser" passes pin number 72 to the GPIO calls instead of -1.
 */
using Solsarel.Core;
using Solsarel.Core.Gui;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Runtime.CompilerServices;
using System.Text;

namespace Solsarel.Cnc.Configuration
{
    [JsonConverter(typeof(MachineHalGuiPinConfigJsonConverter))]
    public class MachineHalGuiPinConfig : IOverlayableConfig
    {
        public TitledProperty <string> Name { get; }

        public TitledProperty<bool> IsOutput { get; }

        public TitledProperty<string> PinType { get; }

        public TitledProperty<string> Net { get; }

        public TitledProperty<string> ChildOverride { get; }

        /// <summary>
        /// This is a plain object rather than a titled property, and it may be null.
        /// </summary>
        public MachineGpioConfig ChildGpio { get; }

        /// <summary>
        /// The defaults make an input pin with no child GPIO; a null childOverride is still wrapped
        /// in a titled property.
        /// </summary>
        public MachineHalGuiPinConfig(string name, string net, string pinType, bool isOutput = false, MachineGpioConfig childGpio = null, string childOverride = null)
        {
            // Set properties....
            Name = new TitledProperty<string>("Name", name);

            Net = new TitledProperty<string>("Net", net);

            PinType = new TitledProperty<string>("Pin Type", pinType);

            IsOutput = new TitledProperty<bool>("Is Output", isOutput);

            ChildGpio = childGpio;

            ChildOverride = new TitledProperty<string>("Child Override", childOverride);
        }

        /// <summary>
        /// Example: instance "gui-laser", Name "enable", PinType "bit", output true gives "newpin
        /// gui-laser gui-laser.enable bit out".
        /// </summary>
        public void AppendPinDecleration(StringBuilder sb, string instance)
        {
            var dir = IsOutput.Value ? "out" : "in";
            sb.AppendUnixLine(FormattableString.Invariant($"newpin {instance} {GetFullPinName(instance)} {PinType.Value} {dir}"));
        }

        public void AppendNetConnection(StringBuilder sb, string instance, MachineConfigCommonComponents commonComponents, bool swapCs1000)
        {
            // Get full pin name...
            var pinName = GetFullPinName(instance);

            // Get child pin name...
            string childPin = null;
            // An override wins even when ChildGpio is set, and in that case no GPIO HAL config is
            // written for this pin.
            if (!string.IsNullOrEmpty(ChildOverride.Value))
            {
                // Using override is simple....
                childPin = ChildOverride.Value;
            }
            else if (ChildGpio != null)
            {
                // Only cs1000 has an y/z inv on pin7 port0...
                var pinNum = -1;
                // With no swap, or for any other pin, pinNum stays -1 when passed to the GPIO
                // calls.
                if (swapCs1000)
                {
                    // only override laser enable...
                    if (instance.CompareLowerNoWhitespace("gui-laser") && Name.Value.CompareLowerNoWhitespace("enable"))
                    {
                        pinNum = 72;
                    }
                }

                // Use the config...
                var gpio = commonComponents.GetGpioInstance(ChildGpio);
                if (gpio != null)
                {
                    // The GPIO HAL config is written before the net line that uses its tag.
                    ChildGpio.AppendHalConfig(sb, gpio, pinNum);
                    childPin = ChildGpio.GetHalGpioTag(gpio, pinNum);
                }
            }

            // Add the connections, depends if in or out...
            if (IsOutput.Value)
            {
                // From gui to child....
                HalHelpers.AppendHalNewNetConnection(sb, Net.Value, pinName, childPin);
            }
            else
            {
                // Child to to gui...
                if (!string.IsNullOrEmpty(childPin))
                {
                    // With a child present, the child pin comes first and the GUI pin second.
                    HalHelpers.AppendHalNewNetConnection(sb, Net.Value, childPin, pinName);
                }
                else
                {
                    // With no child, the GUI pin is only joined to the named net.
                    HalHelpers.AppendHalNetConnection(sb, Net.Value, GetFullPinName(instance));
                }
            }
        }

        // Get the full HAL name for this pin....
        private string GetFullPinName(string instance)
        {
            // Example: instance "gui-laser" and Name "enable" give "gui-laser.enable".
            return FormattableString.Invariant($"{instance}.{Name.Value}");
        }

        public static MachineHalGuiPinConfig GetDefaultConfig()
        {
            // In the default, ChildOverride is an empty string rather than null.
            return new MachineHalGuiPinConfig(string.Empty, string.Empty, string.Empty, false, null, string.Empty);
        }

        /// <summary>
        /// A null base returns this object. Otherwise each titled field is resolved from this, the
        /// base and a default instance. ChildGpio is merged from this and the base only.
        /// </summary>
        public object OverlayOnBase(object baseConfig)
        {
            if (baseConfig == null)
            {
                return this;
            }

            var bc = GetDefaultConfig();
            // The cast throws InvalidCastException if the base is of another type.
            var o = (MachineHalGuiPinConfig)baseConfig;
            return new MachineHalGuiPinConfig(
                OverlayHelpers.OverlayOnBase(Name, o.Name, bc.Name),
                OverlayHelpers.OverlayOnBase(Net, o.Net, bc.Net),
                OverlayHelpers.OverlayOnBase(PinType, o.PinType, bc.PinType),
                OverlayHelpers.OverlayOnBase(IsOutput, o.IsOutput, bc.IsOutput),
                OverlayHelpers.OverlayOnBase<MachineGpioConfig>(ChildGpio, o.ChildGpio),
                OverlayHelpers.OverlayOnBase(ChildOverride, o.ChildOverride, bc.ChildOverride)
            );
        }
    }

    public class MachineHalGuiPinConfigJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(MachineHalGuiPinConfig);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jObject = JObject.Load(reader);

            var name = jObject.ReadProperty("Name", string.Empty);
            var isOutput = jObject.ReadProperty("IsOutput", false);
            var net = jObject.ReadProperty("Net", string.Empty);
            var pinType = jObject.ReadProperty("PinType", string.Empty);

            // A missing ChildGpio or ChildOverride reads as null, which the constructor accepts.
            var childGpio = jObject.ReadProperty<MachineGpioConfig>("ChildGpio", null);
            var childOverride = jObject.ReadProperty<string>("ChildOverride", null);

            return new MachineHalGuiPinConfig(name, net, pinType, isOutput, childGpio, childOverride);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var cfg = value as MachineHalGuiPinConfig;
            if (cfg == null)
            {
                return;
            }

            writer.WriteStartObject();

            writer.WriteProperty("Name", cfg.Name);
            writer.WriteProperty("IsOutput", cfg.IsOutput);
            writer.WriteProperty("Net", cfg.Net);
            writer.WriteProperty("PinType", cfg.PinType);

            // The constructor always creates ChildOverride, so this entry is written for every
            // pin, even when its value is null.
            if (cfg.ChildOverride != null)
            {
                writer.WriteProperty("ChildOverride", cfg.ChildOverride);
            }

            // ChildGpio is written only when set, and it goes through the serializer.
            if (cfg.ChildGpio != null)
            {
                writer.WriteProperty("ChildGpio", cfg.ChildGpio, serializer);
            }

            writer.WriteEndObject();
        }
    }
}
