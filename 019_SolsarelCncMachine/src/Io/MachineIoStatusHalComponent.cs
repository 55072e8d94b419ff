/*
 * Creates one bit input pin per status descriptor on a HAL component and pairs each pin with its
 * descriptor as a binding. The bindings are exposed as the full list and as input-only and
 * output-only views.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Solsarel.Cnc.Configuration;

using Bellefen.Core;

namespace Solsarel.Cnc.Machine.Io
{
	public sealed class MachineIoStatusHalComponent : HalComponent, IMachineIoStatusProvider
	{
		public IReadOnlyList<MachineIoStatusBinding> Channels { get; }

		public IReadOnlyList<MachineIoStatusBinding> Inputs { get; }

		public IReadOnlyList<MachineIoStatusBinding> Outputs { get; }

		public MachineIoStatusHalComponent(IEnumerable<MachineIoStatusChannelDescriptor> descriptors) :
			base("gui-io-status", true)
		{
			if (descriptors == null) { throw new ArgumentNullException(nameof(descriptors)); }

			var bindings = new List<MachineIoStatusBinding>();
			foreach (var descriptor in descriptors)
			{
				// Every descriptor gets an input pin, even one describing a machine output,
				// because the component only reads status.
				var pin = new HalPin(
					descriptor.PinName,
					HalValueType.Bit,
					HalPinDirection.In);
				AddHalPin(pin);

				bindings.Add(new MachineIoStatusBinding(
					descriptor,
					new HalBitInput(pin)));
			}

			// Channels keeps descriptor order. Inputs and Outputs hold the same binding objects,
			// filtered by direction, in that order.
			Channels = bindings.AsReadOnly();
			Inputs = bindings
				.Where(binding => binding.Descriptor.Direction == MachineIoStatusChannelDirection.Input)
				.ToList()
				.AsReadOnly();
			Outputs = bindings
				.Where(binding => binding.Descriptor.Direction == MachineIoStatusChannelDirection.Output)
				.ToList()
				.AsReadOnly();
		}

		/// <summary>
		/// Exposes the base component's Synced flag through the interface.
		/// </summary>
		bool IMachineIoStatusProvider.Synced => Synced;
	}
}
