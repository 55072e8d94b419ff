using Solsarel.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solsarel.Cnc.Configuration
{
    /// <summary>
    /// Augments the options used when flashing a machine config so that an optional CS1000
    /// drive is enabled only when its slave is claimed by a component of the config.
    /// </summary>
    public static class OptionalBusAutoEnabler
    {
        /// <summary>
        /// Returns <paramref name="opts"/> augmented with a <c>CS1000_EN</c> entry (valued with the slave id)
        /// for every optional CS1000 config whose slave is present, unless that entry already exists.
        /// </summary>
        public static IReadOnlyList<ConfigKvp> AugmentFlash(
            MachineMainConfig? resolved,
            IEnumerable<ConfigKvp>? opts)
        {
            // The result is always a new list, so the caller's sequence is never changed. It is
            // empty when opts is null.
            var result = opts != null ? opts.ToList() : new List<ConfigKvp>();
            if (resolved == null)
                return result;

            // Slave ids come from the Instance of every GPIO claim in the config. They are
            // compared ignoring case, and blank ids are dropped.
            var presentSlaves = new HashSet<string>(
                resolved.Components.OfType<IGpioClaimProvider>()
                        .SelectMany(p => p.GetGpioClaims())
                        .Select(c => c.Instance)
                        .Where(i => !string.IsNullOrWhiteSpace(i)),
                StringComparer.OrdinalIgnoreCase);

            foreach (var cs in resolved.Components.OfType<MachineCs1000Config>())
            {
                if (!cs.IsOptional)
                    continue;

                var slaveId = cs.SlaveId;
                if (string.IsNullOrWhiteSpace(slaveId) || !presentSlaves.Contains(slaveId))
                    continue;

                var slaveEn = "CS1000_EN";
                // The lookup needs both key and value to match, ignoring case and whitespace. So
                // two different slaves each get their own CS1000_EN entry, and a repeat of the
                // same slave is skipped.
                if (!result.Any(o => o.Key.CompareLowerNoWhitespace(slaveEn)
                                        && o.Value != null
                                        && o.Value.CompareLowerNoWhitespace(slaveId)))
                {
                    result.Add(new ConfigKvp(slaveEn, slaveId));
                }
            }

            return result;
        }
    }
}
