using Solsarel.Core.Command;

namespace Solsarel.Cnc.Machine.Io
{
    /// <summary>
    /// Release takes away a forced state so the output goes back to its normal control.
    /// </summary>
    public enum MachineDeviceOutputOverrideCommandType
    {
        ForceOn,
        ForceOff,
        Release
    }
}
