/*
 * A HAL component named from the axis prefix plus "-tuning" for a servo drive. It has nine
 * unsigned output pins for gains, inertia, friction, feed-forward, torque time and torque limits.
 * It also has status inputs: five bits plus an unsigned error code and a raw status word. Each pin
 * is created, registered with AddHalPin, then wrapped in a typed input or output object.
 * Properties are set once in the constructor and never change.
 */
using System;
using Solsarel.Cnc.Machine.Io;
using Bellefen.Core;

namespace Solsarel.Cnc.Machine.Axis {
	public class SGD7SHalTuningComponent : HalComponent {
		public string AxisPrefix {
			get;
		}

		/// <summary>
		/// The tuning outputs are unsigned 32-bit values; any scaling into drive units is left to
		/// the caller.
		/// </summary>
		public IMachineOutput<uint> SpeedK {
			get;
		}

		public IMachineOutput<uint> SpeedI {
			get;
		}

		public IMachineOutput<uint> PositionK {
			get;
		}

		public IMachineOutput<uint> Inertia {
			get;
		}

		public IMachineOutput<uint> Friction {
			get;
		}

		public IMachineOutput<uint> FeedForward {
			get;
		}

		public IMachineOutput<uint> FirstTorqueTime {
			get;
		}

		public IMachineOutput<uint> ForwardTorqueLimit {
			get;
		}

		public IMachineOutput<uint> ReverseTorqueLimit {
			get;
		}

		// Status pins
		public IMachineInput<bool> Warning {
			get;
		}

		/// <summary>
		/// Bit status inputs are read through HalBitInput, so they surface as bool values.
		/// </summary>
		public IMachineInput<bool> Fault {
			get;
		}

		public IMachineInput<bool> OperationEnabled {
			get;
		}

		public IMachineInput<bool> VoltageEnabled {
			get;
		}

		public IMachineInput<bool> TuningConfigError {
			get;
		}

		public IMachineInput<uint> ErrorCode {
			get;
		}

		public IMachineInput<uint> StatusRaw {
			get;
		}

		/// <summary>
		/// The component name is built before the null check on axisPrefix runs.
		/// </summary>
		public SGD7SHalTuningComponent(string axisPrefix)
			: base(axisPrefix + "-tuning", true, null) {
			this.AxisPrefix = axisPrefix ?? throw new ArgumentNullException(nameof(axisPrefix));

			// Every pin is added to the component before being wrapped, following the same order
			// for all of them.
			var speedKPin = new HalPin("tune-speed-k", HalValueType.Unsigned, HalPinDirection.Out);
			AddHalPin(speedKPin);
			SpeedK = new HalUInt32Output(speedKPin);

			var speedIPin = new HalPin("tune-speed-i", HalValueType.Unsigned, HalPinDirection.Out);
			AddHalPin(speedIPin);
			SpeedI = new HalUInt32Output(speedIPin);

			var positionKPin = new HalPin("tune-position-k", HalValueType.Unsigned, HalPinDirection.Out);
			AddHalPin(positionKPin);
			PositionK = new HalUInt32Output(positionKPin);

			var inertiaPin = new HalPin("tune-inertia", HalValueType.Unsigned, HalPinDirection.Out);
			AddHalPin(inertiaPin);
			Inertia = new HalUInt32Output(inertiaPin);

			var frictionPin = new HalPin("tune-friction", HalValueType.Unsigned, HalPinDirection.Out);
			AddHalPin(frictionPin);
			Friction = new HalUInt32Output(frictionPin);

			var feedForwardPin = new HalPin("tune-feedforward", HalValueType.Unsigned, HalPinDirection.Out);
			AddHalPin(feedForwardPin);
			FeedForward = new HalUInt32Output(feedForwardPin);

			// The pin names use the "tune-" prefix for outputs, except one status input below.
			var firstTorquePin = new HalPin("tune-first-torque-time", HalValueType.Unsigned,
				HalPinDirection.Out);
			AddHalPin(firstTorquePin);
			FirstTorqueTime = new HalUInt32Output(firstTorquePin);

			var forwardTorqueLimitPin = new HalPin("tune-forward-torque-limit", HalValueType.Unsigned,
				HalPinDirection.Out);
			AddHalPin(forwardTorqueLimitPin);
			ForwardTorqueLimit = new HalUInt32Output(forwardTorqueLimitPin);

			var reverseTorqueLimitPin = new HalPin("tune-reverse-torque-limit", HalValueType.Unsigned,
				HalPinDirection.Out);
			AddHalPin(reverseTorqueLimitPin);
			ReverseTorqueLimit = new HalUInt32Output(reverseTorqueLimitPin);

			// Status pins
			var warningPin = new HalPin("stat-warning", HalValueType.Bit, HalPinDirection.In);
			// Status pins are In, so this component reads them and does not drive them.
			AddHalPin(warningPin);
			Warning = new HalBitInput(warningPin);

			var faultPin = new HalPin("stat-fault", HalValueType.Bit, HalPinDirection.In);
			AddHalPin(faultPin);
			Fault = new HalBitInput(faultPin);

			var operationEnabledPin = new HalPin("stat-op-enabled", HalValueType.Bit, HalPinDirection.In);
			AddHalPin(operationEnabledPin);
			OperationEnabled = new HalBitInput(operationEnabledPin);

			var voltageEnabledPin = new HalPin("stat-volt-enabled", HalValueType.Bit, HalPinDirection.In);
			AddHalPin(voltageEnabledPin);
			VoltageEnabled = new HalBitInput(voltageEnabledPin);

			// This pin is an input bit, even though its name uses the "tune-" prefix like the
			// outputs.
			var tuningConfigErrorPin = new HalPin("tune-config-err", HalValueType.Bit, HalPinDirection.In);
			AddHalPin(tuningConfigErrorPin);
			TuningConfigError = new HalBitInput(tuningConfigErrorPin);

			// ErrorCode and StatusRaw are unsigned inputs read through HalUInt32Input. They are
			// passed on as raw numbers, with no decoding here.
			var errorCodePin = new HalPin("error-code", HalValueType.Unsigned, HalPinDirection.In);
			AddHalPin(errorCodePin);
			ErrorCode = new HalUInt32Input(errorCodePin);

			var statusRawPin = new HalPin("stat-raw", HalValueType.Unsigned, HalPinDirection.In);
			AddHalPin(statusRawPin);
			StatusRaw = new HalUInt32Input(statusRawPin);
		}
	}
}
