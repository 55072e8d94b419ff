namespace Solsarel.Cnc.Configuration
{
	/// <summary>
	/// Source of the currently-selected build-variant option set, for the generator.
	/// </summary>
	public interface IGenerateOptionsSource
	{
		/// <summary>
		/// The currently-selected option state for the open build specification,
		/// or null when none is in play.
		/// </summary>
		GenerateOptions GetCurrent();
	}
}
