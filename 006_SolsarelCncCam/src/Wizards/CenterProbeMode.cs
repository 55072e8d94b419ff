namespace Solsarel.Cnc.Cam.Wizards
{
	/// <summary>
	/// Probe cycle numbers of the centring cycles, as ProbeCycleTarget.GetProbeCommand takes them
	/// (G15.n / G16.n). SaveZAndStepX is the round tube cycle (.2): it keeps the measured Z centre
	/// and steps sideways in X to touch the tube's flanks.
	/// </summary>
	public static class CenterProbeMode
	{
		public const int SaveZAndStepX = 2;
	}
}
