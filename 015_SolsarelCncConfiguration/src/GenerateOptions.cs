using System;
using System.Collections.Generic;
using System.Linq;

namespace Solsarel.Cnc.Configuration
{
    /// <summary>
    /// Mode-agnostic options for <see cref="MachineMainConfigManager.GenerateMachineMainConfigs"/>.
    ///
    /// <para>The flash keys come from <see cref="ToFlashOpts"/>: each settled
    /// <see cref="GroupSelections"/> entry followed by the raw <c>key=value</c> options, with raw
    /// entries overriding a selection under the same key.</para>
    /// </summary>
    public class GenerateOptions
    {
        /// <summary>Settled loadout selections, keyed by flash key.</summary>
        public Dictionary<string, string> GroupSelections { get; } = new Dictionary<string, string>();

        /// <summary>Raw <c>key=value</c> options appended to the flash (axis/option toggles).
        /// A raw entry overrides a <see cref="GroupSelections"/> entry with the same key.</summary>
        public List<ConfigKvp> RawOptions { get; } = new List<ConfigKvp>();

        public GenerateOptions()
        {
        }

        public GenerateOptions(IDictionary<string, string> groupSelections, IEnumerable<ConfigKvp> rawOptions)
        {
            // Both collections are copied, so later changes to the caller's dictionary or list do
            // not reach these options.
            GroupSelections = groupSelections != null ? new Dictionary<string, string>(groupSelections) : new Dictionary<string, string>();
            RawOptions = rawOptions != null ? new List<ConfigKvp>(rawOptions) : new List<ConfigKvp>();
        }

        /// <summary>The flash-key options handed to the config generator: the settled loadout
        /// selections not overridden by a raw option (keys compared case-insensitively), followed by
        /// all raw <c>key=value</c> options.</summary>
        public IEnumerable<ConfigKvp> ToFlashOpts()
        {
            // Raw options win over selections because matching selections are skipped before any
            // raw entry is yielded. A null raw key would make this set throw.
            HashSet<string> rawKeys = new HashSet<string>(RawOptions.Select(r => r.Key), StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, string> selected in GroupSelections)
            {
                if (!rawKeys.Contains(selected.Key))
                {
                    yield return new ConfigKvp(selected.Key, selected.Value);
                }
            }
            foreach (ConfigKvp raw in RawOptions)
            {
                yield return raw;
            }
        }
    }
}
