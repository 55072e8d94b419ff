using Bellefen.Core;

namespace Solsarel.Cnc.Machine.Io
{
    /// <summary>
    /// Returns an empty string for outputs not backed by a HalFloatOutput. The name is the one a
    /// program reads the pin by, "_hal[pin]", so the interpreter parameters sent under it are found.
    /// </summary>
    public static class HalMachineIoExtensions
    {
        public static string GetHalName(this IMachineOutput<double> pin)
        {
            if (pin is HalFloatOutput floatOutput)
            {
                return "_hal[" + floatOutput.HalName.Substring(floatOutput.HalName.IndexOf('.') + 1) + "]";
            }
            return string.Empty;
        }
    }
}
