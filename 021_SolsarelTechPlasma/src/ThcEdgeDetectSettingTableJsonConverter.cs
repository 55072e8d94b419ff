/*
 * Converts a ThcEdgeDetectSettingTable to and from JSON. Writing emits Id, Revision and the
 * trimmed Name. Then, for each of the length unit, material and consumable group that is set, it
 * writes a nested object holding only that object's Id. Finally, if there are any entries, it
 * writes them as an array. Reading rebuilds the table from the same keys, and each entry goes
 * through ThcEdgeDetectSettingJsonConverter because of the attribute on that type.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Solsarel.Core;
using Solsarel.Core.Unique;
using Solsarel.Core.Units;

namespace Solsarel.Tech.Plasma
{
  public class ThcEdgeDetectSettingTableJsonConverter : JsonConverter
  {
    public override Boolean CanConvert(Type objectType)
    {
      return objectType == typeof(ThcEdgeDetectSettingTable);
    }

    public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
    {
      var obj = JObject.Load(reader);

      int id = JsonHelpers.ReadProperty<Int32>(obj, nameof(ThcEdgeDetectSettingTable.Id), 0);
      // A table with an Id of zero or below reads as null, which also covers the -1 given by the
      // parameterless constructor.
      if(id <= 0) { return (null); }

      int revision = JsonHelpers.ReadProperty<Int32>(obj, nameof(ThcEdgeDetectSettingTable.Revision), 0);
      string name = JsonHelpers.ReadProperty<String>(obj, nameof(ThcEdgeDetectSettingTable.Name), String.Empty);
      UnitDetail length = JsonHelpers.ReadProperty<UnitDetail>(obj, nameof(ThcEdgeDetectSettingTable.LengthUnit), null);
      Material material = JsonHelpers.ReadProperty<Material>(obj, nameof(ThcEdgeDetectSettingTable.Material), null);
      ConsumableGroup consumable = JsonHelpers.ReadProperty<ConsumableGroup>(obj, nameof(ThcEdgeDetectSettingTable.ConsumableGroup), null);
      // The repository is always created, so a table written without entries reads back with an
      // empty repository rather than a null one.
      var edgeSettings = new InMemoryUniqueEntityRepository<ThcEdgeDetectSetting>();

      // Each element of the array must be a JSON object, and ToObject runs
      // ThcEdgeDetectSettingJsonConverter on it.
      if(obj.TryGetValue(nameof(ThcEdgeDetectSettingTable.EdgeDetectSettings), out JToken token))
        foreach(JObject child in token)
          edgeSettings.AddOrUpdate(child.ToObject<ThcEdgeDetectSetting>());

      return new ThcEdgeDetectSettingTable(id, revision, name, length, material, consumable, edgeSettings);
    }

    public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
    {
      if(!(value is ThcEdgeDetectSettingTable src)) { return; }

      writer.WriteStartObject();
      JsonHelpers.WriteProperty(writer, nameof(ThcEdgeDetectSettingTable.Id), src.Id, (JsonSerializer)(null));
      JsonHelpers.WriteProperty(writer, nameof(ThcEdgeDetectSettingTable.Revision), src.Revision, (JsonSerializer)(null));
      // Name is trimmed on write, and a null name stays null through the ?. operator.
      JsonHelpers.WriteProperty(writer, nameof(ThcEdgeDetectSettingTable.Name), src.Name?.Trim(), (JsonSerializer)(null));

      // Only the Id is written for each related object, so a material with Id 7 becomes
      // "Material": {"Id": 7}. A null related object leaves its key out.
      if(src.LengthUnit != null)
      {
        writer.WritePropertyName(nameof(ThcEdgeDetectSettingTable.LengthUnit));
        writer.WriteStartObject();
        writer.WritePropertyName(nameof(UnitDetail.Id));
        serializer.Serialize(writer, src.LengthUnit.Id, typeof(Int32));
        writer.WriteEndObject();
      }

      if(src.Material != null)
      {
        writer.WritePropertyName(nameof(ThcEdgeDetectSettingTable.Material));
        writer.WriteStartObject();
        writer.WritePropertyName(nameof(Material.Id));
        serializer.Serialize(writer, src.Material.Id, typeof(Int32));
        writer.WriteEndObject();
      }

      if(src.ConsumableGroup != null)
      {
        writer.WritePropertyName(nameof(ThcEdgeDetectSettingTable.ConsumableGroup));
        writer.WriteStartObject();
        writer.WritePropertyName(nameof(ConsumableGroup.Id));
        serializer.Serialize(writer, src.ConsumableGroup.Id, typeof(Int32));
        writer.WriteEndObject();
      }

      // A null or empty repository writes no EdgeDetectSettings key, and the reader then produces
      // an empty repository.
      if(src.EdgeDetectSettings != null && src.EdgeDetectSettings.Count > 0)
      {
        writer.WritePropertyName(nameof(ThcEdgeDetectSettingTable.EdgeDetectSettings));
        var entities = src.EdgeDetectSettings.Entities.Items;
        serializer.Serialize(writer, entities);
      }

      writer.WriteEndObject();
    }
  }
}
