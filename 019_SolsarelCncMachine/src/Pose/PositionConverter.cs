/*
 * Turns the controller's motion, interpreter, IO and machine-config status into readouts and
 * offsets that carry both machine-unit and program-unit values. The constructor builds Rx
 * pipelines in which each status event only triggers a recompute. The recompute reads live topic
 * values, stores the result in a property and pushes it through a connectable that replays the
 * latest value. The conversion factors, ActiveAxes and TimeFactor are shared by every recompute.
 * They are set when the program unit changes or when config and motion both become ready. All
 * pipelines are connected at the end of the constructor, in an order the relative position depends
 * on, and Dispose disconnects them together.
 */
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Machine.Bellefen;
using Solsarel.Cnc.Machine.Offsets;
using Solsarel.Core.Numeric;
using Solsarel.Core.Units;
using Bellefen.Core;
using Bellefen.Service;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Solsarel.Cnc.Machine.Pose
{
	public class PositionConverter : ReactiveObject, IPositionProvider, IDisposable
	{
		private readonly MachineConfigTopic config_;
		private readonly MotionStatusTopic motion_;
		private readonly InterpStatusTopic interp_;
		private readonly IoStatusTopic io_;
		private readonly IUnitDetailConverter<LinearUnits> linearUnitProvider_;
		private readonly IUnitDetailConverter<AngularUnits> angularUnitProvider_;
		private readonly IEnumerable<MachineAxisConfig> machineAxesConfigs_;
		private readonly IDisposable cleanup_;
		private bool disposed_;

		#region properties

		/// <summary>
		/// Built from the config axis mask and then adjusted per axis config; every
		/// DualUnitPosition is stamped with it.
		/// </summary>
		private AxisPresenceFlags activeAxes_;
		public AxisPresenceFlags ActiveAxes
		{
			get => activeAxes_;
			private set => this.RaiseAndSetIfChanged(ref activeAxes_, value);
		}
		public IObservable<AxisPresenceFlags> ActiveAxesObs { get; }

		public UnitDetail MachineLinearUnit { get; private set; }
		public UnitDetail MachineAngularUnit { get; private set; }
		public UnitDetail InterpLinearUnit { get; private set; }
		public IObservable<UnitDetail> InterpLinearUnitObs { get; private set; }
		public UnitDetail InterpAngularUnit { get; private set; }
		public IObservable<UnitDetail> InterpAngularUnitObs { get; private set; }

		public double TimeFactor { get; private set; }

		public DualUnitPosition AbsolutePosition { get; private set; }
		public IObservable<DualUnitPosition> AbsolutePositionObs { get; private set; }
		public DualUnitVelocity Velocity { get; private set; }
		public IObservable<DualUnitVelocity> VelocityObs { get; private set; }
		public DualUnitPosition RelativePosition { get; private set; }
		public IObservable<DualUnitPosition> RelativePositionObs { get; private set; }
		public DualUnitPosition DistanceToGo { get; private set; }
		public IObservable<DualUnitPosition> DistanceToGoObs { get; private set; }
		public double DelayLeft { get; private set; }
		public IObservable<double> DelayLeftObs { get; private set; }

		public DualUnitIndexedOffset ActiveMachineOffset { get; private set; }
		public IObservable<DualUnitIndexedOffset> ActiveMachineOffsetObs { get; private set; }
		public DualUnitIndexedOffset ActiveWorkOffset { get; private set; }
		public IObservable<DualUnitIndexedOffset> ActiveWorkOffsetObs { get; private set; }
		public DualUnitIndexedOffset ActiveToolOffset { get; private set; }
		public IObservable<DualUnitIndexedOffset> ActiveToolOffsetObs { get; private set; }

		#endregion

		#region constructor

		public PositionConverter(
			StatusService status,
			IUnitDetailConverter<LinearUnits> linearUnitProvider,
			IUnitDetailConverter<AngularUnits> angularUnitProvider,
			IEnumerable<MachineAxisConfig> machineAxesConfigs)
		{
			#region argument checking

			// If status is null the first line throws, so the remaining three never dereference
			// it.
			config_ = status?.MachineConfigTopic ?? throw new ArgumentNullException(nameof(status));
			motion_ = status?.MotionStatusTopic ?? throw new ArgumentNullException(nameof(status));
			interp_ = status?.InterpStatusTopic ?? throw new ArgumentNullException(nameof(status));
			io_ = status?.IoStatusTopic ?? throw new ArgumentNullException(nameof(status));
			machineAxesConfigs_ = machineAxesConfigs ?? throw new ArgumentNullException(nameof(machineAxesConfigs));
			linearUnitProvider_ = linearUnitProvider ?? throw new ArgumentNullException(nameof(linearUnitProvider));
			angularUnitProvider_ = angularUnitProvider ?? throw new ArgumentNullException(nameof(angularUnitProvider));

			#endregion argument checking

			#region machine config

			// WhenAnyValue yields true only while both the config and motion topics are ready.
			// After DistinctUntilChanged, machine config is re-initialised only on a change of
			// readiness. StartWith(false) runs the initialiser once with false, which does
			// nothing.
			var machineReadyObs = this
				.WhenAnyValue(x => x.config_.Ready, x => x.motion_.Ready, (cfg, mtn) => cfg && mtn)
				.ObserveOn(Scheduler.Immediate)
				.DistinctUntilChanged()
				.StartWith(false)
				.Do(rdy => InitializeMachineConfigImp(rdy))
				.Publish();

			#endregion machine config

			#region interp units

			// Each ProgramUnitsChanged event re-reads interp_.ProgramUnits rather than using the
			// event args, and StartWith supplies the unit current at connect time.
			var interpLinearUnitObs = Observable
				.FromEventPattern(
					h => interp_.ProgramUnitsChanged += h,
					h => interp_.ProgramUnitsChanged -= h)
				.Select(_ => linearUnitProvider.GetUnitDetail(interp_.ProgramUnits))
				.StartWith(linearUnitProvider.GetUnitDetail(interp_.ProgramUnits))
				.Do(x =>
				{
					InterpLinearUnit = x;
					// The factor falls back to 1 while MachineLinearUnit is still null, before
					// machine config is ready. It is recomputed only when this stream emits. The
					// Do runs before subscribers see the unit, so the offset and position
					// pipelines always scale with the new factor.
					linearPositionConversion_ = MachineLinearUnit?.GetConversionTo(InterpLinearUnit) ?? 1;
				})
				.ObserveOn(Scheduler.Immediate)
				.Publish(InterpLinearUnit);
			InterpLinearUnitObs = interpLinearUnitObs;

			// The interpreter angular unit is fixed to degrees and set once here.
			// InitializeMachineConfigImp reads it to build the angular factor.
			var interpAngularUnitObs = Observable.Return(InterpAngularUnit = angularUnitProvider_.GetUnitDetail(AngularUnits.Degrees));
			InterpAngularUnitObs = interpAngularUnitObs;

			#endregion interp units

			#region active working offset

			var workOffsetChangedObs = Observable
				.FromEventPattern(
					h => motion_.WorkOffsetChanged += h,
					h => motion_.WorkOffsetChanged -= h)
				.Publish();
			// A unit change and a work offset event both just trigger GetG5xOffset. The offset
			// event is mapped to a null UnitDetail only so both streams share one element type.
			var activeWorkOffsetObs = interpLinearUnitObs
				.Merge(workOffsetChangedObs.Select(_ => default(UnitDetail)))
				.Select(_ => GetG5xOffset())
				.StartWith(GetG5xOffset())
				.Do(x => ActiveWorkOffset = x)
				.ObserveOn(Scheduler.Immediate)
				.Publish(ActiveWorkOffset);
			ActiveWorkOffsetObs = activeWorkOffsetObs;

			#endregion active working offset

			#region active tool offset

			var toolStatusChangedObs = Observable
				.FromEventPattern(
					h => io_.ToolStatusChanged += h,
					h => io_.ToolStatusChanged -= h)
				.Publish();
			// Recomputes on unit changes and tool status events, keyed by the tool currently in
			// the spindle.
			var activeToolOffsetObs = interpLinearUnitObs
				.Merge(toolStatusChangedObs.Select(_ => default(UnitDetail)))
				.Select(_ => GetToolOffset())
				.StartWith(GetToolOffset())
				.Do(x => ActiveToolOffset = x)
				.ObserveOn(Scheduler.Immediate)
				.Publish(ActiveToolOffset);
			ActiveToolOffsetObs = activeToolOffsetObs;

			#endregion active tool offset

			#region active machine offset

			var machineOffsetChangedObs = Observable
				.FromEventPattern(
					h => motion_.MachineOffsetChanged += h,
					h => motion_.MachineOffsetChanged -= h)
				.Publish();
			// Recomputes the G92 offset on unit changes and machine offset events.
			var activeMachineOffsetObs = interpLinearUnitObs
				.Merge(machineOffsetChangedObs.Select(_ => default(UnitDetail)))
				.Select(_ => GetG92Offset())
				.StartWith(GetG92Offset())
				.Do(x => ActiveMachineOffset = x)
				.ObserveOn(Scheduler.Immediate)
				.Publish(ActiveMachineOffset);
			ActiveMachineOffsetObs = activeMachineOffsetObs;

			#endregion active machine offset

			#region position updates

			var machinePositionChangedObs = Observable
				.FromEventPattern(
					h => motion_.MachinePositionChanged += h,
					h => motion_.MachinePositionChanged -= h);

			var jointPositionChangedObs = Observable
				.FromEventPattern(
					h => motion_.JointPositionChanged += h,
					h => motion_.JointPositionChanged -= h);

			// Machine and joint position events are merged and then sampled every 25 ms. A burst
			// of events yields at most one trigger per window, and a quiet window yields none.
			var positionChangedObs = machinePositionChangedObs.Merge(jointPositionChangedObs)
				.Select(_ => default(UnitDetail))
				.Sample(TimeSpan.FromMilliseconds(25))
				.Publish();

			// This shared trigger drives the absolute position, distance to go, velocity and delay
			// readouts. A unit change thus rescales them at once, without waiting for motion.
			var absolutePositionUpdatesObs = interpLinearUnitObs
				.Merge(positionChangedObs)
				.ObserveOn(Scheduler.Immediate)
				.Publish(InterpLinearUnit);

			var absolutePositionObs = absolutePositionUpdatesObs
				.Select(_ => GetMachinePositionForReadout())
				.StartWith(GetMachinePositionForReadout())
				.Do(x => AbsolutePosition = x)
				.ObserveOn(Scheduler.Immediate)
				.Publish(AbsolutePosition);
			AbsolutePositionObs = absolutePositionObs;

			var distanceToGoObs = absolutePositionUpdatesObs
				.Select(_ => GetDualPosition(motion_.Dtg))
				.StartWith(GetDualPosition(motion_.Dtg))
				.Do(x => DistanceToGo = x)
				.ObserveOn(Scheduler.Immediate)
				.Publish(DistanceToGo);
			DistanceToGoObs = distanceToGoObs;

			var velocityObs = absolutePositionUpdatesObs
				.Select(_ => GetDualUnitVelocity(motion_.CurrentVel))
				.StartWith(GetDualUnitVelocity(motion_.CurrentVel))
				.Do(x => Velocity = x)
				.ObserveOn(Scheduler.Immediate)
				.Publish(Velocity);
			VelocityObs = velocityObs;

			// Starts from 0 rather than motion_.DelayLeft, so the live value appears only after
			// the first trigger.
			var delayLeftObs = absolutePositionUpdatesObs
				.Select(_ => motion_.DelayLeft)
				.StartWith(0d)
				.Do(x => DelayLeft = x)
				.ObserveOn(Scheduler.Immediate)
				.Publish(DelayLeft);
			DelayLeftObs = delayLeftObs;

			// Has no StartWith. Because the absolute and offset streams replay their current
			// values, subscribing yields a result at once. GetRelativePosition dereferences all
			// three offset properties, so this must connect after those pipelines have set them.
			var relativePositionObs = AbsolutePositionObs
				.Merge(ActiveWorkOffsetObs.Merge(ActiveMachineOffsetObs.Merge(ActiveToolOffsetObs)).Select(_ => default(DualUnitPosition)))
				.Select(_ => GetRelativePosition())
				.Do(x => RelativePosition = x)
				.ObserveOn(Scheduler.Immediate)
				.Publish(RelativePosition);
			RelativePositionObs = relativePositionObs;

			var activeAxesObs = this
				.WhenAnyValue(x => x.ActiveAxes)
				.Publish(ActiveAxes);
			ActiveAxesObs = activeAxesObs;

			#endregion position updates

			#region cleanup

			// Connection order matters. The readiness and unit streams connect first so the
			// factors exist before offsets and positions are computed. The offsets and absolute
			// position connect before the relative position, whose first computation needs them.
			cleanup_ = new CompositeDisposable
			{
				// machine config
				machineReadyObs.Connect(),

				// interp units
				interpLinearUnitObs.Connect(),

				// offsets
				workOffsetChangedObs.Connect(),
				activeWorkOffsetObs.Connect(),
				toolStatusChangedObs.Connect(),
				activeToolOffsetObs.Connect(),
				machineOffsetChangedObs.Connect(),
				activeMachineOffsetObs.Connect(),

				// position updates
				positionChangedObs.Connect(),
				absolutePositionUpdatesObs.Connect(),
				absolutePositionObs.Connect(),
				distanceToGoObs.Connect(),
				velocityObs.Connect(),
				relativePositionObs.Connect(),

				activeAxesObs.Connect(),

				delayLeftObs.Connect(),
			};
			#endregion cleanup
		}

		#endregion constructor

		#region private method

		/// <summary>
		/// Subtracts the G92, work and tool offsets from the absolute readout, using whatever
		/// values those properties last received.
		/// </summary>
		private DualUnitPosition GetRelativePosition() => AbsolutePosition - ActiveMachineOffset.Offset - ActiveWorkOffset.Offset - ActiveToolOffset.Offset;

		private double linearPositionConversion_;
		private double angularPositionConversion_;
		/// <summary>
		/// Reports the speed as a non-negative magnitude in both units. The second value is divided
		/// by TimeFactor: with minute-based config, TimeFactor is 1/60, so a raw 2 with factor 1
		/// becomes 120.
		/// </summary>
		private DualUnitVelocity GetDualUnitVelocity(double velocity)
		{
			return new DualUnitVelocity(
				Math.Abs(velocity),
				Math.Abs(velocity * linearPositionConversion_ / TimeFactor));
		}

		/// <summary>
		/// Starts from the actual Cartesian position, then for each axis that is homing substitutes
		/// that joint's actual position. Indices outside 0 to 8 are skipped so the 9-slot position
		/// is never indexed out of range.
		/// </summary>
		private DualUnitPosition GetMachinePositionForReadout()
		{
			// convert to cnc position
			var cncpos = motion_.ActualPosition.ConvertToCncPosition();
			foreach (var axis in motion_.Axes.Items)
			{
				if (axis.Homing == false)
					continue;
				if (axis.Index < 0 || axis.Index > 8)
					continue;
				cncpos[axis.Index] = motion_.JointActualPosition[axis.Index];
			}
			return GetDualPosition(cncpos);
		}
		private DualUnitPosition GetDualPosition(global::Bellefen.Core.Position machinePos)
		{
			var cncpos = machinePos.ConvertToCncPosition();
			return GetDualPosition(cncpos);
		}
		/// <summary>
		/// The scaled copy uses both the linear and angular factors. The DualUnitPosition keeps the
		/// unscaled machine values alongside it.
		/// </summary>
		private DualUnitPosition GetDualPosition(Solsarel.Core.Numeric.Position cncpos)
		{
			var pos = cncpos.GetScaled(linearPositionConversion_, angularPositionConversion_);
			return new DualUnitPosition(ActiveAxes, cncpos, pos);
		}
		private DualUnitIndexedOffset GetG92Offset()
		{
			var cncpos = motion_.G92Offset.ConvertToCncPosition();
			var pos = cncpos.GetScaled(linearPositionConversion_, angularPositionConversion_);
			return new DualUnitIndexedOffset(92, new DualUnitPosition(ActiveAxes, cncpos, pos));
		}
		/// <summary>
		/// The offset index comes from the motion topic's active G5x index, while the G92 offset
		/// above always uses index 92.
		/// </summary>
		private DualUnitIndexedOffset GetG5xOffset()
		{
			var cncpos = motion_.G5xOffset.ConvertToCncPosition();
			var pos = cncpos.GetScaled(linearPositionConversion_, angularPositionConversion_);
			return new DualUnitIndexedOffset((int)motion_.G5xIndex, new DualUnitPosition(ActiveAxes, cncpos, pos));
		}
		private DualUnitIndexedOffset GetToolOffset()
		{
			var cncpos = io_.ToolOffset.ConvertToCncPosition();
			var pos = cncpos.GetScaled(linearPositionConversion_, angularPositionConversion_);
			return new DualUnitIndexedOffset(io_.ToolInSpindle, new DualUnitPosition(ActiveAxes, cncpos, pos));
		}

		/// <summary>
		/// Does nothing when not ready, so earlier readouts keep the defaults of ActiveAxes,
		/// TimeFactor and the angular factor.
		/// </summary>
		private void InitializeMachineConfigImp(bool ready)
		{
			if (ready)
			{
				ActiveAxes = config_.AxisMask.ConvertToCncAxisPresenceFlags();
				foreach (var config in machineAxesConfigs_)
				{
					// Index.Value throws if an axis config has no index. Index 2 maps to bit 4,
					// which is cleared for a faked axis and set otherwise, whatever the mask said.
					var bit = (AxisPresenceFlags)(1 << config.Index.Value);
					if (config.AxisIsFaked)
						ActiveAxes &= ~bit;
					else
						ActiveAxes |= bit;
				}

				MachineLinearUnit = linearUnitProvider_.GetUnitDetail(config_.LinearUnits);
				MachineAngularUnit = angularUnitProvider_.GetUnitDetail(config_.AngularUnits);
				// Any time unit other than seconds is treated as minutes. The resulting 1/60 makes
				// GetDualUnitVelocity multiply by 60.
				TimeFactor = config_.TimeUnits == TimeUnits.Second ? 1 : 1 / 60.0;

				// The angular factor is built only here, once the machine angular unit is known.
				angularPositionConversion_ = MachineAngularUnit.GetConversionFrom(InterpAngularUnit);
			}
		}

		#endregion private method

		#region IDisposable implementation

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The disposed_ flag makes repeated calls harmless. The subscriptions are released only
		/// when called from Dispose, not from a finalizer.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposed_)
			{
				if (disposing)
				{
					cleanup_.Dispose();
				}
				disposed_ = true;
			}
		}

		#endregion IDisposable implementation
	}
}
