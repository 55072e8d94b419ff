/*
 * Shared constants for machine configurations: the workspace title, the instance key, the
 * ".jdmconf" file descriptor, the HAL output priorities for each component kind and a fixed-point
 * scale for doubles.
 */
using System;
using System.Collections.Generic;
using Solsarel.Core.Files;

namespace Solsarel.Cnc.Configuration
{
    public static class MachineConfigGlobalProperties
    {
        public const string MachineMainConfigWorkspaceTitle = "Machine Configurations";
        public const string MachineConfigInstanceFormatKey = "INST";

        public static FileExtensionDescriptor MachineMainConfigFileExtensionDescriptor =
            new FileExtensionDescriptor("SOLSAREL Machine Configuration File", new List<string>() { ".jdmconf"});

        //positions priorities
        public const int MachineNonHalPriority = Int32.MinValue;
        /// <summary>
        /// Several priorities share a value: aux outputs and aux inputs both use 100.
        /// MachineCoolantConfig reuses the probe value of 300.
        /// </summary>
        public const int MachineAxesOutputPriority = 900;
        public const int MachineAuxOutputsHalPriority = 100;
        public const int MachineAuxInputsHalPriority = 100;
        public const int MachineHalGuiCompsHalPriority = 200;
        public const int MachineProbeHalPriority = 300;
        public const int MachineEnableHalPriority = 950;
        public const int MachineEstopHalPriority = 500;
        public const int MachineSpindleHalPriority = 1000;
        public const int MachineBtintHalPriority = 600;
        public const int MachineLogicPriority = 400;

        public const int MachinePositionOutputsPriority = 450;

        public const int MCONF_DOUBLE_PRECISION = 12;
        /// <summary>
        /// This field is static rather than const because Math.Pow is evaluated at run time. It
        /// equals 10^12, so scaling 1.5 by it gives 1.5e12.
        /// </summary>
        public static double MCONF_DOUBLE_SCALED_VAR = Math.Pow(10, MCONF_DOUBLE_PRECISION);
    }
}
