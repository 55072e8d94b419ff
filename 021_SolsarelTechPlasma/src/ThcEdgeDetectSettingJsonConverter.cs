/*
 * Reads and writes a ThcEdgeDetectSetting as a flat JSON object. Each key is taken with nameof
 * from the matching property, so renaming a property also changes its JSON key.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Solsarel.Core;

namespace Solsarel.Tech.Plasma
{
  public class ThcEdgeDetectSettingJsonConverter : JsonConverter
  {
    public override Boolean CanConvert(Type objectType)
    {
      return objectType == typeof(ThcEdgeDetectSetting);
    }

    public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
    {
      var obj = JObject.Load(reader);

      int id = JsonHelpers.ReadProperty<Int32>(obj, nameof(ThcEdgeDetectSetting.Id), 0);
      // An Id of zero or below yields null instead of an entry. This includes the fallback 0
      // passed for the Id and the -1 given by the parameterless constructor.
      if(id <= 0) { return (null); }

      int revision = JsonHelpers.ReadProperty<Int32>(obj, nameof(ThcEdgeDetectSetting.Revision), 0);
      // These calls omit the generic argument; the 0.0d fallback lets the compiler infer Double.
      double min = JsonHelpers.ReadProperty(obj, nameof(ThcEdgeDetectSetting.MaterialThicknessMin), 0.0d);
      double max = JsonHelpers.ReadProperty(obj, nameof(ThcEdgeDetectSetting.MaterialThicknessMax), 0.0d);
      double slope = JsonHelpers.ReadProperty(obj, nameof(ThcEdgeDetectSetting.PositiveSlope), 0.0d);
      double edge = JsonHelpers.ReadProperty(obj, nameof(ThcEdgeDetectSetting.EdgeBound), 0.0d);
      double sample = JsonHelpers.ReadProperty(obj, nameof(ThcEdgeDetectSetting.SampleSlope), 0.0d);

      return new ThcEdgeDetectSetting(id, revision, min, max, slope, edge, sample);
    }

    public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
    {
      if(!(value is ThcEdgeDetectSetting src)) { return; }

      writer.WriteStartObject();
      // No serializer is passed for these primitive values, unlike the table converter, which
      // sends nested objects through the caller's serializer.
      JsonHelpers.WriteProperty(writer, nameof(ThcEdgeDetectSetting.Id), src.Id, (JsonSerializer)(null));
      JsonHelpers.WriteProperty(writer, nameof(ThcEdgeDetectSetting.Revision), src.Revision, (JsonSerializer)(null));
      JsonHelpers.WriteProperty(writer, nameof(ThcEdgeDetectSetting.MaterialThicknessMin), src.MaterialThicknessMin, (JsonSerializer)(null));
      JsonHelpers.WriteProperty(writer, nameof(ThcEdgeDetectSetting.MaterialThicknessMax), src.MaterialThicknessMax, (JsonSerializer)(null));
      JsonHelpers.WriteProperty(writer, nameof(ThcEdgeDetectSetting.PositiveSlope), src.PositiveSlope, (JsonSerializer)(null));
      JsonHelpers.WriteProperty(writer, nameof(ThcEdgeDetectSetting.EdgeBound), src.EdgeBound, (JsonSerializer)(null));
      JsonHelpers.WriteProperty(writer, nameof(ThcEdgeDetectSetting.SampleSlope), src.SampleSlope, (JsonSerializer)(null));
      writer.WriteEndObject();
    }
  }
}
