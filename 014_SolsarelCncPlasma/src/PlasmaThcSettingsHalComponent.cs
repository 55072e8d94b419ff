/*
 * Declares the HAL component named thc-settings, which exposes tuning values as typed pins. Each
 * pin is created, wrapped in an adapter bound to that same pin, and added to the component before
 * the next one is created. Most pins are created with Out direction and surfaced as IMachineOutput
 * properties for floats, bits and 32-bit integers. Only thc-m and thc-b are created without a
 * direction and surfaced as inputs, as LinearGain and Offset. Pins are registered in constructor
 * order, which differs from the order in which the properties are declared.
 */
using Solsarel.Cnc.Machine.Io;
using Bellefen.Core;
using ReactiveUI;

namespace Solsarel.Cnc.Plasma
{
    public class PlasmaThcSettingsHalComponent : HalComponent
    {
        #region Hal Pins

        // Output pins.

        public IMachineOutput<double> VelocityTolerance { get; private set; }
        public IMachineOutput<double> SamplingVelocityThreshold { get; private set; }
        public IMachineOutput<double> VoltageTolerance { get; private set; }
        public IMachineOutput<double> CorrectionKp { get; private set; }
        public IMachineOutput<double> CorrectionKd { get; private set; }
        public IMachineOutput<double> PlasmaDivisor { get; private set; }

        public IMachineOutput<bool> EnableSampling { get; private set; }

        public IMachineOutput<bool> EnableSoftArcOkay { get; private set; }
        public IMachineOutput<int> SoftArcOkayMs { get; private set; }
        public IMachineOutput<double> SoftArcOkayVoltage { get; private set; }
        public IMachineOutput<int> FlameoutMs { get; private set; }

        public IMachineInput<double> LinearGain { get; private set; }
        public IMachineInput<double> Offset { get; private set; }

        #endregion

        #region Construction

        public PlasmaThcSettingsHalComponent() : base("thc-settings", true)
        {
            // The sampling velocity threshold pin is registered before the velocity tolerance pin,
            // the reverse of their declaration order above.
            var thcSampleVelocityThreshold = new HalPin("thc-samp-vel-thresh", HalValueType.Float, HalPinDirection.Out);
            SamplingVelocityThreshold = new HalFloatOutput(thcSampleVelocityThreshold);
            AddHalPin(thcSampleVelocityThreshold);

            var thcVelocityTolerance = new HalPin("thc-vel-tol", HalValueType.Float, HalPinDirection.Out);
            VelocityTolerance = new HalFloatOutput(thcVelocityTolerance);
            AddHalPin(thcVelocityTolerance);

            var thcVoltageTolerance = new HalPin("thc-volt-tol", HalValueType.Float, HalPinDirection.Out);
            VoltageTolerance = new HalFloatOutput(thcVoltageTolerance);
            AddHalPin(thcVoltageTolerance);

            var thcKp = new HalPin("thc-kp", HalValueType.Float, HalPinDirection.Out);
            CorrectionKp = new HalFloatOutput(thcKp);
            AddHalPin(thcKp);

            var thcKd = new HalPin("thc-kd", HalValueType.Float, HalPinDirection.Out);
            CorrectionKd = new HalFloatOutput(thcKd);
            AddHalPin(thcKd);

            var thcDivisor = new HalPin("thc-div", HalValueType.Float, HalPinDirection.Out);
            PlasmaDivisor = new HalFloatOutput(thcDivisor);
            AddHalPin(thcDivisor);

            // The bit outputs take only the pin, unlike the bit inputs in the torch components,
            // which also pass false.
            var thcSampleEnabled = new HalPin("thc-sample-en", HalValueType.Bit, HalPinDirection.Out);
            EnableSampling = new HalBitOutput(thcSampleEnabled);
            AddHalPin(thcSampleEnabled);

            // thc-m and thc-b have no direction argument and are wrapped as inputs, so LinearGain
            // and Offset are read on this side rather than written.
            var thcM = new HalPin("thc-m", HalValueType.Float);
            LinearGain = new HalFloatInput(thcM);
            AddHalPin(thcM);

            var thcB = new HalPin("thc-b", HalValueType.Float);
            Offset = new HalFloatInput(thcB);
            AddHalPin(thcB);

            var thcSoftArcEnabled = new HalPin("thc-softarc-en", HalValueType.Bit, HalPinDirection.Out);
            EnableSoftArcOkay = new HalBitOutput(thcSoftArcEnabled);
            AddHalPin(thcSoftArcEnabled);

            // The arc-okay voltage is a float pin, while the two millisecond settings below use
            // S32 pins exposed as int outputs. Those settings therefore hold whole numbers within
            // the signed 32-bit range.
            var thcSoftArcOkayVoltage = new HalPin("thc-arcok-volt", HalValueType.Float, HalPinDirection.Out);
            SoftArcOkayVoltage = new HalFloatOutput(thcSoftArcOkayVoltage);
            AddHalPin(thcSoftArcOkayVoltage);

            var thcSoftArcOkayMs = new HalPin("thc-arcok-ms", HalValueType.S32, HalPinDirection.Out);
            SoftArcOkayMs = new HalInt32Output(thcSoftArcOkayMs);
            AddHalPin(thcSoftArcOkayMs);

            var thcFlameoutMs = new HalPin("thc-flameout-ms", HalValueType.S32, HalPinDirection.Out);
            FlameoutMs = new HalInt32Output(thcFlameoutMs);
            AddHalPin(thcFlameoutMs);
        }
        #endregion
    }
}
