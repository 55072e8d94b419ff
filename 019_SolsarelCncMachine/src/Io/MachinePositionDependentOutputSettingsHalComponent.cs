/*
 * Creates a HAL component with five output pins for each configured position-dependent output:
 * center, negative offset, positive offset, force value and user force. It wraps them in one
 * HalWrapper per output and collects the wrappers in Outputs in configuration order.
 */
using System;
using System.Collections.Generic;

using Solsarel.Cnc.Configuration;

using Bellefen.Core;

namespace Solsarel.Cnc.Machine.Io
{
	public class MachinePositionDependentOutputSettingsHalComponent : HalComponent
	{
		public List<MachinePositionDependentOutputHalWrapper> Outputs { get; } =
			new List<MachinePositionDependentOutputHalWrapper>();

		public MachinePositionDependentOutputSettingsHalComponent(
			MachinePositionDependentOutputsConfig posDepOuts) :
			base("posdepcomp", true)
		{
			if (posDepOuts == null) { throw new ArgumentNullException(nameof(posDepOuts)); }

			foreach (var output in posDepOuts.Outputs)
			{
				// The lowercased instance name prefixes every pin name, so an instance "Laser"
				// yields pins such as "laser-center" and "laser-off-neg". Two instances that
				// differ only in case would produce the same pin names.
				var instanceName = output.InstanceName.ToLowerInvariant();
				var wrapper = new MachinePositionDependentOutputHalWrapper(instanceName);
				wrapper.AxisIndex = output.AxisIndex.Value;

				var center = new HalPin(
					$"{instanceName}-center",
					HalValueType.Float,
					HalPinDirection.Out);
				wrapper.Center = new HalFloatOutput(center);

				AddHalPin(center);

				var negativeOffset = new HalPin(
					$"{instanceName}-off-neg",
					HalValueType.Float,
					HalPinDirection.Out);
				wrapper.NegativeOffset = new HalFloatOutput(negativeOffset);

				AddHalPin(negativeOffset);

				var positiveOffset = new HalPin(
					$"{instanceName}-off-pos",
					HalValueType.Float,
					HalPinDirection.Out);
				wrapper.PositiveOffset = new HalFloatOutput(positiveOffset);

				AddHalPin(positiveOffset);

				// Force value is a signed 32-bit pin and user force is a bit pin, while the center
				// and offsets are floats.
				var forceValue = new HalPin(
					$"{instanceName}-force-val",
					HalValueType.S32,
					HalPinDirection.Out);
				wrapper.ForceValue = new HalInt32Output(forceValue);

				AddHalPin(forceValue);

				var userForce = new HalPin(
					$"{instanceName}-user-force",
					HalValueType.Bit,
					HalPinDirection.Out);
				wrapper.UserForce = new HalBitOutput(userForce);

				AddHalPin(userForce);

				Outputs.Add(wrapper);
			}
		}
	}
}
