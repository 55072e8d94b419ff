using System;
using System.Collections.Generic;
using System.Linq;

namespace Solsarel.Cnc.Configuration
{
    // One GPIO pin that more than one component claims at runtime. Pairwise
    // "zero tolerance" — two claims conflict whenever their Source strings differ,
    // with no declaration-order carve-out.
    public class GpioClaimConflict
    {
        public string Instance { get; }
        public int Pin { get; }
        public IReadOnlyList<string> Claimants { get; }

        public GpioClaimConflict(string instance, int pin, IReadOnlyList<string> claimants)
        {
            Instance = instance ?? string.Empty;
            Pin = pin;
            Claimants = claimants;
        }

        public override string ToString()
        {
            string where = string.IsNullOrEmpty(Instance) ? "<default>" : Instance;
            return string.Format("[{0}/pin {1}] claimed by: {2}", where, Pin, string.Join(", ", Claimants));
        }
    }

    public static class GpioClaimConflictDetector
    {
        /// <summary>
        /// Finds every same-instance pin claimed by more than one *distinct*
        /// source among the given installed components. Zero tolerance: any two
        /// claims of the same pin whose Source strings differ is a conflict.
        /// A component re-listed under the same Source string merges into its
        /// single claim and is not a conflict.
        /// </summary>
        public static IReadOnlyList<GpioClaimConflict> Detect(IEnumerable<IMachineComponentConfig> components)
        {
            if (components == null)
            {
                return new List<GpioClaimConflict>();
            }

            List<GpioClaim> claims = new List<GpioClaim>();
            foreach (IMachineComponentConfig c in components)
            {
                IGpioClaimProvider provider = c as IGpioClaimProvider;
                if (provider == null)
                {
                    continue;
                }
                foreach (GpioClaim claim in provider.GetGpioClaims())
                {
                    if (claim != null)
                    {
                        claims.Add(claim);
                    }
                }
            }

            List<GpioClaimConflict> conflicts = new List<GpioClaimConflict>();
            // Grouping uses ClaimKey, which trims and lower-cases the instance. The conflict it
            // reports shows the instance in that folded form.
            IEnumerable<IGrouping<ClaimKey, GpioClaim>> byPin = claims.GroupBy(c => new ClaimKey(c.Instance, c.Pin));
            foreach (IGrouping<ClaimKey, GpioClaim> group in byPin)
            {
                // Claims with a null source are dropped, so two null-source claims on one pin
                // never conflict with each other.
                List<string> distinctSources = group.Select(c => c.Source).Where(s => s != null).Distinct().ToList();
                if (distinctSources.Count > 1)
                {
                    conflicts.Add(new GpioClaimConflict(group.Key.Instance, group.Key.Pin, distinctSources));
                }
            }

            return conflicts;
        }

        /// <summary>Throws if any conflict exists.</summary>
        public static void AssertNoConflicts(IEnumerable<IMachineComponentConfig> components)
        {
            IReadOnlyList<GpioClaimConflict> conflicts = Detect(components);
            if (conflicts.Count > 0)
            {
                throw new GpioClaimConflictException(conflicts);
            }
        }

        /// <summary>
        /// A default ClaimKey has a null Instance, which the hash handles by using 0.
        /// </summary>
        private struct ClaimKey : IEquatable<ClaimKey>
        {
            public string Instance { get; }
            public int Pin { get; }

            public ClaimKey(string instance, int pin)
            {
                // Instance is folded here so that Equals can compare ordinally and GetHashCode
                // stays consistent with it.
                Instance = (instance ?? string.Empty).Trim().ToLowerInvariant();
                Pin = pin;
            }

            public bool Equals(ClaimKey other)
            {
                return string.Equals(Instance, other.Instance, StringComparison.Ordinal) && Pin == other.Pin;
            }

            public override bool Equals(object obj)
            {
                return obj is ClaimKey && Equals((ClaimKey)obj);
            }

            public override int GetHashCode()
            {
                int hash = Instance != null ? Instance.GetHashCode() : 0;
                return hash ^ Pin.GetHashCode();
            }
        }
    }
}
