/*
 * Holds the keyboard commands that a key map can bind, looked up by exact id, and builds the
 * default catalog of them. The constructor rejects duplicate ids, so GetCommand finds at most one
 * match. CreateDefaultCatalog wires caller-supplied actions, enabled observables and keyboard
 * controllers into descriptors in a fixed order: program and I/O commands, jog increment commands,
 * work offset commands, then quick probe commands. The registry owns the descriptors it holds and
 * disposes each one when it is disposed, which ends their enabled-state subscriptions.
 */
using Solsarel.Cnc.Machine.Offsets.Work;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

namespace Solsarel.Cnc.Machine.Jogging
{
    public class MachineKeyCommandRegistry : IMachineKeyCommandRegistry, IDisposable
    {
        private readonly List<MachineKeyCommandDescriptor> commands_ = new List<MachineKeyCommandDescriptor>();
        private bool disposed_;

        /// <summary>
        /// Callers get a read-only view, so the list is filled only by the constructor.
        /// </summary>
        public IEnumerable<MachineKeyCommandDescriptor> Commands => commands_.AsReadOnly();

        /// <summary>
        /// A null sequence throws ArgumentNullException; descriptors are added in sequence order.
        /// </summary>
        public MachineKeyCommandRegistry(IEnumerable<MachineKeyCommandDescriptor> commands)
        {
            if (commands == null)
            {
                throw new ArgumentNullException(nameof(commands));
            }

            foreach (var command in commands)
            {
                // Ids compare ordinally and case-sensitively, so "auto.run" and "Auto.Run" are
                // distinct. A repeated id throws before anything after it is added, and the
                // registry is not created.
                if (commands_.Any(c => string.Equals(c.Id, command.Id, StringComparison.Ordinal)))
                {
                    throw new ArgumentException("Duplicate keyboard command id '" + command.Id + "'.", nameof(commands));
                }

                commands_.Add(command);
            }
        }

        public MachineKeyCommandDescriptor GetCommand(string id)
        {
            // Blank ids return null, which KeyMapValidationService reports as an unknown command.
            if (string.IsNullOrWhiteSpace(id))
            {
                return null;
            }

            return commands_.FirstOrDefault(c => string.Equals(c.Id, id, StringComparison.Ordinal));
        }

        /// <summary>
        /// All parameters are optional; any action left null produces a command that starts
        /// disabled and has no action.
        /// </summary>
        public static MachineKeyCommandRegistry CreateDefaultCatalog(
            Action autoRun = null,
            Action autoStep = null,
            Action autoPause = null,
            Action autoStop = null,
            Action autoReloadMain = null,
            Action resetControl = null,
            Action laserToggle = null,
            IObservable<bool> autoRunEnabledObs = null,
            IObservable<bool> autoStepEnabledObs = null,
            IObservable<bool> autoPauseEnabledObs = null,
            IObservable<bool> autoStopEnabledObs = null,
            IObservable<bool> autoReloadMainEnabledObs = null,
            IObservable<bool> resetControlEnabledObs = null,
            IObservable<bool> laserToggleEnabledObs = null,
            JogIncrementKeyboardController jogIncrementController = null,
            WorkOffsetKeyboardController workOffsetKeyboardController = null)
        {
            // Every default command requires a protected chord. Each of these seven starts enabled
            // exactly when its action is supplied. If an observable is supplied, it then drives
            // the state, because no enabled callback is given.
            var commands = new List<MachineKeyCommandDescriptor>
            {
                new MachineKeyCommandDescriptor(
                    MachineKeyCommandIds.AutoRun,
                    "Run",
                    MachineKeyCommandRisk.ProgramControl,
                    requiresProtectedChord: true,
                    execute: autoRun,
                    enabledObs: autoRunEnabledObs,
                    disabledReason: () => "run not ready",
                    initialEnabled: autoRun != null),
                new MachineKeyCommandDescriptor(
                    MachineKeyCommandIds.AutoStep,
                    "Step",
                    MachineKeyCommandRisk.ProgramControl,
                    requiresProtectedChord: true,
                    execute: autoStep,
                    enabledObs: autoStepEnabledObs,
                    disabledReason: () => "step not ready",
                    initialEnabled: autoStep != null),
                new MachineKeyCommandDescriptor(
                    MachineKeyCommandIds.AutoPause,
                    "Pause",
                    MachineKeyCommandRisk.ProgramControl,
                    requiresProtectedChord: true,
                    execute: autoPause,
                    enabledObs: autoPauseEnabledObs,
                    disabledReason: () => "pause not ready",
                    initialEnabled: autoPause != null),
                new MachineKeyCommandDescriptor(
                    MachineKeyCommandIds.AutoStop,
                    "Stop",
                    MachineKeyCommandRisk.ProgramControl,
                    requiresProtectedChord: true,
                    execute: autoStop,
                    enabledObs: autoStopEnabledObs,
                    disabledReason: () => "stop not ready",
                    initialEnabled: autoStop != null),
                new MachineKeyCommandDescriptor(
                    MachineKeyCommandIds.AutoReloadMain,
                    "Reload Main",
                    MachineKeyCommandRisk.ProgramControl,
                    requiresProtectedChord: true,
                    execute: autoReloadMain,
                    enabledObs: autoReloadMainEnabledObs,
                    disabledReason: () => "reload main not ready",
                    initialEnabled: autoReloadMain != null),
                new MachineKeyCommandDescriptor(
                    MachineKeyCommandIds.ResetControl,
                    "Reset Control",
                    MachineKeyCommandRisk.Critical,
                    requiresProtectedChord: true,
                    execute: resetControl,
                    enabledObs: resetControlEnabledObs,
                    disabledReason: () => "reset not ready",
                    initialEnabled: resetControl != null),
                new MachineKeyCommandDescriptor(
                    MachineKeyCommandIds.LaserToggle,
                    "Laser Toggle",
                    MachineKeyCommandRisk.Io,
                    requiresProtectedChord: true,
                    execute: laserToggle,
                    enabledObs: laserToggleEnabledObs,
                    disabledReason: () => "laser not ready",
                    initialEnabled: laserToggle != null),
            };

            // These run after the seven fixed commands and before the quick probes. A null
            // controller still adds its commands, which then report as disabled.
            AddJogIncrementCommands(commands, jogIncrementController);
            AddWorkOffsetCommands(commands, workOffsetKeyboardController);

            // The quick probe commands have no action and an enabled callback that always returns
            // false, so they are listed and can be bound but can never run.
            commands.AddRange(new[]
            {
                new MachineKeyCommandDescriptor(
                    MachineKeyCommandIds.QuickProbeX,
                    "Quick Probe X",
                    MachineKeyCommandRisk.Motion,
                    requiresProtectedChord: true,
                    execute: null,
                    enabledObs: Observable.Return(false),
                    enabled: () => false,
                    disabledReason: () => "quick probe shortcut is not wired",
                    initialEnabled: true),
                new MachineKeyCommandDescriptor(
                    MachineKeyCommandIds.QuickProbeY,
                    "Quick Probe Y",
                    MachineKeyCommandRisk.Motion,
                    requiresProtectedChord: true,
                    execute: null,
                    enabledObs: Observable.Return(false),
                    enabled: () => false,
                    disabledReason: () => "quick probe shortcut is not wired",
                    initialEnabled: true),
                new MachineKeyCommandDescriptor(
                    MachineKeyCommandIds.QuickProbeZ,
                    "Quick Probe Z",
                    MachineKeyCommandRisk.Motion,
                    requiresProtectedChord: true,
                    execute: null,
                    enabledObs: Observable.Return(false),
                    enabled: () => false,
                    disabledReason: () => "quick probe shortcut is not wired",
                    initialEnabled: true),
            });

            return new MachineKeyCommandRegistry(commands);
        }

        /// <summary>
        /// Adds six commands, one continuous and five numbered slots, all at Normal risk.
        /// </summary>
        private static void AddJogIncrementCommands(
            List<MachineKeyCommandDescriptor> commands,
            JogIncrementKeyboardController controller)
        {
            // The continuous command passes 0 to GetDisabledReason, in the position that the
            // numbered commands fill with 1 to 5. Its feedback text comes from a static method, so
            // it does not depend on the controller.
            commands.Add(new MachineKeyCommandDescriptor(
                MachineKeyCommandIds.JogIncrementContinuous,
                "Jog Continuous",
                MachineKeyCommandRisk.Normal,
                requiresProtectedChord: true,
                execute: controller == null ? null : () => controller.SelectContinuous(),
                enabledObs: controller?.SelectionEnabledObs ?? Observable.Return(false),
                enabled: () => controller?.CanSelectContinuous() ?? false,
                disabledReason: () => controller?.GetDisabledReason(0) ?? "jog increment shortcuts are not available",
                feedbackText: () => JogIncrementKeyboardController.GetContinuousFeedbackText(),
                initialEnabled: controller != null));

            // Slots 1 to 5 give five commands with ids jog.increment.slot1 to jog.increment.slot5.
            for (int slot = 1; slot <= 5; slot++)
            {
                // The for-loop variable is one variable shared by all iterations, so lambdas
                // capturing it would all see 6 after the loop; the copy gives each command its own
                // slot.
                int boundSlot = slot;
                commands.Add(new MachineKeyCommandDescriptor(
                    MachineKeyCommandIds.JogIncrementSlot(boundSlot),
                    "Jog Increment " + boundSlot,
                    MachineKeyCommandRisk.Normal,
                    requiresProtectedChord: true,
                    execute: controller == null ? null : () => controller.SelectSlot(boundSlot),
                    enabledObs: controller?.GetSlotEnabledObs(boundSlot) ?? Observable.Return(false),
                    enabled: () => controller?.CanSelectSlot(boundSlot) ?? false,
                    disabledReason: () => controller?.GetDisabledReason(boundSlot) ?? "jog increment shortcuts are not available",
                    feedbackText: () => controller?.GetSlotFeedbackText(boundSlot) ?? "Jog distance slot " + boundSlot,
                    initialEnabled: controller != null));
            }
        }

        private static void AddWorkOffsetCommands(
            List<MachineKeyCommandDescriptor> commands,
            WorkOffsetKeyboardController controller)
        {
            // The loop starts at index 1, so the entry at index 0 of WorkCoordinates gets no
            // select command; with n names, this adds n - 1 commands.
            for (int offsetIndex = 1; offsetIndex < MachineStrings.WorkCoordinates.Length; offsetIndex++)
            {
                // Copied per iteration for the same reason as the slot above; without the copy,
                // every lambda would see WorkCoordinates.Length.
                int boundOffsetIndex = offsetIndex;
                string offsetName = MachineStrings.WorkCoordinates[boundOffsetIndex];
                // With a null controller, Execute is null, the enabled callback returns false, and
                // the reason and feedback fall back to fixed text. A supplied controller is
                // captured and queried again on each read.
                commands.Add(new MachineKeyCommandDescriptor(
                    MachineKeyCommandIds.WorkOffsetSelect(boundOffsetIndex),
                    "Select Work Offset " + offsetName,
                    MachineKeyCommandRisk.Critical,
                    requiresProtectedChord: true,
                    execute: controller == null ? null : () => controller.SelectOffset(boundOffsetIndex),
                    enabledObs: controller?.GetSelectOffsetEnabledObs(boundOffsetIndex) ?? Observable.Return(false),
                    enabled: () => controller?.CanSelectOffset(boundOffsetIndex) ?? false,
                    disabledReason: () => controller?.GetSelectOffsetDisabledReason(boundOffsetIndex) ?? "work offset shortcuts are not available",
                    feedbackText: () => controller?.GetSelectOffsetFeedbackText(boundOffsetIndex) ?? "Select work offset " + offsetName,
                    initialEnabled: controller != null));
            }

            // Adds one set-zero command per axis name. The id uses the upper-cased name, so an
            // axis named X yields the same id as MachineKeyCommandIds.SetWorkOffsetX.
            for (int axisIndex = 0; axisIndex < MachineStrings.AxisNames.Length; axisIndex++)
            {
                int boundAxisIndex = axisIndex;
                string axisName = MachineStrings.AxisNames[boundAxisIndex];
                commands.Add(new MachineKeyCommandDescriptor(
                    MachineKeyCommandIds.WorkOffsetSetAxis(axisName),
                    "Set Work Offset " + axisName,
                    MachineKeyCommandRisk.Critical,
                    requiresProtectedChord: true,
                    execute: controller == null ? null : () => controller.SetAxisZero(boundAxisIndex),
                    enabledObs: controller?.GetSetAxisEnabledObs(boundAxisIndex) ?? Observable.Return(false),
                    enabled: () => controller?.CanSetAxisZero(boundAxisIndex) ?? false,
                    disabledReason: () => controller?.GetSetAxisDisabledReason(boundAxisIndex) ?? "work offset shortcuts are not available",
                    feedbackText: () => controller?.GetSetAxisFeedbackText(boundAxisIndex) ?? "Set work offset " + axisName + " zero",
                    initialEnabled: controller != null));
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose call does nothing, so each descriptor is disposed once.
            if (disposed_)
            {
                return;
            }

            if (disposing)
            {
                // Descriptors passed to the constructor by a caller are disposed here too, so
                // their observable subscriptions end with the registry and their cached enabled
                // values stop updating.
                foreach (var command in commands_)
                {
                    command.Dispose();
                }
            }

            disposed_ = true;
        }
    }
}
