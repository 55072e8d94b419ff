/*
 * Carries one AxisDynamicConfig to AxisDynamicConfigController.Execute. A null config is rejected
 * at construction.
 */
using System;
using Solsarel.Core.Command;

namespace Solsarel.Cnc.Machine.Axis {
	public class MachineDynamicAxisSettingCommand {
		public AxisDynamicConfig Config {
			get;
		}

		public MachineDynamicAxisSettingCommand(AxisDynamicConfig config) {
			this.Config = config ?? throw new ArgumentNullException(nameof(config));
		}
	}
}
