/*
 * Publishes a HAL component named "gui-devout" that gives each configured device output channel
 * with manual override enabled eight bit pins. It also pairs those pins with the channel's
 * descriptor data in a DeviceOutputOverrideBinding. Per channel, three pins are outputs this side
 * drives (set, release, value) and five are inputs it reads back (override enabled, output state,
 * saved command, override active, normal blocked). Every pin name is the channel's HalSafeName
 * plus a fixed suffix. The bindings are exposed as a read-only list in the order of the input
 * channels, which DeviceOutputOverrideController turns into commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solsarel.Cnc.Configuration;
using Bellefen.Core;

namespace Solsarel.Cnc.Machine.Io
{
    /// <summary>
    /// Fixed record of one overridable channel: the descriptor's names and emergency policy, read
    /// once at construction, plus typed handles to its pins. Outputs are written from this side and
    /// inputs are read from HAL.
    /// </summary>
    public class DeviceOutputOverrideBinding
    {
        public string ChannelName { get; }
        public string SafeName { get; }
        public string HalName { get; }
        public string HalSafeName { get; }
        public string DisplayName { get; }
        public MachineDeviceOutputEmergencyPolicy EmergencyPolicy { get; }

        public IMachineOutput<bool> OverrideSet { get; }
        public IMachineOutput<bool> OverrideRelease { get; }
        public IMachineOutput<bool> OverrideValue { get; }
        public IMachineInput<bool> OverrideEnabled { get; }
        public IMachineInput<bool> Output { get; }
        public IMachineInput<bool> SavedCommand { get; }
        public IMachineInput<bool> OverrideActive { get; }
        public IMachineInput<bool> NormalBlocked { get; }

        /// <summary>
        /// Throws ArgumentNullException for a null descriptor or any null pin wrapper; the copied
        /// descriptor strings are not checked and may be null.
        /// </summary>
        public DeviceOutputOverrideBinding(MachineDeviceOutputChannelDescriptor descriptor,
                                          IMachineOutput<bool> overrideSet,
                                          IMachineOutput<bool> overrideRelease,
                                          IMachineOutput<bool> overrideValue,
                                          IMachineInput<bool> overrideEnabled,
                                          IMachineInput<bool> output,
                                          IMachineInput<bool> savedCommand,
                                          IMachineInput<bool> overrideActive,
                                          IMachineInput<bool> normalBlocked)
        {
            if (descriptor == null)
            {
                throw new ArgumentNullException(nameof(descriptor));
            }

            ChannelName = descriptor.ChannelName;
            SafeName = descriptor.ChannelSafeName;
            HalName = descriptor.HalName;
            HalSafeName = descriptor.HalSafeName;
            DisplayName = descriptor.DisplayName;
            EmergencyPolicy = descriptor.EmergencyPolicy;

            OverrideSet = overrideSet ?? throw new ArgumentNullException(nameof(overrideSet));
            OverrideRelease = overrideRelease ?? throw new ArgumentNullException(nameof(overrideRelease));
            OverrideValue = overrideValue ?? throw new ArgumentNullException(nameof(overrideValue));
            OverrideEnabled = overrideEnabled ?? throw new ArgumentNullException(nameof(overrideEnabled));
            Output = output ?? throw new ArgumentNullException(nameof(output));
            SavedCommand = savedCommand ?? throw new ArgumentNullException(nameof(savedCommand));
            OverrideActive = overrideActive ?? throw new ArgumentNullException(nameof(overrideActive));
            NormalBlocked = normalBlocked ?? throw new ArgumentNullException(nameof(normalBlocked));
        }
    }

    /// <summary>
    /// Exposes only the manually overridable configured channels.
    /// </summary>
    public class DeviceOutputHalComponent
        : HalComponent
    {
        /// <summary>
        /// One binding per channel whose ManualOverrideEnabled is true, in the order the channels
        /// were enumerated; empty when no channel qualifies.
        /// </summary>
        public IReadOnlyList<DeviceOutputOverrideBinding> Overrides { get; }

        public DeviceOutputHalComponent(IEnumerable<MachineDeviceOutputChannelDescriptor> channels)
            : base("gui-devout")
        {
            if (channels == null)
            {
                throw new ArgumentNullException(nameof(channels));
            }

            var rows = new List<DeviceOutputOverrideBinding>();

            // Channels without manual override get no pins and no binding, so they cannot be found
            // through the controller at all; a null element in the sequence throws
            // NullReferenceException here.
            foreach (var channel in channels.Where(c => c.ManualOverrideEnabled))
            {
                // Prefix shared by the channel's pins, e.g. a HalSafeName of "coolant" yields
                // "coolant-override-set", "coolant-out", "coolant-saved-cmd" and so on.
                var names = channel.HalSafeName;

                // Out pins are driven by this component: the request edges and the value to force.
                var setPin = AddBitPin(names + "-override-set", HalPinDirection.Out);
                var releasePin = AddBitPin(names + "-override-release", HalPinDirection.Out);
                var valuePin = AddBitPin(names + "-override-value", HalPinDirection.Out);
                // In pins carry state fed back from HAL, including the actual output and whether
                // an override is currently active.
                var overrideEnabled = AddBitPin(names + "-override-enabled", HalPinDirection.In);
                var outputPin = AddBitPin(names + "-out", HalPinDirection.In);
                var savedPin = AddBitPin(names + "-saved-cmd", HalPinDirection.In);
                var overrideActive = AddBitPin(names + "-override-active", HalPinDirection.In);
                var normalBlocked = AddBitPin(names + "-normal-blocked", HalPinDirection.In);

                // Pins are wrapped as typed bool inputs and outputs so callers never touch raw
                // HalPin objects.
                rows.Add(new DeviceOutputOverrideBinding(
                    channel,
                    new HalBitOutput(setPin),
                    new HalBitOutput(releasePin),
                    new HalBitOutput(valuePin),
                    new HalBitInput(overrideEnabled),
                    new HalBitInput(outputPin),
                    new HalBitInput(savedPin),
                    new HalBitInput(overrideActive),
                    new HalBitInput(normalBlocked)
                ));
            }

            // The list is local and wrapped read-only, so the set of bindings cannot change after
            // construction.
            Overrides = rows.AsReadOnly();
        }

        /// <summary>
        /// Creates a Bit-typed pin and registers it with the base component before returning it, so
        /// every pin made here is both typed and published.
        /// </summary>
        private HalPin AddBitPin(string name, HalPinDirection direction)
        {
            var pin = new HalPin(name, HalValueType.Bit, direction);
            AddHalPin(pin);
            return pin;
        }
    }
}
