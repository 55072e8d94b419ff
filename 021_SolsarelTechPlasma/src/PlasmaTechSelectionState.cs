/*
 * Holds the chosen consumable group and alias that the manager exposes as SelectedConsumables, and
 * gives it a custom Json.NET converter that writes both as named properties of one object and
 * reads them back. Also defines a plain record of a repository and alias id used between two
 * timestamps.
 */
using Solsarel.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Solsarel.Tech.Plasma
{
  [JsonConverter(typeof(PlasmaConsumableSelectionStateJsonConverter))]
  public class PlasmaConsumableSelectionState
  {
    /// <summary>
    /// Internal setters mean only this assembly can change a selection after it is constructed.
    /// </summary>
    public ConsumableGroup ActiveConsumableGroup { get; internal set; }
    public ConsumableGroupAlias ActiveConsumables { get; internal set; }

    /// <summary>
    /// Both arguments default to null, so a parameterless call gives an empty selection.
    /// </summary>
    public PlasmaConsumableSelectionState(ConsumableGroup consumableGroup = null, ConsumableGroupAlias consumables = null)
    {
      ActiveConsumableGroup = consumableGroup;
      ActiveConsumables = consumables;
    }
  }

  public class PlasmaConsumableSelectionStateJsonConverter : JsonConverter
  {
    public override bool CanConvert(Type objectType)
    {
      return objectType == typeof(PlasmaConsumableSelectionState);
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
      // Loads the whole object first, so property order in the JSON does not matter; null is
      // passed as the default for each property.
      var jsonObject = JObject.Load(reader);
      var consumableGroup = jsonObject.ReadProperty<ConsumableGroup>(nameof(PlasmaConsumableSelectionState.ActiveConsumableGroup), null);
      var consumables = jsonObject.ReadProperty<ConsumableGroupAlias>(nameof(PlasmaConsumableSelectionState.ActiveConsumables), null);
      return new PlasmaConsumableSelectionState(consumableGroup, consumables);
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
      var entries = value as PlasmaConsumableSelectionState;
      // A value of another type, or null, writes nothing at all, not even a JSON null.
      if (entries == null) { return; }

      writer.WriteStartObject();
      {
        // Property names come from nameof, so they match the names ReadJson looks up.
        writer.WriteProperty(nameof(PlasmaConsumableSelectionState.ActiveConsumableGroup), entries.ActiveConsumableGroup, serializer);
        writer.WriteProperty(nameof(PlasmaConsumableSelectionState.ActiveConsumables), entries.ActiveConsumables, serializer);
      }
      writer.WriteEndObject();
    }
  }

  /// <summary>
  /// Plain settable data holder with no logic of its own.
  /// </summary>
  public class PlasmaConsumableUsage
  {
    public int RepositoryId { get; set; }
    public int AliasId { get; set; }
    public DateTime StartTimestamp { get; set; }
    public DateTime EndTimestamp { get; set; }
  }
}
