/*
 * Immutable command pairing attachment parameters, rejected at construction when null, with a
 * MeasureOffsetInWork flag; neither can change once built.
 */
using System;

namespace Solsarel.Cnc.Machine.Attachments
{
    public class MachineAttachmentSettingCommand
    {
        public AttachmentParams Config { get; }

        public bool MeasureOffsetInWork { get; }
            
        public MachineAttachmentSettingCommand(AttachmentParams config, bool measureOffsetInWork)
        {
            Config = config ?? throw new ArgumentNullException(nameof(config));
            MeasureOffsetInWork = measureOffsetInWork;
        }
    }
}
