/*
 * A config that exposes a titled string property as its key.
 */
using Solsarel.Core.Gui;

namespace Solsarel.Cnc.Configuration
{
	public interface IKeyedConfig
	{
		TitledProperty<string> Key { get; }
	}
}
