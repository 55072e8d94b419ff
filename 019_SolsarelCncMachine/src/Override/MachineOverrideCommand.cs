using System;

namespace Solsarel.Cnc.Machine.Override
{
    /// <summary>
    /// Override command.
    /// </summary>
    public class MachineOverrideCommand
    {
        /// <summary>
        /// Gets the type of the override.
        /// </summary>
        public MachineOverrideType OverrideType { get; }

        /// <summary>
        /// True if override is to be enabled.
        /// </summary>
        public bool Enable { get; }

        /// <summary>
        /// THe override value as percentage.
        /// </summary>
        public double OverrideValue { get; }

        /// <summary>
        /// Creates a new command.
        /// </summary>
        /// <param name="overrideType">Type of the override.</param>
        /// <param name="overrideValue">Override value as floating point.</param>
        /// <param name="enable">if set to <c>true</c> [enable].</param>
        public MachineOverrideCommand(MachineOverrideType overrideType, double overrideValue, bool enable = true)
        {
            // Only negative values are rejected; there is no upper bound, and NaN passes this
            // check.
            if (overrideValue < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(overrideValue));
            }

            OverrideType = overrideType;
            Enable = enable;
            OverrideValue = overrideValue;
        }
    } // class
} // namespace
