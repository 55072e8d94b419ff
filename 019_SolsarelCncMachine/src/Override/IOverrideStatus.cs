using System;

namespace Solsarel.Cnc.Machine.Override
{
    /// <summary>
    /// Overrides are fractions where 1 equals 100 percent, so 1.2 is 120 percent of the programmed
    /// value.
    /// </summary>
    public interface IOverrideStatus
    {
        /// <summary>
        /// The enabled flags tell whether feed or spindle override is in force at all; when it is
        /// not, the scale value does not apply.
        /// </summary>
        IObservable<bool> FeedOverrideEnabledObs { get; }


        bool FeedOverrideEnabled { get; }


        IObservable<double> FeedOverrideObs { get; }


        double FeedOverride { get; }


        /// <summary>
        /// The upper bound for FeedOverride.
        /// </summary>
        double MaxFeedOverride { get; }


        IObservable<double> RapidOverrideObs { get; }


        double RapidOverride { get; }


        IObservable<bool> SpindleOverrideEnabledObs { get; }


        bool SpindleOverrideEnabled { get; }


        IObservable<double> SpindleOverrideObs { get; }



        /// <summary>
        /// Gets the current spindle override as a fraction value where 1 equals 100% of the desired setpoint
        /// </summary>
        double SpindleOverride { get; }


        /// <summary>
        /// Gets the maximum override value for the spindle permitted by the machine
        /// </summary>
        double MaxSpindleOverride { get; }
    }
}
