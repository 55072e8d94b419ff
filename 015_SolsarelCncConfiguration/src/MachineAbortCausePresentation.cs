using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Solsarel.Cnc.Configuration
{
	/// <summary>
	/// How a virtual abort condition surfaces to the operator when it goes active.
	/// </summary>
	[JsonConverter(typeof(StringEnumConverter))]
	public enum MachineAbortCausePresentation
	{
		/// <summary>
		/// Serialized as names, so renaming a member breaks saved files.
		/// </summary>
		Dialog,
		Notification,
		StatusOnly
	}
}
