/*
 * Converts MachineStepgenConfig to and from JSON. ReadJson loads the object into a JObject and
 * reads each field by the same name WriteJson writes it under, then passes all values to the
 * constructor in its parameter order. Unlike the section converters, it writes no type property.
 */
using System;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Solsarel.Core;

namespace Solsarel.Cnc.Configuration
{
    public class MachineStepgenConfigJsonConverter
        : JsonConverter
    {
        public override Boolean CanConvert(Type objectType)
        {
            return (objectType == typeof(MachineStepgenConfig));
        }

        public override Object ReadJson(JsonReader reader, Type objectType, 
            Object existingValue, JsonSerializer serializer)
        {
            var jobj = JObject.Load(reader);

            // Index and the four nanosecond timings fall back to 0 when absent.
            var index = jobj.ReadProperty<Int32>("Index", 0);

            // The velocity, acceleration and scale fall back to DOUBLE_MAX_VAL (1e13), not 0, when
            // the key is missing.
            var maxVel = jobj.ReadProperty<Double>("StepGenMaxVelocity",
                MachineStepgenConfig.DOUBLE_MAX_VAL);

            var maxAccel = jobj.ReadProperty<Double>("StepGenMaxAcceleration",
                MachineStepgenConfig.DOUBLE_MAX_VAL);

            // A missing GPIO entry yields null, which the constructor stores unchanged.
            var dirGpio = jobj.ReadProperty<MachineGpioConfig>("DirGpio", null);

            var dirSetupTimeNs = jobj.ReadProperty<Int32>("DirSetupTimeNs", 0);

            var dirHoldTimeNs = jobj.ReadProperty<Int32>("DirHoldTimeNs", 0);

            var stepGpio = jobj.ReadProperty<MachineGpioConfig>("StepGpio", null);

            var stepLengthTimeNs = jobj.ReadProperty<Int32>("StepLengthTimeNs", 0);

            var stepSpaceTimeNs = jobj.ReadProperty<Int32>("StepSpaceTimeNs", 0);

            var stepScale = jobj.ReadProperty<Double>("StepScale",
                MachineStepgenConfig.DOUBLE_MAX_VAL);

            // The argument order here matches the constructor exactly: stepLength comes before
            // stepSpace, even though WriteJson writes them in the same relative order.
            var cfg = new MachineStepgenConfig(index, maxVel, maxAccel,
                dirGpio, dirSetupTimeNs, dirHoldTimeNs, stepGpio,
                stepLengthTimeNs, stepSpaceTimeNs, stepScale);

            return cfg;
        }

        public override void WriteJson(JsonWriter writer, Object value, 
            JsonSerializer serializer)
        {
            var cfg = (value as MachineStepgenConfig);
            if (cfg == null)
            {
                return;
            }

            writer.WriteStartObject();

            writer.WriteProperty<Int32>("Index", cfg.Index);

            writer.WriteProperty<Double>("StepGenMaxVelocity", cfg.StepGenMaxVelocity);
            writer.WriteProperty<Double>("StepGenMaxAcceleration", cfg.StepGenMaxAcceleration);

            // The GPIO objects are written with the serializer passed in, so nested configs go
            // through it rather than being written as plain values.
            writer.WriteProperty("DirGpio", cfg.DirGpio, serializer);

            writer.WriteProperty<Int32>("DirSetupTimeNs", cfg.DirSetupTimeNs);
            writer.WriteProperty<Int32>("DirHoldTimeNs", cfg.DirHoldTimeNs);

            writer.WriteProperty("StepGpio", cfg.StepGpio, serializer);

            writer.WriteProperty<Int32>("StepLengthTimeNs", cfg.StepLengthTimeNs);
            writer.WriteProperty<Int32>("StepSpaceTimeNs", cfg.StepSpaceTimeNs);

            writer.WriteProperty<Double>("StepScale", cfg.StepScale);

            writer.WriteEndObject();
        }
    }
}
