/*
 * Immutable command for TiltHeadController.Execute: a non-null tilt-head config plus a flag that
 * chooses measuring the tool offset against the active work offset.
 */
using System;

namespace Solsarel.Cnc.Machine.Attachments
{
    public class MachineTiltHeadSettingCommand
    {
        public TiltHeadConfig Config { get; }

        public bool MeasureOffsetInWork { get; }
            
        public MachineTiltHeadSettingCommand(TiltHeadConfig config, bool measureOffsetInWork)
        {
            Config = config ?? throw new ArgumentNullException(nameof(config));
            MeasureOffsetInWork = measureOffsetInWork;
        }
    }
}
