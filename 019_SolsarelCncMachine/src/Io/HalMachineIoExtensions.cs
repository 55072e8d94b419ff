using Bellefen.Core;

namespace Solsarel.Cnc.Machine.Io
{
    /// <summary>
    /// Returns an empty string for outputs not backed by a HalFloatOutput.
    /// </summary>
    public static class HalMachineIoExtensions
    {
        public static string GetHalName(this IMachineOutput<double> pin)
        {
            if (pin is HalFloatOutput floatOutput)
            {
                return floatOutput.HalName;
            }
            return string.Empty;
        }
    }
}
