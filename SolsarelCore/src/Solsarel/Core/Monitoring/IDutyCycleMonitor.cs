using System;

namespace Solsarel.Core.Monitoring
{
    /// <summary>
    /// Measures the share of time (as a percentage, 0..100) a signal was on over a sliding period.
    /// </summary>
    public interface IDutyCycleMonitor
    {
        event EventHandler DutyTickElapsed;

        double DutyCycle { get; }

        IObservable<double> DutyCycleObs { get; }

        /// <summary>Length of the period measured over.</summary>
        int PeriodMs { get; }

        /// <summary>How often the duty cycle is recomputed.</summary>
        int UpdateMs { get; }

        void SetSignalValue(bool value);
    }
}
