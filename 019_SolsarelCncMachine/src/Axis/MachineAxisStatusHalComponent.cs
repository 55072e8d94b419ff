/*
 * A HAL component named from the axis prefix plus "-axis-status". It exposes a single input bit
 * pin, "home-switch", read through HomeSwitch.
 */
using System;
using Solsarel.Cnc.Machine.Io;
using Bellefen.Core;

namespace Solsarel.Cnc.Machine.Axis {
	public class MachineAxisStatusHalComponent : HalComponent {
		public string AxisPrefix {
			get;
		}

		public IMachineInput<bool> HomeSwitch {
			get;
		}

		public MachineAxisStatusHalComponent(string axisPrefix)
			: base(axisPrefix + "-axis-status", true, null) {
			AxisPrefix = axisPrefix ?? throw new ArgumentNullException(nameof(axisPrefix));

			var homeSwitchPin = new HalPin("home-switch", HalValueType.Bit, HalPinDirection.In);
			AddHalPin(homeSwitchPin);
			HomeSwitch = new HalBitInput(homeSwitchPin);
		}
	}
}
