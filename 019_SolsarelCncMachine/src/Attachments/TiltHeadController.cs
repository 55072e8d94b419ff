/*
 * Applies a tilt head configuration to the machine. It normalizes the config to machine linear
 * units and the allowed tool number, then publishes it as the observable current config. Next it
 * either pushes Joint1Offset into the tool offset table or measures it from the active work
 * offset, and finally writes the geometry to the tilt head HAL pins. AssignConfig and Execute both
 * lead into SynchronizeTiltHead, differing only in whether measurement is requested.
 */
using System;
using Solsarel.Core.Command;
using Solsarel.Cnc.Machine.Offsets;
using Solsarel.Cnc.Machine.Offsets.Tooling;
using Solsarel.Cnc.Machine.Offsets.Work;
using Solsarel.Cnc.Machine.Pose;
using Solsarel.Core.Units;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Attachments
{
    public class TiltHeadController : ReactiveObject, ICommandHandler<MachineTiltHeadSettingCommand>, IDisposable
    {
        /// <summary>
        /// Minimum and maximum are both 41, so 41 is the only tool number the range check keeps;
        /// the public properties report the same values.
        /// </summary>
        private const int ATT_TOOL_NUM_MIN = 41;

        public static int MinimumToolIndex => 41;

        private const int ATT_TOOL_NUM_MAX = 41;

        public static int MaximumToolIndex => 41;

        private bool disposed_;

        private readonly UnitDetail machineLinearUnits_;

        private readonly TiltHeadHalComponent tiltHeadHalComponent_;
        
        private readonly IToolOffsetController toolHandler_;

        private readonly IIndexedOffsetProvider<WorkOffset> workOffsetProvider_;

        /// <summary>
        /// Not null-checked by the constructor and set there without a change notification; later
        /// assignments go through TiltHeadConfig.
        /// </summary>
        private TiltHeadConfig tiltHeadConfig_;

        public bool Enabled => toolHandler_.Enabled;
        
        public IObservable<bool> EnabledObs => toolHandler_.EnabledObs;

        public TiltHeadConfig TiltHeadConfig
        {
            get => tiltHeadConfig_;
            private set => this.RaiseAndSetIfChanged(ref tiltHeadConfig_, value);
        }

        public TiltHeadController(UnitDetail machineLinearUnits, TiltHeadHalComponent tiltHeadHalComponent, IToolOffsetController toolHandler, IIndexedOffsetProvider<WorkOffset> workOffsetProvider, TiltHeadConfig tiltHeadConfig)
        {
            machineLinearUnits_ = machineLinearUnits ?? throw new ArgumentNullException(nameof(machineLinearUnits));
            tiltHeadHalComponent_ = tiltHeadHalComponent ?? throw new ArgumentNullException(nameof(tiltHeadHalComponent));
            toolHandler_ = toolHandler ?? throw new ArgumentNullException(nameof(toolHandler));
            workOffsetProvider_ = workOffsetProvider ?? throw new ArgumentNullException(nameof(workOffsetProvider));
            this.tiltHeadConfig_ = tiltHeadConfig;            
        }

        /// <summary>
        /// Returns the input unchanged when its Joint1Offset already uses machine linear units and
        /// its tool number is at least 41. Otherwise lengths are rescaled by the conversion factor
        /// and Alpha is kept as is. A tool number outside 41..41 is replaced by 41 + Index - 1; for
        /// example, Index 2 with tool 0 gets tool 42.
        /// </summary>
        private TiltHeadConfig NormalizeTiltHeadConfig(TiltHeadConfig config)
        {
            if (config.Joint1Offset.Value.LinearUnits == machineLinearUnits_ && config.ToolIndex.Value >= ATT_TOOL_NUM_MIN)
            {
                return config;
            }
            var multiplier = config.Joint1Offset.Value.LinearUnits.GetConversionTo(machineLinearUnits_);
            return new TiltHeadConfig(
                config.Index.Value,
                config.Description.Value,
                config.ToolIndex.Value >= ATT_TOOL_NUM_MIN && config.ToolIndex.Value <= ATT_TOOL_NUM_MAX ? config.ToolIndex.Value : ATT_TOOL_NUM_MIN + config.Index.Value - 1,
                multiplier * config.Joint2SOffset.Value,
                multiplier * config.Joint2AOffset.Value,
                config.Joint2Alpha.Value,
                new UnitizedPosition(machineLinearUnits_, config.Joint1Offset.Value.AngularUnits, config.Joint1Offset.Value.Position.GetScaledLinear(multiplier)),
                new UnitizedPosition(machineLinearUnits_, config.ToolPosition.Value.AngularUnits, config.ToolPosition.Value.Position.GetScaledLinear(multiplier)),
                multiplier * config.WPlasmaCutPosition.Value);
        }
        
        /// <summary>
        /// A null config is ignored; otherwise the config is applied without measurement, so its
        /// Joint1Offset is written as the tool offset.
        /// </summary>
        public void AssignConfig(TiltHeadConfig config)
        {
            if (config == null) {
                return;
            }
            SynchronizeTiltHead(config, false);
        }

        /// <summary>
        /// A null command, or one with a null config, is ignored.
        /// </summary>
        public void Execute(MachineTiltHeadSettingCommand command)
        {
            if (command == null || command.Config == null) {
                return;
            }
            SynchronizeTiltHead(command.Config, command.MeasureOffsetInWork);
        }

        /// <summary>
        /// The measured offset is read back before TiltHeadConfig is published, so observers see
        /// the measured Joint1Offset; HAL pins are written last from that same config.
        /// </summary>
        private void SynchronizeTiltHead(TiltHeadConfig config, bool measureOffsetInWork)
            {
                var normalized = NormalizeTiltHeadConfig(config);
                AxisPresenceFlags axes = AxisPresenceFlags.X | AxisPresenceFlags.Y | AxisPresenceFlags.Z;
                if (measureOffsetInWork) {
                    // In measurement mode, the tool offset's X, Y and Z are set with the active
                    // work offset as the reference position and synced to the control. The
                    // resulting tool offset then replaces Joint1Offset.
                    toolHandler_.Execute(new MachineToolOffsetCommand(
                        toolIndex: config.ToolIndex.Value,
                        axesToSet: axes,
                        syncToControl: true,
                        referencePosition: workOffsetProvider_.GetActiveOffset().Offset));
                    normalized = new TiltHeadConfig(
                        normalized.Index.Value,
                        normalized.Description.Value,
                        normalized.ToolIndex.Value,
                        normalized.Joint2SOffset.Value,
                        normalized.Joint2AOffset.Value,
                        normalized.Joint2Alpha.Value,
                        toolHandler_.GetIndexedOffset(normalized.ToolIndex.Value).Offset,
                        normalized.ToolPosition.Value,
                        normalized.WPlasmaCutPosition.Value);
                }
                this.TiltHeadConfig = normalized;
                if (!measureOffsetInWork) {
                    // Without measurement, the normalized Joint1Offset becomes the tool offset for
                    // X, Y and Z and is synced to the control.
                    toolHandler_.Execute(new MachineToolOffsetCommand(
                        toolIndex: normalized.ToolIndex.Value,
                        axesToSet: AxisPresenceFlags.X | AxisPresenceFlags.Y | AxisPresenceFlags.Z,
                        syncToControl: true,
                        newOffset: normalized.Joint1Offset.Value));
                }
                this.SynchronizeHalPins(normalized);
            }

        /// <summary>
        /// Update the HAL component pins.
        /// </summary>
        public void SynchronizeHalPins(TiltHeadConfig config)
        {
            // A null config throws here, unlike AssignConfig and Execute, which return quietly.
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }
            // Convert offsets to machine linear units and directions. 
            var multiplier = config.Joint1Offset.Value.LinearUnits.GetConversionTo(machineLinearUnits_);
            // S, A and W are lengths scaled from Joint1Offset's linear unit to machine units;
            // Alpha is an angle and goes out unchanged.
            tiltHeadHalComponent_.Joint2SOffset.SetValue(config.Joint2SOffset.Value * multiplier);
            tiltHeadHalComponent_.Joint2AOffset.SetValue(config.Joint2AOffset.Value * multiplier);
            tiltHeadHalComponent_.Joint2Alpha.SetValue(config.Joint2Alpha.Value);
            tiltHeadHalComponent_.WPlasmaCutPosition.SetValue(config.WPlasmaCutPosition.Value * multiplier);
            var toolPosition = config.ToolPosition.Value.GetInNewUnits(machineLinearUnits_, config.ToolPosition.Value.AngularUnits);
            // Axes are remapped for the HAL pins: the Z pin gets X, the Y pin gets negated Y, and
            // the X pin gets Z. A tool position with X, Y, Z of 1.597, -0.015, -7.058 yields Z
            // 1.597, Y 0.015 and X -7.058.
            tiltHeadHalComponent_.ToolPositionZ.SetValue(toolPosition.Position.X);
            tiltHeadHalComponent_.ToolPositionY.SetValue(-1d * toolPosition.Position.Y);
            tiltHeadHalComponent_.ToolPositionX.SetValue(toolPosition.Position.Z);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposed flag is set here; later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed_)
            {
                disposed_ = true;
            }
        }
    }
}
