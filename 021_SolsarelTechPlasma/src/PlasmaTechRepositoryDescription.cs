/*
 * Holds the id, name and manufacturer that identify a plasma tech repository, as a ReactiveUI
 * object, and reads and writes it as a flat JSON object through its own converter. For files of
 * version 2.0 or later, the repository converter reads one of these and copies it into the
 * repository's existing Description with AssignFromOther. The repository keeps its own description
 * object and only that object's property values change.
 */
using Solsarel.Core;
using Solsarel.Core.Units;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using System;
using System.Runtime.CompilerServices;

namespace Solsarel.Tech.Plasma
{
    /// <summary>
    /// Makes Json.NET serialize this type with PlasmaTechRepositoryDescriptionJsonConverter instead
    /// of its default reflection-based handling.
    /// </summary>
    [JsonConverter(typeof(PlasmaTechRepositoryDescriptionJsonConverter))]
    public class PlasmaTechRepositoryDescription : ReactiveObject, IPlasmaTechEntity
    {
        public int Id
        {
            get { return id_; }
            // RaiseAndSetIfChanged stores the value and raises a property change notification only
            // when it differs from the current one; Name and Manufacturer follow the same pattern.
            set { this.RaiseAndSetIfChanged(ref id_, value); }
        }

        public string Name
        {
            get { return name_; }
            set { this.RaiseAndSetIfChanged(ref name_, value); }
        }

        public string Manufacturer
        {
            get { return manufacturer_; }
            set { this.RaiseAndSetIfChanged(ref manufacturer_, value); }
        }

        public PlasmaTechRepositoryDescription()
        {
        }

        /// <summary>
        /// Copies all three values from desc through the property setters, so only values that
        /// actually change raise notifications; a null argument throws before anything is modified.
        /// </summary>
        public void AssignFromOther(PlasmaTechRepositoryDescription desc)
        {
            if (desc == null)
            {
                throw new ArgumentNullException(nameof(desc));
            }

            Id = desc.Id;
            Name = desc.Name;
            Manufacturer = desc.Manufacturer;
        }

        int id_;
        string name_;
        string manufacturer_;
    }

    public class PlasmaTechRepositoryDescriptionJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            PlasmaTechRepositoryDescription desc = value as PlasmaTechRepositoryDescription;
            writer.WriteStartObject();

            JsonHelpers.WriteProperty(writer, nameof(PlasmaTechRepositoryDescription.Id), desc.Id);
            JsonHelpers.WriteProperty(writer, nameof(PlasmaTechRepositoryDescription.Name), desc.Name);
            JsonHelpers.WriteProperty(writer, nameof(PlasmaTechRepositoryDescription.Manufacturer), desc.Manufacturer);

            writer.WriteEndObject();
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(PlasmaTechRepositoryDescription);
        }

        /// <summary>
        /// Each property is read with ReadProperty, which is given 0 for Id and an empty string for
        /// Name and Manufacturer as default values.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jsonObject = JObject.Load(reader);

            PlasmaTechRepositoryDescription desc = new PlasmaTechRepositoryDescription()
            {
                Id = jsonObject.ReadProperty(nameof(PlasmaTechRepositoryDescription.Id), 0),
                Name = jsonObject.ReadProperty(nameof(PlasmaTechRepositoryDescription.Name), string.Empty),
                Manufacturer = jsonObject.ReadProperty(nameof(PlasmaTechRepositoryDescription.Manufacturer), string.Empty),
            };

            return desc;
        }
    }
}
