/*
 * Identifies where an error or message came from, as used by AnError.Origin. It holds an origin
 * kind, a detail kind, an optional name and id, and an optional nested Instance. Unset enum fields
 * read back as Process and UnixSignal and are left off the wire until assigned.
 */
using System.ComponentModel;
using ProtoBuf;

namespace Bellefen.ProtocolBuffers {
	[ProtoContract()]
		public class Originator : IExtensible
		{
		private IExtension __pbn__extensionData;
		private OriginType? __pbn__Origin;
		private OriginDetail? __pbn__Detail;
		private string __pbn__Name;
		private int? __pbn__Id;
		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
			=> Extensible.GetExtensionObject(ref this.__pbn__extensionData, createIfMissing);
		[ProtoMember(1, Name="origin")]
		[DefaultValue(OriginType.Process)]
		public OriginType Origin{
			// An unset Origin reads as Process. ShouldSerializeOrigin separates that case from an
			// explicit Process assignment, which is written.
			get => this.__pbn__Origin ?? OriginType.Process;
			set => this.__pbn__Origin = value;
		}
		public bool ShouldSerializeOrigin() => this.__pbn__Origin != null;
		public void ResetOrigin() => this.__pbn__Origin = null;
		
		[ProtoMember(2, Name="detail")]
		[DefaultValue(OriginDetail.UnixSignal)]
		public OriginDetail Detail{
			// The getter fallback and the DefaultValue attribute both name UnixSignal and must
			// stay equal.
			get => this.__pbn__Detail ?? OriginDetail.UnixSignal;
			set => this.__pbn__Detail = value;
		}
		public bool ShouldSerializeDetail() => this.__pbn__Detail != null;
		public void ResetDetail() => this.__pbn__Detail = null;

		[ProtoMember(3, Name="name")]
		[DefaultValue("")]
		public string Name{
			get => this.__pbn__Name ?? "";
			set => this.__pbn__Name = value;
		}
		public bool ShouldSerializeName() => this.__pbn__Name != null;
		public void ResetName() => this.__pbn__Name = null;

		[ProtoMember(4, Name="id", DataFormat=DataFormat.TwosComplement)]
		public int Id{
			get => this.__pbn__Id ?? default;
			set => this.__pbn__Id = value;
		}
		public bool ShouldSerializeId() => this.__pbn__Id != null;
		public void ResetId() => this.__pbn__Id = null;

		/// <summary>
		/// Null unless assigned, and omitted while null. Its own name and id are separate from the
		/// Name and Id above.
		/// </summary>
		[ProtoMember(5, Name="instance")]
		public Instance Instance{ get; set; }
	}
}
