/*
 * Holds an immutable display name, axis word and axis index for one choice. ToString returns the
 * display name, so the choice shows as that name wherever ToString is used.
 */
namespace Solsarel.Cnc.Cam.Wizards
{
	public sealed class ProbeAxisAlignmentChoice
	{
		public ProbeAxisAlignmentChoice( string displayName, string axisWord, int axisIndex )
		{
			DisplayName = displayName;
			AxisWord = axisWord;
			AxisIndex = axisIndex;
		}

		public string DisplayName { get; }

		public string AxisWord { get; }

		public int AxisIndex { get; }

		public override string ToString()
		{
			return DisplayName;
		}
	}
}
