/*
 * Wraps a HAL module with a load flag and an instance number, and names the instance either
 * through the module's own logic or by putting the number in place of "INST" in its prefix.
 */
using System;

namespace Solsarel.Cnc.Configuration
{
    public class HalModuleWrapper
    {
        public bool IsLoaded { get; set; }
        public IHalModule Module { get; set; }
        public int InstanceNumber { get; set; }

        public string GetInstanceName(object arg = null)
        {
            if (Module is IHalInstancedModule instanced) return instanced.GetInstanceName(arg);
            return Module.InstancePrefix.Replace("INST", InstanceNumber.ToString());
        }
    }
}
