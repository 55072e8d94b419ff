/*
 * Pairs a component Type with its display name, and throws ArgumentNullException if either is
 * null, so both are always set.
 */
using System;

namespace Solsarel.Cnc.Configuration.Gui
{
	public class MachineComponentTypeDescriptor
	{
		public Type ComponentType { get; }

		public string DisplayName { get; }

		public MachineComponentTypeDescriptor(Type type, string displayName)
		{
			ComponentType = type ?? throw new ArgumentNullException(nameof(type));
			DisplayName = displayName ?? throw new ArgumentNullException(nameof(displayName));
		}
	}
}
