namespace Solsarel.Cnc.Configuration
{
	public enum MachineDeviceOutputEmergencyPolicy
	{
		/// <summary>
		/// Maps the old semantic: 'will follow normal subsequent output control behavior'
		/// </summary>
		Direct = -1,

		/// <summary>
		/// 'Normal' behavior, hold last output value
		/// </summary>
		HoldLast = 0,

		/// <summary>
		/// Force the output off
		/// </summary>
		ForceOff = 1,

		/// <summary>
		/// Force the output on
		/// </summary>
		ForceOn = 2
	}
}
