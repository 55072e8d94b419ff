/*
 * Pairs a status channel descriptor with the boolean input that supplies its value, rejecting null
 * for either argument with ArgumentNullException.
 */
using System;
using Solsarel.Cnc.Configuration;

namespace Solsarel.Cnc.Machine.Io
{
    public sealed class MachineIoStatusBinding
    {
        public MachineIoStatusChannelDescriptor Descriptor { get; }
        public IMachineInput<bool> Value { get; }

        public MachineIoStatusBinding(
            MachineIoStatusChannelDescriptor descriptor,
            IMachineInput<bool> value)
        {
            Descriptor = descriptor ?? throw new ArgumentNullException(nameof(descriptor));
            Value = value ?? throw new ArgumentNullException(nameof(value));
        }
    }
}
