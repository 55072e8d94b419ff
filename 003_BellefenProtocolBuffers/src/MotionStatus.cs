/*
 * Carries the reply for a motion command. It holds the echoed command code and command number, a
 * required status value, and an optional feedback pose that is omitted while null.
 */
namespace Bellefen.ProtocolBuffers {
	[global::ProtoBuf.ProtoContract()]
		public class MotionStatus : global::ProtoBuf.IExtensible
		{
		private global::ProtoBuf.IExtension __pbn__extensionData;
		global::ProtoBuf.IExtension global::ProtoBuf.IExtensible.GetExtensionObject(bool createIfMissing)
			=> global::ProtoBuf.Extensible.GetExtensionObject(ref this.__pbn__extensionData, createIfMissing);
		[global::ProtoBuf.ProtoMember(20, DataFormat=global::ProtoBuf.DataFormat.TwosComplement, IsRequired = true)]
		public uint commandNumEcho{ get; set; }

		[global::ProtoBuf.ProtoMember(30, IsRequired = true)]
		public CmdStatusT commandStatus{ get; set; }

		[global::ProtoBuf.ProtoMember(40, Name="carte_pos_fb")]
		public EmcPose CartePosFb{ get; set; }

		/// <summary>
		/// The initializer gives an unassigned status the value EmcmotAbort, and because the field
		/// is required it is still written.
		/// </summary>
		[global::ProtoBuf.ProtoMember(10, IsRequired = true)]
		public CmdCodeT commandEcho{ get; set; } = CmdCodeT.EmcmotAbort;
	}
}
