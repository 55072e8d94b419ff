/*
 * Describes one named variant of an optional component: a key, a display name and the
 * configuration references it brings in. Unlike the other configs here, it has no overlay or
 * default method of its own. Overlaying an optional component keeps or replaces whole variant
 * lists.
 */
using System.Collections.Generic;
using Solsarel.Core;
using Solsarel.Core.Gui;
using Newtonsoft.Json;

namespace Solsarel.Cnc.Configuration
{
    [JsonConverter(typeof(MachineOptionalVariantConfigJsonConverter))]
    public class MachineOptionalVariantConfig
    {
        private readonly List<MachineConfigRef> members_ = new List<MachineConfigRef>();

        public TitledProperty<string> Key { get; }

        public TitledProperty<string> DisplayName { get; }

        /// <summary>
        /// Returns the list itself, typed as a read-only list.
        /// </summary>
        public IReadOnlyList<MachineConfigRef> Members => members_;

        public MachineOptionalVariantConfig(string key, string displayName, IEnumerable<MachineConfigRef> members = null)
        {
            Key = new TitledProperty<string>("Key", key);
            DisplayName = new TitledProperty<string>("Display Name", displayName);
            // A null members argument leaves the variant with no members.
            if (members != null)
            {
                foreach (var member in members)
                {
                    members_.Add(member);
                }
            }
        }
    }
}
