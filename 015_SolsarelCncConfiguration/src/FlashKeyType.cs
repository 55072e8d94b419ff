namespace Solsarel.Cnc.Configuration
{
	/// <summary>
	/// Type of a config key's flash value, independent of any concrete UI type.
	/// </summary>
	public enum FlashKeyType
	{
		/// <summary>
		/// Decides how a key's flash value is parsed and shown.
		/// </summary>
		Double,
		Int,
		Bool,
		Text
	}
}
