/*
 * Identifies a machine to be flashed by four strings and a list of option key/value pairs, and
 * gives it value equality. Equals compares the four strings with CompareLowerNoWhitespace and
 * compares the options without regard to order. The hash uses only Uuid. The == and != operators
 * go through object.Equals, so after its null checks they reach the same Equals override.
 */
using Solsarel.Cnc.Configuration;
using Solsarel.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Solsarel.Cnc.Machine.Launching
{

    [JsonObject(MemberSerialization.OptOut)]
    public class FlashMachineConfig :
        IEquatable<FlashMachineConfig>
    {
        public string Uuid { get; }
        public string MachineType { get; }
        public string MachineSerial { get; }
        public string ControlSerial { get; }
        public List<ConfigKvp> Options { get; }

        public FlashMachineConfig(
            string uuid,
            string machineType,
            string machineSerial,
            string controlSerial,
            IEnumerable<ConfigKvp> options = null)
        {
            Uuid = uuid;
            MachineType = machineType;
            MachineSerial = machineSerial;
            ControlSerial = controlSerial;
            
            // The caller's sequence is enumerated once into a new list, so Options is never null
            // even when options is omitted. The ConfigKvp items themselves are added as given.
            Options = new List<ConfigKvp>();
            if (options != null)
            {
                foreach (var optKvp in options)
                {
                    Options.Add(optKvp);
                }
            }
        }

        public bool Equals(FlashMachineConfig other)
        {
            if (other is null)
            {
                return false;
            }

            // Optimization for a common success case.
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Check whether the configs' properties are equal.
            return Uuid.CompareLowerNoWhitespace(other.Uuid)
                && MachineType.CompareLowerNoWhitespace(other.MachineType)
                && MachineSerial.CompareLowerNoWhitespace(other.MachineSerial)
                && ControlSerial.CompareLowerNoWhitespace(other.ControlSerial)
                && AllOptionsMatch(other.Options);
        }

        /// <summary>
        /// Order is ignored: the counts must be equal, and each option here needs a Key and Value
        /// match in the other list. Matches are not used up, so [A, A] against [A, B] passes.
        /// </summary>
        private bool AllOptionsMatch(List<ConfigKvp> otherOpts)
        {
            if (otherOpts.Count != Options.Count)
            {
                return false;
            }

            foreach (var opt in Options)
            {
                var otherO = otherOpts.FirstOrDefault(x => x.Key == opt.Key && x.Value == opt.Value);
                if (otherO == null)
                {
                    return false;
                }
            }
            return true;
        }

        public override bool Equals(object obj) => Equals(obj as FlashMachineConfig);
        /// <summary>
        /// Configs that differ only outside Uuid share a hash, and a null Uuid makes this call
        /// throw.
        /// </summary>
        public override int GetHashCode() => Uuid.GetHashCode();

        /// <summary>
        /// The static object.Equals returns true for two nulls and false for exactly one null
        /// before it calls Equals(object).
        /// </summary>
        public static bool operator ==(FlashMachineConfig left, FlashMachineConfig right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(FlashMachineConfig left, FlashMachineConfig right)
        {
            return !Equals(left, right);
        }
    }
}
