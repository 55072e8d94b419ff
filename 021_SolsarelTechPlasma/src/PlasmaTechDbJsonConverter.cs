using System;
using Solsarel.Core;
using Solsarel.Core.Unique;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace Solsarel.Tech.Plasma
{
    public class PlasmaTechDbJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            PlasmaTechRepository repo = value as PlasmaTechRepository;

            writer.WriteStartObject();

            //write out the type string
            writer.WritePropertyName("TypeString");
            serializer.Serialize(writer, repo.TypeString);
            //write out the file version
            writer.WritePropertyName("Version");
            serializer.Serialize(writer, repo.Version);
            
            Solsarel.Core.JsonHelpers.WriteProperty(writer, "Description", repo.Description, serializer);

            //begin each only if there is a value
            if (repo.Consumables.Count > 0)
            {
                writer.WritePropertyName("Consumables");
                var items = repo.Consumables.Entities.Items;
                serializer.Serialize(writer, items);
            }

            if (repo.Materials.Count > 0)
            {
                writer.WritePropertyName("Materials");
                var items = repo.Materials.Entities.Items;
                serializer.Serialize(writer, items);
            }

            if (repo.AssistGases.Count > 0)
            {
                writer.WritePropertyName("AssistGases");
                var items = repo.AssistGases.Entities.Items;
                serializer.Serialize(writer, items);
            }

            if (repo.LengthUnits.Count > 0)
            {
                writer.WritePropertyName("LengthUnits");
                var items = repo.LengthUnits.Entities.Items;
                serializer.Serialize(writer, items);
            }

            if (repo.PlasmaProcesses.Count > 0)
            {
                writer.WritePropertyName("PlasmaProcesses");
                var items = repo.PlasmaProcesses.Entities.Items;
                serializer.Serialize(writer, items);
            }

            if (repo.ConsumableGroups.Count > 0)
            {
                writer.WritePropertyName("ConsumableGroups");
                var items = repo.ConsumableGroups.Entities.Items;
                serializer.Serialize(writer, items);
            }

            if(repo.CutSettingTables.Count > 0)
            {
                writer.WritePropertyName("CutSettingTables");
                var items = repo.CutSettingTables.Entities.Items;
                serializer.Serialize(writer, items);
            }

            if(repo.ThcEdgeDetectSettingTables.Count > 0)
            {
                writer.WritePropertyName("ThcEdgeDetectSettingTables");
                var items = repo.ThcEdgeDetectSettingTables.Entities.Items;
                serializer.Serialize(writer, items);
            }

            writer.WriteEndObject();
        }

        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(PlasmaTechRepository));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // existingValue is ignored, and a new repository is always returned.
            JObject jsonObject = JObject.Load(reader);


            //first deserialize the typestring, and throw an exception if the type doesn't match.
            string typestring = jsonObject.Property("TypeString").Value.Value<string>();
            // Only the current full type name and the older Solsarel.Cnc.Plasma type name are
            // accepted. Any other type string stops the read before a repository is built.
            if (typestring != typeof(PlasmaTechRepository).FullName && typestring != "Solsarel.Cnc.Plasma.PlasmaTechRepository")
            {
                throw new JsonSerializationException("Unsupported type found");
            }

            //next get the version.  throw an exception if version is too new.
            double version = jsonObject.Property("Version").Value.Value<double>();

            //version 1.0 corresponds to the first Solsarel.2 file format release candidate.
            //version 2.0 is the first official release of Solsarel.2.  It introduces descriptions and tag names with a type string.
            //version 3.0 adds support for thc edge detect settings.
            if (version > 3.0)
            {
                throw new JsonSerializationException("Unsupported file version");
            }

            PlasmaTechRepository repo = new PlasmaTechRepository();

            //read the description
            if (version < 2.0)
            {
                string name = jsonObject.Property("Name").Value.Value<string>();
                repo.Description.Name = string.IsNullOrWhiteSpace(name) ? string.Empty : name;
                string manufacturer = jsonObject.Property("Manufacturer").Value.Value<string>();
                repo.Description.Manufacturer = string.IsNullOrWhiteSpace(manufacturer) ? string.Empty : manufacturer;
            }
            else
            {
                // From 2.0 on, the Description object is read, and a fresh empty description is
                // the fallback when it is absent.
                repo.Description.AssignFromOther(Solsarel.Core.JsonHelpers.ReadProperty<PlasmaTechRepositoryDescription>(jsonObject, "Description", new PlasmaTechRepositoryDescription()));
            }

            //read list of consumables if present
            {
                JToken jsonConsumables;
                if (jsonObject.TryGetValue("Consumables", out jsonConsumables))
                {
                    foreach (JObject consumable in jsonConsumables as JArray)
                    {
                        Consumable newConsumable = consumable.ToObject<Consumable>();

                        // This part number is only rewritten when the repository manufacturer
                        // matches. The rebuilt consumable keeps Id, Revision, Manufacturer,
                        // PartType and PartNumber, and the text argument becomes "Swirl Ring
                        // 10-85A".
                        if (repo.Description.Manufacturer.CompareLowerNoWhitespace("Hypertherm") && newConsumable.PartNumber.CompareLowerNoWhitespace("220857"))
                        {
                            //48a swirl ring upgrade
                            newConsumable = new Consumable(newConsumable.Id, newConsumable.Revision, "Swirl Ring 10-85A", newConsumable.Manufacturer, newConsumable.PartType, newConsumable.PartNumber);
                        }

                        repo.Consumables.AddOrUpdate(newConsumable);
                    }

                    //special 48a upgrade: for existing repos that have a swirl ring 220930, make sure a swirl ring 220947 exists too
                    var swirlRing220930 = repo.Consumables.Entities.Items.FirstOrDefault(x => x.PartNumber.CompareLowerNoWhitespace("220930"));
                    if (swirlRing220930 != null)
                    {
                        //swirl ring 220930 was found
                        var swirlRing220947 = repo.Consumables.Entities.Items.FirstOrDefault(x => x.PartNumber.CompareLowerNoWhitespace("220947"));
                        if (swirlRing220947 == null)
                        {
                            //there wasn't a swirl ring 220947, add one in it's place
                            var newId = repo.Consumables.AddUniqueDefault();
                            var newSwirlRing = new Consumable(newId, 1, "FineCut Swirl Ring", swirlRing220930.Manufacturer, "Swirl Ring", "220947");
                            repo.Consumables.AddOrUpdate(newSwirlRing);
                        }
                    }

                }
            }

            //read list of materials if present
            {
                JToken jsonMaterials;
                if (jsonObject.TryGetValue("Materials", out jsonMaterials))
                {
                    foreach (JToken material in jsonMaterials as JArray)
                    {
                        repo.Materials.AddOrUpdate(material.ToObject<Material>());
                    }
                }
            }

            //read list of assist gases if present
            {
                JToken jsonGases;
                if (jsonObject.TryGetValue("AssistGases", out jsonGases))
                {
                    foreach (JToken gas in jsonGases as JArray)
                    {
                        repo.AssistGases.AddOrUpdate(gas.ToObject<Gas>());
                    }
                }
            }

            //read list of length units if present
            {
                JToken jsonUnits;
                if (jsonObject.TryGetValue("LengthUnits", out jsonUnits))
                {
                    foreach (JToken unit in jsonUnits as JArray)
                    {
                        repo.LengthUnits.AddOrUpdate(unit.ToObject<Solsarel.Core.Units.UnitDetail>());
                    }
                }
            }

            //read list of plasma processes if present
            {
                JToken jsonPlasmaProcesses;
                if (jsonObject.TryGetValue("PlasmaProcesses", out jsonPlasmaProcesses))
                {
                    foreach (JToken plasmaProcess in jsonPlasmaProcesses as JArray)
                    {
                        repo.PlasmaProcesses.AddOrUpdate(plasmaProcess.ToObject<PlasmaProcess>());
                    }
                }
            }

            //read list of consumable groups if present
            {
                JToken jsonConsumableGroups;
                if (jsonObject.TryGetValue("ConsumableGroups", out jsonConsumableGroups))
                {
                    foreach (JObject consumableGroup in jsonConsumableGroups as JArray)
                    {
                        ConsumableGroup newAddition = consumableGroup.ToObject<ConsumableGroup>();
                        repo.ConsumableGroups.AddOrUpdate(newAddition);
                    }
                }
            }
            
            //post process the consumable groups if we're a Hypertherm consumable set
            if (repo.Description.Manufacturer.CompareLowerNoWhitespace("Hypertherm"))
            {
                //special 48a upgrade, search through the consumable groups if a 220930 is present, add in a 220947
                Consumable swirlRing220947 = repo.Consumables.Entities.Items.FirstOrDefault(x => x.PartNumber.CompareLowerNoWhitespace("220947"));
                if (swirlRing220947 != null)
                {
                    //a match was found get the list of Ids
                    //it fails to enumerate, because the rules must be changed on the collection to allow the replacement
                    //store a list of ids so we can enumerate through and edit the group
                    var idsToEdit = repo.ConsumableGroups.Entities.Items.Where(x => x.GroupMembers.Entities.Items.FirstOrDefault(y => y.PartNumber.CompareLowerNoWhitespace("220930")) != null).Select(x => x.Id).ToList();
                    foreach (var id in idsToEdit)
                    {
                        //find the consumable group with this ID
                        ConsumableGroup group = repo.ConsumableGroups.GetById(id);
                        //now find the consumable in the groups member list and update it
                        Consumable swirlRing = group.GroupMembers.Entities.Items.FirstOrDefault(x => x.PartType.CompareLowerNoWhitespace("Swirl Ring"));
                        if (swirlRing != null)
                        {
                            //if this is the same consumable object, skip
                            if (swirlRing != swirlRing220947)
                            {
                                //its a different consumable, remove it, and add the other one
                                group.GroupMembers.Remove(swirlRing);
                                group.GroupMembers.AddOrUpdate(swirlRing220947);
                                repo.ConsumableGroups.AddOrUpdate(group);
                            }
                        }
                        else
                        {
                            //still add this one in
                            //the user could have a custom group detail that was only a 12 or 65amp group without the 220930 or 220947
                            group.GroupMembers.AddOrUpdate(swirlRing220947);
                            repo.ConsumableGroups.AddOrUpdate(group);
                        }
                    }
                }
            }
            {
                JToken jsonCutSettingTables;
                if (jsonObject.TryGetValue("CutSettingTables", out jsonCutSettingTables))
                {
                    foreach (JObject cutSetting in jsonCutSettingTables as JArray)
                    {
                        repo.CutSettingTables.AddOrUpdate(cutSetting.ToObject<CutSettingTable>());
                    }
                }
            }

            //read list of thc edge detect setting tables if present
            {
                JToken jsonThcEdgeDetectSettingsTables;
                if (jsonObject.TryGetValue("ThcEdgeDetectSettingTables", out jsonThcEdgeDetectSettingsTables))
                {
                    foreach (JObject edSetting in jsonThcEdgeDetectSettingsTables as JArray)
                    {
                        repo.ThcEdgeDetectSettingTables.AddOrUpdate(edSetting.ToObject<ThcEdgeDetectSettingTable>());
                    }
                }
            }
            return repo;
        }
    }
}
