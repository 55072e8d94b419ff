namespace Solsarel.Cnc.Configuration
{
	/// <summary>
	/// Tags a component config as variant-gated by a build-variant radio option.
	/// OptionValue is matched against the selected value on the radio
	/// OptionGroup.
	/// </summary>
	public interface IOptionTaggable
	{
		string OptionGroup { get; }
		/// <summary>
		/// The component is kept only when this value matches the selection in OptionGroup.
		/// </summary>
		string OptionValue { get; }
	}
}
