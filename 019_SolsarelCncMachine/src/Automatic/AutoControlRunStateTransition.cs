namespace Solsarel.Cnc.Machine.Automatic
{
    /// <summary>
    /// The Run state transition.
    /// </summary>
    public class AutoControlRunStateTransition
    {
        /// <summary>
        /// Gets the current.
        /// </summary>
        public AutoControlRunState CurrentState { get; }

        /// <summary>
        /// Gets the previous.
        /// </summary>
        public AutoControlRunState PreviousState { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoControlRunStateTransition"/> class.
        /// </summary>
        public AutoControlRunStateTransition(AutoControlRunState current, AutoControlRunState previous)
        {
            this.CurrentState = current;
            this.PreviousState = previous;
        }

        /// <summary>
        /// The equals.
        /// </summary>
        /// <param name="other">
        /// The other.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public bool Equals(AutoControlRunStateTransition other)
        {
            if (other == null)
            {
                return false;
            }

            // Same instance is equal without comparing the states.
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Equal when both states match; this must stay in step with GetHashCode so equal
            // transitions hash alike.
            return this.CurrentState == other.CurrentState && this.PreviousState == other.PreviousState;
        }

        /// <summary>
        /// The equals.
        /// </summary>
        /// <param name="obj">
        /// The obj.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public override bool Equals(object obj)
        {
            AutoControlRunStateTransition other = obj as AutoControlRunStateTransition;
            // A null or a different type gives false rather than an exception.
            return other != null && Equals(other);
        }

        /// <summary>
        /// The get hash code.
        /// </summary>
        /// <returns>
        /// The <see cref="int"/>.
        /// </returns>
        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplying by the odd prime 397 before the XOR keeps the order of the two
                // states in the hash, so a change from A to B and one from B to A usually get
                // different codes. The unchecked block lets the product wrap instead of throwing
                // when overflow checking is on.
                return (this.CurrentState.GetHashCode() * 397) ^ this.PreviousState.GetHashCode();
            }
        }
    }
}
