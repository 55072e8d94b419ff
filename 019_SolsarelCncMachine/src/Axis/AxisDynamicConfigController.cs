/*
 * Keeps one dynamic settings entry per axis: position limits, max velocity and max acceleration.
 * Each entry is converted to the machine's linear or angular units, and its velocity and
 * acceleration are capped at the matching machine axis values. The constructor seeds the cache,
 * and Execute replaces entries that are already in it. A changed entry is pushed to the command
 * service right away, and all entries are pushed again each time the task state turns On.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using DynamicData;
using Solsarel.Cnc.Configuration;
using Solsarel.Core.Command;
using Solsarel.Core.Reactive;
using Solsarel.Core.Units;
using Bellefen.Core;
using Bellefen.Service;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Axis {
	public class AxisDynamicConfigController : ReactiveObject, ICommandHandler<MachineDynamicAxisSettingCommand>, IDisposable {
		/// <summary>
		/// Keyed by axis index, so AddOrUpdate replaces any entry that has the same index instead
		/// of adding a second one.
		/// </summary>
		private readonly SourceCache<AxisDynamicConfig, int> axisDynamicCache_ = new SourceCache<AxisDynamicConfig, int>(x => x.Index.Value);
		private readonly ISchedulerProvider schedulerProvider_;
		private readonly UnitDetail machineLinearUnits_;
		private readonly UnitDetail machineAngularUnits_;
		private readonly TaskStatusTopic taskStatus_;
		private readonly ICommandService commandService_;
		private readonly IEnumerable<MachineAxisConfig> axes_;
		private readonly IDisposable taskStateSubscription_;
		private bool disposed_;

		public IObservableCache<AxisDynamicConfig, int> AxisDynamicConfigs => axisDynamicCache_.AsObservableCache();

		public bool Enabled => commandService_.Ready;

		/// <summary>
		/// Emits a single true and completes, whatever Enabled or the command service's readiness
		/// is.
		/// </summary>
		public IObservable<bool> EnabledObs => Observable.Return(true);

		public AxisDynamicConfigController(ISchedulerProvider schedulerProvider,
				UnitDetail machineLinearUnits,
				UnitDetail machineAngularUnits,
				TaskStatusTopic task,
				ICommandService command,
				IEnumerable<MachineAxisConfig> axes,
				IEnumerable<AxisDynamicConfig> axisDynamicConfigs = null) {
			this.schedulerProvider_ = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
			this.machineLinearUnits_ = machineLinearUnits ?? throw new ArgumentNullException(nameof(machineLinearUnits));
			this.machineAngularUnits_ = machineAngularUnits ?? throw new ArgumentNullException(nameof(machineAngularUnits));
			this.taskStatus_ = task ?? throw new ArgumentNullException(nameof(task));
			this.commandService_ = command ?? throw new ArgumentNullException(nameof(command));
			this.axes_ = axes ?? throw new ArgumentNullException(nameof(axes));

			// A null sequence counts as empty. Null entries and entries whose index matches no
			// machine axis are dropped. If two entries share an index, the later one wins in the
			// cache.
			foreach (var axis in axisDynamicConfigs ?? Enumerable.Empty<AxisDynamicConfig>()) {
				var machineAxis = axis == null ? null : axes_.FirstOrDefault(x => x.Index.Value == axis.Index.Value);
				if (machineAxis != null) {
					axisDynamicCache_.AddOrUpdate(ValidateLimits(NormalizeDynamicAxisConfig(axis), machineAxis));
				}
			}

			// Each TaskStateChanged event becomes an On/not-On flag, and DistinctUntilChanged lets
			// only changes through. Repeated events while On do not resend. Nothing is sent at
			// construction even if the task is already On, because only raised events are
			// observed.
			taskStateSubscription_ = Observable.FromEventPattern(
				h => taskStatus_.TaskStateChanged += h,
				h => taskStatus_.TaskStateChanged -= h).Select(_ => taskStatus_.TaskState == TaskState.On).DistinctUntilChanged().Subscribe(on => {
					if (on) {
						// Iterates a ToArray copy, so the sends run over a fixed set of entries.
						foreach (var config in axisDynamicCache_.Items.ToArray()) {
							SendAxisConfig(config);
						}
					}
				});
		}

		/// <summary>
		/// Only velocity and acceleration are capped; index, units and both position limits pass
		/// through unchanged. For example, dynamic max velocity 500 against a machine value of 300
		/// gives 300, and 200 stays 200.
		/// </summary>
		private static AxisDynamicConfig ValidateLimits(AxisDynamicConfig dynamicAxis, MachineAxisConfig axis) {
			var maxVel = dynamicAxis.MaxVelocity.Value > axis.MaxVelocity.Value ? axis.MaxVelocity.Value : dynamicAxis.MaxVelocity.Value;
			var maxAccel = dynamicAxis.MaxAcceleration.Value > axis.MaxAcceleration.Value ? axis.MaxAcceleration.Value : dynamicAxis.MaxAcceleration.Value;
			return new AxisDynamicConfig(dynamicAxis.Index.Value,
				dynamicAxis.Units,
				dynamicAxis.MinLimit.Value,
				dynamicAxis.MaxLimit.Value,
				maxVel,
				maxAccel);
		}

		/// <summary>
		/// Returns the same instance when its units already match. Rotary axes target the angular
		/// units and all other axes the linear units.
		/// </summary>
		private AxisDynamicConfig NormalizeDynamicAxisConfig(AxisDynamicConfig a) {
			UnitDetail expectedUnits;
			if (a.IsRotaryAxis) {
				if (a.Units == machineAngularUnits_) {
					return a;
				}

				expectedUnits = machineAngularUnits_;
			}
			else {
				if (a.Units == machineLinearUnits_) {
					return a;
				}

				expectedUnits = machineLinearUnits_;
			}

			return a.GetInNewUnits(expectedUnits);
		}

		/// <summary>
		/// A null command or config is ignored. Only indices already in the cache are accepted, so
		/// Execute never adds a new axis.
		/// </summary>
		public void Execute(MachineDynamicAxisSettingCommand command) {
			if (command?.Config == null) {
				return;
			}

			var currentConfig = axisDynamicCache_.Items.FirstOrDefault(x => x.Index.Value == command.Config.Index.Value);
			if (currentConfig != null) {
				var machineAxis = axes_.FirstOrDefault(x => x.Index.Value == command.Config.Index.Value);
				if (machineAxis == null) {
					return;
				}

				var validated = ValidateLimits(NormalizeDynamicAxisConfig(command.Config), machineAxis);

				// The cache update and the send both happen only when the validated config differs
				// from the stored one.
				if (validated != currentConfig) {
					axisDynamicCache_.AddOrUpdate(validated);
					SendAxisConfig(validated);
				}
			}
		}

		/// <summary>
		/// The manual mode request goes first, then the min and max limits, then velocity and
		/// acceleration. The mode request and the last two calls name the "execute" interpreter.
		/// </summary>
		private void SendAxisConfig(AxisDynamicConfig config) {
			commandService_.SendEmcTaskSetMode(TaskMode.Manual, null, 0, "execute");
			commandService_.SendEmcAxisMinPositionLimit(config.Index.Value, config.MinLimit.Value);
			commandService_.SendEmcAxisMaxPositionLimit(config.Index.Value, config.MaxLimit.Value);
			commandService_.SendAxisSetMaxVelocity(config.Index.Value, config.MaxVelocity.Value, interpreter: "execute");
			commandService_.SendAxisSetMaxAcceleration(config.Index.Value, config.MaxAcceleration.Value, interpreter: "execute");
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// The disposed_ flag makes repeat calls do nothing. The subscription and the cache are
		/// released only when called with disposing true.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if (!this.disposed_) {
				if (disposing) {
					taskStateSubscription_.Dispose();
					axisDynamicCache_.Dispose();
				}
				disposed_ = true;
			}
		}
	}
}
