/*
 * Shared GUI format string for doubles; for example, 2 displays as 2.0.
 */
namespace Solsarel.Cnc.Configuration.Gui
{
	public static class MachineConfigGuiStrings
	{
		public const string MCONF_DOUBLE_FORMAT_STR = "0.0###########";
	}
}
