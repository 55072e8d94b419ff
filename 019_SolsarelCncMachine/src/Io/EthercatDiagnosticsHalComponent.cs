/*
 * Turns the EtherCAT diagnostic pins of a set of bus masters and their devices into readable
 * status records for the GUI. The constructor asks MachineEthercatDiagnostics for the pin bindings
 * of the given nodes and creates one input pin per binding. Changes only signals that something
 * may have changed, and consumers call ReadStatus to rebuild one record per node from the current
 * pin values. Device records also read their master's pins, so a master-wide fault is reflected on
 * every device beneath it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using Solsarel.Cnc.Configuration;
using Bellefen.Core;

namespace Solsarel.Cnc.Machine.Io
{
    public sealed class EthercatDiagnosticsHalComponent : HalComponent
    {
        /// <summary>
        /// Numeric values of the S32 "config-error" pin; DescribeError maps the same numbers 0 to 8
        /// to display text.
        /// </summary>
        private enum BusConfigError
        {
            None = 0,
            Initializing = 1,
            Startup = 2,
            Topology = 3,
            NotFound = 4,
            WrongIdentity = 5,
            WrongPosition = 6,
            Unavailable = 7,
            DuplicateIdentity = 8
        }

        /// <summary>
        /// Keyed by the first element of each binding tuple, while Pin looks up node prefix + "." +
        /// suffix, so binding keys must take that full form; a duplicate key makes Add throw.
        /// </summary>
        private readonly Dictionary<string, HalPin> pins_ = new Dictionary<string, HalPin>();
        private readonly IReadOnlyList<EthercatDiagnosticNode> nodes_;

        public EthercatDiagnosticsHalComponent(IEnumerable<EthercatDiagnosticNode> nodes)
            : base("gui-ethercat", true)
        {
            // Snapshot so the node list is enumerated once and master device counts stay stable.
            nodes_ = nodes.ToList().AsReadOnly();
            foreach ((string prefix, string suffix, string type) in MachineEthercatDiagnostics.GetPinBindings(nodes_))
            {
                // "bit" maps to Bit, "s32" to S32, and any other type string falls through to U32.
                HalValueType halType = type == "bit" ? HalValueType.Bit :
                    type == "s32" ? HalValueType.S32 : HalValueType.U32;
                HalPin pin = new HalPin(suffix, halType, HalPinDirection.In);
                AddHalPin(pin);
                pins_.Add(prefix, pin);
            }

            // Every pin change and every Synced property change emits false; the payload carries
            // no data and only tells subscribers to call ReadStatus again.
            Changes = pins_.Values.Select(pin => Observable.FromEventPattern(
                    h => pin.ValueChanged += h,
                    h => pin.ValueChanged -= h)
                .Select(_ => false))
                .Merge()
                .Merge(Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                        h => PropertyChanged += h,
                        h => PropertyChanged -= h)
                    .Where(e => e.EventArgs.PropertyName == nameof(Synced))
                    .Select(_ => false));
        }

        public IObservable<bool> Changes { get; }

        /// <summary>
        /// Returns one status per node, in the order the nodes were given.
        /// </summary>
        public IReadOnlyList<EthercatDiagnosticStatus> ReadStatus()
        {
            return nodes_.Select(ReadNode).ToList().AsReadOnly();
        }

        /// <summary>
        /// Throws KeyNotFoundException if no binding produced that pin.
        /// </summary>
        private HalPin Pin(string prefix, string suffix) => pins_[prefix + "." + suffix];

        private EthercatDiagnosticStatus ReadNode(EthercatDiagnosticNode node)
        {
            // A device shows its type name here; a master counts devices whose MasterPrefix equals
            // its prefix or, for an instance node, starts with prefix + "." (instance "ec" counts
            // a device under "ec.0").
            string count = node.IsSlave
                ? DeviceName(node.DeviceType)
                : DeviceCount((uint)nodes_.Count(n => n.IsSlave &&
                    (n.MasterPrefix == node.Prefix ||
                     (node.IsInstance && n.MasterPrefix.StartsWith(node.Prefix + ".")))));
            // Until the component is synced, no pins are read and a placeholder with both flags
            // false is returned.
            if (!Synced)
            {
                return new EthercatDiagnosticStatus(
                    node,
                    "Status unavailable",
                    "Waiting for controller diagnostics.",
                    false,
                    false,
                    "",
                    count,
                    "Unavailable");
            }

            int error = Pin(node.Prefix, "config-error").S32;
            if (!node.IsSlave)
            {
                // Valid only when config-ok is set and the error code is None; all-op alone cannot
                // make a master ready.
                bool configValid = Pin(node.Prefix, "config-ok").Bit && error == (int)BusConfigError.None;
                bool ready = configValid && Pin(node.Prefix, "all-op").Bit;
                // Error 0 with config-ok cleared gives "Bus not ready"; a nonzero code gives its
                // DescribeError text; a valid bus is "Ready" only once all-op is set.
                string status = !configValid
                    ? error == (int)BusConfigError.None ? "Bus not ready" : DescribeError(error)
                    : ready ? "Ready" : "Waiting for devices";
                string description =
                    $"Expected devices: {Pin(node.Prefix, "expected-count").U32}; " +
                    $"responding: {Pin(node.Prefix, "actual-count").U32}.";
                if (!configValid)
                {
                    description += " PDO outputs are inhibited on the affected master.";
                }
                // Topology errors repeat the expected and responding counts as the action, link
                // startup errors ask for a connection check, other invalid states point to the
                // device cards, and a valid bus gets no action.
                string action = error == (int)BusConfigError.Topology
                    ? $"Expected devices: {Pin(node.Prefix, "expected-count").U32}; " +
                      $"responding: {Pin(node.Prefix, "actual-count").U32}."
                    : error == (int)BusConfigError.Startup
                        ? "Check the EtherCAT connection."
                        : !configValid ? "See the device cards for details." : "";
                // The fault flag stays false while Initializing so a bus still checking devices is
                // not flagged; with actual-count 1 the last field reads "1 device".
                return new EthercatDiagnosticStatus(node, status, description, !configValid && error != (int)BusConfigError.Initializing,
                    ready, action, count,
                    error == (int)BusConfigError.Initializing || error == (int)BusConfigError.Unavailable
                        ? "Unavailable"
                        : DeviceCount(Pin(node.Prefix, "actual-count").U32));
            }

            // Devices read their master's pins through MasterPrefix, so those bindings must exist
            // too.
            int masterError = Pin(node.MasterPrefix, "config-error").S32;
            bool masterConfigValid = Pin(node.MasterPrefix, "config-ok").Bit && masterError == (int)BusConfigError.None;
            int actualPosition = Pin(node.Prefix, "actual-position").S32;
            // Actual identity is shown only for a non-negative position, an own error that still
            // carries identity data, and a master that is valid or reporting an identity, position
            // or duplicate mismatch; position -1 gives "unavailable or unconfirmed".
            bool actualIdentityAvailable = actualPosition >= 0 && HasIdentity(error) && (
                masterConfigValid ||
                masterError == (int)BusConfigError.WrongIdentity ||
                masterError == (int)BusConfigError.WrongPosition ||
                masterError == (int)BusConfigError.DuplicateIdentity);
            // X8 prints eight upper-case hex digits, zero-padded.
            string expected =
                $"Vendor 0x{Pin(node.Prefix, "expected-vendor-id").U32:X8}, " +
                $"product 0x{Pin(node.Prefix, "expected-product-code").U32:X8}";
            string actual = actualIdentityAvailable
                ? $"position {actualPosition}, " +
                  $"vendor 0x{Pin(node.Prefix, "actual-vendor-id").U32:X8}, " +
                  $"product 0x{Pin(node.Prefix, "actual-product-code").U32:X8}"
                : "unavailable or unconfirmed";
            string deviceDescription =
                $"Configured alias {Pin(node.Prefix, "config-alias").U32}, " +
                $"position {Pin(node.Prefix, "config-position").U32}. " +
                $"Expected: {expected}. Actual: {actual}.";
            if (!masterConfigValid)
            {
                deviceDescription += " Master mapping is not valid; all of its PDO outputs are inhibited.";
            }
            // Master-wide Initializing, Startup and Unavailable codes replace the device's own
            // code, so every device on that master shows the bus state.
            int deviceError = masterError == (int)BusConfigError.Initializing ||
                              masterError == (int)BusConfigError.Startup ||
                              masterError == (int)BusConfigError.Unavailable
                ? masterError
                : error;
            bool masterReady = masterConfigValid && Pin(node.MasterPrefix, "all-op").Bit;
            string deviceStatus = deviceError == (int)BusConfigError.None
                ? (masterConfigValid ? (masterReady ? "Ready" : "Waiting for devices") : "Bus not ready")
                : DescribeError(deviceError);
            // Unlisted vendor and product pairs fall back to the device type name held in count.
            string expectedName = IdentityName(
                Pin(node.Prefix, "expected-vendor-id").U32,
                Pin(node.Prefix, "expected-product-code").U32) ?? count;
            string actualName = actualIdentityAvailable
                ? IdentityName(
                    Pin(node.Prefix, "actual-vendor-id").U32,
                    Pin(node.Prefix, "actual-product-code").U32) ?? "Unrecognized device"
                : deviceError == (int)BusConfigError.NotFound ? "Not found" :
                    deviceError == (int)BusConfigError.Startup ? "No connection" : "Unavailable";
            // A device counts as ready only when its own code is None and its master is ready,
            // even if the master's code overrode its displayed status.
            return new EthercatDiagnosticStatus(
                node,
                deviceStatus,
                deviceDescription,
                deviceError != (int)BusConfigError.None && deviceError != (int)BusConfigError.Initializing,
                error == (int)BusConfigError.None && masterReady,
                "",
                expectedName,
                actualName);
        }

        /// <summary>
        /// 1 gives "1 device"; 0 and all other counts take "devices".
        /// </summary>
        private static string DeviceCount(uint count) => count + (count == 1 ? " device" : " devices");

        /// <summary>
        /// One type string, matched case-insensitively, gets a fixed display name; null becomes
        /// "Device" and any other type is returned unchanged.
        /// </summary>
        private static string DeviceName(string type) =>
            string.Equals(type, "SGD7S", StringComparison.OrdinalIgnoreCase) ? "Yaskawa SGD7S" : type ?? "Device";

        /// <summary>
        /// Returns null for any vendor and product pair not listed, so callers supply their own
        /// fallback text.
        /// </summary>
        private static string IdentityName(uint vendor, uint product)
        {
            if (vendor == 0x00000539 && product == 0x02200301) return "Yaskawa SGD7S";
            if (vendor == 0x00000d60)
            {
                if (product == 0x54490001) return "CS1000";
                if (product == 0x00001200) return "CS1200";
                if (product == 0x00001250) return "CS1250";
            }
            return null;
        }

        /// <summary>
        /// True for the codes under which the device's reported identity is still meaningful.
        /// </summary>
        private static bool HasIdentity(int error) =>
            error == (int)BusConfigError.None ||
            error == (int)BusConfigError.WrongIdentity ||
            error == (int)BusConfigError.WrongPosition ||
            error == (int)BusConfigError.DuplicateIdentity;

        /// <summary>
        /// Codes 5 and 6 share one text; any value outside 0 to 8 gets the generic message.
        /// </summary>
        public static string DescribeError(int error)
        {
            switch (error)
            {
                case 0: return "Ready";
                case 1: return "Checking devices";
                case 2: return "EtherCAT link down";
                case 3: return "Device count mismatch";
                case 4: return "Device missing";
                case 5: return "Device mismatch";
                case 6: return "Device mismatch";
                case 7: return "Status unavailable";
                case 8: return "Duplicate device";
                default: return "Bus configuration error";
            }
        }
    }
}
