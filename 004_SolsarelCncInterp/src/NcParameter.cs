/*
 * Immutable NC parameter addressed either by number or by name. Named parameters report Address as
 * -1. Two parameters share a slot when their names match, or, if both are unnamed, when their
 * numbers match. Equality also compares the values with a tolerance.
 */
namespace Solsarel.Cnc.Interp
{
    using System;
    using Solsarel.Core;
    using ReactiveUI;

    public class NcParameter : IEquatable<NcParameter>
    {
        private int address_;

        /// <summary>
        /// A non-blank name hides the stored number, so every named parameter reports -1.
        /// </summary>
        public int Address
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(this.Name))
                {
                    return -1;
                }

                return this.address_;
            }
        }

        public double Value { get; }

        public string Name { get; }

        public NcParameter(int address, double value, string name = null)
        {
            this.address_ = address;
            this.Value = value;
            this.Name = name;
        }

        /// <summary>
        /// If either side has a non-empty name, the names must be equal, so a named and a numbered
        /// parameter never match. Example: #5 against #&lt;x&gt; compares null with "x" and returns
        /// false.
        /// </summary>
        public bool ParameterAddressMatches(NcParameter other)
        {
            if (!string.IsNullOrEmpty(this.Name) || !string.IsNullOrEmpty(other.Name))
            {
                return this.Name == other.Name;
            }

            return this.Address == other.Address;
        }

        public override bool Equals(object obj)
        {
            NcParameter other = obj as NcParameter;
            return other != null && this.Equals(other);
        }

        /// <summary>
        /// Hashes only Address, so all named parameters share the hash of -1.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Address.GetHashCode();
        }

        /// <summary>
        /// Equals to 1,000,000 and is passed to IsEqual as its tolerance argument.
        /// </summary>
        public static readonly double PARAM_SCALED_VARIANCE = Math.Pow(10, 6);

        public bool Equals(NcParameter other)
        {
            if (other == null)
            {
                return false;
            }

            if (Object.ReferenceEquals(this, other))
            {
                return true;
            }

            return
                this.ParameterAddressMatches(other) && this.Value.IsEqual(other.Value, PARAM_SCALED_VARIANCE);
        }

        public static bool operator ==(NcParameter left, NcParameter right)
        {
            return Object.Equals(left, right);
        }

        public static bool operator !=(NcParameter left, NcParameter right)
        {
            return !Object.Equals(left, right);
        }
    }
}
