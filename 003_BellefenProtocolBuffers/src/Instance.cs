/*
 * Names one instance with an optional string and an optional integer id. Each is tracked as set or
 * unset through a nullable backing field that protobuf-net consults via the ShouldSerialize
 * methods.
 */
using System.ComponentModel;
using ProtoBuf;

namespace Bellefen.ProtocolBuffers {
	[ProtoContract()]
		public class Instance : IExtensible
		{

		private IExtension __pbn__extensionData;
		private string __pbn__Name;
		private int? __pbn__Id;
		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
			=> Extensible.GetExtensionObject(ref this.__pbn__extensionData, createIfMissing);
		[ProtoMember(1, Name="name")]
		[DefaultValue("")]
		public string Name{
			get => this.__pbn__Name ?? "";
			set => this.__pbn__Name = value;
		}
		public bool ShouldSerializeName() => this.__pbn__Name != null;
		public void ResetName() => this.__pbn__Name = null;


		/// <summary>
		/// Under TwosComplement, a negative Id encodes as a ten-byte varint.
		/// </summary>
		[ProtoMember(2, Name="id", DataFormat=DataFormat.TwosComplement)] 
		public int Id{
			get => this.__pbn__Id ?? default;
			set => this.__pbn__Id = value;
		}
		public bool ShouldSerializeId() => this.__pbn__Id != null;
		public void ResetId() => this.__pbn__Id = null;
	}
}
