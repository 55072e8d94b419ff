/*
 * Immutable command that carries a single probe configuration, which must not be null.
 */
using System;
namespace Solsarel.Cnc.Machine.Probing {
	public class MachineProbeSettingCommand {

		public ProbeConfig ProbeConfig { get; }

		public MachineProbeSettingCommand(ProbeConfig config) {
			this.ProbeConfig = config ?? throw new ArgumentNullException(nameof(config));
		}
	}
}
