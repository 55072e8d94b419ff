/*
 * Declares the HAL component registered as "gui-tool" and exposes its pins as typed inputs and
 * outputs. The constructor creates each pin with a name, value type and direction, wraps it in the
 * matching bit, S32 or float adapter, and registers it with AddHalPin, so every property is
 * non-null once construction ends. In pins are read by the controller, and Out pins carry values
 * driven from this side. ToolChangerController uses change-tool/tool-changed and
 * prep-tool/tool-prepared as request and acknowledge pairs.
 */
namespace Solsarel.Cnc.Machine.Tooling
{
    using Solsarel.Cnc.Machine.Io;
    using global::Bellefen.Core;

    public class ToolChangerHalComponent : HalComponent
    {
        /// <summary>
        /// Raised by HAL to request a change; when it falls, ToolChangerController clears
        /// ToolChanged.
        /// </summary>
        public IMachineInput<bool> ChangeTool { get; }

        /// <summary>
        /// Set true when the operator confirms a manual change, and reset after ChangeTool returns
        /// to false.
        /// </summary>
        public IMachineOutput<bool> ToolChanged { get; }

        /// <summary>
        /// (realtime) The next tool on the spindle
        /// </summary>
        public IMachineInput<int> ToolPrepNumber { get; }

        /// <summary>
        /// (realtime) Active attachment mode,
        /// BIT for 0, VBIT for 1, SPTOOL for 2
        /// </summary>
        public IMachineInput<double> ActiveAttachment { get; }

        /// <summary>
        /// (realtime) Indicates a probing operation should begin.
        /// </summary>
        public IMachineInput<double> ActiveProcess { get; }

        /// <summary>
        /// (virtual mode) Indicates a tool change should be treated as
        /// virtual and not raise certain errors.
        /// </summary>
        public IMachineInput<bool> IsVirtualChange { get; }

        /// <summary>
        /// Request to prepare the next tool; ToolChangerController copies its value straight into
        /// ToolPrepared.
        /// </summary>
        public IMachineInput<bool> PrepareTool { get; }

        public IMachineOutput<bool> ToolPrepared { get; }

        public IMachineInput<bool> SpindleError { get; }

        /// <summary>
        /// Driven from the config's AutomaticallyAcceptManualChange flag on every parameter sync.
        /// </summary>
        public IMachineOutput<bool> ManualChangeSkipMoveOverride { get; }

        public IMachineOutput<double> PrimaryHeadZ { get; }

        public IMachineOutput<bool> PrimaryHeadZValid { get; }

        public ToolChangerHalComponent()
            : base("gui-tool")
        {
            // The string is the pin name HAL sees, so renaming it changes the name other HAL
            // components must connect to.
            var hpChangeTool = new HalPin("change-tool", HalValueType.Bit, HalPinDirection.In);
            this.ChangeTool = new HalBitInput(hpChangeTool);
            this.AddHalPin(hpChangeTool);

            var hpToolChanged = new HalPin("tool-changed", HalValueType.Bit, HalPinDirection.Out);
            this.ToolChanged = new HalBitOutput(hpToolChanged);
            this.AddHalPin(hpToolChanged);

            var hpToolPrepNumber = new HalPin("tool-prep-no", HalValueType.S32, HalPinDirection.In);
            this.ToolPrepNumber = new HalInt32Input(hpToolPrepNumber);
            this.AddHalPin(hpToolPrepNumber);

            // Float pin although the value is a mode code, so ToolChangerController rounds it to
            // the nearest integer; act-proc below is read the same way.
            var hpActiveAttachment = new HalPin("act-att", HalValueType.Float, HalPinDirection.In);
            this.ActiveAttachment = new HalFloatInput(hpActiveAttachment);
            this.AddHalPin(hpActiveAttachment);

            var hpActiveProcess = new HalPin("act-proc", HalValueType.Float, HalPinDirection.In);
            this.ActiveProcess = new HalFloatInput(hpActiveProcess);
            this.AddHalPin(hpActiveProcess);

            var hpIsVirtualChange = new HalPin("virt-change", HalValueType.Bit, HalPinDirection.In);
            this.IsVirtualChange = new HalBitInput(hpIsVirtualChange);
            this.AddHalPin(hpIsVirtualChange);

            var hpPrepareTool = new HalPin("prep-tool", HalValueType.Bit, HalPinDirection.In);
            this.PrepareTool = new HalBitInput(hpPrepareTool);
            this.AddHalPin(hpPrepareTool);

            var hpToolPrepared = new HalPin("tool-prepared", HalValueType.Bit, HalPinDirection.Out);
            this.ToolPrepared = new HalBitOutput(hpToolPrepared);
            this.AddHalPin(hpToolPrepared);

            var hpSpindleError = new HalPin("spindle-err", HalValueType.Bit, HalPinDirection.In);
            this.SpindleError = new HalBitInput(hpSpindleError);
            this.AddHalPin(hpSpindleError);

            var hpManualChangeToolSkipMove = new HalPin("tool-manual-change-skip", HalValueType.Bit, HalPinDirection.Out);
            this.ManualChangeSkipMoveOverride = new HalBitOutput(hpManualChangeToolSkipMove);
            this.AddHalPin(hpManualChangeToolSkipMove);

            var hpPrimaryZ = new HalPin("primary-head-z", HalValueType.Float, HalPinDirection.Out);
            this.PrimaryHeadZ = new HalFloatOutput(hpPrimaryZ);
            this.AddHalPin(hpPrimaryZ);

            var hpPrimaryZValid = new HalPin("primary-head-z-valid", HalValueType.Bit, HalPinDirection.Out);
            this.PrimaryHeadZValid = new HalBitOutput(hpPrimaryZValid);
            this.AddHalPin(hpPrimaryZValid);
        }
    }
}
