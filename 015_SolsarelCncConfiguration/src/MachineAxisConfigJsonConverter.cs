/*
 * Converts MachineAxisConfig to and from a JSON object for Newtonsoft.Json. ReadJson loads the
 * whole object into a JObject, reads each named property together with a default value, and passes
 * them all to the MachineAxisConfig constructor in a single call. Nested homing, GPIO, stepgen,
 * EtherCAT and inertia-table objects are read the same way. WriteJson writes the same property
 * names back. It leaves out an empty Key, a None RenderRole and null nested objects, and ReadJson
 * restores these as String.Empty, None and null.
 */
using System;
using System.Linq;
using Solsarel.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solsarel.Cnc.Configuration
{
    public class MachineAxisConfigJsonConverter : JsonConverter
    {
        /// <summary>
        /// Only the exact MachineAxisConfig type passes this equality check, so a subclass is not
        /// claimed by it.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof (MachineAxisConfig);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Loading the whole object first consumes it from the reader in one step. After that,
            // properties can be looked up by name whatever order they have in the JSON.
            JObject jObj = JObject.Load(reader);

            // The second argument of each ReadProperty call is its default and also fixes the
            // value type. For example, an axis with no AxisType is built as LINEAR and one with no
            // Index as 0.
            int index = jObj.ReadProperty("Index", 0);
            string coordinate = jObj.ReadProperty("Coordinate", string.Empty);
            string axisType = jObj.ReadProperty("AxisType", "LINEAR");
            double followingError = jObj.ReadProperty("FollowingError", 0.0);
            double minFollowingError = jObj.ReadProperty("MinFollowingError", 0.0);
            // Without limits in the JSON the axis gets -10000000000000.0 and 10000000000000.0, the
            // same numbers as MachineAxisInertiaConfig.DOUBLE_MIN_VAL and DOUBLE_MAX_VAL.
            double minLimit = jObj.ReadProperty("MinLimit", -10000000000000.0);
            double maxLimit = jObj.ReadProperty("MaxLimit", 10000000000000.0);
            bool allowMinLimitOverride = jObj.ReadProperty("AllowMinLimitOverride", false);
            bool allowMaxLimitOverride = jObj.ReadProperty("AllowMaxLimitOverride", false);
            double maxVelocity = jObj.ReadProperty("MaxVelocity", 0.0);
            double maxAccel = jObj.ReadProperty("MaxAcceleration", 0.0);
            double maxJerk = jObj.ReadProperty("MaxJerk", 0.0);
            bool allowTrajParamOverride = jObj.ReadProperty("AllowTrajParamOverride", false);
            string jogRequiredHomeAxes = jObj.ReadProperty("JogRequiredHomeAxes", string.Empty);
            bool fakeAxis = jObj.ReadProperty("FakeAxis", false);
            bool invertedAxis = jObj.ReadProperty("InvertedAxis", false);
            // WriteJson writes Key only when Key.Value is non-empty, so an empty key comes back
            // here as String.Empty.
            var key = jObj.ReadProperty("Key", String.Empty);
            // RenderRole is stored as the enum member name. Parsing ignores case, so "none" and
            // "None" both give AxisRenderRole.None. Any text that TryParse rejects also falls back
            // to None instead of throwing.
            var renderRoleStr = jObj.ReadProperty("RenderRole", AxisRenderRole.None.ToString());
            if (!Enum.TryParse(renderRoleStr, true, out AxisRenderRole renderRole))
            {
                renderRole = AxisRenderRole.None;
            }
            // Casting null gives each call a concrete type for its default, so an absent nested
            // object reaches the constructor as null.
            MachineAxisHomingConfig homingConfig = jObj.ReadProperty("HomingConfig",
                (MachineAxisHomingConfig) null);
            MachineGpioConfig enableGpio = jObj.ReadProperty("EnableGpio", (MachineGpioConfig) null);
            MachineGpioConfig faultGpio = jObj.ReadProperty("FaultGpio", (MachineGpioConfig) null);
            MachineGpioConfig positiveLimitGpio = jObj.ReadProperty("PositiveLimitGpio",
                (MachineGpioConfig) null);
            MachineGpioConfig negativeLimitGpio = jObj.ReadProperty("NegativeLimitGpio",
                (MachineGpioConfig) null);
            MachineStepgenConfig stepgenConfig = jObj.ReadProperty("StepgenConfig",
                (MachineStepgenConfig) null);
            MachineGpioConfig tandemEnableGpio = jObj.ReadProperty("TandemEnableGpio",
                (MachineGpioConfig) null);
            MachineStepgenConfig tandemStepgenConfig = jObj.ReadProperty("TandemStepgenConfig",
                (MachineStepgenConfig) null);

            MachineEthercatAxisConfig ecatConfig = jObj.ReadProperty("EthercatAxisConfig",
                (MachineEthercatAxisConfig) null);
            MachineAxisInertiaTableConfig inertiaTable = jObj.ReadProperty("InertiaTable",
                (MachineAxisInertiaTableConfig) null);
            // The argument order must follow the MachineAxisConfig constructor. Key and renderRole
            // go last even though they are read in the middle.
            MachineAxisConfig retVal = new MachineAxisConfig(index, coordinate, axisType, followingError, minFollowingError, minLimit, maxLimit,
                allowMinLimitOverride, allowMaxLimitOverride, 
                maxVelocity, maxAccel, maxJerk, allowTrajParamOverride,
                jogRequiredHomeAxes, fakeAxis, invertedAxis, 
                homingConfig, enableGpio, faultGpio, positiveLimitGpio, negativeLimitGpio, stepgenConfig, 
                tandemEnableGpio, tandemStepgenConfig, ecatConfig, inertiaTable, key, renderRole
            );
            return retVal;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Anything that is not a MachineAxisConfig, including null, returns before
            // WriteStartObject, so nothing at all is written for it.
            MachineAxisConfig axisConfig = value as MachineAxisConfig;
            if (axisConfig == null)
                return;

            writer.WriteStartObject();
            {
                // The type property is written before any data property.
                JsonHelpers.WriteTypeProperty(writer, axisConfig);

                JsonHelpers.WriteProperty(writer, "Index", axisConfig.Index);
                JsonHelpers.WriteProperty(writer, "Coordinate", axisConfig.Coordinate);
                if (!string.IsNullOrEmpty(axisConfig.Key.Value))
                    JsonHelpers.WriteProperty(writer, "Key", axisConfig.Key);

                // Ini-typed settings go through IniJsonHelpers and plain values through
                // JsonHelpers. Every name written here matches the name ReadJson looks up, which
                // keeps the round trip intact.
                IniJsonHelpers.WriteProperty(writer, "AxisType", axisConfig.AxisType);
                IniJsonHelpers.WriteProperty(writer, "FollowingError", axisConfig.FollowingError);
                IniJsonHelpers.WriteProperty(writer, "MinFollowingError", axisConfig.MinFollowingError);
                IniJsonHelpers.WriteProperty(writer, "MinLimit", axisConfig.MinLimit);
                IniJsonHelpers.WriteProperty(writer, "MaxLimit", axisConfig.MaxLimit);
                JsonHelpers.WriteProperty(writer, "AllowMinLimitOverride", axisConfig.AllowMinLimitOverride);
                JsonHelpers.WriteProperty(writer, "AllowMaxLimitOverride", axisConfig.AllowMaxLimitOverride);
                IniJsonHelpers.WriteProperty(writer, "MaxVelocity", axisConfig.MaxVelocity);
                IniJsonHelpers.WriteProperty(writer, "MaxAcceleration", axisConfig.MaxAcceleration);
                IniJsonHelpers.WriteProperty(writer, "MaxJerk", axisConfig.MaxJerk);
                JsonHelpers.WriteProperty(writer, "AllowTrajParamOverride", axisConfig.AllowTrajParamOverride);
                JsonHelpers.WriteProperty(writer, "JogRequiredHomeAxes", axisConfig.JogRequiredHomeAxes);
                JsonHelpers.WriteProperty(writer, "FakeAxis", axisConfig.FakeAxis);
                JsonHelpers.WriteProperty(writer, "InvertedAxis", axisConfig.InvertedAxis);
                // RenderRole is written as the member name, and only for roles other than None.
                // ReadJson parses that name back and treats a missing property as None, so the
                // value survives a round trip.
                if (axisConfig.RenderRole.Value != AxisRenderRole.None)
                {
                    writer.WritePropertyName("RenderRole");
                    writer.WriteValue(axisConfig.RenderRole.Value.ToString());
                }
                // HomingConfig is passed on even when it is null. Every nested object after it is
                // written only when non-null; otherwise it is left out and ReadJson's null default
                // applies.
                JsonHelpers.WriteProperty(writer, "HomingConfig", axisConfig.HomingConfig, serializer);
                if (axisConfig.EnableGpio != null)
                    JsonHelpers.WriteProperty(writer, "EnableGpio", axisConfig.EnableGpio, serializer);
                if (axisConfig.FaultGpio != null)
                    JsonHelpers.WriteProperty(writer, "FaultGpio", axisConfig.FaultGpio, serializer);
                if (axisConfig.PositiveLimitGpio != null)
                    JsonHelpers.WriteProperty(writer, "PositiveLimitGpio", axisConfig.PositiveLimitGpio, serializer);
                if (axisConfig.NegativeLimitGpio != null)
                    JsonHelpers.WriteProperty(writer, "NegativeLimitGpio", axisConfig.NegativeLimitGpio, serializer);
                if (axisConfig.StepgenConfig != null)
                    JsonHelpers.WriteProperty(writer, "StepgenConfig", axisConfig.StepgenConfig, serializer);
                if (axisConfig.TandemEnableGpio != null)
                    JsonHelpers.WriteProperty(writer, "TandemEnableGpio", axisConfig.TandemEnableGpio, serializer);
                if (axisConfig.TandemStepgenConfig != null)
                    JsonHelpers.WriteProperty(writer, "TandemStepgenConfig", axisConfig.TandemStepgenConfig, serializer);
                if (axisConfig.EthercatAxisConfig != null)
                    JsonHelpers.WriteProperty(writer, "EthercatAxisConfig", axisConfig.EthercatAxisConfig, serializer);
                if (axisConfig.InertiaTable != null)
                    JsonHelpers.WriteProperty(writer, "InertiaTable", axisConfig.InertiaTable, serializer);
            }
            writer.WriteEndObject();
        }
    }
}
