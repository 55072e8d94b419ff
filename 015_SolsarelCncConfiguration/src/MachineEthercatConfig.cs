/*
 * Describes the lcec HAL module instance "lcec0" and holds its EtherCAT masters sorted by index.
 * The constructor fixes the functions it adds: read-all and write-all on servo-thread, and
 * check-config on ethercat-config-thread. It also declares a dependency on
 * MachineEthercatConfigModuleConfig. GetInstanceName returns the HAL name of the master that maps
 * a given slave.
 */
using Solsarel.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Solsarel.Cnc.Configuration
{
	[JsonConverter(typeof(MachineEthercatConfigJsonConverter))]
	public class MachineEthercatConfig : IHalInstancedModule, IMachineComponentConfig
	{
		#region Private Fields

		private readonly List<MachineEthercatMasterConfig> masters_;

		#endregion Private Fields

		#region Public Properties

		public string ComponentConfigTitle => "Ethercat";
		public int ComponentOutputPriority => int.MinValue;

		public string ModuleName => "lcec";
		public string InstancePrefix => InstanceName;
		public string InstanceName => "lcec0";
		public bool IsDefaultGpioProvider => false;

		public IReadOnlyCollection<MachineEthercatMasterConfig> Masters => masters_.AsReadOnly();

		public IEnumerable<MachineHalFunctConfig> Functions => funcs_;
		private readonly List<MachineHalFunctConfig> funcs_ = new List<MachineHalFunctConfig>();

		public IEnumerable<Type> Depends => depends_;
		private readonly List<Type> depends_ = new List<Type>();

		#endregion Public Properties

		#region Public Constructors

		public MachineEthercatConfig(IEnumerable<MachineEthercatMasterConfig> masters = null)
		{
			if (masters != null)
			{
				// OrderBy is a stable sort, so masters with equal Index keep their input order.
				// ToList copies the sequence, so later changes to the caller's sequence do not
				// affect this list.
				masters_ = masters.OrderBy(x => x.Index.Value).ToList();
			}
			else
			{
				masters_ = new List<MachineEthercatMasterConfig>();
			}

			// Needs to be first to ensure other functs can reference it throughout their write.
			funcs_.Add(new MachineHalFunctConfig("read-all", "servo-thread", 1000));
			// write-all gets 999, one below read-all's 1000, and check-config gets 0.
			funcs_.Add(new MachineHalFunctConfig("write-all", "servo-thread", 999));
			funcs_.Add(new MachineHalFunctConfig("check-config", "ethercat-config-thread", 0));

			depends_.Add(typeof(MachineEthercatConfigModuleConfig));
		}

		#endregion Public Constructors

		#region Public Methods

		public void AppendHalModuleInstantiate(StringBuilder sb, IEnumerable<ConfigKvp> opts)
		{
			sb.AppendUnixLine($"newinst {ModuleName} {InstanceName}");
		}

		public static MachineEthercatConfig GetDefaultConfig()
		{
			return new MachineEthercatConfig();
		}

		/// <summary>
		/// Looks up only IEthercatSlaveConfig arguments, matching SlaveId with exact,
		/// case-sensitive string equality. The first master, in index order, that maps the id wins.
		/// If nothing matches, the result is plain "lcec0".
		/// </summary>
		public string GetInstanceName(object arg)
		{
			if (arg is IEthercatSlaveConfig slave)
			{
				foreach (MachineEthercatMasterConfig master in Masters)
				{
					foreach (MachineEthercatSlaveMappingConfig map in master.SlaveMaps)
					{
						if (map.SlaveId.Value == slave.SlaveId)
						{
							// Figure out the instance name.
							string mastername = !string.IsNullOrEmpty(master.Name.Value) ?
								master.Name.Value : $"m{master.Index.Value}";

							return $"{InstanceName}.{mastername}";
						}
					}
				}
			}

			return InstanceName;
		}

		#endregion Public Methods
	}
}
