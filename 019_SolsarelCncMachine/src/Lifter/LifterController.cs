/*
 * Holds lifter configurations keyed by index, all converted to the machine's linear unit, and
 * writes them onto the position-dependent output pins of a HAL component. Each lifter is paired
 * with the output whose instance name, once "lift" is removed, parses to its index. SetConfigValue
 * stores a config, either as given or with one field taken from the current axis position, and
 * then rewrites every lifter's pins. The other command types only set or clear the output's
 * UserForce pin. The handler reports itself as always enabled.
 */
using Solsarel.Cnc.Machine.Io;
using Solsarel.Cnc.Machine.Pose;
using Solsarel.Core;
using Solsarel.Core.Command;
using Solsarel.Core.Units;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

using DynamicData;

using ReactiveUI;

namespace Solsarel.Cnc.Machine.Lifter
{

    /// <summary>
    /// A command that changes lifter settings or overrides.
    /// </summary>
    public class MachineLifterSettingCommand
    {

        /// <summary>
        /// Command type requested.
        /// </summary>
        public MachineLifterCommandType CommandType { get; }

        /// <summary>
        /// The lifter settings.
        /// </summary>
        public LifterConfig Config { get; }

        /// <summary>
        /// None stores the config as given. Center reads the current axis position into the center,
        /// PositiveOffset into the positive offset, and any other value into the negative offset.
        /// </summary>
        public MachineLifterMeasurementType MeasurementType { get; }

        public MachineLifterSettingCommand(MachineLifterCommandType commandType, LifterConfig config,
            MachineLifterMeasurementType measurementType)
        {
            CommandType = commandType;

            Config = config ?? throw new ArgumentNullException(nameof(config));
            MeasurementType = measurementType;
        }

    }

    /// <summary>
    /// Processes MachineLifterSettingCommand items and applies them to the position dependent outputs.
    /// </summary>
    public class LifterController :
        ReactiveObject,
        ICommandHandler<MachineLifterSettingCommand>,
        IDisposable
    {
        private bool disposed_;
        private readonly UnitDetail machineLinearUnits_;
        private readonly MachinePositionDependentOutputSettingsHalComponent halComponent_;
        private readonly IPositionProvider positionProvider_;

        /// <summary>
        /// Commands are always accepted; EnabledObs emits a single true and completes.
        /// </summary>
        public bool Enabled => true;
        public IObservable<bool> EnabledObs => Observable.Return(true);

        /// <summary>
        /// Keyed by Index, so adding a config whose index already exists replaces the old one
        /// instead of adding a second.
        /// </summary>
        private readonly SourceCache<LifterConfig, int> lifterCache_ =
            new SourceCache<LifterConfig, int>(x => x.Index.Value);
        public IObservableCache<LifterConfig, int> Lifters => lifterCache_.AsObservableCache();

        public LifterController(
            UnitDetail machineLinearUnits,
            MachinePositionDependentOutputSettingsHalComponent halComponent,
            IPositionProvider positionProvider,
            IEnumerable<LifterConfig> lifters = null)
        {
            machineLinearUnits_ = machineLinearUnits ?? throw new ArgumentNullException(nameof(machineLinearUnits));
            halComponent_ = halComponent ?? throw new ArgumentNullException(nameof(halComponent));
            positionProvider_ = positionProvider ?? throw new ArgumentNullException(nameof(positionProvider));

            // Initial configs are converted before caching. Then every cached lifter is pushed to
            // its output once, so the pins match from construction on.
            if (lifters != null)
            {
                foreach (var lift in lifters)
                {
                    lifterCache_.AddOrUpdate(lift.GetInNewUnits(machineLinearUnits_));
                }
            }

            SyncAllLifters();
        }

        /// <summary>
        /// True if some enabled lifter has an output on the given axis; disabled lifters and
        /// lifters with no matching output are ignored.
        /// </summary>
        public bool LifterOnAxis(int axisIndex)
        {
            foreach (var lc in Lifters.Items)
            {
                var output = halComponent_.Outputs.FirstOrDefault(x => OutputIsAtIndex(x, lc.Index.Value));
                if (output != null
                    && output.AxisIndex == axisIndex
                    && lc.Enabled.Value)
                {
                    return true;
                }
            }

            return false;
        }

        public void Execute(MachineLifterSettingCommand command)
        {
            // Null commands are ignored. A null Config cannot reach this point through the
            // command's constructor, which throws on it.
            if (command == null || command.Config == null)
            {
                return;
            }

            var output = halComponent_.Outputs
                .FirstOrDefault(x => OutputIsAtIndex(x, command.Config.Index.Value));

            if (command.CommandType == MachineLifterCommandType.SetConfigValue)
            {
                LifterConfig newVal;
                if (command.MeasurementType == MachineLifterMeasurementType.None)
                {
                    // This is a straight update from what was passed in.
                    newVal = command.Config.GetInNewUnits(machineLinearUnits_);
                }
                else
                {
                    LifterConfig oldVal = command.Config;
                    // A measurement needs the output to know which axis to read, so a lifter
                    // without a matching output throws here.
                    if (output == null)
                    {
                        throw new ArgumentOutOfRangeException(nameof(command));
                    }
                    // Stored values are scaled from the config's unit into machine units. The axis
                    // reading is stored as read, and the new config is tagged with the machine
                    // unit.
                    double conversionFactor = command.Config.Units.Value.GetConversionTo(machineLinearUnits_);

                    if (command.MeasurementType == MachineLifterMeasurementType.Center)
                    {
                        // Update the position as the center position.
                        newVal = new LifterConfig(oldVal.Index.Value, oldVal.Enabled.Value, machineLinearUnits_,
                            positionProvider_.AbsolutePosition.MachinePosition[output.AxisIndex],
                            conversionFactor * oldVal.PositiveOffset.Value, conversionFactor * oldVal.NegativeOffset.Value);
                    }
                    else if (command.MeasurementType == MachineLifterMeasurementType.PositiveOffset)
                    {
                        // Update the position as the positive settings.
                        // The current position is considered the upper bound.
                        // This means that there will be no positive dead-band region.
                        var center = conversionFactor * oldVal.CenterPosition.Value;
                        // The offset is measured from center: with a converted center of 10 and
                        // the axis at 12, the positive offset becomes 2.
                        newVal = new LifterConfig(oldVal.Index.Value, oldVal.Enabled.Value, machineLinearUnits_,
                            center,
                            positionProvider_.AbsolutePosition.MachinePosition[output.AxisIndex] - center,
                            conversionFactor * oldVal.NegativeOffset.Value);
                    }
                    else
                    {
                        // Update the position as the negative settings.
                        // The current position is considered the lower bound.
                        // This means that there will be no negative dead-band region.
                        var center = conversionFactor * oldVal.CenterPosition.Value;
                        // With a converted center of 10 and the axis at 7, the negative offset
                        // becomes -3.
                        newVal = new LifterConfig(oldVal.Index.Value, oldVal.Enabled.Value, machineLinearUnits_,
                            center,
                            conversionFactor * oldVal.PositiveOffset.Value,
                            positionProvider_.AbsolutePosition.MachinePosition[output.AxisIndex] - center);
                    }
                }

                // Replaces the entry with the same index, then rewrites the pins of every cached
                // lifter, not only this one.
                lifterCache_.AddOrUpdate(newVal);
                SyncAllLifters();
            }
            else
            {
                // These are overrides.
                if (output != null)
                {
                    // Overrides do not touch the cache and are dropped when no output matches.
                    // Every type other than ClearOverride, ForceOverride included, sets UserForce
                    // to true.
                    if (command.CommandType == MachineLifterCommandType.ClearOverride)
                    {
                        output.UserForce.SetValue(false);
                    }
                    else
                    {
                        output.UserForce.SetValue(true);
                    }
                }
            }
        }

        private void SyncAllLifters()
        {
            foreach(var lifter in Lifters.Items)
            {
                SyncLifter(lifter);
            }
        }

        /// <summary>
        /// An enabled lifter writes its own center and offsets. A disabled one writes a center of
        /// 1000000.0 with zero offsets. Both then set ForceValue to 1, and a lifter with no
        /// matching output is skipped.
        /// </summary>
        private void SyncLifter(LifterConfig config)
        {
            if (config == null)
            {
                return;
            }

            var output = halComponent_.Outputs
                .FirstOrDefault(x => OutputIsAtIndex(x, config.Index.Value));

            if (output != null)
            {
                if (config.Enabled.Value)
                {
                    output.Center.SetValue(config.CenterPosition.Value);

                    // Deadband offsets are additive offsets to center.
                    output.PositiveOffset.SetValue(config.PositiveOffset.Value);
                    output.NegativeOffset.SetValue(config.NegativeOffset.Value);

                    // Sync them to the value "1" so that when the buffer is accepted by the controller 
                    // the changes are accepted.
                    output.ForceValue.SetValue(1);
                    return;
                }
                else
                {
                    output.Center.SetValue(1000000.0);
                    output.PositiveOffset.SetValue(0.0);
                    output.NegativeOffset.SetValue(0.0);
                    output.ForceValue.SetValue(1);
                }
            }
        }

        /// <summary>
        /// Removes every "lift" from the instance name and parses the rest. "lift2" matches index
        /// 2, while "lifter3" leaves "er3", which fails to parse and matches nothing.
        /// </summary>
        private static bool OutputIsAtIndex(
            MachinePositionDependentOutputHalWrapper output, 
            int index)
        {
            if (output == null || string.IsNullOrEmpty(output.InstanceName))
            {
                return false;
            }

            var indexStr = output.InstanceName.Replace("lift", string.Empty);
            if (int.TryParse(indexStr, out var i) && i == index)
            {
                return true;
            }

            return false;
        }

        #region IDisposable Support
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed_ flag makes repeated calls a no-op. Disposing releases the cache, so
        /// Lifters should not be used afterwards.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed_)
            {
                if (disposing)
                {
                    lifterCache_.Dispose();
                }

                disposed_ = true;
            }
        }
        #endregion
    }
}
