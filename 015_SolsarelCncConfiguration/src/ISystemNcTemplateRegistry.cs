using System.Collections.Generic;

namespace Solsarel.Cnc.Configuration
{
	/// <summary>
	/// System-nc kind-id → template body source.
	/// </summary>
	public interface ISystemNcTemplateRegistry
	{
		/// <returns>false when kindId is unknown to this registry</returns>
		bool TryGetTemplate(string kindId, out string templateBody);

		/// <summary>All kind-ids this registry knows.</summary>
		IReadOnlyCollection<string> KnownKinds { get; }
	}
}
