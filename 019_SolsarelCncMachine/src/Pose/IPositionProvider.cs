using System;
using Solsarel.Core.Units;
using Solsarel.Cnc.Machine.Offsets;

namespace Solsarel.Cnc.Machine.Pose
{
    public interface IMachineUnitProvider
    {
        UnitDetail MachineLinearUnit { get; }


        UnitDetail MachineAngularUnit { get; }
    }

    /// <summary>
    /// Each position holds both machine and interpreter units.
    /// </summary>
    public interface IPositionProvider
    {
        UnitDetail MachineLinearUnit { get; }


        UnitDetail MachineAngularUnit { get; }


        AxisPresenceFlags ActiveAxes { get; }

        IObservable<AxisPresenceFlags> ActiveAxesObs { get; }

        /// <summary>
        /// Interpreter units can change while running, unlike the fixed machine units, so watch the
        /// observable.
        /// </summary>
        IObservable<UnitDetail> InterpLinearUnitObs { get; }


        UnitDetail InterpLinearUnit { get; }


        IObservable<UnitDetail> InterpAngularUnitObs { get; }


        UnitDetail InterpAngularUnit { get; }


        /// <summary>
        /// Absolute is the machine position; relative is measured from the active work and tool
        /// offsets.
        /// </summary>
        IObservable<DualUnitPosition> AbsolutePositionObs { get; }


        DualUnitPosition AbsolutePosition { get; }


        IObservable<DualUnitPosition> RelativePositionObs { get; }


        DualUnitPosition RelativePosition { get; }


        IObservable<DualUnitPosition> DistanceToGoObs { get; }


        DualUnitPosition DistanceToGo { get; }


        IObservable<DualUnitVelocity> VelocityObs { get; }


        DualUnitVelocity Velocity { get; }


        /// <summary>
        /// The time left on the current dwell.
        /// </summary>
        IObservable<double> DelayLeftObs { get; }


        double DelayLeft { get; }


        IObservable<DualUnitIndexedOffset> ActiveWorkOffsetObs { get; }


        DualUnitIndexedOffset ActiveWorkOffset { get; }


        IObservable<DualUnitIndexedOffset> ActiveMachineOffsetObs { get; }


        DualUnitIndexedOffset ActiveMachineOffset { get; }


        IObservable<DualUnitIndexedOffset> ActiveToolOffsetObs { get; }


        DualUnitIndexedOffset ActiveToolOffset { get; }
    }
}
