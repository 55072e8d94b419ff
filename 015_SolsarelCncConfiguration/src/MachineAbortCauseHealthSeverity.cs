using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Solsarel.Cnc.Configuration
{
	/// <summary>
	/// How an active virtual abort condition maps into a health severity.
	/// </summary>
	[JsonConverter(typeof(StringEnumConverter))]
	public enum MachineAbortCauseHealthSeverity
	{
		/// <summary>
		/// Serialized by name; renaming changes stored values.
		/// </summary>
		Attention,
		Faulted
	}
}
