using System;
using System.Collections.Generic;
using Bellefen.Core;
using Solsarel.Cnc.Machine.Io;

namespace Solsarel.Cnc.Machine.Probing {
    /// <summary>
    /// A description of one probe attachment to expose on the gui-probe
    /// HAL component.
    /// </summary>
    public class ProbeDescriptor {
        /// <summary>
        /// HAL-safe attachment name. Used as the input pin name and as the
        /// prefix of the override output pin name.
        /// </summary>
        public string HalSafeName { get; }

        /// <summary>
        /// User-facing name. May contain spaces or punctuation.
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// Creates a descriptor for a single probe attachment.
        /// </summary>
        /// <param name="halSafeName">Pin-name fragment. Required.</param>
        /// <param name="displayName">User-facing label. May be null or empty.</param>
        public ProbeDescriptor(string halSafeName, string displayName) {
            // Null, empty and whitespace-only names are rejected because the name becomes a pin
            // name.
            if (string.IsNullOrWhiteSpace(halSafeName)) {
                throw new ArgumentException("HalSafeName is required.", nameof(halSafeName));
            }

            HalSafeName = halSafeName;
            // This is stored as given; the fallback to HalSafeName is applied in
            // ProbeHalComponent.
            DisplayName = displayName;
        }
    }

    /// <summary>
    /// One probe attachment's HAL bindings as exposed by
    /// <see cref="ProbeHalComponent"/>.
    /// </summary>
    public class ProbeBinding {
        /// <summary>
        /// HAL-safe attachment name matching the descriptor.
        /// </summary>
        public string HalSafeName { get; }

        /// <summary>
        /// User-facing display name (descriptor's display name, or HAL-safe
        /// name if the descriptor had no display name).
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// Overridable handle on the attachment's probe input.
        /// </summary>
        public IMachineInputOverridable<bool> Input { get; }

        public ProbeBinding(string halSafeName, string displayName, IMachineInputOverridable<bool> input) {
            HalSafeName = halSafeName;
            DisplayName = displayName;
            Input = input;
        }
    }

    /// <summary>
    /// HAL component that owns the global probe input pin and the
    /// per-attachment input and override output pins.
    /// </summary>
    public class ProbeHalComponent : HalComponent {
        /// <summary>
        /// Input pin name for the global probe state.
        /// </summary>
        public const string GlobalProbePinName = "global-probe";

        /// <summary>
        /// Read-only handle on the global probe input pin.
        /// </summary>
        public IMachineInput<bool> GlobalProbeInput { get; }

        /// <summary>
        /// All registered per-attachment probe bindings, in registration
        /// order. Read-only.
        /// </summary>
        public IReadOnlyList<ProbeBinding> Probes { get; }

        /// <summary>
        /// Builds the component and allocates input/output HAL pins
        /// for every probe descriptor in <paramref name="probes"/>.
        /// </summary>
        /// <param name="probes">Descriptors to expose. Must not be null. An
        /// empty enumerable is allowed.</param>
        public ProbeHalComponent(IEnumerable<ProbeDescriptor> probes)
            : base("gui-probe", true) {
            if (probes == null) {
                throw new ArgumentNullException(nameof(probes));
            }

            // The global pin is added before any attachment pins.
            var global = new global::Bellefen.Core.HalPin(GlobalProbePinName, global::Bellefen.Core.HalValueType.Bit, global::Bellefen.Core.HalPinDirection.In);
            AddHalPin(global);
            GlobalProbeInput = new HalBitInput(global);

            var bindings = new List<ProbeBinding>();

            // Each descriptor adds an input pin named after HalSafeName and an output pin with
            // "-over" appended, e.g. "touch" and "touch-over". All of these share one component,
            // so the names should not repeat or equal "global-probe".
            foreach (var probe in probes) {
                var inputPin = new global::Bellefen.Core.HalPin(probe.HalSafeName, global::Bellefen.Core.HalValueType.Bit, global::Bellefen.Core.HalPinDirection.In);
                AddHalPin(inputPin);

                var outputPin = new global::Bellefen.Core.HalPin(probe.HalSafeName + "-over", global::Bellefen.Core.HalValueType.Bit, global::Bellefen.Core.HalPinDirection.Out);
                AddHalPin(outputPin);

                bindings.Add(new ProbeBinding(
                    probe.HalSafeName,
                    string.IsNullOrWhiteSpace(probe.DisplayName) ? probe.HalSafeName : probe.DisplayName,
                    new HalOverridableBitInput(inputPin, outputPin)
                ));
            }

            // Wrapped so that callers cannot add or remove bindings.
            Probes = bindings.AsReadOnly();
        }
    }
}
