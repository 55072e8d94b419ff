using System;
using DynamicData;
using Solsarel.Cnc.Machine.Pose;

namespace Solsarel.Cnc.Machine.Homing
{
    /// <summary>
    /// Homed and active axes are given as bit masks, so an axis counts as homed when its bit is
    /// set.
    /// </summary>
    public interface IHomingStatusProvider
    {
        bool AllAxesHomed { get; }

        IObservable<bool> AllAxesHomedObs { get; }

        IObservable<AxisPresenceFlags> ActiveAxesObs { get; }

        AxisPresenceFlags ActiveAxes { get; }

        IObservable<AxisPresenceFlags> HomedAxesMask { get; }

        IObservableList<AxisHomingStatus> Axes { get; }
    }
}
