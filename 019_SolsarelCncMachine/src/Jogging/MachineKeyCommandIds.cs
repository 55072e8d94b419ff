/*
 * Holds the string ids that key maps use to name machine commands, both as fixed constants and as
 * builders for numbered or per-axis ids.
 */
using Solsarel.Cnc.Machine.Offsets.Work;

namespace Solsarel.Cnc.Machine.Jogging
{
    public static class MachineKeyCommandIds
    {
        /// <summary>
        /// The prefixes are private, so the builders below are the only way these generated ids are
        /// formed.
        /// </summary>
        private const string JogIncrementSlotPrefix = "jog.increment.slot";
        private const string WorkOffsetSelectPrefix = "workOffset.select";
        private const string WorkOffsetSetPrefix = "workOffset.set";

        public const string AutoRun = "auto.run";
        public const string AutoStep = "auto.step";
        public const string AutoPause = "auto.pause";
        public const string AutoStop = "auto.stop";
        public const string AutoReloadMain = "auto.reloadMain";
        public const string ResetControl = "machine.resetControl";
        public const string LaserToggle = "io.laser.toggle";
        public const string JogIncrementContinuous = "jog.increment.continuous";
        public const string SetWorkOffsetX = "workOffset.setX";
        public const string SetWorkOffsetY = "workOffset.setY";
        public const string SetWorkOffsetZ = "workOffset.setZ";
        public const string QuickProbeX = "probe.quickX";
        public const string QuickProbeY = "probe.quickY";
        public const string QuickProbeZ = "probe.quickZ";

        /// <summary>
        /// Each id is the prefix with the value appended directly. Slot 3 gives
        /// "jog.increment.slot3", and axis "x" gives "workOffset.setX", the same string as
        /// SetWorkOffsetX. A null axis name gives the bare prefix.
        /// </summary>
        public static string JogIncrementSlot(int slot) => JogIncrementSlotPrefix + slot;
        public static string WorkOffsetSelect(int index) => WorkOffsetSelectPrefix + index;
        public static string WorkOffsetSetAxis(string axisName) => WorkOffsetSetPrefix + axisName?.ToUpperInvariant();
    }
}
