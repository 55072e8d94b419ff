/*
 * Builds the data for the EtherCAT diagnostics GUI component from the machine's component configs.
 * Build walks each MachineEthercatConfig and adds one node for the instance, one per master, and
 * one per slave that GetMappedSlaves keeps. GetPinBindings turns every node's status pins into net
 * names. CreateGuiComponent wraps these bindings into the gui-ethercat component and reuses nets
 * that existing GUI components already wire to the same pins.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Solsarel.Core;

namespace Solsarel.Cnc.Configuration
{
	/// <summary>
	/// Position is the slave's zero-based place among the slaves kept for its master, not the
	/// mapping's Index.
	/// </summary>
	public sealed class EthercatMappedSlave
	{
		public MachineEthercatSlaveMappingConfig Mapping { get; }
		public IEthercatSlaveConfig Slave { get; }
		public int Position { get; }

		public EthercatMappedSlave(
			MachineEthercatSlaveMappingConfig mapping,
			IEthercatSlaveConfig slave,
			int position)
		{
			Mapping = mapping;
			Slave = slave;
			Position = position;
		}
	}

	public sealed class EthercatDiagnosticNode
	{
		public string Prefix { get; }
		public string MasterPrefix { get; }
		/// <summary>
		/// Instance and master nodes leave MasterPrefix null, so only slave nodes count as slaves.
		/// </summary>
		public bool IsSlave => MasterPrefix != null;
		public bool IsInstance { get; }
		public string DisplayName { get; }
		public int? AxisIndex { get; }
		public int? Position { get; }
		public string DeviceType { get; }

		public EthercatDiagnosticNode(string prefix, string masterPrefix = null, bool isInstance = false, string displayName = null, int? axisIndex = null, int? position = null, string deviceType = null)
		{
			Prefix = prefix;
			MasterPrefix = masterPrefix;
			IsInstance = isInstance;
			// Without a display name the prefix is shown, so the instance node displays "lcec0".
			DisplayName = displayName ?? prefix;
			AxisIndex = axisIndex;
			Position = position;
			DeviceType = deviceType;
		}

		public IEnumerable<KeyValuePair<string, string>> Pins
		{
			get
			{
				// Both instance and master nodes take this branch and get these five pins. Slave
				// nodes get the eight below.
				if (!IsSlave)
				{
					return new[] {
						Pin("config-ok", "bit"),
						Pin("config-error", "s32"),
						Pin("expected-count", "u32"),
						Pin("actual-count", "u32"),
						Pin("all-op", "bit")
					};
				}

				return new[] {
					Pin("config-error", "s32"),
					Pin("config-alias", "u32"),
					Pin("config-position", "u32"),
					Pin("actual-position", "s32"),
					Pin("expected-vendor-id", "u32"),
					Pin("actual-vendor-id", "u32"),
					Pin("expected-product-code", "u32"),
					Pin("actual-product-code", "u32")
				};
			}
		}

		/// <summary>
		/// The pin name is the prefix, a dot, then the name; for example, "lcec0.m0" and "all-op"
		/// give "lcec0.m0.all-op".
		/// </summary>
		private KeyValuePair<string, string> Pin(string name, string type)
			=> new KeyValuePair<string, string>(Prefix + "." + name, type);
	}

	public static class MachineEthercatDiagnostics
	{
		public const string ComponentName = "gui-ethercat";
		public const string ThreadName = "ethercat-config-thread";
		/// <summary>
		/// 250_000_000 ns is a 250 ms period.
		/// </summary>
		public const int PeriodNanoseconds = 250_000_000;

		public static IReadOnlyList<EthercatMappedSlave> GetMappedSlaves(
			IEnumerable<IMachineComponentConfig> components,
			MachineEthercatMasterConfig master)
		{
			// Collects both components that are slaves themselves and the child slaves of parent
			// components. A component that is both adds itself and its children.
			var candidates = new List<IEthercatSlaveConfig>();
			foreach (IMachineComponentConfig component in components)
			{
				if (component is IEthercatSlaveConfig direct)
					candidates.Add(direct);
				if (component is IEthercatSlaveConfigParent parent)
					candidates.AddRange(parent.GetChildEthercatSlaveConfigs());
			}

			var result = new List<EthercatMappedSlave>();
			// Maps are visited in ascending Index order, and each takes the first candidate whose
			// id matches under CompareLowerNoWhitespace. A map with no match is skipped. Two maps
			// naming the same id resolve to the same slave.
			foreach (MachineEthercatSlaveMappingConfig map in
				master.SlaveMaps.OrderBy(m => m.Index.Value))
			{
				IEthercatSlaveConfig slave = candidates.FirstOrDefault(
					s => s.SlaveId.CompareLowerNoWhitespace(map.SlaveId.Value));
				if (slave == null)
					continue;
				// Optional maps are dropped for an axis with no parent or a faked parent, and for
				// a MachineCs1000Config that is not enabled. Matched maps that are not optional
				// are always kept.
				if (map.IsOptional.Value)
				{
					if (slave is MachineEthercatAxisConfig axis &&
						(axis.Parent == null || axis.Parent.AxisIsFaked))
						continue;
					if (slave is MachineCs1000Config cs1000 && !cs1000.IsEnabled)
						continue;
				}
				// Position is taken from the count before the add, so kept slaves are numbered
				// without gaps. For example, if the maps with Index 0, 1 and 2 are visited and 1
				// is skipped, the positions are 0 and 1.
				result.Add(new EthercatMappedSlave(map, slave, result.Count));
			}
			return result;
		}

		public static IReadOnlyList<EthercatDiagnosticNode> Build(
			IEnumerable<IMachineComponentConfig> components)
		{
			// The components are copied into a list once because GetMappedSlaves enumerates them
			// again for every master.
			var componentList = components.ToList();
			var nodes = new List<EthercatDiagnosticNode>();

			foreach (MachineEthercatConfig ecConfig in componentList.OfType<MachineEthercatConfig>())
			{
				nodes.Add(new EthercatDiagnosticNode(
					ecConfig.InstanceName, isInstance: true));
				foreach (MachineEthercatMasterConfig master in ecConfig.Masters)
				{
					// The prefix is built from the index alone, so Index 0 gives "lcec0.m0"; the
					// master's Name is not used here.
					string masterPrefix = ecConfig.InstanceName + ".m" + master.Index.Value;
					nodes.Add(new EthercatDiagnosticNode(
						masterPrefix, displayName: "EtherCAT bus"));

					// Only non-axis slaves advance this counter, and it restarts for each master,
					// so gateways are named "I/O gateway 1", "I/O gateway 2" and so on per bus.
					int gatewayNumber = 0;
					foreach (EthercatMappedSlave mapped in GetMappedSlaves(componentList, master))
					{
						// For example, EthercatFileName "x" gives "lcec0.m0.x". A null file name
						// leaves "lcec0.m0.".
						string childPrefix = masterPrefix + "." +
							mapped.Slave.EthercatFileName;
						if (mapped.Slave is MachineEthercatAxisConfig axis)
							nodes.Add(new EthercatDiagnosticNode(
								childPrefix, masterPrefix,
								displayName: axis.Parent?.Coordinate.Value + " amplifier",
								axisIndex: axis.Parent?.Index.Value,
								position: mapped.Position,
								deviceType: mapped.Slave.EthercatSlaveType));
						else
							nodes.Add(new EthercatDiagnosticNode(
								childPrefix, masterPrefix,
								displayName: "I/O gateway " + (++gatewayNumber),
								position: mapped.Position,
								deviceType: mapped.Slave.EthercatSlaveType));
					}
				}
			}

			return nodes;
		}

		public static IEnumerable<(string PinName, string NetName, string Type)>
			GetPinBindings(IEnumerable<EthercatDiagnosticNode> nodes)
			=> nodes.SelectMany((node, index) =>
				node.Pins.Select(pin => (
					PinName: pin.Key,
					NetName: "n" + index.ToString(CultureInfo.InvariantCulture) +
						pin.Key.Substring(node.Prefix.Length),
					Type: pin.Value)));

		public static MachineHalGuiCompConfig CreateGuiComponent(
			IEnumerable<EthercatDiagnosticNode> nodes,
			IEnumerable<MachineHalGuiCompConfig> existing)
		{
			// All existing pins are gathered once so that each binding searches one list.
			var wiredPins = existing.SelectMany(c => c.Pins).ToList();
			return new MachineHalGuiCompConfig(
				ComponentName,
				GetPinBindings(nodes).Select(p =>
				{
					// The first existing pin whose ChildOverride equals the full pin name counts
					// as already wired.
					MachineHalGuiPinConfig wired = wiredPins.FirstOrDefault(
						w => w.ChildOverride.Value == p.PinName);
					return new MachineHalGuiPinConfig(
						p.NetName,
						wired?.Net.Value ?? ("ecat-diag-" + p.NetName.Replace('.', '-')),
						p.Type,
						false,
						childOverride: wired == null ? p.PinName : null);
				}));
		}
	}
}
