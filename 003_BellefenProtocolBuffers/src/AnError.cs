/*
 * Carries one error report as a protobuf-net message. It has a required numeric code, an optional
 * severity and text, and an optional Originator. Optional scalars sit in nullable backing fields,
 * so an unset value is left off the wire while its getter still returns the declared default.
 */
using System.ComponentModel;
using ProtoBuf;

namespace Bellefen.ProtocolBuffers {
	[ProtoContract()]
		public class AnError : IExtensible
		{
		/// <summary>
		/// Holds wire fields whose tags match no member here, so they survive a read and rewrite.
		/// </summary>
		private IExtension __pbn__extensionData;
		private Severity? __pbn__Severity;
		private string __pbn__ErrorText;
		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
			=> Extensible.GetExtensionObject(ref this.__pbn__extensionData, createIfMissing);
		[ProtoMember(1, Name="error_code", DataFormat=DataFormat.TwosComplement, IsRequired = true)]
		public int ErrorCode{ get; set; }

		[ProtoMember(2, Name="severity")]
		[DefaultValue(Severity.SInformational)]
		public Severity Severity{
			get => this.__pbn__Severity ?? Severity.SInformational;
			set => this.__pbn__Severity = value;
		}
		/// <summary>
		/// Returns false after ResetSeverity, so Severity is omitted; an explicit SInformational
		/// assignment is still written.
		/// </summary>
		public bool ShouldSerializeSeverity() => this.__pbn__Severity != null;
		public void ResetSeverity() => this.__pbn__Severity = null;


		[ProtoMember(3, Name="error_text")]
		[DefaultValue("")]
		public string ErrorText{
			get => this.__pbn__ErrorText ?? "";
			set => this.__pbn__ErrorText = value;
		}
		public bool ShouldSerializeErrorText() => this.__pbn__ErrorText != null;
		public void ResetErrorText() => this.__pbn__ErrorText = null;


		[ProtoMember(4, Name="origin")]
		public Originator Origin{ get; set; }
	}
}
