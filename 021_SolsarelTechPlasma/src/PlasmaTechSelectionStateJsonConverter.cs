/*
 * Converts a PlasmaTechSelectionState to and from a JSON object with one property per selection,
 * named after the property it holds. Reading loads the whole object and then builds the state
 * through its ten-argument constructor. Writing emits the same ten names in the same order, so
 * this converter can read back what it writes.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Solsarel.Core;

namespace Solsarel.Tech.Plasma
{
  public class PlasmaTechSelectionStateJsonConverter : JsonConverter
  {
    public override Boolean CanConvert(Type objectType)
    {
      // Only the exact type matches, so a subclass of PlasmaTechSelectionState is not handled by
      // this converter.
      return objectType == typeof(PlasmaTechSelectionState);
    }

    public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
    {
      // The whole object is loaded first so that each of the ten properties can be picked out by
      // name, whatever order they appear in.
      var obj = JObject.Load(reader);
      // Each selection is requested with null as the fallback argument to
      // JsonHelpers.ReadProperty.
      var material = JsonHelpers.ReadProperty<Material>(obj, "ActiveMaterial", null);
      var thickness = JsonHelpers.ReadProperty<MaterialThicknessWrapper>(obj, "ActiveThickness", null);
      var consumableType = JsonHelpers.ReadProperty<ConsumableGroup>(obj, "ActiveConsumableGroup", null);
      var plasmaGas = JsonHelpers.ReadProperty<Gas>(obj, "ActivePlasmaGas", null);
      var shieldGas = JsonHelpers.ReadProperty<Gas>(obj, "ActiveShieldGas", null);
      var plasmaProcess = JsonHelpers.ReadProperty<PlasmaProcess>(obj, "ActiveProcess", null);
      var plasmaQuality = JsonHelpers.ReadProperty<PlasmaQualityWrapper>(obj, "ActiveQuality", null);
      var cutSetting = JsonHelpers.ReadProperty<CutSetting>(obj, "ActiveCutSetting", null);
      var lengthUnit = JsonHelpers.ReadProperty<Core.Units.UnitDetail>(obj, "ActiveLinearUnits", null);
      var edgeSetting = JsonHelpers.ReadProperty<ThcEdgeDetectSetting>(obj, "ActiveEdgeSetting", null);
      
      // The arguments must follow the constructor's order; swapping the two Gas values, plasma
      // then shield, would still compile but would silently exchange them.
      return new PlasmaTechSelectionState(material, thickness, consumableType, plasmaGas, shieldGas, plasmaProcess,
        plasmaQuality, cutSetting, lengthUnit, edgeSetting);
    }

    public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
    {
      // A value that is not a PlasmaTechSelectionState writes nothing at all, not even an empty
      // object.
      if (!(value is PlasmaTechSelectionState src)) { return; }

      writer.WriteStartObject();
      JsonHelpers.WriteProperty(writer, "ActiveMaterial", src.ActiveMaterial, serializer);
      JsonHelpers.WriteProperty(writer, "ActiveThickness", src.ActiveThickness, serializer);
      JsonHelpers.WriteProperty(writer, "ActiveConsumableGroup", src.ActiveConsumableGroup, serializer);
      JsonHelpers.WriteProperty(writer, "ActivePlasmaGas", src.ActivePlasmaGas, serializer);
      JsonHelpers.WriteProperty(writer, "ActiveShieldGas", src.ActiveShieldGas, serializer);
      JsonHelpers.WriteProperty(writer, "ActiveProcess", src.ActiveProcess, serializer);
      JsonHelpers.WriteProperty(writer, "ActiveQuality", src.ActiveQuality, serializer);
      JsonHelpers.WriteProperty(writer, "ActiveCutSetting", src.ActiveCutSetting, serializer);
      JsonHelpers.WriteProperty(writer, "ActiveLinearUnits", src.ActiveLinearUnits, serializer);
      JsonHelpers.WriteProperty(writer, "ActiveEdgeSetting", src.ActiveEdgeSetting, serializer);
      writer.WriteEndObject();
    }
  }
}
