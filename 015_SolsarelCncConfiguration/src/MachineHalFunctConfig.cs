/*
 * Describes one HAL function to be attached to a thread, and renders it as an "addf" line.
 * GetHalEntry picks the prefix: InstanceOverride first, then the caller's instance. It joins the
 * prefix to Name with a dot only when both are non-empty. The converter stores Name, Thread and
 * Priority but not InstanceOverride, so objects read from JSON always have a null override.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Solsarel.Core;

namespace Solsarel.Cnc.Configuration
{
    // Function to add to a thread like servo-thread or base-thread....
    [JsonConverter(typeof(MachineHalFunctConfigJsonConverter))]
    public class MachineHalFunctConfig
    {
        public string InstanceOverride { get; }

        public string Name { get; }

        public string Thread { get; }

        /// <summary>
        /// Stored and serialized, but not used when building the addf line.
        /// </summary>
        public int Priority { get; }

        // Constructor....
        public MachineHalFunctConfig(string name, string thread, int priority, string instanceOverride = null)
        {
            InstanceOverride = instanceOverride;
            Name = name;
            Thread = thread;
            Priority = priority;
        }

        /// <summary>
        /// Example: instance "hm2_x.0", Name "read", Thread "servo-thread" gives "addf hm2_x.0.read
        /// servo-thread"; with instance "pid.0" and an empty Name it gives "addf pid.0
        /// servo-thread".
        /// </summary>
        public string GetHalEntry(string instance)
        {
            var pre = string.Empty;
            if (!string.IsNullOrEmpty(InstanceOverride))
            {
                pre = InstanceOverride;
            }
            else if (!string.IsNullOrEmpty(instance))
            {
                pre = instance;
            }

            // With no prefix the line starts straight with Name; with no Name the prefix stands
            // alone without a trailing dot.
            if (!string.IsNullOrEmpty(pre) && !string.IsNullOrEmpty(Name))
            {
                pre += ".";
            }

            // Invariant formatting keeps the output free of culture-specific formatting.
            return (FormattableString.Invariant($"addf {pre}{Name} {Thread}"));
        }
    }

    // Serializer for function config....
    public class MachineHalFunctConfigJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(MachineHalFunctConfig);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jObject = JObject.Load(reader);

            var name = jObject.ReadProperty("Name", string.Empty);
            var thread = jObject.ReadProperty("Thread", string.Empty);
            // A missing Priority reads as 0, and a missing Name or Thread reads as an empty
            // string.
            var priority = jObject.ReadProperty("Priority", 0);

            return new MachineHalFunctConfig(name, thread, priority, null);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var cfg = value as MachineHalFunctConfig;
            if (cfg == null)
            {
                return;
            }

            writer.WriteStartObject();

            writer.WriteProperty("Name", cfg.Name);
            writer.WriteProperty("Thread", cfg.Thread);
            writer.WriteProperty("Priority", cfg.Priority);

            writer.WriteEndObject();
        }
    }

}
