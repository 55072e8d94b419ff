using Solsarel.Core;
using System.Collections.Generic;
using System.Text;

namespace Solsarel.Cnc.Configuration
{
    [Newtonsoft.Json.JsonConverter(typeof(MachineEnableConfigJsonConverter))]
    public class MachineEnableConfig : IHalEntry, IMachineComponentConfig
    {
        public string ComponentConfigTitle => "Enable";
        public int ComponentOutputPriority => 950;
        
        public MachineEnableConfig(MachineGpioConfig output, MachineGpioConfig fault)
        {
            Output = output;
            // A null fault or one with a negative GpioNum leaves Fault null, which switches off
            // all fault wiring.
            if (fault != null && fault.GpioNum.Value >= 0)
            {
                Fault = fault;
            }
        }

        public MachineGpioConfig Output { get; }
        public MachineGpioConfig Fault { get; }

        public void AppendHalEntry(StringBuilder sb, MachineConfigCommonComponents commonComponents, IEnumerable<ConfigKvp> opts)
        {
            sb.AppendIniComment("Machine Enable");
            // The mach-en net is created here; other sections only join it, so this section must
            // be emitted before them.
            sb.AppendHalNewNetConnection("mach-en", "motion.motion-enabled");

            if (Output != null)
            {
                var outInstName = commonComponents.GetGpioInstance(Output);
                // AppendHalConfig is called even when no GPIO instance is found; only the net
                // connection waits on a non-null instance name.
                Output.AppendHalConfig(sb, outInstName);
                if (outInstName != null)
                {
                    sb.AppendHalNetConnection("mach-en", Output.GetHalGpioTag(outInstName));
                }

                // Note: we do not invert control within this section as we leave that up to individual users of the mach-en signal.
                // The fault represents and internal issue within the machine, where the computer is no longer in direct control of the output.
                if (Fault != null)
                {
                    var faultInstName = commonComponents.GetGpioInstance(Fault);
                    Fault.AppendHalConfig(sb, faultInstName);
                    if (faultInstName != null)
                    {
                        sb.AppendHalNewNetConnection("mach-en-fault", Fault.GetHalGpioTag(faultInstName));
                    }
                }
            }
        }

		public static MachineEnableConfig GetDefaultConfig() => new MachineEnableConfig(new MachineGpioConfig(0, true, false, string.Empty), new MachineGpioConfig(0, false, false, string.Empty));
	}
}
