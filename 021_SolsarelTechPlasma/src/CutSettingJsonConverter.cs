/*
 * Maps a CutSetting to a flat JSON object with one property per constructor argument, and back
 * again. ReadJson reads the fields by name and passes them by position to the fifteen-argument
 * constructor. WriteJson writes the same names and trims the two pressure strings. The
 * JsonConverter attribute on CutSetting routes every CutSetting through this class, including the
 * elements of a cut setting table.
 */
using System;
using Solsarel.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solsarel.Tech.Plasma
{
    public class CutSettingJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(CutSetting);

        public override object ReadJson(JsonReader reader, Type objectType,
            object existingValue, JsonSerializer serializer)
        {
            JObject obj = JObject.Load(reader);
            int id = obj.ReadProperty<int>("Id");
            // A setting made by the parameterless CutSetting constructor has Id -1. Its JSON is
            // written in full, but it reads back here as null, not as an object.
            if (id <= 0)
            {
                return null;
            }
            int rev = obj.ReadProperty<int>("Revision");
            double mt = obj.ReadProperty<double>("MaterialThickness");
            int quality = obj.ReadProperty<int>("Quality");
            double pheight = obj.ReadProperty<double>("PierceHeight");
            double pdelay = obj.ReadProperty<double>("PierceDelay");
            double cheight = obj.ReadProperty<double>("CutHeight");
            double cfeed = obj.ReadProperty<double>("CutFeed");
            double voltage = obj.ReadProperty<double>("Voltage");
            double kerf = obj.ReadProperty<double>("Kerf");
            double rapid = obj.ReadProperty<double>("RapidHeight");
            double rplane = obj.ReadProperty<double>("RPlane");
            double current = obj.ReadProperty<double>("Current");
            // The pressures are kept as strings, not numbers, and fall back to an empty string
            // when absent.
            string plasma = obj.ReadProperty<string>("PlasmaPressure", string.Empty);
            string shield = obj.ReadProperty<string>("ShieldPressure", string.Empty);
            // The argument order must match the constructor exactly. Many of the parameters are
            // adjacent doubles, so swapping two of them, for example pheight and cheight, still
            // compiles but silently exchanges their values.
            return new CutSetting(
                id, rev,
                mt,
                quality,
                pheight, pdelay, cheight, cfeed,
                voltage, kerf, rapid, rplane,
                current,
                plasma, shield);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            CutSetting data = value as CutSetting;
            // A null value, or an object that is not a CutSetting, writes nothing.
            if (ReferenceEquals(data, null))
            {
                return;
            }

            writer.WriteStartObject();
            writer.WriteProperty("Id", data.Id);
            writer.WriteProperty("Revision", data.Revision);
            writer.WriteProperty("MaterialThickness", data.MaterialThickness);
            writer.WriteProperty("Quality", data.Quality);
            writer.WriteProperty("PierceHeight", data.PierceHeight);
            writer.WriteProperty("PierceDelay", data.PierceDelay);
            writer.WriteProperty("CutHeight", data.CutHeight);
            writer.WriteProperty("CutFeed", data.CutFeed);
            writer.WriteProperty("Voltage", data.Voltage);
            writer.WriteProperty("Kerf", data.Kerf);
            writer.WriteProperty("RapidHeight", data.RapidHeight);
            writer.WriteProperty("RPlane", data.RPlane);
            writer.WriteProperty("Current", data.Current);
            // Trimming on write stores " 80 " as "80". Equals compares pressures with ==, so a
            // setting read back this way is not Equal to an untrimmed original. A null pressure
            // stays null.
            writer.WriteProperty("PlasmaPressure", data.PlasmaPressure?.Trim());
            writer.WriteProperty("ShieldPressure", data.ShieldPressure?.Trim());
            writer.WriteEndObject();
        }
    }
}
