using System;

namespace Solsarel.Cnc.Machine.Jogging
{
    public interface IAxisJogCommandHandler
    {
        int AxisIndex { get; }

        /// <summary>
        /// The highest jog speed allowed; jog velocities given to this handler are taken to be
        /// within it.
        /// </summary>
        double MaxJogVelocity { get; }


        IObservable<AxisJogState> JogState { get; }


        IObservable<bool> EnabledObs { get; }


        IObservable<bool> PositiveJogEnabled { get; }


        IObservable<bool> NegativeJogEnabled { get; }

        /// <summary>
        /// Runs until it is aborted; the sign of the velocity picks the direction.
        /// </summary>
        void SendContinousJog(object sender, double velocity);


        /// <summary>
        /// Sends a command to the machine to modify the current velocity while jogging.
        /// This will only register with the machine if a continous jog is active
        /// </summary>
        void UpdateContinousJogSpeed(object sender, double velocityMag);


        /// <summary>
        /// Aborts the current jog.
        /// </summary>
        void AbortJog();


        /// <summary>
        /// Queues the move after any earlier incremental jogs, not in their place.
        /// </summary>
        void EnqueueIncrementalJog(object sender, double velocity, double distance);
    }

    /// <summary>
    /// Incremental states are kept apart from continuous ones, so a view can tell which kind of jog
    /// is moving the axis.
    /// </summary>
    public enum AxisJogState
    {
        Idle,
        Positive,
        PositiveIncremental,
        Negative,
        NegativeIncremental
    }
}
