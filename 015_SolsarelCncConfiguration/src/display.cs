/*
 * Holds the DISPLAY section settings, writes them as INI keys, and round-trips four of them
 * through JSON. The display program key is fixed to mkwrapper in the constructor and is neither
 * read from nor written to JSON.
 */
using Solsarel.Core;
using System;
using System.Collections.Generic;
using System.Text;

namespace Solsarel.Cnc.Configuration
{
    [Newtonsoft.Json.JsonConverter(typeof(MachineDisplayConfigJsonConverter))]
    public class MachineDisplayConfig :
        IniSection,
        IMachineComponentConfig
    {
        public string ComponentConfigTitle => "Display";
        public int ComponentOutputPriority => int.MinValue;

        public MachineDisplayConfig(double cycletime, double minfeed, double maxfeed, string splashpath)
        {
            this.IniSectionTitle = "DISPLAY";

            // The constructor takes no parameter for this value. Every instance, including those
            // loaded from JSON, writes mkwrapper for the DISPLAY key.
            this.Display = new IniTitledProperty<string>("Display", "DISPLAY", "mkwrapper");
            this.CycleTime = new IniTitledProperty<double>("Cycle Time", "CYCLE_TIME", cycletime);
            this.MinFeed = new IniTitledProperty<double>("Minimum Feed Override", "MIN_FEED_OVERRIDE", minfeed);
            this.MaxFeed = new IniTitledProperty<double>("Maximum Feed Override", "MAX_FEED_OVERRIDE", maxfeed);
            this.SplashScreenPath = new IniTitledProperty<string>("Splash Image Path", "INTRO_GRAPHIC", splashpath);
        }
        
        public IniTitledProperty<string> Display { get; }
        public IniTitledProperty<double> CycleTime { get; }
        public IniTitledProperty<double> MinFeed { get; }
        public IniTitledProperty<double> MaxFeed { get; }
        public IniTitledProperty<string> SplashScreenPath { get; }

        public override void AppendIniData(StringBuilder sb, IEnumerable<ConfigKvp> opts)
        {
            // The base output comes first. The keys then follow in a fixed order: DISPLAY,
            // CYCLE_TIME, MIN_FEED_OVERRIDE, MAX_FEED_OVERRIDE, INTRO_GRAPHIC.
            base.AppendIniData(sb, opts);

            Display.AppendDefault(sb);
            CycleTime.AppendDouble(sb);
            MinFeed.AppendDouble(sb);
            MaxFeed.AppendDouble(sb);
            SplashScreenPath.AppendDefault(sb);
        }

        /// <summary>
        /// Defaults: zero cycle time, a feed override range from 0 to 1, and no splash image.
        /// </summary>
        public static MachineDisplayConfig GetDefaultConfig() => new MachineDisplayConfig(0, 0, 1, string.Empty);

        public static double DISPLAY_SCALED_VARIANCE = Math.Pow(10, 6); // Will allow 0.000001 cycle time variance (gmoccapy default iirc and also sane resolution for all cases I can dream of).
    }

    public class MachineDisplayConfigJsonConverter : Newtonsoft.Json.JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(MachineDisplayConfig));
        }

        public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            var jObject = Newtonsoft.Json.Linq.JObject.Load(reader);

            // Missing fields fall back to 0.0 or an empty string. A missing MaxFeed therefore
            // gives 0.0, not the 1 used by GetDefaultConfig.
            var cycletime = jObject.ReadProperty("CycleTime", 0.0);
            var minfeed = jObject.ReadProperty("MinFeed", 0.0);
            var maxfeed = jObject.ReadProperty("MaxFeed", 0.0);
            var splashpath = jObject.ReadProperty("SplashScreenPath", string.Empty);

            return new MachineDisplayConfig(cycletime, minfeed, maxfeed, splashpath);
        }

        public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
        {
            // Writes nothing for a null or non-display value.
            if ((value as MachineDisplayConfig) is var cfg && (cfg == null))
                return;

            writer.WriteStartObject();
            writer.WriteTypeProperty(cfg);
            writer.WriteProperty("CycleTime", cfg.CycleTime);
            writer.WriteProperty("MinFeed", cfg.MinFeed);
            writer.WriteProperty("MaxFeed", cfg.MaxFeed);
            writer.WriteProperty("SplashScreenPath", cfg.SplashScreenPath);
            writer.WriteEndObject();
        }
    }
}
