/*
 * Groups the machine-control view models into one object that the machine controls view binds
 * against. These cover automatic run, MDI, overrides, current commands, mouse jogging, jog
 * increments, work offset shortcuts, tool changer actions, tool status and spindle override. Each
 * child comes through the constructor and is stored as is in a get-only property, so the set
 * cannot change after construction.
 */
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Gui.Tabs;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;

using DynamicData;

using ReactiveUI;

namespace Solsarel.Mint.Workspaces
{
    /// <summary>
    /// Summary of controls.
    /// </summary>
    public class MachineControlsVm : VmBase
    {
        public Solsarel.Cnc.Machine.Automatic.Gui.AutoControlVm AutoControlVm { get; }

        public Solsarel.Cnc.Machine.Override.Gui.MachineOverrideVm MachineOverrideVm { get; }

        public Solsarel.Cnc.Machine.Pose.Gui.CurrentCommandsVm CurrentCommandsVm { get; }

        public Solsarel.Cnc.Machine.Jogging.Gui.MouseJogVm MouseJogVm { get; }

        public Solsarel.Cnc.Machine.Jogging.Gui.JogIncrementSelectionVm JogIncrementSelectionVm { get; }

        public Solsarel.Cnc.Machine.Offsets.Work.Gui.WorkOffsetShortcutVm WorkOffsetShortcutVm { get; }

        public Solsarel.Cnc.Machine.Tooling.Gui.ToolChangerActionsVm ToolChangerActionsVm { get; }

        public Solsarel.Cnc.Machine.Mdi.Gui.MdiControlVm MdiControlVm { get; }

        public Solsarel.Cnc.Machine.Tooling.Gui.ToolStatusVm ToolStatusVm { get; }

        public Solsarel.Cnc.Machine.Spindle.Gui.SpindleOverrideVm SpindleOverrideVm { get; }

        /// <summary>
        /// Supplied by the caller separately from SpindleOverrideVm, which is stored even when this
        /// is false.
        /// </summary>
        public bool HasSpindle { get; }

        /// <summary>
        /// The scheduler and translator go only to VmBase; the child view models and the flag are
        /// not null-checked here.
        /// </summary>
        public MachineControlsVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator, 

            Solsarel.Cnc.Machine.Automatic.Gui.AutoControlVm autoControlVm, Cnc.Machine.Mdi.Gui.MdiControlVm mdiControlVm,
            Solsarel.Cnc.Machine.Override.Gui.MachineOverrideVm machineOverrideVm,
            Solsarel.Cnc.Machine.Pose.Gui.CurrentCommandsVm currentCommandsVm,
            Solsarel.Cnc.Machine.Jogging.Gui.MouseJogVm mouseJogVm,
            Solsarel.Cnc.Machine.Jogging.Gui.JogIncrementSelectionVm jogIncrementVm,
            Solsarel.Cnc.Machine.Offsets.Work.Gui.WorkOffsetShortcutVm workOffsetShortcutVm,         
            Solsarel.Cnc.Machine.Tooling.Gui.ToolChangerActionsVm toolChangerActionsVm,
            Solsarel.Cnc.Machine.Tooling.Gui.ToolStatusVm toolStatusVm,
            Solsarel.Cnc.Machine.Spindle.Gui.SpindleOverrideVm spindleOverrideVm, 
            bool hasSpindle)
            : base(schedulerProvider, translator)
        {
            AutoControlVm = autoControlVm;
            MdiControlVm = mdiControlVm;
            MachineOverrideVm = machineOverrideVm;
            CurrentCommandsVm = currentCommandsVm;
            MouseJogVm = mouseJogVm;
            JogIncrementSelectionVm = jogIncrementVm;
            WorkOffsetShortcutVm = workOffsetShortcutVm;
            ToolChangerActionsVm = toolChangerActionsVm;
            ToolStatusVm = toolStatusVm;
            SpindleOverrideVm = spindleOverrideVm;
            HasSpindle = hasSpindle;
        }
    }
}
