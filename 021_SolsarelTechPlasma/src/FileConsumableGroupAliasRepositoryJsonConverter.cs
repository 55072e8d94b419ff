/*
 * Converts FileConsumableGroupAliasRepository to and from JSON. Writing emits a type tag, a
 * version, the parent repository's id and, when any exist, the alias entities. Reading checks the
 * tag and version first, then rebuilds the repository from the parent id and adds each alias in
 * turn. CanConvert limits the converter to that exact type.
 */
using System;
using Solsarel.Core;
using Solsarel.Core.Files;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solsarel.Tech.Plasma {
    public class FileConsumableGroupAliasRepositoryJsonConverter : JsonConverter {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
            var repo = value as FileConsumableGroupAliasRepository;

            writer.WriteStartObject();
            JsonHelpers.WriteProperty(writer, "TypeString", repo.TypeString);
            JsonHelpers.WriteProperty(writer, "Version", repo.Version);
            // Only the parent's id is stored, not the parent itself; ReadJson passes that id back
            // to the constructor.
            JsonHelpers.WriteProperty(writer, "ParentRepository", repo.ParentRepository.Description.Id);

            // An empty alias set writes no Aliases property at all, and ReadJson treats its
            // absence as no aliases.
            if (repo.Aliases.Count > 0) {
                JsonHelpers.WriteArray(writer, "Aliases", repo.Aliases.Entities.Items, serializer);
            }

            writer.WriteEndObject();
        }

        public override bool CanConvert(Type objectType) {
            return objectType == typeof(FileConsumableGroupAliasRepository);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
            var jobj = JObject.Load(reader);

            if (JsonHelpers.ReadProperty(jobj, "TypeString", string.Empty) != typeof(FileConsumableGroupAliasRepository).FullName) {
                throw new JsonSerializationException("Unsupported type found");
            }

            // A missing Version falls back to double.MaxValue and is rejected, as is any version
            // above 1.0.
            double version = JsonHelpers.ReadProperty(jobj, "Version", double.MaxValue);
            if (version > 1.0) {
                throw new JsonSerializationException("Unsupported file version");
            }

            var parentRepositoryId = JsonHelpers.ReadProperty(jobj, "ParentRepository", -1);

            var repo = new FileConsumableGroupAliasRepository(parentRepositoryId);
            if (jobj.TryGetValue("Aliases", out JToken aliases)) {
                foreach (var item in aliases as JArray) {
                    repo.Aliases.AddOrUpdate(item.ToObject<ConsumableGroupAlias>());
                }
            }

            return repo;
        }
    }
}
