/*
 * Converts FileConsumableGroupAliasUsageRepository to and from JSON in the same layout as the
 * alias repository converter, but with no parent reference. Writing emits a type tag, a version
 * and the usage entries when there are any. Reading validates the tag and version, then adds each
 * entry to a fresh repository.
 */
using System;
using Solsarel.Core;
using Solsarel.Core.Files;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solsarel.Tech.Plasma {
    public class FileConsumableGroupAliasUsageRepositoryJsonConverter : JsonConverter {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            var repo = value as FileConsumableGroupAliasUsageRepository;

            writer.WriteStartObject();
            JsonHelpers.WriteProperty(writer, "TypeString", repo.TypeString);
            JsonHelpers.WriteProperty(writer, "Version", repo.Version);

            // An empty collection is left out of the output, and ReadJson accepts a missing
            // UsageEntries property as empty.
            if (repo.UsageEntries.Count > 0) {
                JsonHelpers.WriteArray(writer, "UsageEntries", repo.UsageEntries.Entities.Items, serializer);
            }

            writer.WriteEndObject();
        }

        public override bool CanConvert(Type objectType) {
            return objectType == typeof(FileConsumableGroupAliasUsageRepository);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
            var jobj = JObject.Load(reader);

            // The stored tag must equal this type's full name exactly. A missing tag falls back to
            // an empty string and fails.
            if (JsonHelpers.ReadProperty(jobj, "TypeString", string.Empty) != typeof(FileConsumableGroupAliasUsageRepository).FullName) {
                throw new JsonSerializationException("Unsupported type found");
            }

            // Without a Version the fallback double.MaxValue exceeds 1.0, so such files are
            // rejected too.
            double version = JsonHelpers.ReadProperty(jobj, "Version", double.MaxValue);
            if (version > 1.0) {
                throw new JsonSerializationException("Unsupported file version");
            }

            var repo = new FileConsumableGroupAliasUsageRepository();
            if (jobj.TryGetValue("UsageEntries", out JToken entries)) {
                foreach (var item in entries as JArray) {
                    repo.UsageEntries.AddOrUpdate(item.ToObject<ConsumableUsageEntry>());
                }
            }

            return repo;
        }
    }
}
