/*
 * Advertises one service. The type, version, instance number, URI and API are all required and
 * written on every serialization; only the description is optional and omitted while unset.
 */
using System;
using System.ComponentModel;
using ProtoBuf;

namespace Bellefen.ProtocolBuffers {
	[ProtoContract()]
		public class ServiceAnnouncement : IExtensible
		{
	
		private IExtension __pbn__extensionData;
		private string __pbn__Description;
		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
			=> Extensible.GetExtensionObject(ref this.__pbn__extensionData, createIfMissing);
		/// <summary>
		/// The initializer means an announcement built without setting Stype still advertises
		/// StLogging.
		/// </summary>
		[ProtoMember(1, Name="stype", IsRequired = true)]
		public ServiceType Stype{ get; set; } = ServiceType.StLogging;

		[ProtoMember(2, Name="version", DataFormat=DataFormat.TwosComplement, IsRequired = true)]
		public uint Version{ get; set; }

		[ProtoMember(3, Name="instance", DataFormat=DataFormat.TwosComplement, IsRequired = true)]
		public uint Instance{ get; set; }

		/// <summary>
		/// Required, but it has no initializer, so it stays null until assigned.
		/// </summary>
		[ProtoMember(6, Name="uri", IsRequired = true)]
		public string Uri{ get; set; }

		[ProtoMember(7, Name="description")]
		[DefaultValue("")]
		public string Description{
			get => this.__pbn__Description ?? "";
			set => this.__pbn__Description = value;
		}
		public bool ShouldSerializeDescription() => this.__pbn__Description != null;
		public void ResetDescription() => this.__pbn__Description = null;


		/// <summary>
		/// Defaults to SaZmqProtobuf through its initializer, the same way Stype gets its default.
		/// </summary>
		[ProtoMember(8, Name="api", IsRequired = true)]
		public ServiceAPI Api{ get; set; } = ServiceAPI.SaZmqProtobuf;
	}
}
