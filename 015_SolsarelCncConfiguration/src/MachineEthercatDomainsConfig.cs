/*
 * Wraps a list of domain configurations as one machine component titled "Ethercat Domains",
 * keeping the list sorted by each domain's Index value. The constructor sorts whatever it
 * receives, so lists read from JSON or produced by an overlay come out ordered. OverlayOnBase
 * hands both domain lists to OverlayHelpers with the "Index.Value" path, which is the same key the
 * constructor sorts by. The JSON converter writes a type property followed by a Domains array.
 */
using Solsarel.Core;
using Solsarel.Core.Gui;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solsarel.Cnc.Configuration
{
    [JsonConverter(typeof(MachineEthercatDomainsConfigJsonConverter))]
    public class MachineEthercatDomainsConfig : IMachineComponentConfig, IOverlayableConfig
    {
        private readonly List<MachineEthercatDomainConfig> domains_;
        public IReadOnlyCollection<MachineEthercatDomainConfig> Domains => this.domains_.AsReadOnly();
        public string ComponentConfigTitle => "Ethercat Domains";
        public int ComponentOutputPriority => 900;

        /// <summary>
        /// A null argument yields an empty list, so domains_ is never null. LINQ OrderBy is stable,
        /// so domains that share an Index keep their input order.
        /// </summary>
        public MachineEthercatDomainsConfig(IEnumerable<MachineEthercatDomainConfig> domains = null)
        {
            if (domains != null)
            {
                this.domains_ = domains.OrderBy(x => x.Index.Value).ToList();
            }
            else
            {
                this.domains_ = new List<MachineEthercatDomainConfig>();
            }
        }

        public static MachineEthercatDomainsConfig GetDefaultConfig()
        {
            return new MachineEthercatDomainsConfig(null);
        }

        public object OverlayOnBase(object baseConfig)
        {
            // With no base, this same instance is returned.
            if (baseConfig == null) return this;
            var baseEthercatConfig = (MachineEthercatDomainsConfig)baseConfig;
            // The merged sequence goes back through the constructor, so it is sorted by Index
            // again.
            return new MachineEthercatDomainsConfig(
                domains: OverlayHelpers.OverlayOnBase<MachineEthercatDomainConfig>(this.Domains, baseEthercatConfig.Domains, "Index.Value"));
        }
    }

    public class MachineEthercatDomainsConfigJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(MachineEthercatDomainsConfig);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jo = JObject.Load(reader);
            var domains = JsonHelpers.ReadList<MachineEthercatDomainConfig>(jo, "Domains");
            return new MachineEthercatDomainsConfig(domains);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var cast = value as MachineEthercatDomainsConfig;
            if (cast == null) return;
            writer.WriteStartObject();
            // Unlike the single-domain converter, this one writes a type property first, through
            // WriteTypeProperty.
            JsonHelpers.WriteTypeProperty(writer, cast);
            if (cast.Domains != null)
            {
                JsonHelpers.WriteArray<MachineEthercatDomainConfig>(writer, "Domains", cast.Domains, serializer);
            }
            writer.WriteEndObject();
            return;
        }
    }
}
