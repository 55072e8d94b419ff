/*
 * Converts a CutSettingTable to JSON and back. The referenced length unit, material, gases,
 * process and consumable groups are written only as {"Id": n} stubs. Cut settings are written in
 * full through the serializer, which uses CutSetting's own converter. On read, the stubs are
 * deserialized through ReadProperty and ToObject, the groups and settings are gathered into new
 * in-memory repositories, and the ten-argument constructor assembles the table.
 */
using System;
using Solsarel.Core;
using Solsarel.Core.Units;
using Solsarel.Core.Unique;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solsarel.Tech.Plasma
{
    public class CutSettingTableJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(CutSettingTable);

        public override object ReadJson(JsonReader reader, Type objectType,
            object existingValue, JsonSerializer serializer)
        {
            JObject obj = JObject.Load(reader);
            int id = obj.ReadProperty<int>("Id");
            if (id <= 0)
            {
                return null;
            }
            int rev = obj.ReadProperty<int>("Revision");
            string name = obj.ReadProperty<string>("Name", string.Empty);
            // Each reference is deserialized from whatever was stored, which for JSON produced by
            // WriteJson is only an Id object. The fallback is null when the property is absent.
            UnitDetail lengthUnit = obj.ReadProperty<UnitDetail>("LengthUnit", null);
            Material material = obj.ReadProperty<Material>("Material", null);
            Gas plasmaGas = obj.ReadProperty<Gas>("PlasmaGas", null);
            Gas shieldGas = obj.ReadProperty<Gas>("ShieldGas", null);
            PlasmaProcess process = obj.ReadProperty<PlasmaProcess>("PlasmaProcess", null);
            InMemoryUniqueEntityRepository<ConsumableGroup> groups = new InMemoryUniqueEntityRepository<ConsumableGroup>();
            if (obj.TryGetValue("ConsumableGroups", out var cgList))
            {
                // ConsumableGroups is read as an array of objects that carry an Id.
                var cg = cgList as JArray;
                for (int i = 0; i < cg.Count; i++)
                {
                    var group = cg[i].ToObject<ConsumableGroup>();
                    // Each group is rebuilt from its Id alone, with revision 0, its array position
                    // as the name and an empty Consumable repository. Group names and consumables
                    // are therefore not restored. For example, [{"Id":7},{"Id":9}] gives group 7
                    // named "0" and group 9 named "1".
                    groups.AddOrUpdate(new ConsumableGroup(group.Id, 0, i.ToString(), new InMemoryUniqueEntityRepository<Consumable>()));
                }
            }
            InMemoryUniqueEntityRepository<CutSetting> cutSettings = new InMemoryUniqueEntityRepository<CutSetting>();
            if (obj.TryGetValue("CutSettings", out var settings))
            {
                foreach (var child in settings)
                {
                    // Each element is converted by CutSettingJsonConverter through the attribute
                    // on CutSetting, so its Id check applies here too.
                    cutSettings.AddOrUpdate(child.ToObject<CutSetting>());
                }
            }
            
            return new CutSettingTable(id, rev, name, lengthUnit, material, plasmaGas, shieldGas, process, groups, cutSettings);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            CutSettingTable data = value as CutSettingTable;
            if (data == null)
            {
                return;
            }

            writer.WriteStartObject();
            writer.WriteProperty("Id", data.Id);
            writer.WriteProperty("Revision", data.Revision);
            writer.WriteProperty("Name", data.Name?.Trim());
            // Each reference is written only when it is non-null, and only its Id is written. This
            // matches the null fallbacks that ReadJson uses for absent properties.
            if (data.LengthUnit != null)
            {
                writer.WritePropertyName("LengthUnit");
                writer.WriteStartObject();
                writer.WritePropertyName("Id");
                serializer.Serialize(writer, data.LengthUnit.Id, typeof(int));
                writer.WriteEndObject();
            }
            if (data.Material != null)
            {
                writer.WritePropertyName("Material");
                writer.WriteStartObject();
                writer.WritePropertyName("Id");
                serializer.Serialize(writer, data.Material.Id, typeof(int));
                writer.WriteEndObject();
            }
            if (data.PlasmaGas != null)
            {
                writer.WritePropertyName("PlasmaGas");
                writer.WriteStartObject();
                writer.WritePropertyName("Id");
                serializer.Serialize(writer, data.PlasmaGas.Id, typeof(int));
                writer.WriteEndObject();
            }
            if (data.ShieldGas != null)
            {
                writer.WritePropertyName("ShieldGas");
                writer.WriteStartObject();
                writer.WritePropertyName("Id");
                serializer.Serialize(writer, data.ShieldGas.Id, typeof(int));
                writer.WriteEndObject();
            }
            if (data.PlasmaProcess != null)
            {
                writer.WritePropertyName("PlasmaProcess");
                writer.WriteStartObject();
                writer.WritePropertyName("Id");
                serializer.Serialize(writer, data.PlasmaProcess.Id, typeof(int));
                writer.WriteEndObject();
            }

            // Empty collections are left out entirely. On read, the TryGetValue checks then leave
            // the new repositories empty, so an empty table comes back with empty repositories.
            if (data.ConsumableGroups.Count > 0)
            {
                writer.WritePropertyName("ConsumableGroups");
                writer.WriteStartArray();
                foreach (var child in data.ConsumableGroups.Entities.Items)
                {
                    writer.WriteStartObject();
                    writer.WritePropertyName("Id");
                    serializer.Serialize(writer, child.Id, typeof(int));
                    writer.WriteEndObject();
                }
                writer.WriteEndArray();
            }

            if (data.CutSettings.Count > 0)
            {
                writer.WritePropertyName("CutSettings");
                var children = data.CutSettings.Entities.Items;
                // The whole settings collection goes to the serializer, and each element is
                // written by CutSettingJsonConverter.
                serializer.Serialize(writer, children);
            }
            
            writer.WriteEndObject();
        }
    }
}
