using Solsarel.Core.Gui;
using Newtonsoft.Json;

namespace Solsarel.Cnc.Configuration
{
	/// <summary>
	/// A custom converter is needed because JSON cannot construct an interface type by itself.
	/// </summary>
	[JsonConverter(typeof(IMachineComponentConfigJsonConverter))]
	public interface IMachineComponentConfig
	{
		string ComponentConfigTitle { get; }

		/// <summary>
		/// The priority index used to specify in what order HAL entries should
		/// be written to the INI file.
		/// </summary>
		int ComponentOutputPriority { get; }
	}
}
