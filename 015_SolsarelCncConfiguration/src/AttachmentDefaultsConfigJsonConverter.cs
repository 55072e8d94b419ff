/*
 * Converts AttachmentDefaultsConfig to and from a flat JSON object whose keys are the property
 * names. Reading loads the whole object first and then takes each key separately. Writing emits
 * the keys in the same order.
 */
using Solsarel.Core;
using Solsarel.Core.Units;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solsarel.Cnc.Configuration;

public class AttachmentDefaultsConfigJsonConverter : JsonConverter
{
  #region Methods

	public override bool CanConvert(System.Type objectType)
  {
    return objectType == typeof(AttachmentDefaultsConfig);
  }

  public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
  {
    JObject jObject = JObject.Load(reader);

    // These fallbacks match GetDefaultConfig: a null offset, zeros, and -1 for the timeout.
    var offset = jObject.ReadProperty<UnitizedPosition>("Offset", null);
    var onDwell = jObject.ReadProperty<double>("OnDwell", 0);
    var offDwell = jObject.ReadProperty<double>("OffDwell", 0);
    var rapidHeight = jObject.ReadProperty<double>("RapidHeight", 0);
    var operationalHeight = jObject.ReadProperty<double>("OperationalHeight", 0);
    var feedRate = jObject.ReadProperty<double>("FeedRate", 0);
    var plungeFeedRate = jObject.ReadProperty<double>("PlungeFeedRate", 0);
    var timeoutSeconds = jObject.ReadProperty<double>("TimeoutSeconds", -1);

    return new AttachmentDefaultsConfig(offset, onDwell, offDwell, rapidHeight, operationalHeight, feedRate, plungeFeedRate, timeoutSeconds);
  }

  public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
  {
    var config = value as AttachmentDefaultsConfig;
    // A value of any other type, or null, writes nothing at all, not even an empty object.
    if (config is null)
      return;

    writer.WriteStartObject();
    // Only Offset is given the serializer. Every numeric property is passed null instead.
    writer.WriteProperty("Offset", config.Offset, serializer);
    writer.WriteProperty("OnDwell", config.OnDwell, null);
    writer.WriteProperty("OffDwell", config.OffDwell, null);
    writer.WriteProperty("RapidHeight", config.RapidHeight, null);
    writer.WriteProperty("OperationalHeight", config.OperationalHeight, null);
    writer.WriteProperty("FeedRate", config.FeedRate, null);
    writer.WriteProperty("PlungeFeedRate", config.PlungeFeedRate, null);
    writer.WriteProperty("TimeoutSeconds", config.TimeoutSeconds, null);
    writer.WriteEndObject();
  }

	#endregion Methods
}
