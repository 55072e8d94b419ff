/*
 * Describes a HAL module by its name, instance prefix, functions and dependency types, and lets it
 * append its instantiation text to a builder.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Solsarel.Cnc.Configuration
{
	public interface IHalModule
	{
		string ModuleName { get; }

		string InstancePrefix { get; }

		void AppendHalModuleInstantiate(StringBuilder sb,
			IEnumerable<ConfigKvp> opts);

		IEnumerable<MachineHalFunctConfig> Functions { get; }

		IEnumerable<Type> Depends { get; }
	}
}
