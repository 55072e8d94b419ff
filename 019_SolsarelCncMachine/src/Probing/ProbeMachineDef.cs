/*
 * Immutable description of a probe attachment's machine setup: its numbers, its enable and disable
 * M-codes, its role and its activation channel.
 */
using Solsarel.Cnc.Configuration;
namespace Solsarel.Cnc.Machine.Probing {
	public struct ProbeMachineDef {
		public int AttachmentNumber { get; }
		public int ToolNumber { get; }
		public int EnableMCode { get; }
		public int DisableMCode { get; }
        public string ActivationChannelName { get; }
        public ProbeRole Role { get; }

        public ProbeMachineDef(int attachmentNumber, int toolNumber, int enableMCode, int disableMCode,
            ProbeRole role = ProbeRole.None, string activationChannelName = null) {
			AttachmentNumber = attachmentNumber;
			ToolNumber = toolNumber;
			EnableMCode = enableMCode;
			DisableMCode = disableMCode;
            Role = role;
            // A null channel name becomes an empty string. A default(ProbeMachineDef) bypasses
            // this constructor, though, and still has a null name.
            ActivationChannelName = activationChannelName ?? string.Empty;
		}

	}
}
