/*
 * Reads and writes MachineAxisInertiaConfig as a flat JSON object of twelve numeric properties,
 * each named after its C# property. ReadJson fills any missing property with the same value that
 * GetDefaultConfig uses, so an empty object {} gives the default values. WriteJson writes all
 * twelve back under the same names.
 */
using System;
using Solsarel.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solsarel.Cnc.Configuration
{
    public class MachineAxisInertiaConfigJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof (MachineAxisInertiaConfig);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jObj = JObject.Load(reader);

            // DOUBLE_MAX_VAL for MaxInertia, 0.0 for velocity and acceleration, and -1 for every
            // integer match the values in GetDefaultConfig.
            double maxInertia = jObj.ReadProperty("MaxInertia", MachineAxisInertiaConfig.DOUBLE_MAX_VAL);
            double maxVel = jObj.ReadProperty("MaxVelocity", 0.0);
            double maxAccel = jObj.ReadProperty("MaxAcceleration", 0.0);

            int speedK = jObj.ReadProperty("SpeedK", -1);
            int speedI = jObj.ReadProperty("SpeedI", -1);
            int positionK = jObj.ReadProperty("PositionK", -1);
            int inertia = jObj.ReadProperty("Inertia", -1);
            int friction = jObj.ReadProperty("Friction", -1);
            int feedForward = jObj.ReadProperty("FeedForward", -1);
            int firstTorqueTime = jObj.ReadProperty("FirstTorqueTime", -1);
            int forwardTorqueLimit = jObj.ReadProperty("ForwardTorqueLimit", -1);
            int reverseTorqueLimit = jObj.ReadProperty("ReverseTorqueLimit", -1);

            // The arguments follow the constructor's order: the three doubles first, then the nine
            // integers in declaration order.
            MachineAxisInertiaConfig retVal = new MachineAxisInertiaConfig(maxInertia, maxVel, maxAccel,
                speedK, speedI, positionK, inertia, friction, feedForward, firstTorqueTime, forwardTorqueLimit, reverseTorqueLimit);
            return retVal;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Values that are not inertia configs, and null, return before anything is written.
            MachineAxisInertiaConfig inertiaConfig = value as MachineAxisInertiaConfig;
            if (inertiaConfig == null)
                return;

            writer.WriteStartObject();
            {
                // Every property is written unconditionally, so -1 values and DOUBLE_MAX_VAL
                // appear in the output exactly as held.
                JsonHelpers.WriteProperty(writer, "MaxInertia", inertiaConfig.MaxInertia);
                JsonHelpers.WriteProperty(writer, "MaxVelocity", inertiaConfig.MaxVelocity);
                JsonHelpers.WriteProperty(writer, "MaxAcceleration", inertiaConfig.MaxAcceleration);
                JsonHelpers.WriteProperty(writer, "SpeedK", inertiaConfig.SpeedK);
                JsonHelpers.WriteProperty(writer, "SpeedI", inertiaConfig.SpeedI);
                JsonHelpers.WriteProperty(writer, "PositionK", inertiaConfig.PositionK);
                JsonHelpers.WriteProperty(writer, "Inertia", inertiaConfig.Inertia);
                JsonHelpers.WriteProperty(writer, "Friction", inertiaConfig.Friction);
                JsonHelpers.WriteProperty(writer, "FeedForward", inertiaConfig.FeedForward);
                JsonHelpers.WriteProperty(writer, "FirstTorqueTime", inertiaConfig.FirstTorqueTime);
                JsonHelpers.WriteProperty(writer, "ForwardTorqueLimit", inertiaConfig.ForwardTorqueLimit);
                JsonHelpers.WriteProperty(writer, "ReverseTorqueLimit", inertiaConfig.ReverseTorqueLimit);
            }
            writer.WriteEndObject();
        }
    }
}
